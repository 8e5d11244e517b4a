/*
 * Describes one installed memory module and lets the memory Loader pick the module entries out of
 * a snapshot root. Its read-failure flags combine bit by bit. The constructor starts ReturnCode at
 * INVALID until a reader changes it.
 */
using System;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    public class PhysicalMemoryDevice : IPhysicalMemoryDevice
    {
        public PhysicalMemoryDevice()
        {
            ReturnCode = PhysicalMemoryDeviceReturnCode.INVALID;
        }

        /// <summary>
        /// Each read failure has its own bit, so several can be set at once; for example, BANKLABEL
        /// and SERIALNUMBER together give 0x21. INVALID uses the top bit.
        /// </summary>
        [Flags()]
        public enum PhysicalMemoryDeviceReturnCode : uint
        {
            SUCCESS = 0x00000000,
            UNABLE_TO_READ_BANKLABEL = 0x00000001,
            UNABLE_TO_READ_CAPACITY = 0x00000002,
            UNABLE_TO_READ_MANUFACTURER = 0x00000004,
            UNABLE_TO_READ_MEMORYTYPE = 0x00000008,
            UNABLE_TO_READ_SPEED = 0x00000010,
            UNABLE_TO_READ_SERIALNUMBER = 0x00000020,
            UNABLE_TO_READ_DEVICELOCATOR = 0x00000040,
            INVALID = 0x80000000
        }

        public string BankLabel { get; set; }

        public ulong Capacity { get; set; }

        public string Manufacturer { get; set; }

        public string SerialNumber { get; set; }

        public string DeviceLocator { get; set; }

        public PhysicalMemoryDeviceReturnCode ReturnCode { get; set; }

        public List<SnapshotDeviceInfo> GetMemoryPhysicalDevices(SnapshotDeviceInfo memoryDevice, string memorySlotDeviceType)
        {
            // Returns a list separate from SubDevices, holding only entries whose type name equals
            // the given string exactly. It throws if SubDevices is null.
            return memoryDevice.SubDevices.FindAll(memoryModule => memoryModule.DeviceTypeName == memorySlotDeviceType);
        }
    }
}
