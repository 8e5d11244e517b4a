/*
 * Client-side wrapper for an event hub reached over RPC. Each operation either builds a Request
 * with contract "Evritra.Vantage.EventHub", a command name and (except for Listen) a payload, or
 * delegates to a method that does. The request's JSON goes through a new RpcClient bound to
 * Endpoint, and the Response is unwrapped. The typed RegisterEvent and UnRegisterEvent overloads
 * turn each kind of subscription arguments into an EventSubscription whose Name is a KnownEvents
 * member name, which WellKnownEvent.ParseSubscriptionArgs later maps back to the argument type.
 * The name-based unregister helpers build argument objects carrying only a friendly or task name.
 * No state is shared between calls except the Endpoint string.
 */
namespace Evritra.VantageService.Utilities.EventHub
{
    using System;
    using Evritra.Vantage;
    using Evritra.Vantage.RpcCommon;
    using Evritra.VantageService.Utilities.Contract;
    using Evritra.VantageService.Utilities.EventHub.Subscription;
    using Evritra.VantageService.Utilities.EventHub.EventArgs;
    using System.Collections.Generic;
    using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

    public static class EventHelper
    {
        /// <summary>
        /// Identifier handed to every RpcClient this class creates. It is a mutable internal field,
        /// so code in the same assembly can redirect all later calls by reassigning it.
        /// </summary>
        internal static string Endpoint = "8EEFA2E8-D033-4A08-A484-139C0B09371D";

        /// <summary>
        /// Sends the event as JSON under the FireEvent command and returns the reply's ErrorCode;
        /// the reply's Payload is ignored.
        /// </summary>
        public static int FireCustomEvent(Evritra.VantageService.Utilities.EventHub.EventArgs.Event customEvent)
        {
            var request = new Evritra.VantageService.Utilities.Contract.Request
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "FireEvent",
                Payload = customEvent.ToJson()
            };
            // Each call builds its own client, so no client object outlives the method that
            // created it.
            var client = new RpcClient(Endpoint);

            return SerializeUtil.Serialization<Response>
                .FromJson(client.MakeRequest(request.ToJson()))
                .ErrorCode;
        }

        /// <summary>
        /// Asks the hub for the next run time of the named schedule. The reply's ErrorCode is not
        /// checked, so only the Payload text decides the result.
        /// </summary>
        public static DateTime GetNextRunTime(string scheduleName)
        {
            // The schedule name goes out as plain text, unlike FireEvent and RegisterEvent, whose
            // payloads are JSON.
            var request = new Evritra.VantageService.Utilities.Contract.Request
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "GetNextRunTime",
                Payload = scheduleName
            };
            var client = new RpcClient(Endpoint);

            string s = SerializeUtil.Serialization<Response>
                .FromJson(client.MakeRequest(request.ToJson()))
                .Payload;

            // The payload must match the pattern exactly, with a 24-hour clock and no fractional
            // seconds, or ParseExact throws FormatException; a null payload throws
            // ArgumentNullException. AssumeLocal gives the result a Local Kind, because the text
            // carries no offset.
            return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeLocal);
        }

        /// <summary>
        /// Fetches the subscriptions the hub reports; the request carries an empty payload.
        /// </summary>
        public static EventSubscription[] GetEventSubscription()
        {
            var request = new Evritra.VantageService.Utilities.Contract.Request
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "GetEventSubscription",
                Payload = string.Empty
            };
            var client = new RpcClient(Endpoint);

            var responseText = client.MakeRequest(request.ToJson());

            // The reply is parsed in two layers: first as a Response envelope, then its Payload
            // string as a FullEventSubscription, whose EventSubscriptions array is returned.
            var fullEventSubscription = SerializeUtil.Serialization<FullEventSubscription>.FromJson(SerializeUtil.Serialization<Response>
                .FromJson(responseText)
                .Payload);
            return fullEventSubscription.EventSubscriptions;
        }

        /// <summary>
        /// Subscribes to pushed events. The same MakeRequest call takes a callback that the client
        /// invokes with raw reply text, and the method returns the ErrorCode of the response that
        /// MakeRequest itself returns.
        /// </summary>
        public static int Listen(Func<Evritra.VantageService.Utilities.EventHub.EventArgs.Event, RpcCallbackResult> onEvent)
        {
            var request = new Evritra.VantageService.Utilities.Contract.Request
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "Listen"
            };
            var client = new RpcClient(Endpoint);
            return SerializeUtil.Serialization<Response>
                .FromJson(client.MakeRequest(request.ToJson(), eventResponse =>
            {
                // Each pushed message is also an envelope: the Response is unwrapped first, then
                // its Payload is read as an Event.
                var response = SerializeUtil.Serialization<Response>.FromJson(eventResponse);
                var customEvent = SerializeUtil.Serialization<Evritra.VantageService.Utilities.EventHub.EventArgs.Event>.FromJson(response.Payload);
                // When onEvent is null, the callback answers RpcCallbackResult.Async instead of
                // throwing.
                return onEvent?.Invoke(customEvent) ?? RpcCallbackResult.Async;
            }))
                .ErrorCode;
        }

        /// <summary>
        /// Sends the subscription under the RegisterEvent command and returns the reply's
        /// ErrorCode; every typed RegisterEvent overload ends here.
        /// </summary>
        public static int RegisterCustomEvent(EventSubscription ev)
        {
            var request = new Evritra.VantageService.Utilities.Contract.Request
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "RegisterEvent",
                Payload = ev.ToJson()
            };
            var client = new RpcClient(Endpoint);

            return SerializeUtil.Serialization<Response>
                .FromJson(client.MakeRequest(request.ToJson()))
                .ErrorCode;
        }
        
        /// <summary>
        /// Each typed overload pairs its argument type with a fixed KnownEvents name through
        /// nameof. The Name is therefore the exact enum member text, and
        /// WellKnownEvent.ParseSubscriptionArgs resolves it back to this same type through
        /// SubscriptionTypeMap, so the two pairings must stay in step.
        /// </summary>
        public static int RegisterEvent(AppxDeploymentSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.AppxDeploymentEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        /// <summary>
        /// Single-item form: wraps one subscription in a one-element Apps array and registers it
        /// through the overload above.
        /// </summary>
        public static int RegisterEvent(AppxDeploymentSubscription appxSubscription)
        {
            AppxDeploymentSubArgs appxArgs = new AppxDeploymentSubArgs { Apps = new[] { appxSubscription } };
            return RegisterEvent(appxArgs);
        }

        public static int RegisterEvent(ProcessMonitorSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.ProcessMonitorEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        public static int RegisterEvent(ProcessMonitorSubscription eventSubArgs)
        {
            ProcessMonitorSubArgs processMonitorSubArgs = new ProcessMonitorSubArgs { Apps = new[] { eventSubArgs } };
            return RegisterEvent(processMonitorSubArgs);
        }

        public static int RegisterEvent(DeviceChangeSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.DeviceChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        public static int RegisterEvent(DeviceChangeSubscription deviceChangeSubscription)
        {
            DeviceChangeSubArgs deviceChangeSubArgs = new DeviceChangeSubArgs { Devices = new[] { deviceChangeSubscription } };
            return RegisterEvent(deviceChangeSubArgs);
        }

        public static int RegisterEvent(RegistryChangeEventSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.RegistryChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int RegisterEvent(RegistryChangeSubscription registryChangeSubscription)
        {
            var args = new RegistryChangeEventSubArgs { Keys = new[] { registryChangeSubscription } };
            return RegisterEvent(args);
        }

        public static int RegisterEvent(ScheduleSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.ScheduleEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        public static int RegisterEvent(ScheduleSubscription scheduleSubscription)
        {
            var args = new ScheduleSubArgs { Schedules = new[] { scheduleSubscription } };
            return RegisterEvent(args);
        }

        /// <summary>
        /// Network, power, session change and WLAN arguments have no single-item overload here;
        /// callers pass the whole argument object.
        /// </summary>
        public static int RegisterEvent(NetworkEventSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.NetworkChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        public static int RegisterEvent(PowerEventSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.PowerEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        public static int RegisterEvent(SessionChangeSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.SessionChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        public static int RegisterEvent(WlanEventSubArgs eventSubArgs)
        {
            return RegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.WlanNotificationEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        /// <summary>
        /// Counterpart of RegisterCustomEvent under the UnRegisterEvent command; the typed
        /// UnRegisterEvent overloads and the name-based helpers below all funnel here.
        /// </summary>
        public static int UnRegisterCustomEvent(EventSubscription ev)
        {
            var request = new Evritra.VantageService.Utilities.Contract.Request
            {
                Contract = "Evritra.Vantage.EventHub",
                Command = "UnRegisterEvent",
                Payload = ev.ToJson()
            };
            var client = new RpcClient(Endpoint);

            return SerializeUtil.Serialization<Response>
                .FromJson(client.MakeRequest(request.ToJson()))
                .ErrorCode;
        }

        /// <summary>
        /// Uses the same nameof pairing as the matching RegisterEvent overload, so the hub sees the
        /// same event name on removal as on registration.
        /// </summary>
        public static int UnRegisterEvent(ProcessMonitorSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.ProcessMonitorEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int UnRegisterEvent(AppxDeploymentSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.AppxDeploymentEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int UnRegisterEvent(DeviceChangeSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.DeviceChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int UnRegisterEvent(NetworkEventSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.NetworkChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int UnRegisterEvent(PowerEventSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.PowerEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int UnRegisterEvent(RegistryChangeEventSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.RegistryChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        /// <summary>
        /// Builds a one-key argument object in which only FriendlyName is set and every other key
        /// field stays at its default, then unregisters it as a registry change subscription.
        /// </summary>
        public static int UnregisterRegistryEvent(string friendlyName)
        {
            var keys = new List<RegistryChangeSubscription>();
            keys.Add(new RegistryChangeSubscription
            {
                FriendlyName = friendlyName
            });

            var subArgs = new RegistryChangeEventSubArgs { Keys = keys.ToArray() };
            return UnRegisterEvent(subArgs);
        }

        /// <summary>
        /// Adds one key per name in input order. An empty array sends an empty Keys array, and a
        /// null array throws NullReferenceException in the foreach before any request is made.
        /// </summary>
        public static int UnregisterRegistryEvents(string[] friendlyNames)
        {
            var keys = new List<RegistryChangeSubscription>();
            foreach (string friendlyName in friendlyNames)
            {
                keys.Add(new RegistryChangeSubscription
                {
                    FriendlyName = friendlyName
                });
            }
            var subArgs = new RegistryChangeEventSubArgs { Keys = keys.ToArray() };
            return UnRegisterEvent(subArgs);
        }

        public static int UnRegisterEvent(ScheduleSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.ScheduleEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        
        public static int UnRegisterEvent(SessionChangeSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription() { Name = nameof(KnownEvents.SessionChangeEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }
        public static int UnRegisterEvent(WlanEventSubArgs eventSubArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription()
            { Name = nameof(KnownEvents.WlanNotificationEvent), SubscriptionArgsJson = eventSubArgs.ToJson() });
        }

        /// <summary>
        /// Same pattern for app deployment subscriptions: a single entry carrying only
        /// FriendlyName.
        /// </summary>
        public static int UnRegisterAppxDeploymentEvent(string friendlyName)
        {
            var subArgs = new AppxDeploymentSubArgs { Apps = new[] { new AppxDeploymentSubscription { FriendlyName = friendlyName } } };
            return UnRegisterEvent(subArgs);
        }

        /// <summary>
        /// Plural form with the same ordering, empty-array and null-array behaviour as
        /// UnregisterRegistryEvents.
        /// </summary>
        public static int UnRegisterAppxDeploymentEvents(string[] friendlyNames)
        {
            var apps = new List<AppxDeploymentSubscription>();
            foreach (string friendlyName in friendlyNames)
            {
                apps.Add(new AppxDeploymentSubscription
                {
                    FriendlyName = friendlyName
                });
            }
            var subArgs = new AppxDeploymentSubArgs { Apps = apps.ToArray() };
            return UnRegisterEvent(subArgs);
        }

        public static int UnRegisterDeviceChangeEvent(string friendlyName)
        {
            var subArgs = new DeviceChangeSubArgs { Devices = new[] { new DeviceChangeSubscription { FriendlyName = friendlyName } } };
            return UnRegisterEvent(subArgs);
        }

        /// <summary>
        /// Device entries are built the same way, one per friendly name.
        /// </summary>
        public static int UnRegisterDeviceChangeEvents(string[] friendlyNames)
        {
            var devices = new List<DeviceChangeSubscription>();
            foreach (string friendlyName in friendlyNames)
            {
                devices.Add(new DeviceChangeSubscription
                {
                    FriendlyName = friendlyName
                });
            }
            var subArgs = new DeviceChangeSubArgs { Devices = devices.ToArray() };
            return UnRegisterEvent(subArgs);
        }

        public static int UnRegisterProcessMonitorEvent(string friendlyName)
        {
            var subArgs = new ProcessMonitorSubArgs { Apps = new[] { new ProcessMonitorSubscription { FriendlyName = friendlyName } } };
            return UnRegisterEvent(subArgs);
        }

        public static int UnRegisterProcessMonitorEvents(string[] friendlyNames)
        {
            var apps = new List<ProcessMonitorSubscription>();
            foreach (string friendlyName in friendlyNames)
            {
                apps.Add(new ProcessMonitorSubscription
                {
                    FriendlyName = friendlyName
                });
            }
            var subArgs = new ProcessMonitorSubArgs { Apps = apps.ToArray() };
            return UnRegisterEvent(subArgs);
        }

        /// <summary>
        /// In these schedule helpers an entry is identified by TaskName rather than FriendlyName.
        /// </summary>
        public static int UnRegisterScheduleEvent(string taskName)
        {
            var subArgs = new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = taskName } } };
            return UnRegisterEvent(subArgs);
        }

        /// <summary>
        /// One schedule entry per task name, in input order, sent in a single request.
        /// </summary>
        public static int UnRegisterScheduleEvents(string[] taskNames)
        {
            var schedules = new List<ScheduleSubscription>();
            foreach (string taskName in taskNames)
            {
                schedules.Add(new ScheduleSubscription
                {
                    TaskName = taskName
                });
            }
            var subArgs = new ScheduleSubArgs { Schedules = schedules.ToArray() };
            return UnRegisterEvent(subArgs);
        }
    }
}
