/*
 * Reads motherboard records and hands them to the DeviceLoader base. Each record is a dictionary
 * keyed by property name, its "Product" entry is the device id, and seven entries become
 * properties named SystemInfoMotherboard plus the key.
 */
namespace Evritra.Vantage.Snapshot.Motherboard
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Motherboard loader: the board with its BIOS
    /// </summary>
    internal class Loader : DeviceLoader<Dictionary<string, string>>
    {
        public const string MotherboardId = "Product";

        public const string SnapshotMotherboardTypeName = "SystemInfoMotherboard";
        public const string SnapshotSystemInfo = "SystemInfoMotherboard{0}";

        private readonly string[] _motherboardProperties =
        {
            "Manufacturer", "Product", "SerialNumber", "Vendor", "ReleaseDate", "BIOSVersion", "SMVersion"
        };

        protected override string DeviceTypeName => SnapshotMotherboardTypeName;

        protected override List<Dictionary<string, string>> GetDevices() => new Motherboard().GetMotherboard();

        protected override string GetDeviceId(Dictionary<string, string> motherboard) => motherboard[MotherboardId];

        /// <summary>
        /// Indexing by key throws KeyNotFoundException when a record lacks any of the seven names.
        /// For example, "BIOSVersion" yields the name "SystemInfoMotherboardBIOSVersion" and that
        /// record's value.
        /// </summary>
        protected override IEnumerable<(string Name, string Value)> GetProperties(Dictionary<string, string> motherboard) =>
            _motherboardProperties.Select(p => (string.Format(SnapshotSystemInfo, p), motherboard[p]));
    }
}
