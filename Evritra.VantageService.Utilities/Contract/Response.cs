/*
 * The reply to a request: its type, error code and description, a payload string and optional
 * performance entries, serialized to JSON under the listed property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
namespace Evritra.VantageService.Utilities.Contract
{
    [JsonObject("response")]
    public sealed class Response : Serialization<Response>
    {
        [JsonProperty("type"), DefaultValue(ResponseType.Result)]
        public ResponseType Type { get; set; }

        [Obsolete("Percentage is deprecated, Only for SUPlugin in the time being."), JsonProperty("percentage")]
        public int Percentage { get; set; }

        [JsonProperty("errorcode"), DefaultValue(0)]
        public int ErrorCode { get; set; }
        /// <summary>
        /// DefaultValue only describes the success values and does not assign them, so ErrorDesc on
        /// a new instance stays null until set.
        /// </summary>
        [JsonProperty("errordesc"), DefaultValue("Succeed")]
        public string ErrorDesc { get; set; }

        [JsonProperty("payload"), DefaultValue(null)]
        public string Payload { get; set; }

        [JsonProperty("performance"), DefaultValue(null)]
        public Dictionary<string, string> Performance { get; set; }
    }
}
