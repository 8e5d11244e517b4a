/*
 * Collects one string dictionary per display adapter reported by the WMI Win32_VideoController
 * class, for the video card loader to match and store. Each dictionary carries the keys that
 * loader reads, with the adapter caption under "Name" and the WMI Name under "VideoCardName". The
 * loader joins "Name" and "PNPDeviceID" as "caption|pnpId" to identify a card across snapshots.
 * Chip type and adapter compatibility from Win32_VideoConfiguration are added to every dictionary,
 * or left empty when that query yields nothing.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evritra.Vantage.Snapshot.VideoCards
{
    /// <summary>
    /// Video Card service to get the information.
    /// </summary>
    internal class VideoCards : IVideoCards
    {
        /// <summary>
        /// Method for video card service
        /// </summary>
        public List<Dictionary<string, string>> GetVideoCard()
        {
            List<Dictionary<string, string>> videoCards = new List<Dictionary<string, string>>();

            var instance = WmiProvider.CreateWmiInstance(@"Win32_VideoController", WmiScope.CIMV2);
            var names = new[] { "Caption", "AdapterRAM", "AdapterCompatibility", "DriverDate", "DriverVersion", "DeviceID", "Name", "PNPDeviceID" };
            var videoControllerList = instance.Query(names, string.Empty);

            foreach (var deviceProperties in videoControllerList)
            {
                var properties = new Dictionary<string, string>();
                properties["Name"] = StringHelper.GetValue(deviceProperties["Caption"]);
                // Memory is read as a number of bytes, and the helper turns it into text with a
                // unit before it is stored.
                properties["VideoCardMemory"] = StringHelper.FormatBytesToAppropriateUnit(NumberHelper.GetLong(deviceProperties["AdapterRAM"]));
                properties["DriverProvider"] = StringHelper.GetValue(deviceProperties["AdapterCompatibility"]);

                var driverDate = ParseDriverDate(deviceProperties["DriverDate"]);

                // The combined "DriverVersion" key (version, a space, then the date as MM-dd-yyyy)
                // is only added when a driver date exists. "DriverVersionOnly" below is always
                // set, and it is the key the loader stores.
                if (driverDate != null)
                {
                    properties["DriverVersion"] = StringHelper.GetValue(deviceProperties["DriverVersion"]) + " " + ((DateTime)driverDate).ToString("MM-dd-yyyy");
                }

                properties["DeviceID"] = StringHelper.GetValue(deviceProperties["DeviceID"]);
                properties["VideoCardName"] = StringHelper.GetValue(deviceProperties["Name"]);
                properties["DriverVersionOnly"] = StringHelper.GetValue(deviceProperties["DriverVersion"]);
                properties["PNPDeviceID"] = StringHelper.GetValue(deviceProperties["PNPDeviceID"]);

                // Adds VideoCardChipType and VideoCardBIOS to this adapter's dictionary, running a
                // separate WMI query for each adapter.
                this.GetVideoConfiguration(properties);

                properties["DIV"] = "DIV";

                videoCards.Add(properties);
            }

            return videoCards;
        }
        /// <summary>
        /// Takes the first eight characters of the WMI datetime text, which hold the date as
        /// yyyyMMdd, and drops the time part. A null or empty value yields null. The fixed en-US
        /// culture keeps the parse independent of the machine's culture settings.
        /// </summary>
        private DateTime? ParseDriverDate(object driverDate)
        {
            DateTime? date = null;

            string driverDateStr = StringHelper.GetValue(driverDate);

            if (!string.IsNullOrEmpty(driverDateStr))
            {
                date = DateTime.ParseExact(driverDateStr.Substring(0, 8), "yyyyMMdd", new CultureInfo("en-US"));
            }

            return date;
        }
        private void GetVideoConfiguration(Dictionary<string, string> properties)
        {
            try
            {
                var videoControllerInstance = WmiProvider.CreateWmiInstance(@"Win32_VideoConfiguration", WmiScope.CIMV2);

                var names = new[] { "AdapterChipType", "AdapterCompatibility" };
                var videoControllerList = videoControllerInstance.Query(names, string.Empty);

                // An empty result throws so that the catch below writes the empty fallback values;
                // the exception text is never read.
                if (videoControllerList.Count == 0) // no controllers
                {
                    throw new Exception("Zero");
                }

                foreach (var deviceProperties in videoControllerList)
                {
                    properties["VideoCardChipType"] = StringHelper.GetValue(deviceProperties["AdapterChipType"]);
                    properties["VideoCardBIOS"] = StringHelper.GetValue(deviceProperties["AdapterCompatibility"]);
                    // Only the first Win32_VideoConfiguration instance is read, so on a machine
                    // with several adapters every dictionary gets the same two values.
                    break; // Only get info from the first instance
                }
            }
            catch
            {
                // Do not fill in data, only empty
                properties["VideoCardChipType"] = string.Empty;
                properties["VideoCardBIOS"] = string.Empty;
            }
        }
    }
}
