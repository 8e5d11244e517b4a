/*
 * Routes a request to its handler by looking up its contract name, then its command name, in a
 * two-level table. The handler is then invoked with the payload and progress callback. Only the
 * "BrariRo" contract is registered, with one entry per command. An unknown contract or command
 * yields a Final response with code 404 and a description naming both. An exception thrown during
 * lookup or by a handler becomes a response carrying its HResult and message.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using BrariRo.ContractHandlers;
using BrariRo.ContractHandlers.DeviceContract;
using BrariRo.ContractHandlers.DriverContract;
using BrariRo.ContractHandlers.HardwareContract;
using BrariRo.ContractHandlers.OsContract;
using BrariRo.ContractHandlers.ServiceContract;

namespace BrariRo.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, so "get-status" does not
        /// match "Get-Status". Adding a command means adding an entry here whose method matches the
        /// CommandHandler signature.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>()
            {
                {
                    "BrariRo",
                    new Dictionary<string, CommandHandler>()
                    {
                        {
                            "Get-Status",
                            GetStatusCommand.GetStatus
                        },
                        {
                            "Enable-WebServer",
                            EnableWebServerCommand.EnableWebServer
                        },
                        {
                            "Disable-WebServer",
                            DisableWebServerCommand.DisableWebServer
                        },
                        {
                            "Start-SysDiag",
                            HardwareCommand.StartSysDiag
                        },
                        {
                            "Start-ModuleDiag",
                            HardwareCommand.StartModuleDiag
                        },
                        {
                            "Cancel-SysDiag",
                            HardwareCommand.CancelSysDiag
                        },
                        {
                            "Get-SysDiagState",
                            HardwareCommand.GetSysDiagState
                        },
                        {
                            "Start-DriverScan",
                            DriverCommand.StartDriverScan
                        },
                        {
                            "Get-DriverScanProgress",
                            DriverCommand.GetDriverScanProgress
                        },
                        {
                            "Cancel-DriverScan",
                            DriverCommand.CancelDriverScan
                        },
                        {
                            "Get-DriverScanStatus",
                            DriverCommand.GetDriverScanStatus
                        },
                        {
                            "Start-DriverInstall",
                            DriverCommand.StartDriverInstall
                        },
                        {
                            "Get-DriverInstallStatus",
                            DriverCommand.GetDriverInstallStatus
                        },
                        {
                            "Set-DriverConfirmation",
                            DriverCommand.SetDriverConfirmation
                        },
                        {
                            "Get-OsDiags",
                            OsCommand.GetOsDiags
                        },
                        {
                            "Run-OsDiagById",
                            OsCommand.RunOsDiagById
                        },
                        {
                            "Run-OsDiagByName",
                            OsCommand.RunOsDiagByName
                        },
                        {
                            "Get-DeviceInfo",
                            DeviceCommand.GetDeviceInfo
                        }
                    }
                }
            };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both keys must exist. For example, contract "BrariRo" with command "Get-Foo"
                // fails the second check and falls to the 404 branch. A null Contract or Command
                // makes ContainsKey throw ArgumentNullException, which the catch below turns into
                // an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler's Response is returned unchanged; a handler that throws lands in
                    // the catch below.
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload, progressCallback);
                }
                else
                {
                    // For example, contract "BrariRo" with command "Stop-X" gives ErrorDesc
                    // "BrariRo-Stop-X is not supported".
                    var response = new Response
                    {
                        ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                        ErrorCode = 404, //not define yet
                        Type = ResponseType.Final
                    };
                    return response;
                }
            }
            catch (Exception e)
            {
                // Unlike the 404 response, this one leaves Type and Payload unset.
                var response = new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message
                };
                return response;
            }
        }
    }
}
