/*
 * Reads, writes and deletes registry keys named by a text path, in the 32-bit or 64-bit view. Each
 * operation first splits the path into a hive and a subkey path, then opens that hive's base key
 * in the chosen view. Reads open the subkey read-only and turn each value into a string, while
 * writes open the subkey or create it. The base key is disposed at once, and the subkey handle
 * that Open returns is disposed by the method that asked for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// The registry by key path: a full or short hive name (HKEY_LOCAL_MACHINE or HKLM, HKCU, HKCR, HKU, HKCC),
    /// then the subkey. The bool picks the 64-bit view, else the 32-bit one.
    /// </summary>
    public class RegistryHelper : IRegistryQuery
    {
        /// <summary>
        /// Keys ignore case, so "hklm" and "HKLM" pick the same hive; any other first segment makes
        /// Split throw an ArgumentException.
        /// </summary>
        private static readonly Dictionary<string, RegistryHive> Hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
        {
            ["HKEY_LOCAL_MACHINE"] = RegistryHive.LocalMachine,
            ["HKLM"] = RegistryHive.LocalMachine,
            ["HKEY_CURRENT_USER"] = RegistryHive.CurrentUser,
            ["HKCU"] = RegistryHive.CurrentUser,
            ["HKEY_CLASSES_ROOT"] = RegistryHive.ClassesRoot,
            ["HKCR"] = RegistryHive.ClassesRoot,
            ["HKEY_USERS"] = RegistryHive.Users,
            ["HKU"] = RegistryHive.Users,
            ["HKEY_CURRENT_CONFIG"] = RegistryHive.CurrentConfig,
            ["HKCC"] = RegistryHive.CurrentConfig
        };

        public Dictionary<string, string> QueryAll(string keyPath, bool is64BitView)
        {
            using (var key = Open(keyPath, is64BitView, false))
            {
                // A missing key gives a null dictionary rather than an empty one; each value name
                // maps to its value as AsString renders it.
                return key?.GetValueNames().ToDictionary(name => name, name => AsString(key.GetValue(name)));
            }
        }

        public string QueryValue(string keyPath, string valueName, bool is64BitView)
        {
            using (var key = Open(keyPath, is64BitView, false))
            {
                // A missing key and a missing value both reach AsString as null and come back as
                // null.
                return AsString(key?.GetValue(valueName));
            }
        }

        public void WriteValue(string keyPath, string valueName, object value, bool is64BitView, RegistryValueType type)
        {
            using (var key = Open(keyPath, is64BitView, true))
            {
                // The enum's numbers match RegistryValueKind, so RegSZ (1) writes a String value
                // and RegDWord (4) a DWord value.
                key.SetValue(valueName, value, (RegistryValueKind)type);
            }
        }

        public void DeleteKey(string keyPath, bool is64BitView)
        {
            var (hive, subKey) = Split(keyPath);
            using (var baseKey = RegistryKey.OpenBaseKey(hive, View(is64BitView)))
            {
                baseKey.DeleteSubKeyTree(subKey, false);
            }
        }

        private static RegistryKey Open(string keyPath, bool is64BitView, bool create)
        {
            var (hive, subKey) = Split(keyPath);
            using (var baseKey = RegistryKey.OpenBaseKey(hive, View(is64BitView)))
            {
                return create ? baseKey.CreateSubKey(subKey) : baseKey.OpenSubKey(subKey);
            }
        }

        private static (RegistryHive, string) Split(string keyPath)
        {
            // Empty segments are dropped, so "\HKLM\\Software\X\" gives LocalMachine with subkey
            // "Software\X", and a path holding only the hive gives an empty subkey.
            var parts = keyPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || !Hives.TryGetValue(parts[0], out var hive))
                throw new ArgumentException("Not a registry key path: " + keyPath, nameof(keyPath));
            return (hive, string.Join("\\", parts.Skip(1)));
        }

        private static RegistryView View(bool is64BitView) => is64BitView ? RegistryView.Registry64 : RegistryView.Registry32;

        private static string AsString(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string[] lines:
                    return string.Join("\n", lines);
                // Binary data comes back as hyphen-separated hex pairs, e.g. bytes 0x01 and 0xAB
                // give "01-AB"; multi-string values are joined with newlines.
                case byte[] bytes:
                    return BitConverter.ToString(bytes);
                default:
                    // Numbers such as DWORD values are formatted with the invariant culture, so
                    // the text does not depend on the machine's locale.
                    return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
