/*
 * Reads every optical drive that the WMI class Win32_CDROMDrive reports and turns each one into a
 * string dictionary keyed by the snapshot's field names. GetDiskDrive copies the queried WMI
 * properties under new keys. It then passes the drive's WMI DeviceID to GetDriverInformation,
 * which asks Driver.Loader.GetInfoById for the signed driver and adds its version. The CD-ROM
 * Loader consumes the returned list.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.CdRomDrives
{
    internal class CdRomDrive : ICdRomDrive
    {
        public List<Dictionary<string, string>> GetDiskDrive()
        {
            var res = new List<Dictionary<string, string>>();
            IWmi query = WmiProvider.CreateWmiInstance("Win32_CDROMDrive", WmiScope.CIMV2);

            var properties = new string[] { "Caption", "Name", "SerialNumber", "MfrAssignedRevisionLevel", "Drive", "DeviceID" };
            // The empty filter asks for all instances, so a machine with no optical drives yields
            // an empty list and an empty result.
            List<Dictionary<string, object>> result = query.Query(properties, string.Empty);

            foreach (Dictionary<string, object> item in result)
            {
                // Identification, copied from Caption, is the key the CD-ROM Loader uses as the
                // device identity; the other keys it reads are ModelNumber, DriveSerialNumber,
                // FirmwareRevision and DriveLetter.
                var driveProperties = new Dictionary<string, string>()
                {
                    { "Identification", StringHelper.GetValue(item["Caption"]) },
                    { "ModelNumber", StringHelper.GetValue(item["Name"]) },
                    { "DriveSerialNumber", StringHelper.GetValue(item["SerialNumber"]) },
                    { "FirmwareRevision", StringHelper.GetValue(item["MfrAssignedRevisionLevel"]) },
                    { "SupportedStandards", string.Empty },
                    { "DriveLetter", StringHelper.GetValue(StringHelper.GetValue(item["Drive"])) },
                    { "ReadableMedia", StringHelper.GetValue(string.Empty) },
                    { "WritableMedia", StringHelper.GetValue(string.Empty) },
                    { "WriteStrategy", StringHelper.GetValue(string.Empty) },
                };

                GetDriverInformation(StringHelper.GetValue(item["DeviceID"]), driveProperties);

                // Every drive dictionary ends with a fixed DIV entry whose key and value are the
                // same string.
                driveProperties.Add("DIV", "DIV");
                res.Add(driveProperties);
            }

            return res;
        }

        private static void GetDriverInformation(string deviceId, Dictionary<string, string> properties)
        {
            List<Dictionary<string, object>> driverInfo = Driver.Loader.GetInfoById(deviceId);
            // SpecificationVersion is added only when the driver query returns at least one row. A
            // null or empty result leaves the key absent, and with several rows only the first
            // row's DriverVersion is kept.
            if (driverInfo != null)
            {
                foreach (var driver in driverInfo)
                {
                    properties["SpecificationVersion"] = StringHelper.GetValue(driver["DriverVersion"]);
                    break; // just get the first item from the array
                }
            }
        }
    }
}
