using System;
using System.Diagnostics;
using System.IO;
using Common.Service;

namespace BrariRo.Utilities
{
    /// <summary>Starts Windows' own programs.</summary>
    public static class OsUtil
    {
        /// <summary>The program's path in Windows' system folder (Sysnative from a 32-bit process on a 64-bit Windows).</summary>
        public static string GetRunPath(string exe)
        {
            // A 32-bit process on 64-bit Windows is redirected from System32 to SysWOW64;
            // Sysnative reaches the real 64-bit folder.
            var system = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess ? "Sysnative" : "System32";
            // Without windir, the result is a relative path such as System32\exe.
            return Path.Combine(Environment.GetEnvironmentVariable("windir") ?? string.Empty, system, exe);
        }

        /// <summary>Runs the program; true when it started and, if waited for, exited with 0. Never throws.</summary>
        public static bool RunProcess(string path, string arguments, bool waitForExit)
        {
            try
            {
                // UseShellExecute is false, so path must name an executable and not a document or
                // verb.
                using (var process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false }))
                {
                    if (!waitForExit)
                        return true;
                    // Blocks with no timeout until the program exits.
                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                LudpService.Instance().SendLog(e);
                return false;
            }
        }
    }
}
