/*
 * One visible partition of a physical disk, filled in by code inside this library through internal
 * setters.
 */
using System;

namespace Evritra.VantageService.Utilities.DeviceInformation.Disk
{
    public class Partition
    {
        public uint Index { get; internal set; }

        public ulong Size { get; internal set; }

        public char DriveLetter { get; internal set; }

        public ulong AvailableSize { get; internal set; }
    }
}
