/*
 * Answers one request for the UserCdRomDrives module by loading its info through a module
 * interface, with the module's own loader and the raw payload.
 */
using Evritra.Vantage.Snapshot.Core.Helper;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadCdRomDrivesInfo
{
    public class LoadCdRomDrivesInfoCommand : ModuleInterfaceProvider
    {
        public static VantageService.Utilities.Contract.Response
            Handle(string payload, Action<VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            var userModule = UserModulesList.UserCdRomDrives;

            // On true the out string is the data; on false it is the error text, which goes into
            // ErrorDesc with the default error code.
            if (CreateNewModuleInterface().LoadModuleInfo(userModule, userModule.GetLoader(), payload, out var result))
                return new VantageService.Utilities.Contract.Response {Payload = result};

            return new VantageService.Utilities.Contract.Response {ErrorCode = Constants.DefaultErrorCode, ErrorDesc = result};
        }
    }
}
