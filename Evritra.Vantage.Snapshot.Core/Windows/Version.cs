/*
 * Detects the Windows release by reading the Version property of Win32_OperatingSystem through
 * Wmi, then caches the result in a static field. The major and minor parts of the dotted version
 * string pick a WinVersion, and anything not recognised stays UNKNOWN.
 */
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Core.Windows
{
    public class Version
    {
        public enum WinVersion
        {
            UNKNOWN = 0,
            WIN_7,
            WIN_8,
            WIN_8dot1,
            WIN_10,
        }

        private const string _win7Or8MajorVersion = "6";
        private const string _win7MinorVersion = "1";
        private const string _win8MinorVersion = "2";
        private const string _win8Dot1MinorVersion = "3";

        private const string _win10MajorVersion = "10";

        private const string _wmiTable = "Win32_OperatingSystem";
        private const string _wmiVersion = "Version";

        private const char _dot = '.';

        /// <summary>
        /// UNKNOWN doubles as the not-yet-read marker, so when detection yields UNKNOWN, every
        /// access to OSVersion queries WMI again.
        /// </summary>
        private static WinVersion _version;

        public static WinVersion OSVersion
        {
            get
            {
                if (_version == WinVersion.UNKNOWN)
                {
                    _version = GetVersion();
                }

                return _version;
            }
        }

        /// <summary>
        /// Traced: "10.0.19045" has major "10" and gives WIN_10; "6.3.9600" gives WIN_8dot1 and
        /// "6.1.7601" gives WIN_7. "6.0.6002" and any major of 5 give UNKNOWN. An empty result,
        /// which Wmi also returns after a logged failure, gives UNKNOWN too.
        /// </summary>
        private static WinVersion GetVersion()
        {
            WinVersion version = WinVersion.UNKNOWN;

            Wmi wmi = new Wmi(_wmiTable);

            // Queried once without retry, in the default root\CIMV2 scope.
            List<Dictionary<string, Object>> wmiResult = wmi.Query(new string[] { _wmiVersion });
            if (wmiResult.Count > 0)
            {
                object versionStr = wmiResult[0][_wmiVersion];
                if (versionStr != null)
                {
                    string[] versionTokens = versionStr.ToString().Split(_dot);
                    string majorVersion = versionTokens[0];
                    switch (majorVersion)
                    {
                        case _win10MajorVersion:
                            version = WinVersion.WIN_10;
                            break;
                        case _win7Or8MajorVersion:
                            switch (versionTokens[1])
                            {
                                case _win7MinorVersion:
                                    version = WinVersion.WIN_7;
                                    break;
                                case _win8MinorVersion:
                                    version = WinVersion.WIN_8;
                                    break;
                                case _win8Dot1MinorVersion:
                                    version = WinVersion.WIN_8dot1;
                                    break;
                            }
                            break;
                    }
                }
            }

            LogUtil.Logger.Info($"Windows version = {version.ToString()}");
            return version;
        }
    }
}
