using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.Vantage.Snapshot
{
    /// <summary>
    /// A user's snapshot: its modules, each with the devices the module's loader reads.
    /// </summary>
    public class SnapshotInfo
    {
        /// <summary>
        /// What a loader made of its read
        /// </summary>
        public enum SnapshotInfoReturnCode
        {
            /// <summary>
            /// Declaration order gives the numeric values 0, 1 and 2.
            /// </summary>
            SUCCESS,
            UNABLE_TO_READ,
            INVALID_DATA
        }

        public List<SnapshotModule> Modules { get; set; } = new List<SnapshotModule>();
    }

    /// <summary>
    /// One module of a snapshot (named after its UserModulesList member) and its devices.
    /// </summary>
    public class SnapshotModule
    {
        public string ModuleName { get; set; }

        /// <summary>
        /// Serialized as the member name rather than its number, so renaming a member changes the
        /// JSON text written for it.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SnapshotInfo.SnapshotInfoReturnCode ReturnCode { get; set; }

        public List<SnapshotDeviceInfo> Devices { get; set; } = new List<SnapshotDeviceInfo>();
    }
}
