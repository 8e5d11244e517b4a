/*
 * Disables the agent's web server under the shared ServiceAgent lock and reports the attempt as a
 * task record. A TaskAction is marked success, or fail with the exception message, and is sent in
 * the finally block. It therefore goes out whether the call returned or threw, and the lock is
 * released in that same block. If the lock cannot be taken within 30 seconds, nothing is attempted
 * or recorded and a LockFail code is returned.
 */
using System;
using System.Threading;
using Common.Model;
using Common.Service;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using BrariRo.Utilities;

namespace BrariRo.ContractHandlers.ServiceContract
{
    static class DisableWebServerCommand
    {
        public static Response DisableWebServer(string payload, Action<Response> progresscallback = null)
        {
            var lockTaken = Monitor.TryEnter(ServiceAgent.Locker, 30000);
            if (lockTaken)
            {
                LudpService.Instance().Info("get lock");
                var ta = new TaskAction()
                {
                    TaskName = "DisableWebServer",
                    TaskParm = "BrariRo.Disable-WebServer"
                };
                try
                {
                    // The record is marked success only if this returns without throwing; the
                    // payload is then the string "true".
                    ServiceAgent.Instance.DisableWebServer();
                    ta.TaskResult = "success";
                    return new Response
                    {
                        ErrorCode = 0,
                        ErrorDesc = string.Empty,
                        Payload = "true",
                        Type = ResponseType.Final
                    };
                }
                catch (Exception ex)
                {
                    LudpService.Instance().SendLog(ex);
                    ta.TaskResult = "fail";
                    ta.TaskMessage = ex.Message;

                    return new Response
                    {
                        ErrorCode = ex.HResult,
                        ErrorDesc = ex.Message
                    };
                }
                finally
                {
                    LudpService.Instance().Send(ta);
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
