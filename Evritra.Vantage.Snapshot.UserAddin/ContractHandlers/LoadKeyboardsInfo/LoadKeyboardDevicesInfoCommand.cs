/*
 * Loads the UserKeyboardDevices module's info via a module interface built by
 * ModuleInterfaceProvider, with the module's loader and the payload as given.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Evritra.VantageService.Utilities.Contract;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers;

namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadKeyboardsInfo
{
    public class LoadKeyboardDevicesInfoCommand : ModuleInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var userModule = UserModulesList.UserKeyboardDevices;

            // Success returns the out text as Payload; failure returns it as ErrorDesc with
            // Constants.DefaultErrorCode.
            if (CreateNewModuleInterface().LoadModuleInfo(userModule, userModule.GetLoader(), payload, out var result))
                return new Response {Payload = result};

            return new Response {ErrorCode = Constants.DefaultErrorCode, ErrorDesc = result};
        }
    }
}
