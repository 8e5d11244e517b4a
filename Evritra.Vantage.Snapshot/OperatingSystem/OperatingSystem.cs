/*
 * Gathers operating system facts into one string dictionary per Win32_OperatingSystem row, keyed
 * by Loader's constants. Core fields come straight from WMI, and the DirectX version is inferred
 * from the OS version. Windows Experience Index scores come from Win32_WinSAT, and Windows Update
 * and system restore settings come from the registry and the Windows Update Agent COM API. Each
 * extra source has its own try/catch or goes through TryGet, so a failing source leaves its value
 * empty or absent instead of failing the whole read.
 */
namespace Evritra.Vantage.Snapshot.OperatingSystem
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using Core;
    using Core.Helper;
    using Core.Security;
    using Core.Windows;
    using Microsoft.Win32;
    using Version = Core.Windows.Version;

    internal class OperatingSystem : IOperatingSystem
    {
        /// <summary>
        /// Reads RPSessionInterval under the SystemRestore key of HKEY_LOCAL_MACHINE; a missing key
        /// gives false, and a missing value is treated as "0".
        /// </summary>
        public static bool IsSystemProtectionEnabled()
        {
            var isEnabled = false;
            const string subkey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";
            using (var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey))
            {
                if (registryKey != null)
                {
                    var value = registryKey.GetValue("RPSessionInterval")?.ToString() ?? "0";
                    if (value.Contains("1"))
                    {
                        isEnabled = true;
                    }

                    // The zero check runs last, so a value containing both digits, such as "10",
                    // gives false; only a value with a 1 and no 0 gives true.
                    if (value.Contains("0"))
                    {
                        isEnabled = false;
                    }
                }
            }

            return isEnabled;
        }

        public List<Dictionary<string, string>> GetOperatingSystem()
        {
            var operatingSystems = new List<Dictionary<string, string>>();

            var wmiInfos = WmiProvider.CreateWmiInstance("Win32_OperatingSystem", WmiScope.CIMV2).Query(
                new[]
                {
                    "Caption", "BuildNumber", "WindowsDirectory", "SystemDirectory", "CSName"
                });

            foreach (var wmiOperatingSystem in wmiInfos)
            {
                var properties = new Dictionary<string, string>
                {
                    {Loader.OperatingSystemName, StringHelper.GetValue(wmiOperatingSystem["Caption"])},
                    {Loader.OperatingSystemBuildNumber, StringHelper.GetValue(wmiOperatingSystem["BuildNumber"])},
                    {Loader.OperatingSystemDirectXVersion, GetDirectXVersion()},
                    {Loader.OperatingSystemWindowsDir, StringHelper.GetValue(wmiOperatingSystem["WindowsDirectory"])},
                    {Loader.OperatingSystemSystemDir, StringHelper.GetValue(wmiOperatingSystem["SystemDirectory"])},
                    {Loader.OperatingSystemSystemName, StringHelper.GetValue(wmiOperatingSystem["CSName"])},
                    {Loader.OperatingSystemUserName, WindowsIdentity.GetCurrent().Name}
                };

                // The score keys are added only when WinSAT reports some score above zero, so
                // these keys may be absent from the dictionary.
                GetInformationWindowsExperienceIndex(properties);

                // These three values go through TryGet, so a registry or COM failure is logged and
                // an empty string is stored. Loader indexes all three keys, so they must always be
                // present.
                properties[Loader.OperatingSystemAutomaticUpdates] = TryGet(GetAutomaticUpdate);
                properties[Loader.OperatingSystemLastChecked] = TryGet(GetLastCheckUpdate);
                properties[Loader.OperatingSystemSystemRestoreEnabled] = TryGet(() => IsSystemProtectionEnabled() ? "True" : "False");

                properties["DIV"] = "DIV";
                operatingSystems.Add(properties);
            }

            return operatingSystems;
        }

        /// <summary>
        /// The value, or empty when it cannot be read.
        /// </summary>
        private static string TryGet(Func<string> getValue)
        {
            try
            {
                return getValue();
            }
            catch (System.Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Derives the value from Environment.OSVersion. Version 6.0 gives "10", and 6.1 or later
        /// gives "11", or "12" when the Core Version helper reports Windows 10; a major version
        /// below 6 leaves the result empty.
        /// </summary>
        private static string GetDirectXVersion()
        {
            var os = System.Environment.OSVersion;
            var result = string.Empty;
            try
            {
                if (os.Version.Major >= 6)
                {
                    if (os.Version.Major > 6 || os.Version.Minor >= 1)
                    {
                        result = Version.OSVersion == Version.WinVersion.WIN_10 ? "12" : "11";
                    }
                    else
                    {
                        result = "10";
                    }
                }
            }
            catch
            {
                // ignored
            }

            return result;
        }

        private static void GetInformationWindowsExperienceIndex(Dictionary<string, string> properties)
        {
            try
            {
                // The slots hold, in order, the base, CPU, memory, graphics, D3D and disk scores.
                // They are parsed only to test whether any score is above zero; the values stored
                // below are the original strings.
                var values = new double[6];
                var wmiWinSAT = WmiProvider.CreateWmiInstance("Win32_WinSAT", WmiScope.CIMV2).Query(new[]
                {
                    "WinSPRLevel", "GraphicsScore", "CPUScore", "MemoryScore", "D3DScore", "DiskScore", "WinSATAssessmentState"
                });

                foreach (var itemInfo in wmiWinSAT)
                {
                    values[0] = System.Convert.ToDouble(StringHelper.GetValue(itemInfo["WinSPRLevel"]));
                    values[1] = System.Convert.ToDouble(StringHelper.GetValue(itemInfo["CPUScore"]));
                    values[2] = System.Convert.ToDouble(StringHelper.GetValue(itemInfo["MemoryScore"]));
                    values[3] = System.Convert.ToDouble(StringHelper.GetValue(itemInfo["GraphicsScore"]));
                    values[4] = System.Convert.ToDouble(StringHelper.GetValue(itemInfo["D3DScore"]));
                    values[5] = System.Convert.ToDouble(StringHelper.GetValue(itemInfo["DiskScore"]));
                    if (values.Any(x => x > 0))
                    {
                        properties[Loader.OperatingSystemBaseScore] = StringHelper.GetValue(itemInfo["WinSPRLevel"]);
                        properties[Loader.OperatingSystemProcessorSubscore] = StringHelper.GetValue(itemInfo["CPUScore"]);
                        properties[Loader.OperatingSystemMemoryRamSubscore] = StringHelper.GetValue(itemInfo["MemoryScore"]);
                        properties[Loader.OperatingSystemGraphicsAeroSubscore] =
                            StringHelper.GetValue(itemInfo["GraphicsScore"]);
                        properties[Loader.OperatingSystemGamingGraphicsSubscore] =
                            StringHelper.GetValue(itemInfo["D3DScore"]);
                        properties[Loader.OperatingSystemPrimaryDiskSubscore] = StringHelper.GetValue(itemInfo["DiskScore"]);
                        // The numeric state is cast to EAssessmentState and underscores become
                        // spaces, so 2 reads "Incoherent With Hardware". A number outside 0 to 4
                        // prints as its digits.
                        properties[Loader.OperatingSystemAssessmentState] =
                            ((EAssessmentState) NumberHelper.GetInt(itemInfo["WinSATAssessmentState"]))
                            .ToString()
                            .Replace("_", " ");
                        properties[Loader.OperatingSystemAssessmentDate] = GetAssessmentDate();
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }
        }

        private static string GetAssessmentDate()
        {
            // The assessment date is the last write time of the WinSAT data store folder,
            // formatted as US month/day/year with 24-hour time, for example 04/15/2019 13:05.
            var dirinfo = new DirectoryInfo(@"C:\Windows\Performance\WinSAT\DataStore");
            return dirinfo.LastWriteTime.ToString("MM/dd/yyyy HH:mm", new CultureInfo("en-US"));
        }

        private static string GetAutomaticUpdate()
        {
            // On Windows 10, "True" is returned without reading the registry.
            if (Version.OSVersion == Version.WinVersion.WIN_10)
            {
                return "True";
            }

            var systemInformation = string.Empty;
            using (var key = RegistryClass.GetRegistry(@"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\"))
            {
                if (key != null && key.GetValue("AUOptions") != null)
                {
                    // AUOptions values 1 to 3 map to "False" and 4 maps to "True". Any other value
                    // leaves the empty string, while a missing key or missing value gives "False".
                    switch (key.GetValue("AUOptions").ToString())
                    {
                        case "1":
                        case "2":
                        case "3":
                            systemInformation = "False";
                            break;
                        case "4":
                            systemInformation = "True";
                            break;
                    }
                }
                else
                {
                    systemInformation = "False";
                }
            }

            return systemInformation;
        }

        private static string GetLastCheckUpdate()
        {
            var wua = new WUApiLib.AutomaticUpdatesClass();
            // LastSearchSuccessDate comes back as an object, and null is replaced by
            // DateTime.MinValue before formatting. A COM failure here is caught by TryGet.
            return DateHelper.GetFormattedDate((DateTime)(wua.Results.LastSearchSuccessDate ?? DateTime.MinValue));
        }

        /// <summary>
        /// Member order matters because the WinSATAssessmentState integer is cast directly:
        /// State_Unknown must stay 0, Valid 1, and so on through Invalid at 4.
        /// </summary>
        private enum EAssessmentState
        {
            State_Unknown,
            Valid,
            Incoherent_With_Hardware,
            No_Assessment_Available,
            Invalid
        }
    }
}
