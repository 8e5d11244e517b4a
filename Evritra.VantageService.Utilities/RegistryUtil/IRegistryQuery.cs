using System.Collections.Generic;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// The values equal RegistryValueKind's, since RegistryHelper casts this type to it; a new
    /// member needs a matching value.
    /// </summary>
    public enum RegistryValueType
    {
        RegSZ = 1,
        /// <summary>
        /// String is only another name for RegSZ.
        /// </summary>
        String = RegSZ,
        RegDWord = 4
    }

    public interface IRegistryQuery
    {
        /// <summary>Every value of the key as a string; null when the key is missing, empty when it has no values.</summary>
        Dictionary<string, string> QueryAll(string keyPath, bool is64BitView);

        /// <summary>The value as a string; null when the key or the value is missing.</summary>
        string QueryValue(string keyPath, string valueName, bool is64BitView);

        /// <summary>Writes the value, creating the key if needed.</summary>
        void WriteValue(string keyPath, string valueName, object value, bool is64BitView, RegistryValueType type);

        /// <summary>Deletes the key with its subkeys; a missing key is no error.</summary>
        void DeleteKey(string keyPath, bool is64BitView);
    }
}
