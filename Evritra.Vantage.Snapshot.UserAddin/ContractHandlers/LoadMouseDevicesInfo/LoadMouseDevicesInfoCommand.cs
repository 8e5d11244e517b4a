/*
 * Handles the UserMouseDevices module by asking a module interface to load its info with the
 * module's loader and the raw payload.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.Contract;
using Evritra.Vantage.Snapshot.Core.Helper;

namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadMouseDevicesInfo
{
    public class LoadMouseDevicesInfoCommand : ModuleInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var userModule = UserModulesList.UserMouseDevices;

            // The out text is data on true and an error description on false; exceptions are not
            // caught here and rise to the dispatcher.
            if (CreateNewModuleInterface().LoadModuleInfo(userModule, userModule.GetLoader(), payload, out var result))
                return new Response {Payload = result};

            return new Response {ErrorCode = Constants.DefaultErrorCode, ErrorDesc = result};
        }
    }
}
