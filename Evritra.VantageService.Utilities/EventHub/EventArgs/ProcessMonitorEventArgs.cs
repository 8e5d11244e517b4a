/*
 * Payload for a process monitor event, with the process path, AppxPfn, trigger and optional Pid.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class ProcessMonitorEventArgs : SerializeUtil.Serialization<ProcessMonitorEventArgs>
    {
        public string ProcessFullPath { get; set; }
        public string AppxPfn { get; set; }
        public ProcMonitorTrigger Trigger { get; set; }
        /// <summary>
        /// Pid is left out of the JSON when null instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Pid { get; set; }
    }
}
