using System;
using System.Linq;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    /// <summary>
    /// The memory that the firmware's SMBIOS tables describe, as WMI presents them: the memory devices (Win32_PhysicalMemory)
    /// and the maximum capacity of the memory arrays (Win32_PhysicalMemoryArray, in KB). Capacities are in bytes.
    /// </summary>
    internal class SMBiosMemoryData : ISMBiosMemoryData
    {
        private const ulong KiloByte = 1024;

        public SystemMemory GetInfo()
        {
            var memoryDevices = WmiProvider.CreateWmiInstance("Win32_PhysicalMemory", WmiScope.CIMV2)
                .Query(new string[] { "BankLabel", "Capacity", "DeviceLocator", "Manufacturer", "SerialNumber" });
            var memoryArrays = WmiProvider.CreateWmiInstance("Win32_PhysicalMemoryArray", WmiScope.CIMV2)
                .Query(new string[] { "MaxCapacityEx" });

            return new SystemMemory
            {
                MaxMemory = (ulong)memoryArrays.Sum(a => NumberHelper.GetDecimal(a["MaxCapacityEx"])) * KiloByte,
                PhysicalMemoriesList = memoryDevices.Select(m => new PhysicalMemoryDevice
                {
                    BankLabel = StringHelper.GetValue(m["BankLabel"]),
                    Capacity = (ulong)NumberHelper.GetDecimal(m["Capacity"]),
                    DeviceLocator = StringHelper.GetValue(m["DeviceLocator"]),
                    Manufacturer = StringHelper.GetValue(m["Manufacturer"]),
                    SerialNumber = StringHelper.GetValue(m["SerialNumber"]),
                }).ToList(),
            };
        }

        /// <summary>
        /// Wraps Environment.Is64BitProcess behind the interface, so callers can substitute it.
        /// </summary>
        public bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }
    }
}
