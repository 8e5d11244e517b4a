/*
 * Appends timestamped, levelled lines to one log file per process, named after the app domain's
 * friendly name. Every level helper routes to Log. Log serialises writers on a single lock,
 * creates the folder when it is missing and appends one line. Any I/O failure is swallowed.
 */
using System;
using System.IO;
using System.Threading;

namespace Evritra.VantageService.Utilities.LogUtil
{
    /// <summary>
    /// The process's file log under the common application data folder (Evritra\Vantage\Logs). It never throws.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// No level filtering is done: every level is written.
        /// </summary>
        public enum Level
        {
            Trace,
            Debug,
            Info,
            Warn,
            Error
        }

        private static readonly object FileLock = new object();

        /// <summary>
        /// Computed once, when the type is first used. For example, a domain named Agent.exe logs
        /// to Agent.log.
        /// </summary>
        public static string LogFile { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Evritra", "Vantage", "Logs", Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log");

        public static void Trace(string message) => Log(Level.Trace, message);

        public static void Debug(string message) => Log(Level.Debug, message);

        public static void Info(string message) => Log(Level.Info, message);

        public static void Warn(string message) => Log(Level.Warn, message);

        public static void Error(string message) => Log(Level.Error, message);

        /// <summary>The Info writer.</summary>
        public static Action<string> Info() => Info;

        public static void Log(Level level, string message)
        {
            try
            {
                // The lock keeps lines from concurrent threads of this process from interleaving.
                lock (FileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    // Each line holds local time to the millisecond, the managed thread id, the
                    // level name and the message.
                    File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {level}: {message}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
                // a log that cannot be written is not an error of the caller
            }
        }
    }
}
