/*
 * Installed programs come from the registry through InstalledPrograms. Each program is keyed by
 * its name and contributes four properties: name, version, publisher and install date.
 */
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.InstalledPrograms
{
    /// <summary>
    /// Installed programs loader
    /// </summary>
    internal class Loader : DeviceLoader<ISoftwareChange>
    {
        public const string SnapshotInstalledProgramsTypeName = "SystemInfoInstalledPrograms";
        public const string SnapshotInstalledProgramName = "Snapshot_InstalledPrograms_Name";
        public const string SnapshotInstalledProgramVersion = "Snapshot_InstalledPrograms_Version";
        public const string SnapshotInstalledProgramPublisher = "Snapshot_InstalledPrograms_Publisher";
        public const string SnapshotInstalledProgramInstallDate = "Snapshot_InstalledPrograms_InstallDate";

        protected override string DeviceTypeName => SnapshotInstalledProgramsTypeName;

        protected override List<ISoftwareChange> GetDevices() => new InstalledPrograms().GetCurrentSoftwareFromRegistry();

        /// <summary>
        /// The name is the id, so two registry entries with the same name both write into one
        /// snapshot device.
        /// </summary>
        protected override string GetDeviceId(ISoftwareChange program) => program.Name;

        /// <summary>
        /// These names are the property keys stored in the baseline, so renaming one makes old
        /// baselines stop matching it.
        /// </summary>
        protected override IEnumerable<(string Name, string Value)> GetProperties(ISoftwareChange program) => new[]
        {
            (SnapshotInstalledProgramName, program.Name),
            (SnapshotInstalledProgramVersion, program.Version),
            (SnapshotInstalledProgramPublisher, program.Publisher),
            (SnapshotInstalledProgramInstallDate, program.InstallDate),
        };
    }
}
