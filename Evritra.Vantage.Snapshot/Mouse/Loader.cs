/*
 * Merges the pointing devices that Mouses reports into a list of SnapshotDeviceInfo owned by the
 * caller. An entry whose DeviceId and type name match a device's Name is reused; otherwise a new
 * entry is added. Every entry's current values are cleared first, so an entry whose device is no
 * longer reported keeps only what was stored before. Each device's three properties are written
 * with the forBaseline flag passed through to SetPropertyValue.
 */
namespace Evritra.Vantage.Snapshot.Mouse
{
    using System.Collections.Generic;
    using System.Linq;
    using Core;
    using Core.Helper;

    internal class Loader : ILoader
    {
        public const string MouseName = "Name";
        public const string MouseManufacturer = "Manufacturer";
        public const string MouseDriverVersion = "DriverVersion";

        public const string SnapshotMouseTypeName = "SystemInfoMouse";
        public const string SnapshotMouseName = "SnapshotName";
        public const string SnapshotMouseManufacturer = "SystemInfoMouseManufacturer";
        public const string SnapshotMouseDriverVersion = "SystemInfoMouseDriverVersion";

        private readonly IMouses _mouses;
        /// <summary>
        /// The parameterless constructor reads devices through the WMI-backed Mouses; the other
        /// constructor accepts any IMouses implementation.
        /// </summary>
        public Loader() => _mouses = new Mouses();
        public Loader(IMouses mouses) => _mouses = mouses;

        /// <summary>
        /// Returns UNABLE_TO_READ when the list is null or any read throws, INVALID_DATA when the
        /// list is still empty afterwards, and SUCCESS otherwise. Entries already in the list count
        /// toward this, so a read that finds no devices still succeeds when the list was not empty.
        /// </summary>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(
            List<SnapshotDeviceInfo> snapshotMouseDevices, bool forBaseline)
        {
            var result = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            var isSuccessfullyLoaded = true;

            if (snapshotMouseDevices == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                var mouses = _mouses.GetMouse();

                SnapshotDeviceInfo snapshotDevice = null;
                snapshotMouseDevices.ForEach(v => v.ClearCurrentValues());

                foreach (var wmiMouse in mouses)
                {
                    // A failure on one device is logged and turns the result into UNABLE_TO_READ,
                    // but the loop goes on with the remaining devices.
                    try
                    {
                        snapshotDevice = snapshotMouseDevices.FirstOrDefault(d => IsSameMouseDevice(d, wmiMouse));
                        if (snapshotDevice != null)
                        {
                            snapshotDevice.ClearCurrentValues();
                        }
                        else
                        {
                            snapshotDevice = new SnapshotDeviceInfo
                            {
                                DeviceTypeName = SnapshotMouseTypeName, DeviceId = wmiMouse[MouseName]
                            };
                            snapshotMouseDevices.Add(snapshotDevice);
                        }

                        PopulateProperties(snapshotDevice, wmiMouse, forBaseline);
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
            else if (snapshotMouseDevices == null || snapshotMouseDevices.Count == 0)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
            }

            return result;
        }

        /// <summary>
        /// Both conditions must hold, so an entry of another device type that has the same id is
        /// not reused.
        /// </summary>
        private bool IsSameMouseDevice(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDevice) =>
            StringHelper.Equals(snapshotDevice.DeviceId, wmiDevice[MouseName]) &&
            StringHelper.Equals(SnapshotMouseTypeName, snapshotDevice.DeviceTypeName);

        private void PopulateProperties(SnapshotDeviceInfo snapshotDevice,
            Dictionary<string, string> wmiDevice, bool forBaseline)
        {
            // The dictionary indexer throws if a key is absent. Mouses always sets all three keys,
            // leaving DriverVersion empty when no driver is found.
            snapshotDevice.SetPropertyValue(SnapshotMouseName, wmiDevice[MouseName], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotMouseManufacturer, wmiDevice[MouseManufacturer],
                forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotMouseDriverVersion, wmiDevice[MouseDriverVersion],
                forBaseline);
        }
    }
}
