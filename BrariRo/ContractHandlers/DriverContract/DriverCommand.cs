/*
 * Maps each driver command to one call on the driver service, wrapped in ServiceCommand.Answer so
 * every handler returns a Response. Only StartDriverInstall and SetDriverConfirmation pass the
 * payload on; the other handlers ignore it. No handler uses the progress callback. A scan is
 * started, then polled for progress or status, or cancelled. An install is started with a package
 * list and its status polled.
 */
using System;
using BrariRo.ServiceHandlers;
using Evritra.VantageService.Utilities.Contract;

namespace BrariRo.ContractHandlers.DriverContract
{
    class DriverCommand
    {
        /// <summary>
        /// Takes no payload; the later scan commands act on the service's own state rather than on
        /// anything this call returns.
        /// </summary>
        public static Response StartDriverScan(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().HandleDetectRequest());

        public static Response GetDriverScanProgress(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().AdupTvsuProgressBar());

        public static Response CancelDriverScan(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().AdupScanCancel());

        public static Response GetDriverScanStatus(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().AdupStatus());

        /// <summary>payload: the packages to install, as the scan lists them, e.g. [{"ID":"n2hwk07w","Severity":"Critical"}].</summary>
        public static Response StartDriverInstall(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().HandleAdupInstallRequest(payload));

        /// <summary>
        /// Payload is ignored; the install to report on is the one the service already holds.
        /// </summary>
        public static Response GetDriverInstallStatus(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().AdupInstallStatus());

        /// <summary>payload: "Yes" lets the install's status be read; anything else makes it wait.</summary>
        public static Response SetDriverConfirmation(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => DriverService.Instance().Confirmation(payload));
    }
}
