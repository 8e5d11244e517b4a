/*
 * Holds device change subscriptions keyed by friendly name and decides whether a device change
 * event matches one of them. ShouldHandleEvent parses the event's JSON arguments and looks for a
 * subscription whose triggers include the event trigger, whose GUID equals the event's, and whose
 * name pattern matches the device name as a case-insensitive regular expression. AddOrUpdate
 * overwrites same-named entries through DeviceChangeSubscription.TryUpdate and appends the rest,
 * while TryRemove deletes by friendly name.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class DeviceChangeSubscription
    {
        public string FriendlyName { get; set; }
        public string DeviceNamePattern { get; set; }
        public Guid DeviceGuid { get; set; }
        /// <summary>
        /// The converter reads and writes each trigger as its enum name rather than its number.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))] public DeviceChangeTrigger[] Triggers { get; set; }

        /// <summary>
        /// FriendlyName alone identifies an entry: when the names match, every other field is taken
        /// from the other entry and true is returned; otherwise nothing changes.
        /// </summary>
        public bool TryUpdate(DeviceChangeSubscription another)
        {
            if (FriendlyName != another.FriendlyName) return false;
            DeviceNamePattern = another.DeviceNamePattern;
            DeviceGuid = another.DeviceGuid;
            Triggers = another.Triggers;
            return true;
        }
    }

    public class DeviceChangeSubArgs : Serialization<DeviceChangeSubArgs>, IEventSubArgs
    {
        public DeviceChangeSubscription[] Devices { get; set; }

        /// <summary>
        /// Exceptions, for example from an invalid DeviceNamePattern or a null device name or
        /// pattern, are logged at debug level and give false.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.DeviceChangeEvent}".Equals(e?.Name))
                {
                    return false;
                }

                if (e?.EventArgs == null)
                {
                    return false;
                }

                var args = Serialization<DeviceChangeEventArgs>.FromJson(e.EventArgs);
                if (args == null)
                {
                    return false;
                }

                foreach (var device in Devices)
                {
                    if (!device.Triggers.Contains(args.Trigger)) continue;
                    // Regex.IsMatch searches anywhere in the name, so the pattern "usb" matches
                    // the device name "My USB Drive"; the GUID must match as well.
                    if (args.DeviceGuid.Equals(device.DeviceGuid) && Regex.IsMatch(args.DeviceName, device.DeviceNamePattern, RegexOptions.CultureInvariant|RegexOptions.IgnoreCase)) return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Debug(ex.Message);
            }

            return false;
        }

        public void AddOrUpdate(IEventSubArgs another)
        {
            if (!(another is DeviceChangeSubArgs newArgs)) return;

            var originalKeys = Devices.ToList();
            foreach (var device in newArgs.Devices)
            {
                // Because Any stops at the first TryUpdate that returns true, only the first
                // same-named entry is updated; incoming entries that match no stored name are
                // appended.
                if (!originalKeys.Any(originalKey => originalKey.TryUpdate(device)))
                {
                    originalKeys.Add(device);
                }
            }

            Devices = originalKeys.ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is DeviceChangeSubArgs newArgs)) return false;

            var originalKeys = Devices.ToList();
            var deleteCount = 0;
            foreach (var device in newArgs.Devices)
            {
                // RemoveAll returns how many entries it removed, so each stored copy of a name
                // counts toward deleteCount.
                deleteCount += originalKeys.RemoveAll(dev => dev.FriendlyName == device.FriendlyName);
            }

            Devices = originalKeys.ToArray();
            return deleteCount > 0;
        }
    }
}
