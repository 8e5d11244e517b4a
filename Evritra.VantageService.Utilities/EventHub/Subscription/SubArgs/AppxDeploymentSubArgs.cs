/*
 * Decides whether an appx deployment event matches a stored app subscription, and merges or
 * removes those subscriptions. ShouldHandleEvent checks the event name, parses the event's JSON
 * arguments, then scans Apps for an entry whose triggers include the event trigger and whose
 * package family name equals the event's. AddOrUpdate and TryRemove work on a list copy of Apps
 * and then assign a new array.
 */
using System;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class AppxDeploymentSubArgs : Serialization<AppxDeploymentSubArgs>, IEventSubArgs
    {
        public AppxDeploymentSubscription[] Apps { get; set; }

        /// <summary>
        /// Any exception, such as a null Apps array or a null AppxPfn in the parsed arguments, is
        /// logged at debug level and gives false.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.AppxDeploymentEvent}".Equals(e?.Name))
                {
                    return false;
                }

                if (e?.EventArgs == null)
                {
                    return false;
                }

                var args = Serialization<AppxDeploymentEventArgs>.FromJson(e.EventArgs);
                if (args == null)
                {
                    return false;
                }

                // The trigger is tested before the package name, and the first entry that passes
                // both returns true.
                foreach (var app in Apps)
                {
                    if (!app.Triggers.Contains(args.Trigger)) continue;
                    if (args.AppxPfn.Equals(app.AppxPfn)) return true;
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
            if (!(another is AppxDeploymentSubArgs newArgs)) return;

            var originalApps = Apps.ToList();
            foreach (var updatedApp in newArgs.Apps)
            {
                // Any stops at the first stored entry whose TryUpdate accepts the incoming one, so
                // at most one entry absorbs it; when none accepts, the incoming entry is appended.
                if (!originalApps.Any(originalApp => originalApp.TryUpdate(updatedApp)))
                {
                    originalApps.Add(updatedApp);
                }
            }

            Apps = originalApps.ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is AppxDeploymentSubArgs newArgs)) return false;

            var originalApps = Apps.ToList();
            var deleteCount = 0;
            foreach (var removedApp in newArgs.Apps)
            {
                // Removal matches on FriendlyName only, so every stored entry with that name goes;
                // two stored entries sharing one removed name add 2 to deleteCount.
                deleteCount += originalApps.RemoveAll(app => app.FriendlyName == removedApp.FriendlyName);
            }

            Apps = originalApps.ToArray();
            return deleteCount > 0;
        }
    }
}
