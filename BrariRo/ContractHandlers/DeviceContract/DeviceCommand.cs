/*
 * Answers the device-info command by serializing the device service's detect response to JSON and
 * passing it to ServiceCommand.Answer.
 */
using System;
using BrariRo.ServiceHandlers;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;

namespace BrariRo.ContractHandlers.DeviceContract
{
    class DeviceCommand
    {
        public static Response GetDeviceInfo(string payload, Action<Response> progresscallback = null) =>
            ServiceCommand.Answer(() => JsonConvert.SerializeObject(DeviceService.Instance().WrapDetectResponse()));
    }
}
