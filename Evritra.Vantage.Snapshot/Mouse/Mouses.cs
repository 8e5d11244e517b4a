/*
 * Queries WMI Win32_PointingDevice and returns one dictionary per device under the key names that
 * Loader reads. Each dictionary holds the name, the manufacturer, and a driver version looked up
 * through Driver.Loader by the device's WMI DeviceId.
 */
namespace Evritra.Vantage.Snapshot.Mouse
{
    using System.Collections.Generic;
    using Core.Helper;
    using Core.Windows;

    internal class Mouses : IMouses
    {
        public List<Dictionary<string, string>> GetMouse()
        {
            var mouses = new List<Dictionary<string, string>>();

            var wmiInfos = WmiProvider.CreateWmiInstance("Win32_PointingDevice", WmiScope.CIMV2).Query(
                new[]
                {
                    "DeviceId", "Name", "Manufacturer"
                });

            foreach (var wmiMouse in wmiInfos)
            {
                var properties = new Dictionary<string, string>();
                var deviceId = StringHelper.GetValue(wmiMouse["DeviceId"]);
                properties[Loader.MouseName] = StringHelper.GetValue(StringHelper.GetValue(wmiMouse["Name"]));
                properties[Loader.MouseManufacturer] = StringHelper.GetValue(wmiMouse["Manufacturer"]);
                // Preset so the key exists even when GetDriverInformation finds nothing, because
                // Loader indexes this key directly.
                properties[Loader.MouseDriverVersion] = string.Empty;

                GetDriverInformation(deviceId, properties);
                properties["DIV"] = "DIV";
                mouses.Add(properties);
            }

            return mouses;
        }

        private static void GetDriverInformation(string deviceId, Dictionary<string, string> properties)
        {
                // Only the first driver record is used, since the return leaves the loop after it;
                // a null or empty result leaves the version empty.
                var wmiSystemDrivers = Driver.Loader.GetInfoById(deviceId);
                if (wmiSystemDrivers != null)
                {
                    foreach (var driverVersionInfo in wmiSystemDrivers)
                    {
                        properties[Loader.MouseDriverVersion] = StringHelper.GetValue(driverVersionInfo["DriverVersion"]);
                        return;
                    }
                }
        }
    }
}
