/*
 * Lists and launches Windows troubleshooters. A lazily created singleton allows only one of its
 * three operations at a time through the _isRunning flag; a concurrent caller gets an in-progress
 * reply at once. A run by id starts Msdt.exe and a run by name starts control.exe, each only after
 * the argument passes a character whitelist. A scan reads the XML files under the Windows
 * diagnostics index, turns their resource references into text through LoadLibraryEx and
 * LoadString, and sorts the entries by category. Every result is returned as serialized
 * OsDiagData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using BrariRo.Model.Comm;
using BrariRo.Model.Os;
using BrariRo.Utilities;
using Newtonsoft.Json;

namespace BrariRo.ServiceHandlers
{
    public class OsService : BaseService
    {
        public static OsService Singleton = null;
        private static readonly object SingleLocker = new object();
        private static readonly object IsRunningLocker = new object();
        private bool _isRunning;
        private OsDiagData _osDiagData;

        [DllImport("user32.dll", EntryPoint = "LoadStringW", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int LoadString(IntPtr hModule, int resourceID, StringBuilder resourceValue, int len);

        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern int FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Checks once without the lock for speed, then again inside the lock so that two racing
        /// threads create only one instance.
        /// </summary>
        public static OsService Instance()
        {
            if (Singleton == null)
            {
                lock (SingleLocker)
                {
                    if (Singleton == null)
                    {
                        Singleton = new OsService();
                    }
                }
            }
            return Singleton;
        }

        public OsDiagData OsDiagData
        {
            get
            {
                return _osDiagData;
            }
            set
            {
                _osDiagData = value;
            }
        }

        public string HandleOsDiagRunByIdRequest(string profileId)
        {
            // The flag is tested and set under one lock. Because all three handlers share the
            // flag, at most one of them runs at a time.
            lock (IsRunningLocker)
            {
                // Returns at once with an InProgress return code; the running operation is not
                // disturbed.
                if (_isRunning) return Inprocess(((int)ReturnCodeEnum.InProgress).ToString(), ((int)ExceptionEnum.Success).ToString(), "InRunning.");
                _isRunning = true;
            }
            try
            {
                OsDiagData = new OsDiagData();
                // The && short-circuits, so an argument that fails the whitelist never starts a
                // process and is reported as ScanFailed.
                OsDiagData.Exception = IsSafeArgument(profileId) && OsUtil.RunProcess(OsUtil.GetRunPath("Msdt.exe"), "/Id " + profileId, true) ? ExceptionEnum.Success : ExceptionEnum.ScanFailed;
                return JsonConvert.SerializeObject(OsDiagData);
            }
            finally
            {
                // Clearing the flag in finally means a thrown launch or serialization error cannot
                // leave the service stuck in the running state.
                _isRunning = false;
            }
        }

        public string HandleOsDiagRunByNameRequest(string name)
        {
            lock (IsRunningLocker)
            {
                if (_isRunning) return Inprocess(((int)ReturnCodeEnum.InProgress).ToString(), ((int)ExceptionEnum.Success).ToString(), "InRunning.");
                _isRunning = true;
            }
            try
            {
                OsDiagData = new OsDiagData();
                // Uses the same whitelist and failure mapping as the run by id, but passes the
                // value to control.exe with "/name".
                OsDiagData.Exception = IsSafeArgument(name) && OsUtil.RunProcess(OsUtil.GetRunPath("control.exe"), "/name " + name, true) ? ExceptionEnum.Success : ExceptionEnum.ScanFailed;
                return JsonConvert.SerializeObject(OsDiagData);
            }
            finally
            {
                _isRunning = false;
            }
        }

        public string HandleOsDiagScanRequest()
        {
            lock (IsRunningLocker)
            {
                if (_isRunning) return Inprocess(((int)ReturnCodeEnum.InProgress).ToString(), ((int)ExceptionEnum.Success).ToString(), "InRunning.");
                _isRunning = true;
            }
            try
            {
                _osDiagData = new OsDiagData();
                _osDiagData.OsDiags = GetOsDiags();
                // A scan that finds no troubleshooters is reported as ScanFailed, even when no
                // error was thrown.
                _osDiagData.Exception = _osDiagData.OsDiags.Any() ? ExceptionEnum.Success : ExceptionEnum.ScanFailed;
                return JsonConvert.SerializeObject(_osDiagData);
            }
            finally
            {
                _isRunning = false;
            }
        }

        private static bool IsSafeArgument(string value)
        {
            // Allows only letters, digits, '.', '_' and '-'. "Net-Fix_2.0" passes, while "a b" or
            // "x&y" fail on the space or the '&'. Null and empty values fail too.
            // char.IsLetterOrDigit also accepts non-ASCII letters.
            return !string.IsNullOrEmpty(value) && value.All(c => char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-');
        }

        private static List<OsDiag> GetOsDiags()
        {
            // The index folder is built from the windir environment variable.
            string indexDir = string.Format(@"{0}\diagnostics\index", Environment.GetEnvironmentVariable("windir"));
            var profiles = Directory.GetFiles(indexDir);
            var result = new List<OsDiag>();
            foreach (var profile in profiles)
            {
                try
                {
                    // EndsWith here is case-sensitive, so a file ending in ".XML" is skipped.
                    if (profile.EndsWith(".xml"))
                    {
                        var xmlDoc = new XmlDocument();
                        // With no XmlResolver, no external DTDs or entities are fetched while
                        // loading.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(profile);
                        var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                        // XPath 1.0 does not apply a default namespace. The root element's
                        // namespace is therefore bound to the prefix "ns", so the queries work
                        // whatever namespace the file declares.
                        nsmgr.AddNamespace("ns", xmlDoc.DocumentElement.NamespaceURI);
                        // If any of the four nodes is missing, SelectSingleNode returns null and
                        // InnerText throws. The catch below then skips that file, and the list
                        // goes on without it.
                        var _id = xmlDoc.SelectSingleNode("/ns:PackageConfiguration/ns:Index/ns:Id", nsmgr).InnerText;
                        var _name = xmlDoc.SelectSingleNode("/ns:PackageConfiguration/ns:Execution/ns:Name", nsmgr).InnerText;
                        var _description = xmlDoc.SelectSingleNode("/ns:PackageConfiguration/ns:Execution/ns:Description", nsmgr).InnerText;
                        var _category = xmlDoc.SelectSingleNode("/ns:PackageConfiguration/ns:Index/ns:Category", nsmgr).InnerText;
                        result.Add(new OsDiag() { Id = _id, Name = GetResourceString(_name), Description = GetResourceString(_description), Category = GetResourceString(_category) });
                    }
                }
                catch (Exception e)
                {
                    // A failure on one file is logged, and the loop moves on to the next profile.
                    Common.Service.LudpService.Instance().SendLog(e);
                }
            }
            if (!result.Any()) return result;
            // OrderBy is a stable sort, so entries with the same category keep their directory
            // order.
            return result.OrderBy(x => x.Category).ToList();
        }

        private static string GetResourceString(string path)
        {
            var result = string.Empty;
            var split = path.Split(',');
            var libraryPath = split[0].Replace("@", string.Empty).Replace("%windir%", Environment.GetEnvironmentVariable("windir"));
            var resourceID = Math.Abs(Convert.ToInt32(split[1]));
            // If the module fails to load, the handle is zero and an empty string is returned.
            IntPtr hModule = OsService.LoadLibraryEx(libraryPath, IntPtr.Zero, 3U);
            if (hModule != IntPtr.Zero)
            {
                // The buffer holds 1024 characters, and LoadString cuts a longer resource to fit.
                var resourceValue = new StringBuilder(1024);
                // LoadString returns 0 when it finds no such string, which leaves the result
                // empty.
                if (OsService.LoadString(hModule, resourceID, resourceValue, resourceValue.Capacity) != 0)
                {
                    result = resourceValue.ToString();
                }
                // The module is freed only when it was loaded, which pairs each LoadLibraryEx with
                // exactly one FreeLibrary.
                OsService.FreeLibrary(hModule);
            }
            return result;
        }
    }
}
