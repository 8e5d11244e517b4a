using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.StorageDevices
{
    /// <summary>
    /// Describes the methods that gets the storage devices.
    /// </summary>
    public interface IStorageDeviceMonitor
    {
        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <returns>List of <see cref="SnapshotDeviceInfo"/></returns>
        List<SnapshotDeviceInfo> GetInfo();
    }
}
