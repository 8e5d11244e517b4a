/*
 * Turns one named privilege on or off in the current process token, and supplies DisposeAction to
 * run a closing step when a scope ends. SetProcessPrivilege opens the token with adjust and query
 * rights, looks up the privilege's LUID, and submits a one-entry privilege list. The token handle
 * is closed on every path.
 */
using System;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.ProcessUtil
{
    /// <summary>
    /// Enables or disables a privilege (e.g. SeRestorePrivilege) in the token of this process.
    /// It never throws: a privilege that cannot be adjusted gives false.
    /// </summary>
    public static class ProcPrivilegeHelper
    {
        private const uint TokenAdjustPrivileges = 0x0020;
        private const uint TokenQuery = 0x0008;
        private const uint SePrivilegeEnabled = 0x0002;

        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES with a single LUID_AND_ATTRIBUTES entry. Pack = 4 puts the
        /// 8-byte LUID at offset 4 and Attributes at 12, for 16 bytes in all, matching the native
        /// layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        public static bool SetProcessPrivilege(string privilegeName, bool enable)
        {
            var token = IntPtr.Zero;
            try
            {
                // Either failure returns false without logging. Only exceptions reach the warning
                // below.
                if (!OpenProcessToken(GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out token)
                    || !LookupPrivilegeValue(null, privilegeName, out var luid))
                {
                    return false;
                }

                // Attributes 0 disables the privilege; SE_PRIVILEGE_ENABLED (2) enables it.
                var privileges = new TokenPrivileges { PrivilegeCount = 1, Luid = luid, Attributes = enable ? SePrivilegeEnabled : 0 };
                // AdjustTokenPrivileges can return true while reporting ERROR_NOT_ALL_ASSIGNED
                // through the last error. Checking for a zero last error catches a privilege the
                // token does not hold.
                return AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero)
                       && Marshal.GetLastWin32Error() == 0;
            }
            catch (Exception e)
            {
                Logger.Warn($"Cannot set {privilegeName} to {enable}: {e.Message}");
                return false;
            }
            finally
            {
                if (token != IntPtr.Zero)
                    CloseHandle(token);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges newState, uint length, IntPtr previousState, IntPtr returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }

    /// <summary>Runs the action when disposed, once.</summary>
    public sealed class DisposeAction : IDisposable
    {
        private Action _action;

        public DisposeAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            _action?.Invoke();
            // Clearing the field makes later Dispose calls do nothing. A null action is allowed.
            _action = null;
        }
    }
}
