/*
 * Names the add-in setting contract and its read, write, read-all and delete command strings. It
 * also defines the payloads: one keyed setting tagged with a component and a user name, and a
 * dictionary of all settings.
 */
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Evritra.VantageService.Utilities.Contract.LocalConfig
{
    public class AddinSettingContract
    {
        public const string Contract = "Evritra.Vantage.AddinSetting";
        public const string ReadSettingCommand = "ReadSetting";
        public const string WriteSettingCommand = "WriteSetting";
        public const string ReadAllSettingsCommand = "ReadAllSettings";
        public const string DeleteSettingCommand = "DeleteSetting";
    }

    public class LocalSetting : Serialization<LocalSetting>
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Component { get; set; }
        public string UserName { get; set; }
    }

    public class LocalSettings : Serialization<LocalSettings>
    {
        /// <summary>
        /// Holds settings only as key to value pairs, so the Component and UserName carried by a
        /// single LocalSetting have no place here.
        /// </summary>
        public Dictionary<string, string> AllSettings { get; set; }
    }
}
