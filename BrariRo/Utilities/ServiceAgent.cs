using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Service;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;

namespace BrariRo.Utilities
{
    /// <summary>
    /// The add-in's web server: the service bridge program Evritra-Service-Bridge.exe, which the installer registers
    /// beside the add-in. It is started from the add-in's folder, found among the running processes by its name, and
    /// stopped. Whether it is enabled is kept in the registry under the service's root.
    /// </summary>
    public class ServiceAgent
    {
        /// <summary>
        /// Serializes uninstall and session changes, so a logon can't restart the program while it
        /// is being removed. It is public so callers of the other methods can take it too.
        /// </summary>
        public static readonly object Locker = new object();

        /// <summary>
        /// Without ".exe", as GetProcessesByName expects; Start appends the extension.
        /// </summary>
        private const string ProgramName = "Evritra-Service-Bridge";
        private const string SettingsKey = @"HKLM\SOFTWARE\Evritra\VantageService\BrariRo";
        private const string EnabledValue = "WebServerEnabled";

        // Windows' Appx inventory: a subkey for each package installed for all users, named by its full name.
        private const string AppxInventory = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Appx\AppxAllUserStore\Applications";
        /// <summary>
        /// Prefixes of package full names. The underscore ends the package name, so a longer name
        /// that merely begins with these letters does not match.
        /// </summary>
        private const string CommercialVantagePackage = "Evritra.CommercialVantage_";
        private const string VantagePackage = "Evritra.Vantage_";

        /// <summary>
        /// Read once for the lifetime of the singleton, so a package installed or removed later is
        /// not seen.
        /// </summary>
        private readonly Lazy<bool> _onlyCommercialVantageInstalled = new Lazy<bool>(FindOnlyCommercialVantage);

        public static ServiceAgent Instance { get; } = new ServiceAgent();

        /// <summary>
        /// Any process with this name counts, including one in another session.
        /// </summary>
        public bool ServiceIsRunning => Running() > 0;

        /// <summary>Applies the saved setting: the program runs when it is enabled and is stopped when it is not.</summary>
        public void StartPolicy()
        {
            // Anything but "1", the DWORD written by EnableWebServer, stops the program.
            if (Device.Registry.QueryValue(SettingsKey, EnabledValue, true) == "1")
                Start();
            else
                Stop();
        }

        public void EnableWebServer()
        {
            // The setting is written before starting, so a later StartPolicy at logon or unlock
            // agrees with it.
            Device.Registry.WriteValue(SettingsKey, EnabledValue, 1, true, RegistryValueType.RegDWord);
            Start();
        }

        public void DisableWebServer()
        {
            Device.Registry.WriteValue(SettingsKey, EnabledValue, 0, true, RegistryValueType.RegDWord);
            Stop();
        }

        /// <summary>The Vantage app is uninstalled: stops the program and clears its setting.</summary>
        public void UninstallWebServer()
        {
            lock (Locker)
            {
                // Stops the program before the key goes, so no running copy outlives its setting.
                Stop();
                Device.Registry.DeleteKey(SettingsKey, true);
            }
        }

        /// <summary>A logon or an unlock applies the saved setting; a logoff stops the program.</summary>
        public void HandleSessionChange(SessionChangeEventArgs eventArgs)
        {
            lock (Locker)
            {
                // A null argument gives a null trigger, and nothing happens. Other triggers, such
                // as a lock, are ignored.
                var trigger = eventArgs?.Trigger;
                if (trigger == SessionChangeTrigger.SessionLogon || trigger == SessionChangeTrigger.SessionUnlock)
                    StartPolicy();
                else if (trigger == SessionChangeTrigger.SessionLogoff)
                    Stop();
            }
        }

        /// <summary>True when the commercial Vantage app is installed and the consumer one is not; read once, never throws.</summary>
        public bool OnlyCommercialVantageInstalled() => _onlyCommercialVantageInstalled.Value;

        private static int Running()
        {
            // Each Process holds a handle; only the count is needed, so all are disposed.
            var processes = Process.GetProcessesByName(ProgramName);
            foreach (var process in processes)
                process.Dispose();
            return processes.Length;
        }

        private static void Start()
        {
            // The check and the start are not atomic; callers that need one copy hold Locker.
            if (Running() == 0)
                Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ProgramName + ".exe"))?.Dispose();
        }

        private static void Stop()
        {
            foreach (var process in Process.GetProcessesByName(ProgramName))
            {
                using (process)
                {
                    process.Kill();
                    // Waiting makes Stop return only after the processes are gone, so a following
                    // Start sees zero.
                    process.WaitForExit();
                }
            }
        }

        private static bool FindOnlyCommercialVantage()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(AppxInventory))
                {
                    // A missing inventory key counts as no packages, giving false.
                    var packages = key?.GetSubKeyNames() ?? new string[0];
                    return packages.Any(p => p.StartsWith(CommercialVantagePackage, StringComparison.OrdinalIgnoreCase))
                        && !packages.Any(p => p.StartsWith(VantagePackage, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
                return false;
            }
        }
    }
}
