/*
 * Opens the current user's registry hive as a subkey of HKEY_USERS, named by the string
 * UserHelper.GetCurrentUserSIDAsService returns, either at its root or at a relative path. It also
 * writes one flag through the Registry key builder. When that string is null or empty, each opener
 * logs a warning and returns null. The caller owns any key returned and must dispose it.
 */
using Microsoft.Win32;
using Evritra.VantageService.Utilities;
using static Evritra.Vantage.Snapshot.Core.Windows.Registry;
using Evritra.Vantage.Snapshot.Core.Security;

namespace Evritra.Vantage.Snapshot.Core
{
    public static class RegistryUtil
    {
        /// <summary>
        /// Opened writable, and each get opens a new key, so every read of this property needs its
        /// own disposal.
        /// </summary>
        public static RegistryKey CurrentUserFromAllUsers
        {
            get
            {
                RegistryKey currentUser = null;
                string currUserRegKey = UserHelper.GetCurrentUserSIDAsService();
                if (!string.IsNullOrEmpty(currUserRegKey))
                {
                    currentUser = Microsoft.Win32.Registry.Users.OpenSubKey(currUserRegKey, true);
                }
                else
                {
                    LogUtil.Logger.Warn("Couldn't find user's CurrentUser registry key for user SID: " + currUserRegKey);
                }

                return currentUser;
            }
        }

        /// <summary>
        /// Use this if you want to open a sub key in HKey_Current_User (e.g. "\Software\Evritra\...").
        /// </summary>
        /// <param name="regPath">RegPath should not contain root key</param>
        public static RegistryKey GetKeyInCurrentUser(string regPath)
        {
            return GetKeyInCurrentUser(regPath, false);
        }

        /// <summary>
        /// regPath is appended after a backslash, so "Software\Evritra" opens
        /// HKEY_USERS\&lt;sid&gt;\Software\Evritra; OpenSubKey gives null when that path doesn't
        /// exist.
        /// </summary>
        public static RegistryKey GetKeyInCurrentUser(string regPath, bool writable)
        {
            RegistryKey currentUser = null;
            string currUserRegKey = UserHelper.GetCurrentUserSIDAsService();
            if (!string.IsNullOrEmpty(currUserRegKey))
            {
                currentUser = Microsoft.Win32.Registry.Users.OpenSubKey(currUserRegKey + "\\" + regPath, writable);
            }
            else
            {
                LogUtil.Logger.Warn("Couldn't find user's CurrentUser registry key for user SID: " + currUserRegKey);
            }

            return currentUser;
        }

        public static void ClearBlackoutPeriod()
        {
            try
            {
                Options schemaOptions = Options.OpenOrCreate;
                // SOFTWARE keeps default options, so it must already exist; Evritra and Evritra
                // Vantage are created if missing, then EvritraVantageLaunched is written as true,
                // and any failure is only logged.
                GenericKey<Key>.CurrentUser.Software.Evritra.SetOptions(schemaOptions).EvritraVantage.SetOptions(schemaOptions).EvritraVantageLaunched = true;
            }
            catch (System.Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);
            }
        }
    }
}
