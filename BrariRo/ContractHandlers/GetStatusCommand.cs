/*
 * Reports whether the service agent is running, after asking it to start its policy. The work runs
 * while holding ServiceAgent.Locker, the same lock the web server enable and disable commands
 * take, so none of the three overlap. On success the payload is the JSON of a GetStatusResponse.
 */
using System;
using System.Threading;
using Common.Service;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using BrariRo.PayloadTypes.ServiceContract;
using BrariRo.Utilities;

namespace BrariRo.ContractHandlers
{
    public static class GetStatusCommand
    {
        public static Response GetStatus(string payload, Action<Response> progresscallback = null)
        {
            // Waits up to 30000 ms (30 seconds) for the lock; if it is not taken, nothing runs and
            // the LockFail code below is returned.
            var lockTaken = Monitor.TryEnter(ServiceAgent.Locker, 30000);
            if (lockTaken)
            {
                LudpService.Instance().Info("get lock");
                try
                {
                    ServiceAgent.Instance.StartPolicy();
                    var response = new GetStatusResponse() { ServiceIsRunning = ServiceAgent.Instance.ServiceIsRunning };
                    var payloadjson = response.ToJson();
                    Logger.Info(payloadjson);
                    return new Response
                    {
                        ErrorCode = 0,
                        ErrorDesc = String.Empty,
                        Payload = payloadjson,
                        Type = ResponseType.Final
                    };
                }
                catch (Exception ex)
                {
                    LudpService.Instance().SendLog(ex);

                    // A failure response carries the exception's HResult and message but leaves
                    // Payload and Type unset.
                    return new Response
                    {
                        ErrorCode = ex.HResult,
                        ErrorDesc = ex.Message
                    };
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(ServiceAgent.Locker);
                }
            }

            return new Response
            {
                ErrorCode = Convert.ToInt32(Constants.ErrorCode.LockFail)
            };
        }
    }
}
