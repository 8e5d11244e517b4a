/*
 * Connects this add-in to the host application. It is exported as an IAddin so the host can
 * discover it, and it passes each request straight to RequestDispatcher. Each host event is logged
 * as indented JSON. Two kinds of event also reach the ServiceAgent singleton: an app uninstall
 * removes the web server, and every session change is forwarded to it.
 */
using System;
using System.ComponentModel.Composition;
using Evritra.Vantage.Addin;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using BrariRo.Utilities;

namespace BrariRo.Entry
{
    /// <summary>
    /// MEF composition finds this class through the IAddin export contract; no other registration
    /// appears here.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name
        {
            get
            {
                return "BrariRo";
            }
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // The dispatcher's response is returned unchanged, and progressCallback is handed on
            // so the dispatcher can report intermediate responses.
            return RequestDispatcher.HandleRequest(req, progressCallback);
        }

        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
            // Only the Uninstall trigger leads to any action; every other deployment trigger is
            // only logged.
            if (eventArgs.Trigger == AppxDeploymentTrigger.Uninstall)
                ServiceAgent.Instance.UninstallWebServer();
        }

        public override void OnRegistryChange(RegistryChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }

        public override void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }

        public override void OnCustomEvents(Event e)
        {
            Logger.Info(e?.ToIndentedJson());
        }

        public override void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }

        public override void OnNetworkChange(NetworkChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }

        public override void OnPowerEvent(PowerEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }

        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }

        public override void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
            // Forwarding happens after logging, so the event is recorded even if the agent throws.
            ServiceAgent.Instance.HandleSessionChange(eventArgs);
        }

        public override void OnWlanEvent(WlanEventArgs eventArgs)
        {
            Logger.Info(eventArgs?.ToIndentedJson());
        }
    }
}
