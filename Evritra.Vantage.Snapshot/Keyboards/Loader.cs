/*
 * Adapts Keyboard's dictionaries to DeviceLoader. The ID comes from the "DeviceID" key, and three
 * entries are renamed to snapshot property names. For example, the dictionary's "Name" value is
 * stored as "SnapshotName".
 */
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Keyboards
{
    /// <summary>
    /// Keyboards loader
    /// </summary>
    internal class Loader : DeviceLoader<Dictionary<string, string>>
    {
        public const string KeyboardId = "DeviceID";
        public const string KeyboardName = "Name";
        public const string KeyboardManufacturer = "Manufacturer";
        public const string KeyboardDriverVersion = "DriverVersion";

        public const string SnapshotKeyboardTypeName = "SystemInfoKeyboard";
        public const string SnapshotKeyboardName = "SnapshotName";
        public const string SnapshotKeyboardManufacturer = "SystemInfoKeyboardManufacturer";
        public const string SnapshotKeyboardDriverVersion = "SystemInfoKeyboardDriverVersion";

        protected override string DeviceTypeName => SnapshotKeyboardTypeName;

        protected override List<Dictionary<string, string>> GetDevices() => new Keyboard().GetKeyboards();

        /// <summary>
        /// A missing key throws here. DeviceLoader catches the exception and answers UNABLE_TO_READ
        /// for the whole module.
        /// </summary>
        protected override string GetDeviceId(Dictionary<string, string> keyboard) => keyboard[KeyboardId];

        protected override IEnumerable<(string Name, string Value)> GetProperties(Dictionary<string, string> keyboard) => new[]
        {
            (SnapshotKeyboardName, keyboard[KeyboardName]),
            (SnapshotKeyboardManufacturer, keyboard[KeyboardManufacturer]),
            (SnapshotKeyboardDriverVersion, keyboard[KeyboardDriverVersion]),
        };
    }
}
