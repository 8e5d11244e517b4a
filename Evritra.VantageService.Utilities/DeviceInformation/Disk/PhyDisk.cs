/*
 * Physical disk details gathered from WMI; every setter except Manufacturer's is internal. Size
 * and AvailableSize are in bytes, and AvailableSize sums the free space of lettered partitions.
 */
using System.Collections.Generic;

namespace Evritra.VantageService.Utilities.DeviceInformation.Disk
{
    public class PhyDisk
    {
        public string Manufacturer { get; set; }

        public string Model { get; internal set; }

        public string SerialNumber { get; internal set; }

        public string Path { get; internal set; }

        public DiskBusType BusType { get; internal set; }

        public string MediaType { get; internal set; }

        public System.IO.DriveType DriveType { get; internal set; }

        public ulong Size { get; internal set; }

        public ulong AvailableSize { get; internal set; }

        public List<Partition> Partitions { get; internal set; }
    }
}
