/*
 * Keeps a set of network change triggers and reports whether a network change event carries one of
 * them. ShouldHandleEvent checks the event name, parses the event's JSON arguments and tests
 * whether its trigger is in the set. AddOrUpdate unions the triggers and TryRemove subtracts them,
 * and each replaces the Triggers array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class NetworkEventSubArgs : Serialization<NetworkEventSubArgs>, IEventSubArgs
    {
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))] public NetworkChangeTrigger[] Triggers { get; set; }

        /// <summary>
        /// Exceptions, including one from a null Triggers array, are logged at warning level and
        /// give false.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.NetworkChangeEvent}".Equals(e?.Name))
                {
                    return false;
                }

                if (e?.EventArgs == null)
                {
                    return false;
                }

                var args = Serialization<NetworkChangeEventArgs>.FromJson(e.EventArgs);
                if (args == null)
                {
                    return false;
                }

                return Triggers.Contains(args.Trigger);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }

            return false;
        }

        public void AddOrUpdate(IEventSubArgs another)
        {
            if (!(another is NetworkEventSubArgs newArgs)) return;

            var originalTriggers = Triggers.ToList();
            originalTriggers.AddRange(newArgs.Triggers);
            // Distinct keeps the first occurrence of each value, so stored {B} plus incoming {A,
            // B} becomes [B, A, B] and then {B, A}.
            Triggers = originalTriggers.Distinct().ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is NetworkEventSubArgs newArg)) return false;

            var originalTriggers = Triggers.ToList();
            // Every stored trigger that appears in the other args is dropped; the result is true
            // only if at least one was present.
            var removeCount = originalTriggers.RemoveAll(trigger => newArg.Triggers.Contains(trigger));
            Triggers = originalTriggers.Distinct().ToArray();
            return removeCount > 0;
        }
    }
}
