/*
 * Describes a message queue request and its substitution entries so one object maps to both XML
 * and JSON. Each property carries an XML attribute name and a JSON property name that match, so
 * both forms use the same lower-case keys.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Xml;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.Contract.Messaging
{
    [System.Xml.Serialization.XmlRootAttribute(ElementName= "MessageQueueRequest", Namespace = null)]
    public sealed class MessageQueueRequest : Serialization<MessageQueueRequest>
    {
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName= "id")]
        [JsonProperty("id")]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "associatedApp")]
        [JsonProperty("associatedApp")]
        public string AssociatedApp { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "requestingComponent")]
        [JsonProperty("requestingComponent")]
        public string RequestingComponent { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "fileLocation")]
        [JsonProperty("fileLocation")]
        public string FileLocation { get; set; }

        /// <summary>
        /// In XML the resources appear as a Resources element with Substitution children; in JSON
        /// they appear as a resources array of key and value objects.
        /// </summary>
        [System.Xml.Serialization.XmlArray(ElementName = "Resources")]
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Substitution")]
        [JsonProperty("resources")]
        public Substitution[] Resources { get; set; }
    }

    /// <summary>
    /// One key and value pair, written as key and value attributes in XML and as key and value
    /// properties in JSON.
    /// </summary>
    public sealed class Substitution : Serialization<Substitution>
    {
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "key")]
        [JsonProperty("key")]
        public string Key { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "value")]
        [JsonProperty("value")]
        public string Value { get; set; }
    }

}
