/*
 * Defines wire shapes with lowercase JSON keys. BaseResponse is a generic envelope: a type, a
 * percentage stored as text, a numeric error code with its description, and a payload string.
 * JwtPayload maps the standard JWT claims plus a custom "who" claim.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrariRo.PayloadTypes
{
    public class BaseResponse : Serialization<BaseResponse>
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("percentage")]
        public string Percentage { get; set; }

        [JsonProperty("errorcode")]
        public int Errorcode { get; set; }

        [JsonProperty("errordesc")]
        public string Errordesc { get; set; }

        /// <summary>
        /// The payload is carried as a string, so any structured content has to be serialized into
        /// it and parsed back out by the caller.
        /// </summary>
        [JsonProperty("payload")]
        public string Payload { get; set; }
    }

    public class JwtPayload
    {
        [JsonProperty("who")]
        public string Who { get; set; }

        /// <summary>
        /// In JWT, iat and exp are NumericDate values, meaning seconds since the Unix epoch; here
        /// they are held as 32-bit ints.
        /// </summary>
        [JsonProperty("iat")]
        public int Iat { get; set; }

        [JsonProperty("exp")]
        public int Exp { get; set; }

        [JsonProperty("aud")]
        public string Aud { get; set; }

        [JsonProperty("iss")]
        public string Iss { get; set; }

        [JsonProperty("sub")]
        public string Sub { get; set; }
    }
}
