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
                var driver = new Dictionary<string, string>();

                driver["Name"] = StringHelper.GetValue(audio["Caption"]);
                driver["DeviceID"] = StringHelper.GetValue(audio["DeviceID"]);
                driver["DriverProvider"] = StringHelper.GetValue(audio["Manufacturer"]);
                driver["DriverVersion"] = GetDriverInformation(StringHelper.GetValue(audio["DeviceID"]));
                driver["DIV"] = "DIV";
                values.Add(driver);
            }                       

            return values;
        }

        private string GetDriverInformation(string deviceId)
        {
            var soundValues = Driver.Loader.GetInfoById(deviceId);

            if (soundValues != null)
            {
                foreach (var audio in soundValues)
                {
                    return StringHelper.GetValue(audio["DriverVersion"]);
                }
            }

            return string.Empty;
        }
    }
}
