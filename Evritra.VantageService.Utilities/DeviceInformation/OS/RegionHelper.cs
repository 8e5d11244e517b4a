using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    internal static class RegionHelper
    {
        public enum SYSGEOTYPE
        {
            GEO_NATION = 0x0001, // Integer     Nation / Province Code (2 letter code, for example "EG")
            GEO_LATITUDE = 0x0002, // Floating Point Latitude. Positive for North; Negative For South; Range: -90.0 to 90.0. 
            GEO_LONGITUDE = 0x0003, // Floating Point Longitude. Positive for East; Negative For West; Range: -180.0 to 180.0
            GEO_ISO2 = 0x0004, // ISO-3166 2 letter country/region code, corresponds to GEOID. For example "EG"
            GEO_ISO3 = 0x0005, // ISO-3166 3 letter country/region code, For example "EGY"
            GEO_RFC1766 = 0x0006, // RFC-1315 International standard codes for identification of languages. Language-Culture eg: "en-US"
            GEO_LCID = 0x0007, // LCID language code. coresponds to RFC1766 Language eg:1033(0x0409) for English-US
            GEO_FRIENDLYNAME = 0x0008, // Friendly name in the locale language of the country/province
            GEO_OFFICIALNAME = 0x0009, // Official name of the country/region. ie. United States of America
            GEO_TIMEZONES = 0x000A, // Timezones that the country/region spans
            GEO_OFFICIALLANGUAGES = 0x000B // Official languages of the country/region
        }

        private enum GeoClass
        {
            /// <summary>
            /// These values are the GEOCLASS codes passed to GetUserGeoID.
            /// </summary>
            Nation = 16,
            Region = 14
        }

        [DllImport("kernel32.dll")]
        private static extern uint GetUserDefaultLCID();

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern int GetUserGeoID(GeoClass geoClass);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetGeoInfo(int geoid, SYSGEOTYPE geoType, StringBuilder lpGeoData, int cchData, ushort langid);

        /// <summary>
        /// Return the location for current system.
        /// </summary>
        /// <returns>Go to https://msdn.microsoft.com/en-us/library/windows/desktop/dd374073(v=vs.85).aspx for detail.</returns>
        public static string GetMachineCurrentLocation()
        {
            // Reads the user's nation geo id, not the region one.
            var regionID = GetUserGeoID(GeoClass.Nation);
            uint lcidID = GetUserDefaultLCID();

            var sbResult = new StringBuilder(100);
            // Returns 0 on failure, and the exception lets the caller fall back. The LCID is cut
            // to its low 16 bits, the language id the call expects.
            if (GetGeoInfo(regionID, SYSGEOTYPE.GEO_ISO2, sbResult, sbResult.Capacity, (ushort) lcidID) == 0)
                throw new InvalidOperationException("GetGeoInfo failed for geo id " + regionID);
            // Lower case two-letter code, for example "us".
            return sbResult.ToString().ToLowerInvariant();
        }
    }
}
