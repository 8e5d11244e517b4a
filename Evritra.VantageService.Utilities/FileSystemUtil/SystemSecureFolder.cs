/*
 * Creates and checks folders whose access rules are limited to fixed well-known accounts, for use
 * by an elevated process. CreateFolderWithAcl is the core path, and the three CreateFolder
 * variants only build rule sets for it. An existing folder with an acceptable owner and matching
 * explicit rules is kept. Otherwise the current user takes ownership of the tree, which is deleted
 * and recreated with only the given rules, and ownership then moves to the local system account.
 * Each ownership change enables a process privilege and disables it again when a DisposeAction is
 * disposed. Failures are logged and reported as false, except from the public TakeOwnership, which
 * can throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.ProcessUtil;

namespace Evritra.VantageService.Utilities.FileSystemUtil
{
    public static class SystemSecureFolder
    {
        /// <summary>Grants rights to the local system account (containers, objects).</summary>
        /// <remarks>
        /// These are used to add administrative permissions to a key structure.
        /// Takes advantage of <see cref="SecurityIdentifier"/> objects which are language agnostic.
        /// </remarks>
        private static readonly IdentityReference SystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

        /// <summary>Grants rights to a builtin administrator account (containers, objects).</summary>
        /// <remarks>
        /// These are used to add administrative permissions to a key structure.
        /// Takes advantage of <see cref="SecurityIdentifier"/> objects which are language agnostic.
        /// </remarks>
        private static readonly IdentityReference AdminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

        private static readonly IdentityReference EveryoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        /// <summary>
        /// Rules with these flags apply to the folder and are inherited by its subfolders and
        /// files.
        /// </summary>
        private const InheritanceFlags Inheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

        private const string SeRestorePrivilege = "SeRestorePrivilege";
        private const string SeTakeOwnershipName = "SeTakeOwnershipPrivilege";

        /// <summary>
        /// create folder, with rights to specific Sid.
        /// </summary>
        /// <param name="folderFullPath"></param>
        /// <returns></returns>
        public static bool CreateFolder(string folderFullPath)
        {
            // Administrators get full control, and everyone else, through the world SID, may only
            // read and execute.
            FileSystemAccessRule[] fileSystemAccessRules =
            {
                new FileSystemAccessRule(
                    AdminSid, FileSystemRights.FullControl, Inheritance, PropagationFlags.None, AccessControlType.Allow),
                new FileSystemAccessRule(
                    EveryoneSid, FileSystemRights.ReadAndExecute, Inheritance, PropagationFlags.None, AccessControlType.Allow)
            };

            return CreateFolderWithAcl(folderFullPath, fileSystemAccessRules);
        }

        public static bool CreateFolderWithAdminAccessOnly(string folderFullPath)
        {
            FileSystemAccessRule[] fileSystemAccessRules =
            {
                new FileSystemAccessRule(
                    AdminSid, FileSystemRights.FullControl, Inheritance, PropagationFlags.None, AccessControlType.Allow)
            };
            return CreateFolderWithAcl(folderFullPath, fileSystemAccessRules);
        }

        public static bool CreateFolderSystemAccessOnly(string folderFullPath)
        {
            FileSystemAccessRule[] fileSystemAccessRules =
            {
                new FileSystemAccessRule(
                    SystemSid, FileSystemRights.FullControl, Inheritance, PropagationFlags.None, AccessControlType.Allow)
            };
            return CreateFolderWithAcl(folderFullPath, fileSystemAccessRules);
        }


        /// <summary>
        /// Enables SeRestorePrivilege, which Windows requires to assign an owner other than the
        /// caller. The DisposeAction turns it off when the using block ends, even on an exception.
        /// Any failure is logged as a warning and returns false.
        /// </summary>
        public static bool SetDirectoryOwnerSystem(string folderFullPath)
        {
            try
            {
                ProcPrivilegeHelper.SetProcessPrivilege(SeRestorePrivilege, true);
                using (var dispose = new DisposeAction(() => { ProcPrivilegeHelper.SetProcessPrivilege(SeRestorePrivilege, false); }))
                {
                    var directoryInfo = new DirectoryInfo(folderFullPath);
                    var directorySecurity = directoryInfo.GetAccessControl();

                    directorySecurity.SetOwner(SystemSid);

                    directoryInfo.SetAccessControl(directorySecurity);

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e.Message);
            }

            return false;
        }

        /// <summary>
        /// Enables the take-ownership privilege for the whole recursive walk so the current user
        /// can claim items it has no rights on. Exceptions thrown by TakeOwn are not caught here
        /// and reach the caller.
        /// </summary>
        public static bool TakeOwnership(string folderFullPath)
        {
            ProcPrivilegeHelper.SetProcessPrivilege(SeTakeOwnershipName, true);
            using (var dispose = new DisposeAction(() => { ProcPrivilegeHelper.SetProcessPrivilege(SeTakeOwnershipName, false); }))
            {
                using (var windowsId = WindowsIdentity.GetCurrent())
                {
                    return TakeOwnership(folderFullPath, windowsId);
                }
            }
        }

        /// <summary>
        /// Throws, then catches its own exception, when the process is neither system nor
        /// administrator, so a non-elevated caller gets false and an error log.
        /// </summary>
        public static bool CreateFolderWithAcl(string folderFullPath, FileSystemAccessRule[] rules)
        {
            try
            {
                if (!(ImpersonateHelper.IsSystem() || ImpersonateHelper.IsAdministrator()))
                {
                    throw new Exception($"this API is only for elevated process to invoke!");
                }
                var isExist = Directory.Exists(folderFullPath);
                // An existing folder whose owner is acceptable and whose explicit rules match the
                // request is left untouched.
                if (isExist && DirectoryAclMatches(folderFullPath, rules))
                {
                    return true;
                }

                // Otherwise the existing tree is claimed and then removed so it can be recreated
                // with only the requested rules. If TakeOwnership returns false, nothing is
                // deleted and creation continues on the existing path.
                if (isExist && TakeOwnership(folderFullPath))
                {
                    SafeDeleteDirectory(folderFullPath);
                }


                //create folder
                var folderInfo = new DirectoryInfo(folderFullPath);
                // The parent is created with default inherited permissions; only the target folder
                // receives the custom rules.
                if (folderInfo.Parent?.FullName != null && !Directory.Exists(folderInfo.Parent.FullName))
                {
                    Directory.CreateDirectory(folderInfo.Parent.FullName);
                }

                // A new DirectorySecurity holds only the given rules as explicit entries.
                var directorySecurity = new DirectorySecurity();
                foreach (var rule in rules)
                {
                    directorySecurity.AddAccessRule(rule);
                }

                Directory.CreateDirectory(folderFullPath, directorySecurity);

                // The overall result depends on the owner change, and the folder stays created
                // even when this returns false.
                return SetDirectoryOwnerSystem(folderFullPath);
            }
            catch (Exception exception)
            {
                Logger.Error($"CreateFolder exception:{exception.Message}");
            }

            return false;
        }

        /// <summary>
        /// Clears the read-only attribute on every file in the tree first, because a recursive
        /// Directory.Delete fails on read-only files.
        /// </summary>
        public static void SafeDeleteDirectory(string path)
        {
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                var fileInfo = new FileInfo(file);
                if (fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
            }
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Only explicit rules are compared, since GetAccessRules(true, false, ...) excludes
        /// inherited ones. The owner must be system or administrators, the counts must be equal,
        /// and each explicit rule must match a requested one. For example, with two requested
        /// rules, one extra explicit rule for another account gives 3 versus 2 and returns false.
        /// </summary>
        private static bool DirectoryAclMatches(string folderFullPath, FileSystemAccessRule[] fileSystemAccessRules)
        {
            try
            {
                var directorySecurity = Directory.GetAccessControl(folderFullPath);

                //first check owner.
                var owner = directorySecurity.GetOwner(typeof(SecurityIdentifier));
                if (!(owner.Equals(SystemSid) || owner.Equals(AdminSid)))
                {
                    return false;
                }

                //check rules
                var rules = directorySecurity.GetAccessRules(true, false, typeof(SecurityIdentifier));
                if (rules.Count != fileSystemAccessRules.Length)
                {
                    return false;
                }

                foreach (var rule in rules)
                {
                    if (rule is FileSystemAccessRule acl)
                    {
                        if (!fileSystemAccessRules.Any(accessRule => accessRule.Matches(acl)))
                        {
                            return false;
                        }
                    }
                }

                if (!owner.Equals(SystemSid))
                {
                    //need set owner to default system sid.
                    directorySecurity.SetOwner(SystemSid);
                }

                return true;
            }
            catch (Exception exception)
            {
                Logger.Error($"DirectoryAclMatches exception:{exception.Message}");
            }

            return false;
        }

        /// <summary>
        /// Compares all five rule properties. The == on IdentityReference compares SID values, so
        /// rules read back from disk match freshly built ones.
        /// </summary>
        internal static bool Matches(this FileSystemAccessRule acl1, FileSystemAccessRule acl2)
        {
            return acl1.IdentityReference == acl2.IdentityReference &&
                   acl1.FileSystemRights == acl2.FileSystemRights &&
                   acl1.AccessControlType == acl2.AccessControlType &&
                   acl1.InheritanceFlags == acl2.InheritanceFlags &&
                   acl1.PropagationFlags == acl2.PropagationFlags;
        }


        /// <summary>
        /// Works depth-first. It claims the folder itself first, where a failure throws from
        /// TakeOwn instead of returning false, then each file, then each subfolder. Any stops at
        /// the first false.
        /// </summary>
        private static bool TakeOwnership(string folderFullPath, WindowsIdentity owner)
        {
            TakeOwn(folderFullPath, owner.User);

            if (Directory.EnumerateFiles(folderFullPath)
                .Any(file => !TakeOwn(file, owner.User)))
            {
                return false;
            }
            
            if (Directory.EnumerateDirectories(folderFullPath)
                .Any(dir => !TakeOwnership(dir, owner)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first write sets only the owner, using an otherwise empty FileSecurity. Being owner
        /// lets that account write the access list in the second write, which adds a full-control
        /// rule for it. Success returns true, and any failure is logged and rethrown as a new
        /// exception, so this never returns false.
        /// </summary>
        private static bool TakeOwn(string fullPath, IdentityReference owner)
        {
            try
            {
                if (owner == null)
                {
                    throw new Exception($"owner cannot be null");
                }
                var fileSecurity = new FileSecurity();
                fileSecurity.SetOwner(owner);
                File.SetAccessControl(fullPath, fileSecurity);

                fileSecurity.AddAccessRule(new FileSystemAccessRule(owner, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(fullPath, fileSecurity);

                return true;
            }
            catch (Exception exception)
            {
                Logger.Error($"Failed to TakeOwn for {fullPath}, {exception.Message}");
            }

            throw new Exception($"Not able to set owner for {fullPath}");
        }
    }
}
