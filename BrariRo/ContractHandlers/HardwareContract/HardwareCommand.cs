/*
 * Routes the hardware diagnostic commands to the hardware service through ServiceCommand.Answer.
 * They start a full system diagnosis, start a diagnosis of listed modules, cancel, or read the run
 * state. Only StartModuleDiag passes the payload on.
 */
using System;
using BrariRo.ServiceHandlers;
using Evritra.VantageService.Utilities.Contract;

namespace BrariRo.ContractHandlers.HardwareContract
{
    class HardwareCommand
    {
        public static Response StartSysDiag(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => HardwareService.Instance().HandleSysDiagRequest());

        /// <summary>payload: the modules to scan, e.g. [{"Name":"Memory","Type":1}] (Type 1: the extended tests too).</summary>
        public static Response StartModuleDiag(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => HardwareService.Instance().HandleRunModuleBasedDiagRequest(payload));

        public static Response CancelSysDiag(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => HardwareService.Instance().HandleSysDiagCancelRequest());

        /// <summary>
        /// Payload is ignored here, as it is in StartSysDiag and CancelSysDiag.
        /// </summary>
        public static Response GetSysDiagState(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => HardwareService.Instance().GetSysDiagRunState());
    }
}
