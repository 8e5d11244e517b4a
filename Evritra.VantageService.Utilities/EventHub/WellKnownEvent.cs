/*
 * Resolves an event name to typed subscription arguments: names matching a mapped KnownEvents
 * member are deserialized into the mapped type, and any other name yields CustomEventSubArgs.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub
{
    public static class WellKnownEvent
    {
        /// <summary>
        /// Covers the nine event names that EventHelper's typed overloads send; a parsed name
        /// missing here makes the lookup below throw.
        /// </summary>
        private static readonly Dictionary<KnownEvents, Type> SubscriptionTypeMap = new Dictionary<KnownEvents, Type>
        {
            [KnownEvents.ProcessMonitorEvent] = typeof(ProcessMonitorSubArgs),
            [KnownEvents.AppxDeploymentEvent] = typeof(AppxDeploymentSubArgs),
            [KnownEvents.DeviceChangeEvent] = typeof(DeviceChangeSubArgs),
            [KnownEvents.NetworkChangeEvent] = typeof(NetworkEventSubArgs),
            [KnownEvents.PowerEvent] = typeof(PowerEventSubArgs),
            [KnownEvents.RegistryChangeEvent] = typeof(RegistryChangeEventSubArgs),
            [KnownEvents.SessionChangeEvent] = typeof(SessionChangeSubArgs),
            [KnownEvents.ScheduleEvent] = typeof(ScheduleSubArgs),
            [KnownEvents.WlanNotificationEvent] = typeof(WlanEventSubArgs)
        };

        public static IEventSubArgs ParseSubscriptionArgs(string eventName, string subscriptionPayload)
        {
            // Parsing ignores case, so "scheduleevent" resolves like "ScheduleEvent". A value that
            // parses but has no map entry makes the indexer throw KeyNotFoundException.
            if (Enum.TryParse(eventName, true, out KnownEvents knownEvent))
            {
                // The as cast yields null, rather than throwing, if the deserialized object is not
                // an IEventSubArgs.
                return SerializationReflect.FromJson(subscriptionPayload, SubscriptionTypeMap[knownEvent]) as IEventSubArgs;
            }

            // For names outside KnownEvents, the payload is ignored.
            return new CustomEventSubArgs { Name = eventName };
        }
    }
}
