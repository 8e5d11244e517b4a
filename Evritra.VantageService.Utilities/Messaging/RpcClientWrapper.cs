/*
 * Sends contract requests through an RpcClient as JSON and parses the JSON reply into a Response.
 */
using Evritra.Vantage;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.Messaging {
   public class RpcClientWrapper : IRpcClientWrapper
   {
      public Response SendRequest(Request request)
      {
         try
         {
            // Each call builds a new RpcClient and passes null for the two trailing arguments.
            return SerializeUtil.Serialization<Response>
                                .FromJson(new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D")
                                              .MakeRequest(request.ToJson(), null, null));
         }
         catch (System.Exception e)
         {
            // The request is logged in indented JSON and the exception is not rethrown, so callers
            // get null.
            Logger.Error("Exception while SendRequest(" + request.ToIndentedJson() + "). ErrMsg: " + e.Message);
         }
         return null;
      }

      /// <summary>
      /// Packs the three strings into a Request.
      /// </summary>
      public Response SendRequest(string contract, string command, string payload)
      {
         return SendRequest(new Request()
         {
            Contract = contract,
            Command = command,
            Payload = payload
         });
      }

   }
}
