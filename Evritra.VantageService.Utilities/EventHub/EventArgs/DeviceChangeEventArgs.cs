/*
 * Payload for a device change event, built on SerializeUtil.Serialization.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Standard;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class DeviceChangeEventArgs : SerializeUtil.Serialization<DeviceChangeEventArgs>
    {
        public DeviceChangeEventArgs(string deviceName, Guid deviceGuid, int action)
        {
            DeviceName = deviceName;
            DeviceGuid = deviceGuid;
            // The cast accepts any int, so an action code with no named DeviceChangeTrigger member
            // is stored as is, without an error.
            Trigger = (DeviceChangeTrigger)action;
        }

        public string DeviceName { get; set; }
        public Guid DeviceGuid { get; set; }
        public DeviceChangeTrigger Trigger { get; set; }
    }
}
