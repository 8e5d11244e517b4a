/*
 * Routes each add-in request to a command handler by looking up its contract and command in a
 * two-level map. Either string may carry an @ and a version number, and a bare name counts as
 * version 1. A matching handler gets the payload and progress callback and its Response is
 * returned as is; an unknown pair yields a 404 response, and any exception, from parsing or from
 * the handler, becomes a response with the exception's HResult and message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evritra.VantageService.Utilities.Contract;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.GetAddinVersionCommand;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadCdRomDrivesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadDisplaysInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadInstalledProgramsInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadKeyboardsInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadMemoryDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadMotherboardDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadMouseDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadNetworkDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadOperatingSystemsInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadPrinterDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadProcessorsInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadSoundCardsInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadStartupProgramsInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadStorageDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadVideoCardDevicesInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.LoadWebBrowsersInfo;
using Evritra.Vantage.Snapshot.UserAddin.ContractHandlers.UpdateBaselineCommand;

namespace Evritra.Vantage.Snapshot.UserAddin.Entry
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Matches the Handle and HandleV2 signatures of the command classes, so their method
        /// groups can be stored as map values.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        /// <summary>
        /// Outer keys are (contract name, version), inner keys (command name, version);
        /// GetAddinVersionCommand has entries for versions 1 and 2. Keys are the names requests
        /// send, which can differ from class names, as LoadProcessorInfoCommand shows.
        /// </summary>
        public static readonly Dictionary<(string, double), Dictionary<(string, double), CommandHandler>> ContractHandlerMap = new Dictionary<(string, double), Dictionary<(string, double), CommandHandler>>
        {
            {
                ("Evritra.Vantage.Snapshot.UserAddin", 1),
                new Dictionary<(string, double), CommandHandler>
                {
                    {("LoadProcessorInfoCommand", 1), LoadProcessorsInfoCommand.Handle},
                    {("LoadInstalledProgramsInfoCommand", 1), LoadInstalledProgramsInfoCommand.Handle},
                    {("LoadVideoCardsInfoCommand", 1), LoadVideoCardsInfoCommand.Handle},
                    {("LoadMemoryInfoCommand", 1), LoadMemoryInfoCommand.Handle},
                    {("LoadMotherboardInfoCommand", 1), LoadMotherboardInfoCommand.Handle},
                    {("LoadSoundCardsInfoCommand", 1), LoadSoundCardsInfoCommand.Handle},
                    {("LoadStartupProgramsInfoCommand", 1), LoadStartupProgramsInfoCommand.Handle},
                    {("LoadDisplayDevicesInfoCommand", 1), LoadDisplayDevicesInfoCommand.Handle},
                    {("LoadKeyboardDevicesInfoCommand", 1), LoadKeyboardDevicesInfoCommand.Handle},
                    {("LoadPrinterDevicesInfoCommand", 1), LoadPrinterDevicesInfoCommand.Handle},
                    {("LoadMouseDevicesInfoCommand", 1), LoadMouseDevicesInfoCommand.Handle},
                    {("LoadWebBrowsersInfoCommand", 1), LoadWebBrowsersInfoCommand.Handle},
                    {("LoadCdRomDrivesInfoCommand", 1), LoadCdRomDrivesInfoCommand.Handle},
                    {("LoadOperatingSystemsInfoCommand", 1), LoadOperatingSystemsInfoCommand.Handle},
                    {("UpdateBaselineCommand", 1), UpdateBaselineCommand.Handle},
                    {("GetAddinVersionCommand", 1), GetAddinVersionCommand.Handle},
                    {("GetAddinVersionCommand", 2), GetAddinVersionCommand.HandleV2},
                    {("LoadNetworkDevicesInfoCommand", 1), LoadNetworkDevicesInfoCommand.Handle},
                    {("LoadStorageDevicesInfoCommand", 1), LoadStorageDevicesInfoCommand.Handle}
                }
            }
        };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // "Evritra.Vantage.Snapshot.UserAddin" and "Evritra.Vantage.Snapshot.UserAddin@1"
                // both parse to version 1 and hit the same entry.
                var (contractName, contractVersion) = SplitByAtSymbol(req.Contract);
                var (commandName, commandVersion) = SplitByAtSymbol(req.Command);

                // Both levels are checked before indexing, since the indexer would throw
                // KeyNotFoundException on a missing key.
                if (ContractHandlerMap.ContainsKey((contractName, contractVersion)) &&
                    ContractHandlerMap[(contractName, contractVersion)]
                        .ContainsKey((commandName, commandVersion)))
                {
                    var commandHandler = ContractHandlerMap[(contractName, contractVersion)][(commandName, commandVersion)];
                    return commandHandler(req.Payload, progressCallback);
                }

                // The error text reuses the original request strings, including any @version,
                // joined by a hyphen.
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.OneOff
                };
            }
            catch (Exception e)
            {
                // Covers null or malformed contract and command strings as well as exceptions
                // thrown inside the handler; no Type is set on this response.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message
                };
            }
        }

        /// <summary>
        /// Splits "Name@2" into ("Name", 2.0); a value with no @ keeps the whole string and version
        /// 1.
        /// </summary>
        private static (string name, double version) SplitByAtSymbol(string value)
        {
            string name = value;
            double version = 1;

            // A null value throws here, which HandleRequest catches.
            if (value.Contains("@"))
            {
                // With several @ signs, as in "A@2@3", only the first two pieces are used, giving
                // ("A", 2).
                var values = value.Split('@');
                name = values[0];
                // Invariant culture makes "1.5" parse as 1.5 whatever the machine locale; an empty
                // or non-numeric part, as in "A@", throws FormatException.
                version = double.Parse(values[1], CultureInfo.InvariantCulture);
            }

            return (name, version);
        }
    }
}
