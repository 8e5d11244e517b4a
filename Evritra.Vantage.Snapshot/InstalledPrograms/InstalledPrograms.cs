using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Security;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.InstalledPrograms
{
    /// <summary>
    /// The installed programs, as Windows lists them: the Uninstall keys (64-bit, 32-bit, the user's) that name a
    /// program and do not mark it a system component.
    /// </summary>
    internal class InstalledPrograms : IInstalledPrograms
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public List<ISoftwareChange> GetCurrentSoftwareFromRegistry()
        {
            var softwares = new List<ISoftwareChange>();
            // Null entries are skipped below, so any of the three keys may be absent.
            var uninstallKeys = new List<RegistryKey>
            {
                RegistryClass.GetRegistry(UninstallKey),
                RegistryClass.GetRegistry(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"),
                RegistryUtil.GetKeyInCurrentUser(UninstallKey),
            };

            foreach (var uninstallKey in uninstallKeys.Where(k => k != null))
            {
                // Each Uninstall key is disposed of once its subkeys are scanned.
                using (uninstallKey)
                {
                    // The subkey name becomes IdentifyingNumber. A program listed under two of
                    // these keys is added once for each.
                    foreach (var identifyingNumber in uninstallKey.GetSubKeyNames())
                    {
                        using (var key = uninstallKey.OpenSubKey(identifyingNumber))
                        {
                            var name = StringHelper.GetValue(key.GetValue("DisplayName"));
                            // Entries without a DisplayName are left out, as are those whose
                            // SystemComponent value is "1".
                            if (!string.IsNullOrEmpty(name) && StringHelper.GetValue(key.GetValue("SystemComponent")) != "1")
                            {
                                softwares.Add(new SoftwareChange
                                {
                                    Name = name,
                                    IdentifyingNumber = identifyingNumber,
                                    InstallDate = StringHelper.GetValue(key.GetValue("InstallDate")),
                                    Version = StringHelper.GetValue(key.GetValue("DisplayVersion")),
                                    Publisher = StringHelper.GetValue(key.GetValue("Publisher")),
                                });
                            }
                        }
                    }
                }
            }

            return softwares;
        }
    }

    /// <summary>
    /// An installed program
    /// </summary>
    internal class SoftwareChange : ISoftwareChange
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Caption { get; set; }

        public string IdentifyingNumber { get; set; }

        public string InstallDate { get; set; }

        public string Version { get; set; }

        public string Publisher { get; set; }
    }
}
