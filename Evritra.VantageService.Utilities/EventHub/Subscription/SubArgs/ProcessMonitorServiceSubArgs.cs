/*
 * Holds process monitor subscriptions keyed by friendly name and decides whether a process monitor
 * event matches one of them. An event that carries a package family name is matched against each
 * subscription's AppxPfn; otherwise its full process path is matched against each PathPattern as a
 * case-insensitive regular expression. In both cases the event trigger must be in the
 * subscription's triggers. AddOrUpdate overwrites same-named entries through
 * ProcessMonitorSubscription.TryUpdate and appends the rest, while TryRemove deletes by friendly
 * name.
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
    public class ProcessMonitorSubscription
    {
        public string FriendlyName { get; set; }
        public string PathPattern { get; set; }
        public string AppxPfn { get; set; }
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))] public ProcMonitorTrigger[] Triggers { get; set; }

        /// <summary>
        /// FriendlyName alone identifies an entry: when the names match, AppxPfn, Triggers and
        /// PathPattern are all replaced and true is returned; otherwise nothing changes.
        /// </summary>
        public bool TryUpdate(ProcessMonitorSubscription another)
        {
            if (FriendlyName != another.FriendlyName) return false;
            AppxPfn = another.AppxPfn;
            Triggers = another.Triggers;
            PathPattern = another.PathPattern;
            return true;
        }
    }

    public class ProcessMonitorSubArgs : Serialization<ProcessMonitorSubArgs>, IEventSubArgs
    {
        public ProcessMonitorSubscription[] Apps;

        /// <summary>
        /// Exceptions, such as from an invalid PathPattern or a null ProcessFullPath, are logged at
        /// debug level and give false.
        /// </summary>
        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                if (!$"{KnownEvents.ProcessMonitorEvent}".Equals(e?.Name))
                {
                    return false;
                }

                if (e?.EventArgs == null)
                {
                    return false;
                }

                var args = Serialization<ProcessMonitorEventArgs>.FromJson(e.EventArgs);
                if (args == null)
                {
                    return false;
                }

                // The event's AppxPfn picks the matching mode, so an event that carries a package
                // name is never compared against path patterns.
                var subscribeAppProc = !string.IsNullOrEmpty(args.AppxPfn);

                foreach (var app in Apps)
                {
                    if (!app.Triggers.Contains(args.Trigger)) continue;
                    if (subscribeAppProc && args.AppxPfn.Equals(app.AppxPfn)) return true;
                    // An empty PathPattern is skipped rather than tried, because an empty regex
                    // would match every path; a pattern such as "notepad" matches anywhere in
                    // "C:\Windows\notepad.exe".
                    if (!subscribeAppProc && !string.IsNullOrEmpty(app.PathPattern) && Regex.IsMatch(args.ProcessFullPath, app.PathPattern, RegexOptions.IgnoreCase|RegexOptions.CultureInvariant)) return true;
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
            if (!(another is ProcessMonitorSubArgs newArgs)) return;

            var originalApps = Apps.ToList();
            foreach (var appProc in newArgs.Apps)
            {
                // Only the first same-named stored entry is updated, because Any stops at the
                // first TryUpdate that returns true.
                if (!originalApps.Any(originalProc => originalProc.TryUpdate(appProc)))
                {
                    originalApps.Add(appProc);
                }
            }

            Apps = originalApps.ToArray();
        }

        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is ProcessMonitorSubArgs newArgs)) return false;

            var originalApps = Apps.ToList();
            var deleteCount = 0;
            foreach (var appProc in newArgs.Apps)
            {
                // Every stored entry whose name equals a removed entry's name is deleted, and each
                // deletion counts.
                deleteCount += originalApps.RemoveAll(proc => proc.FriendlyName == appProc.FriendlyName);
            }

            Apps = originalApps.ToArray();
            return deleteCount > 0;
        }
    }
}
