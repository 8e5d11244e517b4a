/*
 * Status reply that tells whether the service is running, under the key serviceIsRunning.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrariRo.PayloadTypes.ServiceContract
{
    public class GetStatusResponse : Serialization<GetStatusResponse>
    {
        [JsonProperty("serviceIsRunning")]
        public bool ServiceIsRunning { get; set; }
    }
}
