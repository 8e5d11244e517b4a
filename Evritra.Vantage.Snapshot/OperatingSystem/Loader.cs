/*
 * Merges the operating systems that IOperatingSystem reports into a list of SnapshotDeviceInfo
 * owned by the caller, mapping each source key constant to a snapshot property name. An existing
 * entry is reused when its stored system directory and type name match; otherwise a new entry is
 * added with the OS name as DeviceId and an empty sub-device list. Each entry carries two
 * sub-devices, one for Windows Update settings and one for system restore, which are created on
 * first use and then filled. All entries' current values are cleared before the read.
 */
namespace Evritra.Vantage.Snapshot.OperatingSystem
{
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Core.Helper;

    internal class Loader : ILoader
    {
        /// <summary>
        /// These are the keys of the dictionaries built by OperatingSystem.GetOperatingSystem. The
        /// Snapshot-prefixed constants below are the type and property names written into
        /// SnapshotDeviceInfo, including the two sub-device type names.
        /// </summary>
        public const string OperatingSystemName = "Name";
        public const string OperatingSystemBuildNumber = "BuildNumber";
        public const string OperatingSystemDirectXVersion = "DirectXVersion";
        public const string OperatingSystemWindowsDir = "WindowsDirectory";
        public const string OperatingSystemSystemDir = "SystemDirectory";
        public const string OperatingSystemSystemName = "SystemName";
        public const string OperatingSystemUserName = "UserName";
        public const string OperatingSystemAutomaticUpdates = "AutomaticUpdates";
        public const string OperatingSystemLastChecked = "Lastchecked";
        public const string OperatingSystemSystemRestoreEnabled = "SystemRestoreEnabled";
        public const string OperatingSystemBaseScore = "BaseScore";
        public const string OperatingSystemProcessorSubscore = "ProcessorSubscore";
        public const string OperatingSystemMemoryRamSubscore = "MemoryRAMSubscore";
        public const string OperatingSystemGraphicsAeroSubscore = "GraphicsAeroSubscore";
        public const string OperatingSystemGamingGraphicsSubscore = "GamingGraphicsSubscore";
        public const string OperatingSystemPrimaryDiskSubscore = "PrimaryDiskSubscore";
        public const string OperatingSystemAssessmentState = "AssessmentState";
        public const string OperatingSystemAssessmentDate = "AssessmentDate";

        public const string SnapshotOperatingSystemTypeName = "SystemInfoOperatingSystem";
        public const string SnapshotOperatingSystemName = "SnapshotName";
        public const string SnapshotOperatingSystemBuildNumber = "SystemInfoOperatingSystemBuildNumber";
        public const string SnapshotOperatingSystemDirectXVersion = "SystemInfoOperatingSystemDirectXVersion";
        public const string SnapshotOperatingSystemWindowsDir = "SystemInfoOperatingSystemWindowsDirectory";
        public const string SnapshotOperatingSystemSystemDir = "SystemInfoOperatingSystemSystemDirectory";
        public const string SnapshotOperatingSystemSystemName = "SystemInfoOperatingSystemSystemName";
        public const string SnapshotOperatingSystemUserName = "SystemInfoOperatingSystemUserName";
        public const string SnapshotOperatingSystemBaseScore = "SystemInfoOperatingSystemBaseScore";
        public const string SnapshotOperatingSystemProcessorSubscore = "SystemInfoOperatingSystemProcessorSubscore";
        public const string SnapshotOperatingSystemMemoryRamSubscore = "SystemInfoOperatingSystemMemoryRAMSubscore";
        public const string SnapshotOperatingSystemGraphicsAeroSubscore = "SystemInfoOperatingSystemGraphicsAeroSubscore";
        public const string SnapshotOperatingSystemGamingGraphicsSubscore = "SystemInfoOperatingSystemGamingGraphicsSubscore";
        public const string SnapshotOperatingSystemPrimaryDiskScore = "SystemInfoOperatingSystemPrimaryDiskSubscore";
        public const string SnapshotOperatingSystemAssessmentState = "SystemInfoOperatingSystemAssessmentState";
        public const string SnapshotOperatingSystemAssessmentDate = "SystemInfoOperatingSystemAssessmentDate";
        public const string SnapshotOperatingSystemWindowsUpdateInfo = "SystemInfoOperatingSystemWindowsUpdate";
        public const string SnapshotOperatingSystemAutomaticUpdates = "SystemInfoOperatingSystemAutomaticUpdates";
        public const string SnapshotOperatingSystemLastchecked = "SystemInfoOperatingSystemLastchecked";
        public const string SnapshotOperatingSystemSystemRestorePointInfo = "SystemInfoOperatingSystemSystemRestorePoints";
        public const string SnapshotOperatingSystemSystemRestoreEnabled = "SystemInfoOperatingSystemSystemRestoreEnabled";

        private readonly IOperatingSystem _operatingSystem;
        public Loader() => _operatingSystem = new OperatingSystem();

        /// <summary>
        /// Accepts any IOperatingSystem implementation in place of the default WMI-backed
        /// OperatingSystem.
        /// </summary>
        public Loader(IOperatingSystem operatingSystems) => _operatingSystem = operatingSystems;

        /// <summary>
        /// Returns UNABLE_TO_READ when the list is null or any read throws, INVALID_DATA when the
        /// list is still empty afterwards, and SUCCESS otherwise. A throw from GetOperatingSystem
        /// skips the whole loop, while a throw for one OS entry is logged and the loop continues
        /// with the next.
        /// </summary>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> deviceList, bool forBaseline)
        {
            var result = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            var isSuccessfullyLoaded = true;

            if (deviceList == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                var operatingSystems = _operatingSystem.GetOperatingSystem();

                SnapshotDeviceInfo snapshotOperatingSystem = null;
                // Clearing every entry before matching means an entry with no matching OS in this
                // run ends up with no current values, while matched entries receive fresh ones.
                deviceList.ForEach(v => v.ClearCurrentValues());

                foreach (var currentOperatingSystemInfo in operatingSystems)
                {
                    try
                    {
                        // FirstOrDefault takes the first match, so if the list already holds two
                        // entries with the same system directory, only the first is updated.
                        snapshotOperatingSystem =
                            deviceList.FirstOrDefault(d => IsSameOperatingSystem(d, currentOperatingSystemInfo));
                        if (snapshotOperatingSystem != null)
                        {
                            snapshotOperatingSystem.ClearCurrentValues();
                        }
                        else
                        {
                            // A new entry needs its SubDevices list here, because
                            // PopulateProperties adds the update and restore sub-devices to that
                            // list without creating it.
                            snapshotOperatingSystem = new SnapshotDeviceInfo
                            {
                                DeviceTypeName = SnapshotOperatingSystemTypeName,
                                DeviceId = currentOperatingSystemInfo[OperatingSystemName],
                                SubDevices = new List<SnapshotDeviceInfo>()
                            };
                            // The new entry is added to the caller's list in place; the list
                            // serves as both input and output.
                            deviceList.Add(snapshotOperatingSystem);
                        }

                        PopulateProperties(snapshotOperatingSystem, currentOperatingSystemInfo, forBaseline);
                    }
                    catch (System.Exception innerEx)
                    {
                        ErrorHandler.GetInstance().Handle(innerEx);
                        isSuccessfullyLoaded = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                isSuccessfullyLoaded = false;
            }

            if (!isSuccessfullyLoaded)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (deviceList == null || deviceList.Count == 0)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
            }

            return result;
        }

        /// <summary>
        /// Matching uses the BaseValue of the stored system directory property rather than
        /// DeviceId, so an entry is recognised by its system directory even if the caption used as
        /// DeviceId changes. When no such property exists, the left side is null.
        /// </summary>
        private bool IsSameOperatingSystem(SnapshotDeviceInfo snapshotDevice,
            Dictionary<string, string> wmiDevice) =>
            StringHelper.Equals(snapshotDevice.GetPropertyByName(SnapshotOperatingSystemSystemDir)?.BaseValue,
                wmiDevice[OperatingSystemSystemDir]) &&
            StringHelper.Equals(SnapshotOperatingSystemTypeName, snapshotDevice.DeviceTypeName);

        private void PopulateProperties(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDevice,
            bool forBaseline)
        {
            // Each tuple maps a key of the source dictionary (Item1) to the snapshot property name
            // it is stored under (Item2). A missing key makes the indexer throw, and
            // LoadInformation catches that for the current entry.
            var propertiesList = new List<System.Tuple<string, string>>
            {
                System.Tuple.Create(OperatingSystemName, SnapshotOperatingSystemName),
                System.Tuple.Create(OperatingSystemBuildNumber, SnapshotOperatingSystemBuildNumber),
                System.Tuple.Create(OperatingSystemDirectXVersion, SnapshotOperatingSystemDirectXVersion),
                System.Tuple.Create(OperatingSystemWindowsDir, SnapshotOperatingSystemWindowsDir),
                System.Tuple.Create(OperatingSystemSystemDir, SnapshotOperatingSystemSystemDir),
                System.Tuple.Create(OperatingSystemSystemName, SnapshotOperatingSystemSystemName),
                System.Tuple.Create(OperatingSystemUserName, SnapshotOperatingSystemUserName),
            };

            foreach (var item in propertiesList)
            {
                snapshotDevice.SetPropertyValue(item.Item2, wmiDevice[item.Item1], forBaseline);
            }

            // Both sub-devices must exist before the Find calls below, which use the result
            // without a null check. Creating each one only when it is absent keeps exactly one of
            // each across repeated loads.
            if (snapshotDevice.SubDevices.Find(d => d.DeviceTypeName == SnapshotOperatingSystemWindowsUpdateInfo) ==
                null)
            {
                snapshotDevice.SubDevices.Add(new SnapshotDeviceInfo
                {
                    DeviceTypeName = SnapshotOperatingSystemWindowsUpdateInfo, DeviceId = string.Empty
                });
            }

            if (snapshotDevice.SubDevices.Find(d =>
                    d.DeviceTypeName == SnapshotOperatingSystemSystemRestorePointInfo) == null)
            {
                snapshotDevice.SubDevices.Add(new SnapshotDeviceInfo
                {
                    DeviceTypeName = SnapshotOperatingSystemSystemRestorePointInfo, DeviceId = string.Empty
                });
            }

            // AutomaticUpdates and Lastchecked are written to the Windows Update sub-device, not
            // to the OS entry itself.
            snapshotDevice.SubDevices.Find(d => d.DeviceTypeName == SnapshotOperatingSystemWindowsUpdateInfo)
                .SetPropertyValue(SnapshotOperatingSystemAutomaticUpdates, wmiDevice[OperatingSystemAutomaticUpdates],
                    forBaseline);

            snapshotDevice.SubDevices.Find(d => d.DeviceTypeName == SnapshotOperatingSystemWindowsUpdateInfo)
                .SetPropertyValue(SnapshotOperatingSystemLastchecked, wmiDevice[OperatingSystemLastChecked],
                    forBaseline);

            // The restore flag arrives as the string "True" or "False", or as an empty string when
            // it could not be read.
            snapshotDevice.SubDevices.Find(d => d.DeviceTypeName == SnapshotOperatingSystemSystemRestorePointInfo)
                .SetPropertyValue(SnapshotOperatingSystemSystemRestoreEnabled,
                    wmiDevice[OperatingSystemSystemRestoreEnabled], forBaseline);
        }
    }
}
