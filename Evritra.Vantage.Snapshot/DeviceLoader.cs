using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;

namespace Evritra.Vantage.Snapshot
{
    /// <summary>
    /// A loader after the Mouse and CdRom ones: each device read is found in the module's list by its type and id, or
    /// added to it, and its properties get their base values (isInitFile) or current ones; a device no longer read keeps
    /// only its base values. UNABLE_TO_READ when reading fails, INVALID_DATA when the module has no device.
    /// </summary>
    /// <typeparam name="T">A device as the module reads it.</typeparam>
    internal abstract class DeviceLoader<T> : ILoader
    {
        /// <summary>
        /// Stored as each new entry's DeviceTypeName, and required to match when an entry is looked
        /// up.
        /// </summary>
        protected abstract string DeviceTypeName { get; }

        protected abstract List<T> GetDevices();

        /// <summary>
        /// The id that matches a device to an entry. Two devices with the same id both write into
        /// one entry.
        /// </summary>
        protected abstract string GetDeviceId(T device);

        /// <summary>The device's snapshot properties: each name with its value.</summary>
        protected abstract IEnumerable<(string Name, string Value)> GetProperties(T device);

        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> deviceList, bool isInitFile)
        {
            if (deviceList == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                // Devices are read before current values are cleared, so if reading throws, the
                // list is left untouched.
                var devices = GetDevices();
                deviceList.ForEach(d => d.ClearCurrentValues());
                foreach (var device in devices)
                {
                    var id = GetDeviceId(device);
                    var snapshotDevice = deviceList.FirstOrDefault(d =>
                        StringHelper.Equals(d.DeviceId, id) && StringHelper.Equals(DeviceTypeName, d.DeviceTypeName));
                    if (snapshotDevice == null)
                    {
                        snapshotDevice = new SnapshotDeviceInfo { DeviceTypeName = DeviceTypeName, DeviceId = id };
                        deviceList.Add(snapshotDevice);
                    }

                    foreach (var property in GetProperties(device))
                    {
                        snapshotDevice.SetPropertyValue(property.Name, property.Value, isInitFile);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            return deviceList.Count == 0 ? SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA : SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
        }
    }
}
