using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    /// <summary>
    /// Represents the interface of a class that describes the memory contained in a device.
    /// </summary>
    public interface ISystemMemory
    {
        /// <summary>
        /// Gets or sets the maximum amount of physical memory.
        /// </summary>
        /// <value>The maximum amount of physical memory.</value>
        ulong MaxMemory { get; set; }

        /// <summary>
        /// Gets or sets a collection with the page files configured in the device.
        /// </summary>
        /// <value>Collection of key/value pairs that describes the page files configured in the device</value>
        Dictionary<string, string> PageFiles { get; set; }

        /// <summary>
        /// Gets or sets a collection of <see cref="PhysicalMemoryDevice"/> that describes the memory devices in the computer.
        /// </summary>
        /// <value>Collection of <see cref="PhysicalMemoryDevice"/>.</value>
        List<PhysicalMemoryDevice> PhysicalMemoriesList { get; set; }

        /// <summary>
        /// Describes the returned code.
        /// </summary>
        SystemMemory.MemoryInfoReturnCode ReturnCode { get; set; }

        /// <summary>
        /// Gets the total machine memory.
        /// </summary>
        /// <value>Physical memory installed in the computer.</value>
        ulong TotalMachineMemory { get; }

        /// <summary>
        /// Gets the total machine memory.
        /// </summary>
        /// <returns>Physical memory installed in the device in MB.</returns>
        ulong GetTotalMachineMemory();
    }
}
