using System;
using System.Management;
using BrariRo.Model.Device;
using BrariRo.PayloadTypes.DeviceService;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;

namespace BrariRo.ServiceHandlers
{
    /// <summary>
    /// The machine the add-in runs on: its Windows (the library's Device.Os) and, from WMI, its maker, model (MTM),
    /// family and serial number. Only a machine of the maker's is served.
    /// </summary>
    public class DeviceService
    {
        private const string Maker = "Evritra";

        private static readonly DeviceService Singleton = new DeviceService();

        public static DeviceService Instance()
        {
            return Singleton;
        }

        /// <summary>Never throws: what can't be read stays null (OsDiagData's static initialiser calls it).</summary>
        public DetectResponse WrapDetectResponse()
        {
            // The response starts as NotEvritra, so a failure below or a machine from another
            // maker leaves the machine unserved.
            var response = new DetectResponse { Exception = ExceptionEnum.NotEvritra };
            try
            {
                response.Name = Device.Os.OsName;
                response.Version = Device.Os.OsFullVersion;
                // Any bitness other than "64" counts as x86.
                response.Arch = Device.Os.OsBitness == "64" ? "x64" : "x86";
                response.Type = Query("Win32_ComputerSystem", "SystemFamily");
                response.Mtm = Query("Win32_ComputerSystem", "Model");
                response.Sn = Query("Win32_BIOS", "SerialNumber");
                // The manufacturer is compared trimmed and case-insensitively, and a null result
                // never matches.
                if (Maker.Equals(Query("Win32_ComputerSystem", "Manufacturer")?.Trim(), StringComparison.OrdinalIgnoreCase))
                    response.Exception = ExceptionEnum.None;
            }
            catch (Exception e)
            {
                Logger.Error("failed to detect the machine: " + e.Message);
            }
            return response;
        }

        /// <summary>The property of the first instance of a root\cimv2 class, as text.</summary>
        internal static string Query(string wmiClass, string property)
        {
            // This returns null when the class has no instances.
            using (var searcher = new ManagementObjectSearcher(@"root\cimv2", "SELECT " + property + " FROM " + wmiClass))
            using (var items = searcher.Get())
            {
                // It returns from inside the loop, so only the first object is read; the usings
                // dispose both it and the collection.
                foreach (ManagementBaseObject item in items)
                    using (item)
                        return item[property]?.ToString();
            }
            return null;
        }
    }
}
