/*
 * Builds one string dictionary per baseboard that WMI Win32_BaseBoard reports. Each dictionary
 * holds the board's manufacturer and serial number, a product name from
 * Win32_ComputerSystemProduct, and BIOS fields merged in from Win32_BIOS. GetMotherboard drives
 * the flow: it calls GetProductInfo once per baseboard, then passes the same dictionary to
 * GetInformationBIOS, which may overwrite the serial number stored just before it.
 */
namespace Evritra.Vantage.Snapshot.Motherboard
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Core;
    using Core.Helper;
    using Core.Windows;

    internal class Motherboard : IMotherboard
    {
        public List<Dictionary<string, string>> GetMotherboard()
        {
            var motherboards = new List<Dictionary<string, string>>();
            var wmiInfos = WmiProvider.CreateWmiInstance("Win32_BaseBoard", WmiScope.CIMV2).Query(new[]
            {
                "Manufacturer",
                "SerialNumber"
            });

            foreach (var wmiMotherboard in wmiInfos)
            {
                var properties = new Dictionary<string, string>();
                properties["Manufacturer"] = StringHelper.GetValue(wmiMotherboard["Manufacturer"]);
                // GetProductInfo logs its own failures and returns an empty string, so a failed
                // product query does not stop the baseboard entry.
                properties["Product"] = GetProductInfo();
                properties["Chipset"] = StringHelper.GetValue(string.Empty);
                properties["Southbridge"] = StringHelper.GetValue(string.Empty);
                properties["SerialNumber"] = StringHelper.GetValue(wmiMotherboard["SerialNumber"]);
                // SerialNumber must already be set before this call, because GetInformationBIOS
                // reads that key to decide whether to swap in the BIOS serial and would throw
                // KeyNotFoundException without it.
                GetInformationBIOS(properties);
                properties["DIV"] = "DIV";
                motherboards.Add(properties);
            }

            return motherboards;
        }

        public string GetProductInfo()
        {
            var productInfo = string.Empty;
            try
            {
                var wmiInfos =
                    WmiProvider.CreateWmiInstance("Win32_ComputerSystemProduct", WmiScope.CIMV2).Query(new[]
                    {
                        "Name"
                    });



                foreach (var wmiComputerSystemName in wmiInfos)
                {
                    // When several rows come back the last Name wins; when none come back the
                    // result stays empty.
                    productInfo = StringHelper.GetValue(wmiComputerSystemName["Name"]);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
            }

            return productInfo;
        }

        private void GetInformationBIOS(Dictionary<string, string> properties)
        {
            var wmiInfos = WmiProvider.CreateWmiInstance("Win32_BIOS", WmiScope.CIMV2).Query(new[]
            {
                "Manufacturer", "ReleaseDate", "SMBIOSBIOSVersion", "SMBIOSMajorVersion", "SMBIOSMinorVersion",
                "SerialNumber"
            });

            foreach (var wmiBiosInfo in wmiInfos)
            {
                properties["Vendor"] = StringHelper.GetValue(wmiBiosInfo["Manufacturer"]);
                var releaseDate = StringHelper.GetValue(wmiBiosInfo["ReleaseDate"]);
                // WMI returns the release date as a CIM datetime string, so only its first eight
                // characters, the date part, are parsed. For example, "20190415000000.000000+000"
                // is stored below as 04-15-2019, and a value shorter than eight characters gives
                // an empty ReleaseDate. ParseExact throws on non-digit input, and this method does
                // not catch it.
                var dateTime = releaseDate.Length < 8 ? (DateTime?)null : DateTime.ParseExact(releaseDate.Substring(0, 8),
                    "yyyyMMdd",
                    new CultureInfo("en-US"));
                properties["ReleaseDate"] = dateTime?.ToString("MM-dd-yyyy") ?? string.Empty;
                properties["BIOSVersion"] = StringHelper.GetValue(wmiBiosInfo["SMBIOSBIOSVersion"]);
                properties["ROMSize"] = StringHelper.GetValue(string.Empty);
                properties["SMVersion"] = StringHelper.GetValue(wmiBiosInfo["SMBIOSMajorVersion"]) + "." +
                                          StringHelper.GetValue(wmiBiosInfo["SMBIOSMinorVersion"]);
                // The BIOS serial replaces the baseboard serial only when the stored value reads
                // "INVALID"; with several BIOS rows, the last row's values are kept.
                if (StringHelper.Equals(properties["SerialNumber"], "INVALID"))
                {
                    properties["SerialNumber"] = StringHelper.GetValue(wmiBiosInfo["SerialNumber"]);
                }
            }
        }
    }
}
