/*
 * Keeps a set of session change triggers and reports whether a session change event carries one of
 * them. ShouldHandleEvent checks the event name, parses the event's JSON arguments and tests
 * whether its trigger is in the set. AddOrUpdate unions the triggers and TryRemove subtracts them,
 * and each assigns a new Triggers array.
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
    public class SessionChangeSubArgs : Serialization<SessionChangeSubArgs>, IEventSubArgs
    {
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))] public SessionChangeTrigger[] Triggers { get; set; }

        /// <summary>
        /// Any exception, including one from a null Triggers array, is logged at debug level and
        /// gives false.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.SessionChangeEvent}".Equals(e?.Name))
                {
                    return false;
                }

                if (e?.EventArgs == null)
                {
                    return false;
                }

                var args = Serialization<SessionChangeEventArgs>.FromJson(e.EventArgs);
                if (args == null)
                {
                    return false;
                }

                return Triggers.Contains(args.Trigger);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Debug(ex.Message);
            }

            return false;
        }

        public void AddOrUpdate(IEventSubArgs another)
        {
            if (!(another is SessionChangeSubArgs newArgs)) return;

            var originalTypes = Triggers.ToList();
            originalTypes.AddRange(newArgs.Triggers);
            // The union keeps the first occurrence of each trigger, so stored triggers keep their
            // order and new ones follow.
            Triggers = originalTypes.Distinct().ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is SessionChangeSubArgs newArg)) return false;

            var originalTypes = Triggers.ToList();
            // Every stored trigger listed in the other args is removed; e.g. removing {A} from {A,
            // B} leaves {B} and returns true.
            var removeCount = originalTypes.RemoveAll(type => newArg.Triggers.Contains(type));
            Triggers = originalTypes.Distinct().ToArray();
            return removeCount > 0;
        }
    }
}
