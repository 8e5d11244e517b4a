using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrariRo.ServiceHandlers
{
    /// <summary>What the service handlers share: the request they send to another add-in through the RPC broker,
    /// and the answer of a call that finds its work already running.</summary>
    public abstract class BaseService
    {
        /// <summary>
        /// This is the envelope the host's RPC broker routes to another add-in's contract and
        /// command, with the payload as a JSON string inside it.
        /// </summary>
        protected string BuildRequest(string contract, string command, string payload)
        {
            return new Request { Contract = contract, Command = command, Payload = payload }.ToJson();
        }

        /// <summary>The web API's envelope (Model.BaseResponse) with the given return code, exception and message.</summary>
        protected string Inprocess(string returnCode, string exception, string errorMessage)
        {
            var response = JObject.FromObject(new Model.BaseResponse { ReturnCode = returnCode, ErrorMessage = errorMessage });
            // It is added after FromObject under the lowercase key "exception", beside the
            // envelope's own fields.
            response["exception"] = exception;
            return response.ToString(Formatting.None);
        }
    }
}
