/*
 * Reads, writes, deletes and searches Windows registry values through full string paths such as
 * "HKEY_CURRENT_USER\SOFTWARE\Evritra\", with a fluent key builder on top. GetRegistryKey turns
 * such a path into an opened RegistryKey, and the static read, write, delete and search methods
 * all open keys through it. GenericKey<T> nodes form a parent-linked chain built by chaining
 * properties. Its value properties first walk that chain with PerformPathChecks, opening or
 * creating each segment, then call the static GetValue or SetValue with the path from GetPath.
 * GetValue rethrows failures after logging, while SetValue, DeleteValue and DeleteSubKey log them
 * and return.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.Win32;
using Evritra.Vantage.Snapshot.Core.Security;
using Evritra.VantageService.Utilities;

namespace Evritra.Vantage.Snapshot.Core.Windows
{
    public class Registry
    {
        /// <summary>
        /// Root names accepted as the first path segment by GetRegistryKey; only the local machine
        /// and current user roots also accept the short HKLM and HKCU forms.
        /// </summary>
        public const string HkeyLocalMachine = @"HKEY_LOCAL_MACHINE";
        public const string Hklm = @"HKLM";
        public const string HkeyCurrentUser = @"HKEY_CURRENT_USER";
        public const string Hkcu = @"HKCU";
        public const string HkeyClassesRoot = @"HKEY_CLASSES_ROOT";
        public const string HkeyUsers = @"HKEY_USERS";
        public const string HkeyCurrentConfig = @"HKEY_CURRENT_CONFIG";

        /// <summary>
        /// Subkey names the GenericKey navigation properties use as path segments.
        /// </summary>
        public const string SubkeySoftware = @"SOFTWARE";
        public const string SubkeyEvritra = @"Evritra";
        public const string SubkeyEvritraVantage = @"Evritra Vantage";

        public const string RegValueShowtrayicon = @"ShowTrayIcon";

        public const string RegValueDebugMode = @"DebugMode";        

        public const string SubKeyMicrosoft = @"Microsoft";
        public const string SubKeyWindows = @"Windows";
        public const string SubKeyCurrentVersion = @"CurrentVersion";
        public const string SubKeyAppPaths = @"App Paths";

        /// <summary>
        /// RegKeyOobe is a subkey name used by the OOBE property; the other names here are value
        /// names read and written by the typed value properties.
        /// </summary>
        public const string RegKeyOobe = @"OOBE";
        public const string RegValueBootCounter = @"BootCounter";
        public const string RegValueBlackout = @"Blackout";
        public const string RegValueEvritraVantageLaunched = @"EvritraVantageLaunched";

        public const string RegValuePath = @"Path";

        public const string RegValueFirstScanClickdataSent = @"FirstHWSCanClickDataSent";
        public const string RegValueWarrantyMachinePath = @"WarrantyMachinePath";
        public const string RegValueWarrantyWed = @"WarrantyWed";
        public const string RegValueWarrantyWedLastServerAccessDate = @"WarrantyWedLastServerAccessDate";
        public const string RegValueWarrantySdfDesc = @"WarrantySdfDesc";
        public const string RegValueHardwareCheckLastScanResult = @"HardwareCheckLastResult";
        public const string RegValueHardwareCheckLastScan = @"HardwareCheckLastScan";

        /// <summary>
        /// Joins path segments. GetRegistryKey splits the root from the rest at its first
        /// occurrence, and GetPath appends it after every segment, including the last.
        /// </summary>
        private const string Separator = @"\";

        /// <summary>
        /// Name is one path segment. Options tells PerformPathChecks whether this segment may be
        /// created when missing, and it stays zero unless SetOptions is called.
        /// </summary>
        public class BaseKey
        {
            public string Name { get; set; }
            public Options Options { get; set; }

            public BaseKey()
            {
            }
        }

        /// <summary>
        /// Closed form of the builder, used as GenericKey&lt;Key&gt;.CurrentUser.Software and so
        /// on; its public parameterless constructor lets NewSubKey create nodes through Activator.
        /// </summary>
        public class Key : GenericKey<Key>
        {
            public Key()
            {
            }
        }

        /// <summary>
        /// Each navigation property returns a new node whose Parent is the current one, so
        /// CurrentUser.Software.Evritra is a list running from the leaf up to a root whose Parent
        /// is null. Nodes don't touch the registry until a value is read, written or checked.
        /// </summary>
        public class GenericKey<T> : BaseKey where T : BaseKey
        {
            /// <summary>
            /// Root nodes: each get builds a fresh node with a null parent, so options set on one
            /// root never carry over to the next get.
            /// </summary>
            public static T ClassesRoot
            {
                get { return new GenericKey<T>().NewSubKey(Registry.HkeyClassesRoot, default(T)); }
            }

            public static T CurrentUser
            {
                get { return new GenericKey<T>().NewSubKey(Registry.HkeyCurrentUser, default(T)); }
            }

            public static T LocalMachine
            {
                get { return new GenericKey<T>().NewSubKey(Registry.HkeyLocalMachine, default(T)); }
            }

            public static T Users
            {
                get { return new GenericKey<T>().NewSubKey(Registry.HkeyUsers, default(T)); }
            }

            public static T CurrentConfig
            {
                get { return new GenericKey<T>().NewSubKey(Registry.HkeyCurrentConfig, default(T)); }
            }

            /// <summary>
            /// Null only on a root; GetPath and PerformPathChecks stop walking when they reach it.
            /// </summary>
            public T Parent { get; set; }

            /// <summary>
            /// this as T is the current node; it is not null for nodes made by NewSubKey, since
            /// they are created as T.
            /// </summary>
            public T Software
            {
                get { return NewSubKey(Registry.SubkeySoftware, this as T); }
            }

            public T Evritra
            {
                get { return NewSubKey(Registry.SubkeyEvritra, this as T); }
            }

            public T EvritraVantage
            {
                get { return NewSubKey(Registry.SubkeyEvritraVantage, this as T); }
            }

            public T OOBE
            {
                get { return NewSubKey(Registry.RegKeyOobe, this as T); }
            }

            public T Microsoft
            {
                get { return NewSubKey(Registry.SubKeyMicrosoft, this as T); }
            }

            public T Windows
            {
                get { return NewSubKey(Registry.SubKeyWindows, this as T); }
            }

            public T CurrentVersion
            {
                get { return NewSubKey(Registry.SubKeyCurrentVersion, this as T); }
            }

            public T AppPaths
            {
                get { return NewSubKey(Registry.SubKeyAppPaths, this as T); }
            }

            /// <summary>
            /// Every get or set of a value accessor runs PerformPathChecks first, so a missing
            /// segment without OpenOrCreate throws InvalidOperationException, and each access
            /// reopens every segment. A get also throws when the value is absent, while failures
            /// during a set are only logged.
            /// </summary>
            public bool EvritraVantageLaunched
            {
                get { return GetValue<bool>(Registry.RegValueEvritraVantageLaunched); }
                set { SetValue(Registry.RegValueEvritraVantageLaunched, value); }
            }

            public int DebugMode
            {
                get { return GetValue<int>(Registry.RegValueDebugMode); }
                set { SetValue(Registry.RegValueDebugMode, value); }
            }

            public int BootCounter
            {
                get { return GetValue<int>(Registry.RegValueBootCounter); }
                set { SetValue(Registry.RegValueBootCounter, value); }
            }

            public bool ShowTrayIcon
            {
                get { return GetValue<bool>(Registry.RegValueShowtrayicon); }
                set { SetValue(Registry.RegValueShowtrayicon, value); }
            }

            public bool Blackout
            {
                get { return GetValue<bool>(Registry.RegValueBlackout); }
                set { SetValue(Registry.RegValueBlackout, value); }
            }

            /// <summary>
            /// Returned as read when stored as a string; a DWord of 5 read here would come back as
            /// "5" through Convert.ChangeType.
            /// </summary>
            public String Path
            {
                get { return GetValue<String>(Registry.RegValuePath); }
                set { SetValue(Registry.RegValuePath, value); }
            }

            public string WarrantyMachinePath
            {
                get
                {
                    return GetValue<String>(Registry.RegValueWarrantyMachinePath);
                }

                set
                {
                    SetValue(Registry.RegValueWarrantyMachinePath, value);
                }
            }

            public string WarrantyWed
            {
                get
                {
                    return GetValue<String>(Registry.RegValueWarrantyWed);
                }

                set
                {
                    SetValue(Registry.RegValueWarrantyWed, value);
                }
            }

            public string WarrantyWedLastServerAccessDate
            {
                get
                {
                    return GetValue<String>(Registry.RegValueWarrantyWedLastServerAccessDate);
                }

                set
                {
                    SetValue(Registry.RegValueWarrantyWedLastServerAccessDate, value);
                }
            }

            public string WarrantySdfDesc
            {
                get
                {
                    return GetValue<String>(Registry.RegValueWarrantySdfDesc);
                }

                set
                {
                    SetValue(Registry.RegValueWarrantySdfDesc, value);
                }
            }

            public string HardwareCheckLastResult
            {
                get
                {
                    return GetValue<String>(Registry.RegValueHardwareCheckLastScanResult);
                }

                set
                {
                    SetValue(Registry.RegValueHardwareCheckLastScanResult, value);
                }
            }

            public string HardwareCheckLastScan
            {
                get
                {
                    return GetValue<string>(Registry.RegValueHardwareCheckLastScan);
                }

                set
                {
                    SetValue(Registry.RegValueHardwareCheckLastScan, value);
                }
            }

            public bool FirstHWSCanClickDataSent
            {
                get { return GetValue<bool>(Registry.RegValueFirstScanClickdataSent); }
                set { SetValue(Registry.RegValueFirstScanClickdataSent, value); }
            }

            /// <summary>
            /// Changes this node in place and returns it, so the call can sit mid-chain:
            /// CurrentUser.Software.Evritra.SetOptions(OpenOrCreate) marks only the Evritra node.
            /// </summary>
            public T SetOptions(Options options)
            {
                this.Options = options;
                return this as T;
            }

            /// <summary>
            /// The casts through object are needed because the constraint only guarantees BaseKey;
            /// they succeed when T derives from GenericKey&lt;T&gt;, as Key does.
            /// </summary>
            public T NewSubKey(string name, T parent)
            {
                T root = Activator.CreateInstance<T>();
                root.Name = name;
                ((GenericKey<T>)(object)root).Parent = parent;
                return root;
            }

            /// <summary>
            /// Builds the path from the leaf up, inserting each name plus a backslash at the front:
            /// CurrentUser.Software.Evritra gives "Evritra\", then "SOFTWARE\Evritra\", then
            /// "HKEY_CURRENT_USER\SOFTWARE\Evritra\".
            /// </summary>
            public string GetPath()
            {
                string path = string.Empty;
                T parent = this as T;
                while (parent != null)
                {
                    path = path.Insert(0, string.Format("{0}{1}", parent.Name, Registry.Separator));
                    parent = ((GenericKey<T>)(object)parent).Parent;
                }

                return path;
            }

            /// <summary>
            /// Checks or creates the path before reading; failures from either step reach the
            /// caller.
            /// </summary>
            public TValue GetValue<TValue>(string valueName)
            {
                PerformPathChecks();

                return Registry.GetValue<TValue>(GetPath(), valueName);
            }

            /// <summary>
            /// Static shortcut that skips PerformPathChecks and reads a full string path directly.
            /// </summary>
            public static TValue GetValue<TValue>(string path, string valueName) => Registry.GetValue<TValue>(path, valueName);

            /// <summary>
            /// Path checks can throw before the write; once Registry.SetValue starts, its errors
            /// are logged and not thrown.
            /// </summary>
            public void SetValue<TValue>(string valueName, TValue value)
            {
                PerformPathChecks();

                Registry.SetValue(GetPath(), valueName, value);
            }

            /// <summary>
            /// True when the path opens read-only; it runs no path checks, so it never creates
            /// keys.
            /// </summary>
            public bool Exists()
            {
                bool found = false;
                using (RegistryKey key = Registry.GetRegistryKey(GetPath()))
                {
                    found = (key != null);
                }

                return found;
            }

            /// <summary>
            /// Pushes the chain from leaf to root onto a stack so popping yields the root first.
            /// The root's name only starts the path and the root is never opened; each later
            /// segment is opened or created under the path built so far. For
            /// CurrentUser.Software.Evritra with OpenOrCreate on Evritra only, SOFTWARE must
            /// already exist, then Evritra is created if absent.
            /// </summary>
            protected void PerformPathChecks()
            {
                Stack<BaseKey> keys = new Stack<BaseKey>();

                T root = this as T;
                while (root != null)
                {
                    keys.Push(root);
                    root = ((GenericKey<T>)(object)root).Parent;
                }

                string currentPath = keys.Pop().Name;
                while (keys.Count > 0)
                {
                    BaseKey subkey = keys.Pop();
                    string subkeyName = subkey.Name;

                    // Options is a flags value, so both zero and Read fall to the plain open,
                    // which throws when the segment is missing.
                    if ((subkey.Options & Options.OpenOrCreate) == Options.OpenOrCreate)
                    {
                        OpenOrCreateKey(subkeyName, currentPath);
                    }
                    else
                    {
                        OpenKey(subkeyName, currentPath);
                    }

                    // Extends the path without a trailing separator, e.g. "HKEY_CURRENT_USER"
                    // becomes "HKEY_CURRENT_USER\SOFTWARE".
                    currentPath = string.Format("{0}{2}{1}", currentPath, subkeyName, Registry.Separator);
                }
            }

            /// <summary>
            /// Tries a writable open first; only when that gives null is the parent opened writable
            /// and the subkey created, so an existing key is left as it is. A parent that can't be
            /// opened throws InvalidOperationException.
            /// </summary>
            private void OpenOrCreateKey(string subkeyName, string currentPath)
            {
                using (RegistryKey key = Registry.GetRegistryKey(string.Format("{0}{2}{1}", currentPath, subkeyName, Registry.Separator), true))
                {
                    if (key == null)
                    {
                        // Key is not found, we try to create it.
                        using (RegistryKey currentKey = Registry.GetRegistryKey(currentPath, true))
                        {
                            if (currentKey == null)
                            {
                                throw new InvalidOperationException(string.Format("Path does not exist in Registry: {0}", currentPath));
                            }

                            // The created key is disposed at once, since only its existence
                            // matters here.
                            currentKey.CreateSubKey(subkeyName, RegistryKeyPermissionCheck.ReadWriteSubTree)?.Dispose();
                        }
                    }
                }
            }

            /// <summary>
            /// Read-only open for segments not marked OpenOrCreate; it never creates anything.
            /// </summary>
            private void OpenKey(string subkeyName, string currentPath)
            {
                string fullPath = string.Format("{0}{2}{1}", currentPath, subkeyName, Registry.Separator);
                using (RegistryKey key = Registry.GetRegistryKey(fullPath, false))
                {
                    // Key is not found but we don't create it
                    if (key == null)
                    {
                        throw new InvalidOperationException(string.Format("Path does not exist in Registry: {0}", fullPath));
                    }
                }
            }
        }

        /// <summary>
        /// A key's Options is zero unless set, and PerformPathChecks treats zero like Read.
        /// </summary>
        [Flags]
        public enum Options
        {
            OpenOrCreate = 1,
            Read = 2
        }
        /// <summary>
        /// Returns the type's default only when the key can't be opened. A missing value throws;
        /// that and any conversion error are logged as a warning and rethrown. A stored DWord of 1
        /// read as bool goes through Convert.ChangeType and yields true.
        /// </summary>
        public static T GetValue<T>(string path, string valueName)
        {
            T defaultValue = GetDefaultValue<T>();
            try
            {
                using (RegistryKey key = GetRegistryKey(path))
                {
                    if (key != null)
                    {
                        var value = key.GetValue(valueName);
                        if (value != null)
                        {
                            // Avoid icasting if both objects are the same type
                            if (value.GetType() == typeof(T))
                            {
                                defaultValue = (T)value;
                            }
                            else
                            {
                                defaultValue = (T)Convert.ChangeType(value, typeof(T));
                            }
                        }
                        else
                        {
                            throw new Exception($"Registry value does not exist: {valueName}");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Error while trying to get value {path} | {valueName}: {e.Message}");
                throw e;
            }
            
            return defaultValue;
        }

        /// <summary>
        /// A value that already exists is converted to its stored kind so the kind is kept, e.g.
        /// true written over a DWord becomes the int 1. A new value gets its kind from
        /// GetValueKind. No failure escapes: a key that won't open and any exception are only
        /// logged as warnings.
        /// </summary>
        public static void SetValue<T>(string keyPath, string valueName, T value)
        {
            var defaultValue = GetDefaultValue<T>();

            try
            {
                using (RegistryKey key = GetRegistryKey(keyPath, true))
                {
                    if (key != null)
                    {
                        if (key.GetValueNames().Contains(valueName))
                        {
                            var objValue = ConvertValueType(valueName, value, key);
                            if (objValue != null)
                            {
                                key.SetValue(valueName, objValue);
                            }
                            else
                            {
                                throw new InvalidOperationException(string.Format("Attempt to change registry value failed. Value name: {0}, Value: {1}", valueName, value));
                            }
                        }
                        else
                        {
                            key.SetValue(valueName, value, GetValueKind(value));
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Warn($"Unable to open registry key {keyPath}");
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Error while trying to set value {keyPath} | {valueName}: {e.Message}");
            }
        }

        /// <summary>
        /// A key that can't be opened becomes an InvalidOperationException. Like any failure from
        /// RegistryKey.DeleteValue, it is logged at error level and not rethrown.
        /// </summary>
        public static void DeleteValue(string keyPath, string valueName)
        {
            try
            {
                using (RegistryKey key = GetRegistryKey(keyPath, true))
                {
                    if (key == null)
                    {
                        throw new InvalidOperationException(string.Format("Attempt to delete registry value failed. Value name: {0}", valueName));
                    }
                    key.DeleteValue(valueName);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Error while trying to delete registry value {keyPath} | {valueName}: {e.Message}");
            }
        }

        /// <summary>
        /// Without removeSubTree, RegistryKey.DeleteSubKey refuses a subkey that has children; that
        /// and all other failures are only logged.
        /// </summary>
        public static void DeleteSubKey(string keyPath, string subKeyName, bool removeSubTree = false)
        {
            try
            {
                using (RegistryKey key = GetRegistryKey(keyPath, true))
                {
                    if (key == null)
                    {
                        throw new InvalidOperationException(string.Format("Attempt to delete registry key failed. Key name: {0}", subKeyName));
                    }

                    if (removeSubTree)
                    {
                        key.DeleteSubKeyTree(subKeyName);
                    }
                    else
                    {
                        key.DeleteSubKey(subKeyName);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error($"Error while trying to delete registry sub key {keyPath} | {subKeyName}: {e.Message}");
            }
        }

        /// <summary>
        /// Maps the CLR type of value to the kind used for new values. bool and int both become
        /// DWord, and any unlisted type falls back to String. value must not be null, since GetType
        /// is called on it.
        /// </summary>
        public static RegistryValueKind GetValueKind(object value)
        {
            if (value.GetType() == typeof(bool))
            {
                return RegistryValueKind.DWord;
            }
            if (value.GetType() == typeof(byte[]))
            {
                return RegistryValueKind.Binary;
            }
            if (value.GetType() == typeof(int))
            {
                return RegistryValueKind.DWord;
            }
            if (value.GetType() == typeof(long))
            {
                return RegistryValueKind.QWord;
            }
            if (value.GetType() == typeof(string))
            {
                return RegistryValueKind.String;
            }
            if (value.GetType() == typeof(string[]))
            {
                return RegistryValueKind.MultiString;
            }

            return RegistryValueKind.String;
        }

        public static Dictionary<string, T> GetValues<T>(string path)
        {
            return GetValues<T>(path, false, null);
        }

        public static Dictionary<string, T> GetValues<T>(string path, bool recursive)
        {
            return GetValues<T>(path, recursive, null);
        }

        /// <summary>
        /// Casts each non-null value straight to T with no conversion, so T must match the stored
        /// type, e.g. int for a DWord, or an InvalidCastException escapes. condition receives the
        /// raw value. A key that can't be opened yields an empty dictionary.
        /// </summary>
        public static Dictionary<string, T> GetValues<T>(string path, bool recursive, Func<Object, bool> condition)
        {
            Dictionary<string, T> values = new Dictionary<string, T>();
            using (RegistryKey key = GetRegistryKey(path))
            {
                if (key != null)
                {
                    foreach (var name in key.GetValueNames())
                    {
                        var value = key.GetValue(name);
                        if (value != null)
                        {
                            if (condition == null)
                            {
                                values.Add(name, (T)value);
                            }
                            else
                            {
                                if (condition(value))
                                {
                                    values.Add(name, (T)value);
                                }
                            }
                        }
                    }
                    // Subkeys are read depth-first and merged after this key's own values. A name
                    // already present keeps its first value, so this key wins over its subkeys,
                    // and earlier subkeys win over later ones.
                    if (recursive)
                    {
                        var subKeys = key.GetSubKeyNames();
                        foreach (var sub in subKeys)
                        {
                            var subValues = GetValues<T>($"{path}{Separator}{sub}", true,condition);
                            values = values
                                    .Concat(subValues.Where(v => !values.ContainsKey(v.Key)))
                                    .ToDictionary(v => v.Key, v => v.Value);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Returns null, not an empty array, when the key can't be opened.
        /// </summary>
        public static string[] GetValuesNames(string path)
        {
            string[] values = null;
            using (RegistryKey key = GetRegistryKey(path))
            {
                if (key != null)
                {
                    values = key.GetValueNames();      
                }
            }
            return values;
        }

        /// <summary>
        /// Stops at the first match, and searches subkeys depth-first only when this key has none.
        /// Through IsEqual only a string search value can match, so any other T gives false.
        /// </summary>
        public static bool HasValue<T>(string path, T value, bool recursive)
        {
            bool hasValue = false;
            using (RegistryKey key = GetRegistryKey(path))
            {
                if (key != null)
                {
                    foreach (var name in key.GetValueNames())
                    {
                        var keyValue = key.GetValue(name);
                        if (keyValue != null && IsEqual(keyValue,value))
                        {
                            hasValue = true;
                            break;
                        }
                    }

                    if (recursive && !hasValue)
                    {
                        var subKeys = key.GetSubKeyNames();
                        foreach (var sub in subKeys)
                        {
                            hasValue = HasValue<T>($"{path}{Separator}{sub}", value, true);
                            if (hasValue)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return hasValue;
        }

        /// <summary>
        /// Converts value to the CLR type matching the kind already stored under valueName;
        /// unlisted kinds such as None pass value through unchanged. Convert.ChangeType throws when
        /// no conversion exists, e.g. int to byte[], and SetValue's catch logs it.
        /// </summary>
        private static object ConvertValueType<T>(string valueName, T value, RegistryKey registryKey)
        {
            object objValue = null;
            switch (registryKey.GetValueKind(valueName))
            {
                case RegistryValueKind.Binary:
                    objValue = Convert.ChangeType(value, typeof(byte[]));
                    break;
                case RegistryValueKind.DWord:
                    objValue = Convert.ChangeType(value, typeof(int));
                    break;
                case RegistryValueKind.ExpandString:
                    objValue = Convert.ChangeType(value, typeof(string));
                    break;
                case RegistryValueKind.MultiString:
                    objValue = Convert.ChangeType(value, typeof(string[]));
                    break;
                case RegistryValueKind.QWord:
                    objValue = Convert.ChangeType(value, typeof(long));
                    break;
                case RegistryValueKind.String:
                    objValue = Convert.ChangeType(value, typeof(string));
                    break;
                default:
                    objValue = value;
                    break;
            }
            return objValue;
        }

        /// <summary>
        /// Generic way to check if an object value is equal to a given value, for binary values (byte[])
        /// only the part corresponding of the hexadecimal string will be check, this is because this string
        /// is the serialized version of what is stored into the registry
        /// </summary>
        /// <typeparam name="T">Type of Value</typeparam>
        /// <param name="objValue">Object from the registry (returned by <see cref="RegistryKey.GetValue(string)"/>)</param>
        /// <param name="value">The value (string type)</param>
        private static bool IsEqual<T>(object objValue, T value)
        {
            // Stays false for any non-string search value.
            bool isEqual = false;
            if (value.GetType().Equals(typeof(string)))
            {
                // If the value is a binary string (got from user or manually)
                if (IsBinaryValue(value.ToString()))
                {
                    isEqual = IsEqualBinaryValue(objValue, value.ToString());
                }
                else
                {
                    // string.Equals(object) is ordinal and is true only when the registry value is
                    // itself an equal string.
                    isEqual = (value.ToString()).Equals(objValue);
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Start value for GetValue and SetValue: an empty string, 0, false or 0L. Other types go
        /// through Convert.ChangeType with null, which gives null for reference types.
        /// </summary>
        private static T GetDefaultValue<T>()
        {
            T defaultValue;

            if (typeof(T) == typeof(string))
            {
                defaultValue = (T)(Convert.ChangeType(string.Empty, typeof(T)));
            }
            else if (typeof(T) == typeof(int))
            {
                defaultValue = (T)(Convert.ChangeType(0, typeof(T)));
            }
            else if (typeof(T) == typeof(bool))
            {
                defaultValue = (T)(Convert.ChangeType(false, typeof(T)));
            }
            else if (typeof(T) == typeof(long))
            {
                defaultValue = (T)(Convert.ChangeType(0, typeof(T)));
            }
            else
            {
                defaultValue = (T)(Convert.ChangeType(null, typeof(T)));
            }

            return defaultValue;
        }

        /// <summary>
        /// Matches twelve two-character uppercase hex groups joined by eleven dashes, the format
        /// BitConverter.ToString produces, e.g. "01-23-45-67-89-AB-CD-EF-01-23-45-67". The pattern
        /// is unanchored, so it also matches inside a longer string.
        /// </summary>
        private static bool IsBinaryValue(string value)
        {
            Regex regex = new Regex(@"((\d|[A-F]){2}-){11}(\d|[A-F]){2}");
            Match match = regex.Match(value.ToString());
            return match.Success;
        }

        /// <summary>
        /// Compares only the last 12 bytes: for a 16-byte value, BitConverter.ToString(bytes, 4)
        /// yields those 12 bytes as 35 characters, compared ignoring case. Non-binary values and
        /// values shorter than 12 bytes never match.
        /// </summary>
        private static bool IsEqualBinaryValue(object keyValue, object value)
        {
            bool isEqual = false;
            byte[] bytes = keyValue as byte[];
            // Length of the part we are interested in.
            if (bytes != null && bytes.Length >= 12)
            {
                string binaryString = BitConverter.ToString(bytes, bytes.Length - 12);
                isEqual = (value.ToString()).Equals(binaryString,StringComparison.InvariantCultureIgnoreCase);
            }
            return isEqual;
        }

        private static RegistryKey GetRegistryKey(string path)
        {
            return GetRegistryKey(path, false);
        }

        /// <summary>
        /// Splits at the first backslash, so "HKLM\SOFTWARE\Evritra" gives root "HKLM" and subpath
        /// "SOFTWARE\Evritra"; a path without a backslash makes Substring throw. Root names match
        /// case-sensitively, an unknown root returns null, and the caller owns and disposes the
        /// key.
        /// </summary>
        private static RegistryKey GetRegistryKey(string path, bool writable)
        {
            RegistryKey registryKey = null;
            int rootKeyIndex = path.IndexOf(Separator);

            string rootKey = path.Substring(0, rootKeyIndex);
            string subPath = path.Substring(rootKeyIndex + 1);
            switch (rootKey)
            {
                case HkeyLocalMachine:
                case Hklm:
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subPath, writable);
                    break;
                case Hkcu:
                case HkeyCurrentUser:
                    // The current-user root is opened under HKEY_USERS, with the returned string
                    // as the first subkey; when that string is empty, null is returned after a
                    // warning.
                    var currUserRegKey = UserHelper.GetCurrentUserSIDAsService();
                    if (!string.IsNullOrEmpty(currUserRegKey))
                    {
                        registryKey = Microsoft.Win32.Registry.Users.OpenSubKey(currUserRegKey + Separator + subPath, writable);
                    }
                    else
                    {
                        LogUtil.Logger.Warn("Couldn't find user's CurrentUser registry key for user SID: " + currUserRegKey);
                    }

                    break;
                case HkeyCurrentConfig:
                    registryKey = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(subPath, writable);
                    break;
                case HkeyClassesRoot:
                    registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(subPath, writable);
                    break;
                case HkeyUsers:
                    registryKey = Microsoft.Win32.Registry.Users.OpenSubKey(subPath, writable);
                    break;
            }
            return registryKey;
        }
    }
}
