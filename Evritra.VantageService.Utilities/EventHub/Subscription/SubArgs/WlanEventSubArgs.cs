/*
 * Subscription arguments that match WLAN notification events by trigger, and merge or remove
 * trigger sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class WlanEventSubArgs : SerializeUtil.Serialization<WlanEventSubArgs>, IEventSubArgs
    {
        /// <summary>
        /// Each array item is serialized by its enum member name.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public WlanEventTrigger[] Triggers { get; set; }

        /// <summary>
        /// A null Triggers array makes Contains throw, which is caught, logged at debug level and
        /// treated as no match.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.WlanNotificationEvent}".Equals(e?.Name)) return false;
                if (e?.EventArgs == null) return false;
                var args = WlanEventArgs.FromJson(e.EventArgs);
                if (args == null) return false;

                return Triggers.Contains(args.Trigger);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Appends the incoming triggers and drops duplicates, keeping first-seen order: A, B plus
        /// B, C gives A, B, C.
        /// </summary>
        public void AddOrUpdate(IEventSubArgs another)
        {
            if (!(another is WlanEventSubArgs newArg))
                return;
            var newList = Triggers.ToList();

            newList.AddRange(newArg.Triggers);
            Triggers = newList.Distinct().ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is WlanEventSubArgs newArg))
                return false;

            var newList = Triggers.ToList();
            // The count is taken before Distinct: A, B, C minus B, D leaves A, C and returns true.
            var removed = newList.RemoveAll(trigger => newArg.Triggers.Contains(trigger));
            Triggers = newList.Distinct().ToArray();
            return removed > 0;
        }
    }
}
