/*
 * Exposes the OS troubleshooting commands on the OS service through ServiceCommand.Answer. One
 * requests the OS diagnostic scan; the others run one item, either by troubleshooter id or by
 * Control Panel name.
 */
using System;
using BrariRo.ServiceHandlers;
using Evritra.VantageService.Utilities.Contract;

namespace BrariRo.ContractHandlers.OsContract
{
    class OsCommand
    {
        /// <summary>
        /// Ignores the payload.
        /// </summary>
        public static Response GetOsDiags(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => OsService.Instance().HandleOsDiagScanRequest());

        /// <summary>payload: the troubleshooter's id, which msdt.exe runs.</summary>
        public static Response RunOsDiagById(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => OsService.Instance().HandleOsDiagRunByIdRequest(payload));

        /// <summary>payload: the Control Panel item's canonical name, which control.exe opens.</summary>
        public static Response RunOsDiagByName(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => OsService.Instance().HandleOsDiagRunByNameRequest(payload));
    }
}
