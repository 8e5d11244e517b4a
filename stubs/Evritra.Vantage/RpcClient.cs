// Stand-in for the Vantage service's RPC broker and the add-ins that answer behind it
// (EventHub, HardwareScan, SystemUpdate). It answers from the "rpc" section of the
// stand-in file that EVRITRA_STUBS_FILE names: contract, then command, then
// { "progress": [responses], "response": response }. A payload written as a JSON
// object or array is sent as its JSON text.
using System;
using Evritra.Stubs;
using Evritra.Vantage.RpcCommon;
using Newtonsoft.Json.Linq;

namespace Evritra.Vantage.RpcCommon
{
    public enum RpcCallbackResult
    {
        SUCCESS = 0,
        NON_SUCCESS,
        Async,
        DD_SCAN_CANCELED
    }
}

namespace Evritra.Vantage
{
    public class RpcClient
    {
        private readonly string _endpoint;

        public RpcClient(string endpoint)
        {
            _endpoint = endpoint;
        }

        public string MakeRequest(string request, Func<string, RpcCallbackResult> callback = null, object state = null)
        {
            var req = JObject.Parse(request);
            var answer = StubsFile.Section("rpc")?[(string)req["contract"] ?? ""]?[(string)req["command"] ?? ""];
            if (answer == null)
            {
                return new JObject { ["errorcode"] = 404, ["errordesc"] = req["contract"] + "-" + req["command"] + " is not answered" }
                    .ToString(Newtonsoft.Json.Formatting.None);
            }

            foreach (var progress in answer["progress"] ?? new JArray())
            {
                var result = callback?.Invoke(AsResponse(progress)) ?? RpcCallbackResult.SUCCESS;
                if (result != RpcCallbackResult.SUCCESS && result != RpcCallbackResult.Async)
                    break;
            }

            return AsResponse(answer["response"] ?? new JObject());
        }

        private static string AsResponse(JToken response)
        {
            var copy = (JObject)response.DeepClone();
            if (copy["payload"] is JContainer payload)
                copy["payload"] = payload.ToString(Newtonsoft.Json.Formatting.None);
            return copy.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
