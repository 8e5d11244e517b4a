/*
 * Identifies the interactive user from a service context and reads per-user and display settings
 * through native Windows APIs and WMI. GetActiveSessionId walks the Terminal Services session list
 * for the first active session and falls back to the console session. GetCurrentUserSIDAsService
 * turns that session's domain and user name into a SID and caches it per session.
 * GetCurrentUserLanguageAsService then uses the SID to read the user's hive under HKEY_USERS.
 * Other members return localized group and account names from WMI, the screen DPI snapped to a
 * standard step, and the user's geo ID; UserSettingsInfo carries such values out as JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;

namespace Evritra.Vantage.Snapshot.Core.Security
{
    public static class UserHelper
    {
        /// <summary>
        /// Marshalled as an int, so the member order must stay identical to the native enumeration;
        /// GetActiveSessionId compares against WTSActive.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,              // User logged on to WinStation
            WTSConnected,           // WinStation connected to client
            WTSConnectQuery,        // In the process of connecting to client
            WTSShadow,              // Shadowing another WinStation
            WTSDisconnected,        // WinStation logged on without client
            WTSIdle,                // Waiting for client to connect
            WTSListen,              // WinStation is listening for connection
            WTSReset,               // WinStation is being reset
            WTSDown,                // WinStation is down due to error
            WTSInit                 // WinStation in initialization
        }

        /// <summary>
        /// Mirrors one native session entry. Its marshalled size is the stride used to walk the
        /// array from WTSEnumerateSessions, so fields must not be added or reordered.
        /// </summary>
        private struct WTS_SESSION_INFO
        {
            public int SessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public string PWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// The explicit values are passed straight to WTSQuerySessionInformation and must keep the
        /// native numbering.
        /// </summary>
        public enum WtsInfoClass
        {
            WTSInitialProgram = 0,
            WTSApplicationName = 1,
            WTSWorkingDirectory = 2,
            WTSOEMId = 3,
            WTSSessionId = 4,
            WTSUserName = 5,
            WTSWinStationName = 6,
            WTSDomainName = 7,
            WTSConnectState = 8,
            WTSClientBuildNumber = 9,
            WTSClientName = 10,
            WTSClientDirectory = 11,
            WTSClientProductId = 12,
            WTSClientHardwareId = 13,
            WTSClientAddress = 14,
            WTSClientDisplay = 15,
            WTSClientProtocolType = 16,
            WTSIdleTime = 17,
            WTSLogonTime = 18,
            WTSIncomingBytes = 19,
            WTSOutgoingBytes = 20,
            WTSIncomingFrames = 21,
            WTSOutgoingFrames = 22,
            WTSClientInfo = 23,
            WTSSessionInfo = 24,
            WTSSessionInfoEx = 25,
            WTSConfigInfo = 26,
            WTSValidationInfo = 27,
            WTSSessionAddressV4 = 28,
            WTSIsRemoteSession = 29
        }

        /// <summary>
        /// Passed as the server handle to WTSEnumerateSessions, where 0 becomes IntPtr.Zero for the
        /// local server. It is public and mutable, so changing it redirects session enumeration for
        /// every caller.
        /// </summary>
        public static int CurrentServerHandle = 0;
        private const string _languageRegPath = @"Control Panel\Desktop";
        private const string _appDataRegPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        private const string _usersGroupSid = "S-1-5-32-545";
        private const string _administratorsGroupSid = "S-1-5-32-544";
        private const string _systemAccountSid = "S-1-5-18";
        private const string _preferredUILanguagesRegValueName = "PreferredUILanguages";
        private const string _usersGroupDefaultName = "Users";
        private const string _systemAccountDefaultName = "SYSTEM";
        /// <summary>
        /// The cached SID and the session ID it was resolved for; together they let repeated calls
        /// skip the name lookup until the active session changes.
        /// </summary>
        private static string _cacheCurrentUser = string.Empty;
        private static int _cacheSessionId = -1;

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pointer);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetUserGeoID(GeoClass geoClass);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("wtsapi32.dll")]
        static extern int WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version, out IntPtr ppSessionInfo, out int pCount);

        /// <summary>
        /// Takes the first entry of the multi-string PreferredUILanguages value. Returns an empty
        /// string when no SID is found, the user's key is not present under HKEY_USERS, or the
        /// value is missing.
        /// </summary>
        public static string GetCurrentUserLanguageAsService()
        {
            string currentUser = GetCurrentUserSIDAsService();
            string currentUserLanguage = string.Empty;

            if (!string.IsNullOrEmpty(currentUser))
            {
                using (RegistryKey key = Microsoft.Win32.Registry.Users.OpenSubKey(currentUser + "\\" + _languageRegPath))
                {
                    if (key != null)
                    {
                        object values = key.GetValue(_preferredUILanguagesRegValueName);

                        if (values != null)
                        {
                            foreach (string language in values as string[])
                            {
                                currentUserLanguage = language;
                                break;
                            }
                        }
                    }
                }
            }

            return currentUserLanguage;
        }

        public static string GetCurrentUserSIDAsService()
        {
            // The active session ID is recomputed on every call, even on a cache hit, so that a
            // session switch is noticed; an empty cached SID also forces a new lookup.
            if (string.IsNullOrEmpty(_cacheCurrentUser) || _cacheSessionId != GetActiveSessionId())
            {
                int sessionId;
                string sAMAccountName = string.Empty;
                string sidStr = string.Empty;

                try
                {
                    sessionId = GetActiveSessionId();
                    // Each buffer the API fills is released with WTSFreeMemory as soon as it has
                    // been copied into a managed string.
                    if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out var buffer, out var strLength))
                    {
                        sAMAccountName = Marshal.PtrToStringAnsi(buffer);
                        WTSFreeMemory(buffer);
                        if (strLength > 1 && WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out buffer, out strLength))
                        {
                            if (strLength > 1)
                            {
                                sAMAccountName = string.Format("{0}\\{1}", Marshal.PtrToStringAnsi(buffer), sAMAccountName);
                            }
                            WTSFreeMemory(buffer);
                        }
                    }

                    if (!string.IsNullOrEmpty(sAMAccountName))
                    {
                        // Translate resolves the account to its SID and throws if the name cannot
                        // be mapped; the catch below then stores an empty SID, which forces a new
                        // lookup on the next call.
                        SecurityIdentifier userSID = (SecurityIdentifier)new NTAccount(sAMAccountName).Translate(typeof(SecurityIdentifier));
                        sidStr = userSID.ToString();
                    }

                    // Reached only when no exception occurred, so after a failure the cached
                    // session ID still holds the earlier value.
                    _cacheSessionId = sessionId;
                }
                catch
                {
                    sidStr = string.Empty;
                }

                _cacheCurrentUser = sidStr;
            }

            return _cacheCurrentUser;
        }

        public static int GetActiveSessionId()
        {
            int returnSessionId = -1;
            // Distance between consecutive entries in the native array, equal to the marshalled
            // size of WTS_SESSION_INFO.
            int dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
            // A non-zero return means the enumeration succeeded and ppSessionInfo must later be
            // freed.
            if (WTSEnumerateSessions((IntPtr)CurrentServerHandle, 0, 1, out IntPtr ppSessionInfo, out int count) != 0)
            {
                var rawData = ppSessionInfo;
                for (int i = 0; i < count; i++)
                {
                    var sessionInfo = (WTS_SESSION_INFO)Marshal.PtrToStructure(rawData, typeof(WTS_SESSION_INFO));
                    // The pointer advances before the state check so each pass reads the next
                    // entry; the first active session wins and later ones are ignored.
                    rawData += dataSize;
                    if (sessionInfo.State == WTS_CONNECTSTATE_CLASS.WTSActive)
                    {
                        returnSessionId = sessionInfo.SessionID;
                        break;
                    }
                }
                // The array is freed once through its original pointer, not the advanced copy.
                WTSFreeMemory(ppSessionInfo);
            }

            if (returnSessionId == -1)
            {
                // Used when enumeration fails or no session is active. The uint console ID is cast
                // to int, so 0xFFFFFFFF comes back as -1.
                returnSessionId = (int)GetCurrentUserSessionID();
            }

            return returnSessionId;
        }

        /// <summary>
        /// Looks up the local group with the SID in _usersGroupSid, so the name comes back in the
        /// system's language. The default name is used only when WMI throws; a query with no rows
        /// returns an empty string.
        /// </summary>
        public static string GetUsersGroupName()
        {
            string userGroupName = string.Empty;
            try
            {
                IWmi wmi = WmiProvider.CreateWmiInstance("Win32_Group", WmiScope.Default);
                // The SID is a constant, so concatenating it into the WQL filter needs no
                // escaping; only the first row is read.
                foreach (Dictionary<string, object> wmiResult in wmi.Query(new string[] { "Name" }, "LocalAccount = True AND SID = '" + _usersGroupSid + "'"))
                {
                    userGroupName = StringHelper.GetValue(wmiResult["Name"]);
                    break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                userGroupName = _usersGroupDefaultName;
            }

            return userGroupName;
        }

        /// <summary>
        /// Follows the same pattern as GetUsersGroupName for the account whose SID is
        /// _systemAccountSid: the default name on an exception, an empty string on no match.
        /// </summary>
        public static string GetSystemAccountName()
        {
            string systemAccountName = string.Empty;
            try
            {
                IWmi wmi = WmiProvider.CreateWmiInstance("Win32_Account", WmiScope.Default);
                foreach (Dictionary<string, object> wmiResult in wmi.Query(new string[] { "Name" }, "SID = '" + _systemAccountSid + "'"))
                {
                    systemAccountName = StringHelper.GetValue(wmiResult["Name"]);
                    break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                systemAccountName = _systemAccountDefaultName;
            }

            return systemAccountName;
        }

        public static uint GetCurrentUserSessionID()
        {
            return WTSGetActiveConsoleSessionId();
        }

        public static float GetDPI()
        {
            // DPI values: smaller is 96, medium is 120, large is 144 and extra large is 192;
            var dpiList = new List<int> { 96, 120, 144, 192 };
            // Device context for the whole screen, released right after both axes have been read.
            var screen = GetDC(IntPtr.Zero);
            int widthDpi = GetDeviceCaps(screen, (int)DeviceCap.LOGPIXELSX);    //LOGPIXELSX, get the horizontal DPI value;
            int heightDpi = GetDeviceCaps(screen, (int)DeviceCap.LOGPIXELSY);   //LOGPIXELSY, get the vertical DPI value;
            ReleaseDC(IntPtr.Zero, screen);
            // The larger axis is snapped to the nearest list entry; for example, 110 gives
            // distances 14, 10, 34 and 82 and returns 120.
            return GetClosestValue(
                    widthDpi > heightDpi ? widthDpi : heightDpi,
                    dpiList);
        }

        public static int GetUserGeo()
        {
            return GetUserGeoID(GeoClass.Nation);
        }

        /// <summary>
        /// Keeps the first entry with a strictly smaller distance, so ties go to the earlier entry:
        /// 108 is 12 away from both 96 and 120 and yields 96. A null or empty list returns value
        /// unchanged, and -1 marks that no distance has been recorded yet.
        /// </summary>
        private static int GetClosestValue(int value, IEnumerable<int> valueList)
        {
            int result = value;

            if (valueList != null)
            {
                int closestValue = -1;
                foreach (int valueInList in valueList)
                {
                    if ((closestValue == -1) || (Math.Abs(valueInList - value) < closestValue))
                    {
                        closestValue = Math.Abs(valueInList - value);
                        result = valueInList;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the geo ID to a LocationEnum member only when one with that numeric value is
        /// defined, otherwise Unknown; parsing the number's text gives the same member a cast
        /// would.
        /// </summary>
        private static LocationEnum GetMachineCurrentLocation()
        {
            var countryGeoId = GetUserGeo();
            if (Enum.IsDefined(typeof(LocationEnum), countryGeoId))
            {
                return (LocationEnum)Enum.Parse(typeof(LocationEnum), countryGeoId.ToString());
            }
            else
            {
                return LocationEnum.Unknown;
            }
        }
    }

    /// <summary>
    /// Carries per-user display and session settings for ToJsonString to serialize.
    /// </summary>
    public class UserSettingsInfo
    {
        public float DPI { get; set; }
        public bool HighContrast { get; set; }
        public string Location { get; set; }
        public uint UserSession { get; set; }
        public bool IsActiveSession { get; set; }

        /// <summary>
        /// Builds a JObject with fixed property names; JToken.ToString produces indented JSON.
        /// </summary>
        public string ToJsonString()
        {
            var jsonResult = new Newtonsoft.Json.Linq.JObject();
            jsonResult.Add("DPI", this.DPI);
            jsonResult.Add("HighContrast", this.HighContrast);
            jsonResult.Add("Location", this.Location);
            jsonResult.Add("UserSession", this.UserSession);
            jsonResult.Add("IsActiveSession", this.IsActiveSession);
            return jsonResult.ToString();
        }
    }
}
