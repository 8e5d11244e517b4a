/*
 * Reads Win32_SoundDevice through WMI and returns one string dictionary per device, keyed with the
 * names the sound card Loader expects. The driver version is added by looking up the device id.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;
using Wmi = Evritra.Vantage.Snapshot.Core.Windows.WmiProvider;

namespace Evritra.Vantage.Snapshot.SoundCards
{
    internal class SoundCards : ISoundCards
    {
        public List<Dictionary<string, string>> GetSoundCard()
        {
            var values = new List<Dictionary<string, string>>();

            IWmi soundSource = Wmi.CreateWmiInstance("Win32_SoundDevice");
            var soundValues = soundSource.Query(new string[] { "Caption", "DeviceID", "Manufacturer" });

            foreach (var audio in soundValues)
            {
                var soundCard = new Dictionary<string, string>();

                soundCard["Name"] = StringHelper.GetValue(audio["Caption"]);
                soundCard["DeviceID"] = StringHelper.GetValue(audio["DeviceID"]);
                soundCard["DriverProvider"] = StringHelper.GetValue(audio["Manufacturer"]);
                // The version comes from a separate driver lookup keyed by DeviceID, and an empty
                // string is stored when nothing is found.
                soundCard["DriverVersion"] = GetDriverInformation(StringHelper.GetValue(audio["DeviceID"]));
                soundCard["DIV"] = "DIV";
                values.Add(soundCard);
            }                       

            return values;
        }

        private string GetDriverInformation(string deviceId)
        {
            var drivers = Driver.Loader.GetInfoById(deviceId);

            if (drivers != null)
            {
                // Only the first driver entry is used, because the loop returns on its first pass;
                // a null or empty result falls through to string.Empty.
                foreach (var driver in drivers)
                {
                    return StringHelper.GetValue(driver["DriverVersion"]);
                }
            }

            return string.Empty;
        }
    }
}
