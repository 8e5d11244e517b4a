/*
 * Converts the displays from Win32DisplayInformation.LoadDisplays into a list of string
 * dictionaries, one per display. It does this by reading every public property of each
 * DisplayInformation through reflection. The dictionary keys are the property names, and the
 * display Loader reads its fields from them.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.SystemInfo.Display;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.DisplayDevices
{
    internal class Display : IDisplay
    {
        public List<Dictionary<string, string>> GetDisplays()
        {
            Dictionary<string, DisplayInformation> displays = Win32DisplayInformation.LoadDisplays();
            return ToDictionary(displays);
        }

        private List<Dictionary<string, string>> ToDictionary(Dictionary<string, DisplayInformation> objDictionary)
        {
            var res = new List<Dictionary<string, string>>();

            foreach (KeyValuePair<string, DisplayInformation> kvp in objDictionary)
            {
                DisplayInformation display = kvp.Value;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // GetType() returns the runtime type, so properties of a derived type are copied
                // as well. A null value is stored as an empty string.
                foreach (var prop in display.GetType().GetProperties())
                {
                    object val = prop.GetValue(display);
                    dic.Add(prop.Name, val != null ? val.ToString() : string.Empty);
                }
                // The default comparer is case-sensitive, so this ID key sits beside the Id key
                // already added by reflection. The Loader matches on ID.
                dic.Add(Loader.DisplayID, display.Id);
                dic.Add("DIV", "DIV");
                res.Add(dic);
            }

            return res;
        }
    }
}
