/*
 * Switches the calling thread to the identity of the user at the active console session for as
 * long as the object lives. It also offers two static checks on the current identity. The
 * constructor queries that user's primary token, duplicates it as an impersonation token and
 * impersonates it, then closes both handles. Dispose reverts only when that chain succeeded, so
 * wrap the object in a using block to end the impersonation.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.Impersonate
{
    /// <summary>
    /// Impersonates the user of the active console session until disposed. It never throws:
    /// when impersonation is not possible, SuccessfullyImpersonated stays false.
    /// </summary>
    public class ImpersonateHelper : IDisposable
    {
        /// <summary>
        /// These are the Win32 values for TokenImpersonation, SecurityImpersonation and the
        /// MAXIMUM_ALLOWED access mask.
        /// </summary>
        private const int TokenImpersonation = 2;
        private const int SecurityImpersonation = 2;
        private const uint MaximumAllowed = 0x02000000;

        public ImpersonateHelper()
        {
            IntPtr userToken = IntPtr.Zero, duplicate = IntPtr.Zero;
            try
            {
                // The && chain stops at the first failing call, so later handles stay zero. The
                // flag is true only when all three calls succeed.
                SuccessfullyImpersonated = WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken)
                    && DuplicateTokenEx(userToken, MaximumAllowed, IntPtr.Zero, SecurityImpersonation, TokenImpersonation, out duplicate)
                    && ImpersonateLoggedOnUser(duplicate);
            }
            catch (Exception e)
            {
                Logger.Debug("Impersonation is not available: " + e.Message);
            }
            finally
            {
                // Both handles are closed on every path, including success. Closing them does not
                // end an impersonation that is already in place.
                CloseToken(userToken);
                CloseToken(duplicate);
            }
        }

        public bool SuccessfullyImpersonated { get; }

        public static bool IsSystem()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return identity.IsSystem;
        }

        public static bool IsAdministrator()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public void Dispose()
        {
            // Reverts only an impersonation this instance started. A failed instance leaves the
            // thread's identity untouched.
            if (SuccessfullyImpersonated)
                RevertToSelf();
        }

        private static void CloseToken(IntPtr token)
        {
            if (token != IntPtr.Zero)
                CloseHandle(token);
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool RevertToSelf();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
