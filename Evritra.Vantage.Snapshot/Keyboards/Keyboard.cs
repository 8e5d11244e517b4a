/*
 * Reads the ID and description of each keyboard from Win32_Keyboard. For each one it fetches the
 * first driver record for that ID and builds a dictionary under Keyboards.Loader's key names.
 * Keyboards.Loader then turns each dictionary into snapshot properties.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.Keyboards
{
    /// <summary>
    /// The keyboards that WMI lists, each with its driver's maker and version.
    /// </summary>
    internal class Keyboard : IKeyboard
    {
        public List<Dictionary<string, string>> GetKeyboards()
        {
            var keyboards = new List<Dictionary<string, string>>();
            IWmi query = WmiProvider.CreateWmiInstance("Win32_Keyboard", WmiScope.CIMV2);

            foreach (var wmiKeyboard in query.Query(new[] { "DeviceID", "Description" }))
            {
                var deviceId = StringHelper.GetValue(wmiKeyboard["DeviceID"]);
                // When no driver record is found, the driver is null, and StringHelper.GetValue
                // gets null for both driver fields.
                var driver = Driver.Loader.GetInfoById(deviceId)?.FirstOrDefault();
                // All four keys are always added, because Loader's indexers need every one of
                // them.
                keyboards.Add(new Dictionary<string, string>
                {
                    { Loader.KeyboardId, deviceId },
                    { Loader.KeyboardName, StringHelper.GetValue(wmiKeyboard["Description"]) },
                    { Loader.KeyboardManufacturer, StringHelper.GetValue(driver?["Manufacturer"]) },
                    { Loader.KeyboardDriverVersion, StringHelper.GetValue(driver?["DriverVersion"]) },
                });
            }

            return keyboards;
        }
    }
}
