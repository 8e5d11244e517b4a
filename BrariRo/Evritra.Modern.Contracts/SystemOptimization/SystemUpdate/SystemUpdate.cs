/*
 * JSON shapes for two system update commands: a control request carrying one type string, answered
 * by a status string, and a status request carrying a progress setting and a language, answered by
 * a status string. The JsonProperty attributes fix the camel-case keys on the wire.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

// The payloads of the host's system update add-in (contract "SystemOptimization.SystemUpdate") that
// BrariRo.PayloadTypes.DriverService does not hold: Do-ControlUpdateProgress and Get-UpdateStatus.
namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    public class ControlUpdateRequest : Serialization<ControlUpdateRequest>
    {
        [JsonProperty("control")]
        public Control Control { get; set; }
    }

    public class Control
    {
        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class ControlUpdateResponse : Serialization<ControlUpdateResponse>
    {
        /// <summary>
        /// The JSON key comes from the attribute, not from the C# name, so this property reads and
        /// writes "controlReturn" whatever the property is called.
        /// </summary>
        [JsonProperty("controlReturn")]
        public ControlReturn Controlreturn { get; set; }
    }

    public class ControlReturn
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class SystemUpdateStatusRequest : Serialization<SystemUpdateStatusRequest>
    {
        /// <summary>
        /// This is a string, so any text the caller sets is sent as it stands.
        /// </summary>
        [JsonProperty("reportProgress")]
        public string ReportProgress { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }
    }

    public class SystemUpdateStatusResponse : Serialization<SystemUpdateStatusResponse>
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
