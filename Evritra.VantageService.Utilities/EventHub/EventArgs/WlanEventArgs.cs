/*
 * Payload for a WLAN notification event, carrying only its trigger.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class WlanEventArgs : SerializeUtil.Serialization<WlanEventArgs>
    {
        /// <summary>
        /// Written to JSON as the enum member name, not its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WlanEventTrigger Trigger { get; set; }
    }
}
