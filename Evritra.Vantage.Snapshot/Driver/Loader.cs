/*
 * Looks up signed-driver rows for one device by querying the WMI class Win32_PnPSignedDriver for
 * DriverVersion and Manufacturer. It escapes the device ID first so that it can sit inside a
 * single-quoted WQL string literal.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evritra.Vantage.Snapshot.Driver
{
    internal static class Loader
    {
        public static List<Dictionary<string, object>> GetInfoById(string id)
        {
            // Doubles a lone backslash that is not next to another backslash; for example,
            // IDE\CDROM becomes IDE\\CDROM. Pairs that are already doubled are left as they are.
            string deviceId = Regex.Replace(id, @"(^|[^\\])\\([^\\]|$)", "$1\\\\$2");
            // Escapes single quotes so that they do not end the quoted WQL literal.
            deviceId = deviceId.Replace("'", "\\'");
            IWmi wmi = WmiProvider.CreateWmiInstance("Win32_PnPSignedDriver", WmiScope.CIMV2);

            var queryProperties = new string[] { "DriverVersion", "Manufacturer" };

            try
            {
                return wmi.Query(queryProperties, "DeviceId = '" + deviceId + "'");
            }
            catch (System.Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                // A failed query is logged and returns null instead of throwing. Callers must
                // check for null before they iterate.
                return null;
            }
        }
    }
}
