/*
 * A serializable request that names a contract, command, payload and target add-in, and whose id
 * also names an existing system wait handle that can be opened under that name.
 */
using System;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.Contract
{
    [JsonObject("request")]
    public sealed class Request : Serialization<Request>
    {
        /// <summary>
        /// Random 32 hex digit part of the id, new for each instance; the Id setter can replace it.
        /// </summary>
        private string _id = Guid.NewGuid().ToString("N");

        [JsonProperty("contract")]
        public string Contract { get; set; }

        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("payload")]
        public string Payload { get; set; }

        [JsonProperty("targetAddin")]
        public string TargetAddin { get; set; }

        [JsonProperty("cancelEvent")]
        public string Id
        {
            get { return Contract + "-" + Command + "#" + _id; }
            set
            {
                // The pattern is unanchored, so Evritra.Vantage.EventHub-FireEvent#abc matches and
                // only abc is kept. The getter then rebuilds the prefix from the current Contract
                // and Command, and a value that does not match is ignored.
                if (value != null && Regex.IsMatch(value, @"\w+-\w+#\w+"))
                {
                    _id = value.Split('#')[1];
                }
            }
        }

        [XmlIgnore, JsonIgnore]
        public EventWaitHandle CancelEventHandle
        {
            get
            {
                // OpenExisting throws if no handle of this name exists; Synchronize rights only
                // allow waiting on it.
                return EventWaitHandle.OpenExisting(Id, EventWaitHandleRights.Synchronize);
            }
        }

    }
}
