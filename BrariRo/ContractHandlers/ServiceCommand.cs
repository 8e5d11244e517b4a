using System;
using Common.Service;
using Evritra.VantageService.Utilities.Contract;

namespace BrariRo.ContractHandlers
{
    /// <summary>The commands of the service handlers: each handler's JSON answer as the final response, as GetStatusCommand gives it.</summary>
    internal static class ServiceCommand
    {
        public static Response Answer(Func<string> handler)
        {
            try
            {
                // The payload is produced inside the try, so an exception from the handler lands
                // in the catch.
                return new Response
                {
                    ErrorCode = 0,
                    ErrorDesc = string.Empty,
                    Payload = handler(),
                    Type = ResponseType.Final
                };
            }
            catch (Exception ex)
            {
                // The exception is logged before answering. The failure response carries its
                // HResult and message and leaves Type and Payload at their defaults.
                LudpService.Instance().SendLog(ex);

                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message
                };
            }
        }
    }
}
