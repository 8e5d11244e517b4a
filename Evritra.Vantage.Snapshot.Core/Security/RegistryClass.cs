/*
 * Wraps the Windows registry in static calls that open keys read-only under HKEY_LOCAL_MACHINE or
 * HKEY_CLASSES_ROOT, delete a machine subtree, and write a string value. Errors from deleting or
 * writing become false results.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;

namespace Evritra.Vantage.Snapshot.Core.Security
{
    public class RegistryClass
    {
        /// <summary>
        /// Returns null when the key does not exist; the caller owns the returned key and should
        /// dispose it.
        /// </summary>
        public static RegistryKey GetRegistry(string strKey)
        {
            return Registry.LocalMachine.OpenSubKey(strKey, false);
        }

        public static RegistryKey GetRegistryRoot(string strKey)
        {
            return Registry.ClassesRoot.OpenSubKey(strKey, false);
        }

        /// <summary>
        /// Deletes the key with all its subkeys; a missing key or denied access is logged and
        /// returns false.
        /// </summary>
        public static bool RemoveRegKey(string strKey)
        {
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(strKey);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(@"Exception: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens the key writable but never creates it, so a missing key returns false. The value
        /// is stored as REG_SZ, and exceptions return false without logging.
        /// </summary>
        public static bool CreateRegProperty(string strKey, string strProperty, string strPropertyValue)
        {
            try
            {
                bool keyOpened;

                using (RegistryKey rkDestination = Registry.LocalMachine.OpenSubKey(strKey, true))
                {
                    keyOpened = rkDestination != null;
                    if (keyOpened)
                    {
                        rkDestination.SetValue(strProperty, strPropertyValue, RegistryValueKind.String);
                    }
                }
                return keyOpened;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
    }
}
