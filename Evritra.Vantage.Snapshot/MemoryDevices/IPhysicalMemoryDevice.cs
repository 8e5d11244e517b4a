using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    /// <summary>
    /// This interface allows to get extra information regarding a specific physical memory device.
    /// </summary>
    public interface IPhysicalMemoryDevice
    {
        /// <summary>
        /// Gets or sets the memory device bank label.
        /// </summary>
        string BankLabel { get; set; }

        /// <summary>
        /// Gets or sets the memory device capacity in MB.
        /// </summary>
        ulong Capacity { get; set; }

        /// <summary>
        /// Gets or sets the memory device locator.
        /// </summary>
        string DeviceLocator { get; set; }

        /// <summary>
        /// Gets or sets the memory device manufacturer.
        /// </summary>
        string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the return code of the method that gets the memory.
        /// </summary>
        PhysicalMemoryDevice.PhysicalMemoryDeviceReturnCode ReturnCode { get; set; }

        /// <summary>
        /// Gets or sets the memory device serial number.
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets the memory physical devices.
        /// </summary>
        /// <param name="memoryDevice">Memory device.</param>
        /// <param name="memorySlotDeviceType">Memory slot device type.</param>
        /// <returns>List of <see cref="SnapshotDeviceInfo"/> that describes a specific physical memory device information.</returns>
        List<SnapshotDeviceInfo> GetMemoryPhysicalDevices(SnapshotDeviceInfo memoryDevice, string memorySlotDeviceType);
    }
}
