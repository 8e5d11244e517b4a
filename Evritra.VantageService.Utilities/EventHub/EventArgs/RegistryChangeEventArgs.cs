/*
 * Payload for one registry value change: key path, value name, view flag, and the old and new
 * values as strings.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class RegistryChangeEventArgs : SerializeUtil.Serialization<RegistryChangeEventArgs>
    {
        public string KeyPath { get; set; }
        public string ValueName { get; set; }
        public bool Is32BitView { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
