/*
 * A subscription's event filter, which can merge in another subscription's filter or remove it.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public interface IEventSubArgs
    {
        bool ShouldHandleEvent(Event e);

        void AddOrUpdate(IEventSubArgs another);

        bool TryRemove(IEventSubArgs another);
    }
}
