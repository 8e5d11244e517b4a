/*
 * The outcome of a message request, written as result and description attributes in XML and as
 * JSON properties.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.Contract.Messaging
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "MessageRequestResult", Namespace = null)]
    public sealed class MessageRequestResult : Serialization<MessageRequestResult>
    {
        /// <summary>
        /// StringEnumConverter writes the enum to JSON as its member name instead of its number;
        /// with no JsonProperty the JSON key stays Result.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "result")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Result Result { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "description")]
        [JsonProperty("description")]
        public string Description { get; set; }
    }

}
