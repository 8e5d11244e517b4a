/*
 * Queries the Win32_Printer WMI class for printers whose caption is not 'Fax' and turns each row
 * into a string dictionary keyed with the names the printer Loader reads. Get first builds the raw
 * rows and then rewrites them in place with UpdatePrinterInfo, so the "Path" key exists only after
 * both steps have run.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System.Collections.Generic;
using System.IO;
using Wmi = Evritra.Vantage.Snapshot.Core.Windows.WmiProvider;

namespace Evritra.Vantage.Snapshot.Printers
{
    internal class Printers : IPrinters
    {
        public List<Dictionary<string, string>> Get()
        {
            var values = LoadPrintersFromWmi();
            UpdatePrinterInfo(values);
            return values;
        }

        private List<Dictionary<string, string>> LoadPrintersFromWmi()
        {
            var values = new List<Dictionary<string, string>>();
            var wmiPrinter = Wmi.CreateWmiInstance("Win32_Printer");

            // "Local" is fetched only so that UpdatePrinterInfo can choose the path; the filter
            // drops only rows whose Caption equals 'Fax' exactly.
            var printers = wmiPrinter.Query(new string[] { "Caption", "DriverName", "DeviceId", "Default", "Local" }, "Caption <> 'Fax'");

            foreach (var printer in printers)
            {
                var value = new Dictionary<string, string>
                {
                    ["Name"] = StringHelper.GetValue(printer["Caption"]),
                    ["Model"] = StringHelper.GetValue(printer["DriverName"]),
                    ["DeviceId"] = StringHelper.GetValue(printer["DeviceId"]),
                    ["IsDefault"] = StringHelper.GetValue(printer["Default"]),
                    ["IsLocal"] = StringHelper.GetValue(printer["Local"]),
                };
                values.Add(value);
            }

            return values;
        }

        private void UpdatePrinterInfo(List<Dictionary<string, string>> values)
        {
            foreach (var value in values)
            {
                // Local printers get the fixed path "Local". Any other printer uses its DeviceId
                // as the path, and its name is cut to the last path segment, so a caption of
                // \\host\Office becomes Office.
                if (StringHelper.Equals(value["IsLocal"], "True"))
                {
                    value["Path"] = "Local";
                }
                else
                {
                    value["Path"] = value["DeviceId"];
                    value["Name"] = Path.GetFileName(value["Name"]);
                }
            }
        }
    }
}
