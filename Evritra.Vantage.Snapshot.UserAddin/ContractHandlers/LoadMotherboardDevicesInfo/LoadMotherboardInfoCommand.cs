/*
 * Loads info for the UserMotherboardDevices module by passing it, its loader and the unchanged
 * payload to a module interface.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.Vantage.Snapshot.Core.Helper;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadMotherboardDevicesInfo
{
    public class LoadMotherboardInfoCommand : ModuleInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var userModule = UserModulesList.UserMotherboardDevices;

            // True sends the out text back as Payload; false sends it as ErrorDesc with the
            // default error code.
            if (CreateNewModuleInterface().LoadModuleInfo(userModule, userModule.GetLoader(), payload, out var result))
                return new Response {Payload = result};

            return new Response {ErrorCode = Constants.DefaultErrorCode, ErrorDesc = result};
        }
    }
}
