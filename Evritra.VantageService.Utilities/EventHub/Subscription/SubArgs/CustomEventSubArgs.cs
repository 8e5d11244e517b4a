/*
 * Subscription arguments for an event name outside KnownEvents, carrying only that name.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class CustomEventSubArgs : Serialization<CustomEventSubArgs>, IEventSubArgs
    {
        public string Name { get; set; }

        public bool ShouldHandleEvent(global::Evritra.VantageService.Utilities.EventHub.EventArgs.Event e)
        {
            // Ordinal, case-sensitive comparison of the event name with Name.
            return e.Name.Equals(Name);
        }

        public void AddOrUpdate(IEventSubArgs another)
        {
            //Nothing need to happen
            return;
        }

        /// <summary>
        /// Succeeds only against another CustomEventSubArgs with the same Name;
        /// EventSubscription.Remove then drops the whole subscription.
        /// </summary>
        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is CustomEventSubArgs customEventArg))
            {
                return false;
            }

            return this.Name == customEventArg.Name;
        }
    }
}
