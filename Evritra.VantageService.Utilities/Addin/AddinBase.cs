/*
 * Turns the host's string calls into typed Request and Response objects. Each request is parsed
 * from JSON and checked against the EventHub contract and its event-received command. An event's
 * payload becomes an Event, and its name, parsed case-insensitively into KnownEvents, picks a
 * handler that gets typed arguments. Every handler is an empty virtual, so a subclass overrides
 * only the events it cares about.
 */
using System;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// The host's IAddin for an add-in: an EventHub "EventRecieved" request goes to the On… method that the
    /// event's name picks (OnCustomEvents for any other name); every other request goes to HandleRequest.
    /// </summary>
    public abstract class AddinBase : IAddin
    {
        public abstract string Name { get; }

        public abstract Response HandleRequest(Request req, Action<Response> progressCallback);

        /// <summary>
        /// Explicit implementation, so only callers holding an IAddin reference reach the string
        /// form.
        /// </summary>
        string IAddin.HandleRequest(string request, Action<string> progress)
        {
            var req = Request.FromJson(request);
            if (req.Contract != EventContract.Contract || req.Command != EventContract.EventReceivedCommand)
            {
                // A null Response becomes a null JSON string. A null progress callback drops
                // progress messages instead of failing.
                return HandleRequest(req, response => progress?.Invoke(response?.ToJson()))?.ToJson();
            }

            // Exceptions from parsing the event or from any handler are caught here. They come
            // back as a Final response with the exception's HResult and message, so they never
            // reach the host.
            try
            {
                OnEvent(Event.FromJson(req.Payload));
                // The success reply is Final and leaves ErrorCode at its default.
                return new Response { ErrorDesc = "Succeed", Type = ResponseType.Final }.ToJson();
            }
            catch (Exception e)
            {
                Logger.Error(Name + " failed to handle the event " + req.Payload + ": " + e.Message);
                return new Response { ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.Final }.ToJson();
            }
        }

        private void OnEvent(Event e)
        {
            // TryParse also accepts numeric text. For example, "3" selects NetworkChangeEvent,
            // while an undefined number such as "42" parses but matches no case below and is
            // ignored.
            if (!Enum.TryParse(e.Name, true, out KnownEvents knownEvent))
            {
                OnCustomEvents(e);
                return;
            }

            switch (knownEvent)
            {
                case KnownEvents.AppxDeploymentEvent:
                    OnAppxDeploymentEvent(AppxDeploymentEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.RegistryChangeEvent:
                    OnRegistryChange(RegistryChangeEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.ProcessMonitorEvent:
                    OnProcMonEvent(ProcessMonitorEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.DeviceChangeEvent:
                    OnDeviceChange(DeviceChangeEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.NetworkChangeEvent:
                    OnNetworkChange(NetworkChangeEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.PowerEvent:
                    OnPowerEvent(PowerEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.ScheduleEvent:
                    OnSchedulerEvent(ScheduleEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.SessionChangeEvent:
                    OnSessionChange(SessionChangeEventArgs.FromJson(e.EventArgs));
                    break;
                case KnownEvents.WlanNotificationEvent:
                    OnWlanEvent(WlanEventArgs.FromJson(e.EventArgs));
                    break;
            }
        }

        public virtual void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs) { }

        public virtual void OnRegistryChange(RegistryChangeEventArgs eventArgs) { }

        public virtual void OnProcMonEvent(ProcessMonitorEventArgs eventArgs) { }

        public virtual void OnCustomEvents(Event e) { }

        public virtual void OnDeviceChange(DeviceChangeEventArgs eventArgs) { }

        public virtual void OnNetworkChange(NetworkChangeEventArgs eventArgs) { }

        public virtual void OnPowerEvent(PowerEventArgs eventArgs) { }

        public virtual void OnSchedulerEvent(ScheduleEventArgs eventArgs) { }

        public virtual void OnSessionChange(SessionChangeEventArgs eventArgs) { }

        public virtual void OnWlanEvent(WlanEventArgs eventArgs) { }
    }
}
