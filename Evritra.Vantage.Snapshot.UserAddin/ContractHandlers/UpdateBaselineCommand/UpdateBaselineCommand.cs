/*
 * Passes the raw payload to the module interface's UpdateBaselineUser and maps its bool result:
 * the out text becomes Payload on success, or ErrorDesc with the default error code on failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.Contract;

namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.UpdateBaselineCommand
{
    public class UpdateBaselineCommand : ModuleInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            if (CreateNewModuleInterface().UpdateBaselineUser(payload, out var result))
                return new Response { Payload = result };

            return new Response { ErrorCode = Constants.DefaultErrorCode, ErrorDesc = result };
        }
    }
}
