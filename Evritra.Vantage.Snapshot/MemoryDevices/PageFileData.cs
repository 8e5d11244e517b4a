/*
 * Reads page file usage from the WMI class Win32_PageFileUsage and returns its size and location
 * as formatted strings under the keys the memory Loader expects. Only the first instance returned
 * is used. If WMI returns none, the dictionary comes back empty.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    internal class PageFileData : IPageFileData
    {
        public Dictionary<string, string> GetInfo()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            IWmi wmi = WmiProvider.CreateWmiInstance("Win32_PageFileUsage", WmiScope.CIMV2);
            var queryProperties = new string[] { "AllocatedBaseSize", "PeakUsage", "Caption", };
            List<Dictionary<string, object>> result = wmi.Query(queryProperties, string.Empty);

            foreach (var item in result)
            {
                #region TotalSize

                //convert from MB to bytes then format to bytes, kb, gb and tb 
                decimal totalSize = NumberHelper.GetDecimal(item["AllocatedBaseSize"]);

                // AllocatedBaseSize is taken as megabytes and scaled to bytes. For example, 2048
                // times SizeUnit.MB gives 2048 MB in bytes before it is formatted.
                totalSize *= SizeUnit.MB;

                properties["TotalSize"] = StringHelper.FormatBytesToAppropriateUnit(totalSize);

                #endregion

                // The PageFile and Location keys are both filled from Caption. TotalSize and
                // SizePageFiles both come from the same converted total.
                properties["PageFile"] = StringHelper.GetValue(item["Caption"]);
                properties["Location"] = StringHelper.GetValue(item["Caption"]);
                properties["SizePageFiles"] = StringHelper.FormatBytesToAppropriateUnit(totalSize);

                break; // Just get the first instance of this WMI class
            }

            return properties;
        }
    }
}
