/*
 * Builds a list of physical disks from WMI, with each MSFT_Disk record yielding one PhyDisk whose
 * path comes from the disk path. Three further queries then fill in the model from
 * Win32_DiskDrive, the media, bus, serial and size from MSFT_PhysicalDisk, and the visible
 * partitions from the disk's associators. A shared helper runs each query and hands every record
 * to a callback that returns false to stop early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace Evritra.VantageService.Utilities.DeviceInformation.Disk
{
    public class DiskInformation : IDiskInformation
    {
        private const string MsftDisk = "SELECT Path, Number, ObjectId FROM MSFT_Disk";
        private static readonly ManagementScope WindowsStorage = new ManagementScope(@"ROOT\Microsoft\Windows\Storage");

        public PhyDisk[] FetchPhysicalDisks()
        {
            var phyDisks = new List<PhyDisk>();
            // Builds its own scope on the same storage namespace that the WindowsStorage field
            // uses.
            EnumerateRecords(new ManagementScope(@"ROOT\Microsoft\Windows\Storage"), MsftDisk, (disk) => FetchDiskInfo(disk, phyDisks));
            return phyDisks.ToArray();
        }

        private static bool FetchDiskInfo(ManagementBaseObject disk, List<PhyDisk> phyDisks)
        {
            // A path shaped like \\?\a#b#c#{d} splits into four parts and becomes A\B\C, which is
            // the form compared with PNPDeviceID; fewer than three parts makes the indexing below
            // throw.
            var pathParts = disk["Path"].ToString().Split(new[] { '#' },
                                                          StringSplitOptions.RemoveEmptyEntries);
            var number = disk["Number"];
            var phyDisk = new PhyDisk
            {
                Path = (pathParts[0].Replace(@"\\?\", string.Empty) + "\\" + pathParts[1] + "\\" + pathParts[2]).ToUpperInvariant(),
                Partitions = new List<Partition>()
            };

            // WQL string literals need backslashes doubled and quotes escaped, so A\B is placed in
            // the query as A\\B.
            var vendorPath = phyDisk.Path.Replace("\\", "\\\\").Replace("'", "\\'");
            // A null scope makes the searcher use the default WMI namespace, where Win32_DiskDrive
            // is queried. FetchModelInfo returns false, so only the first matching drive is used.
            EnumerateRecords(null, "SELECT Model FROM Win32_DiskDrive WHERE PNPDeviceID = '" + vendorPath + "'", (item) => FetchModelInfo(item, phyDisk));
            // The disk Number is matched against MSFT_PhysicalDisk.DeviceId to find the matching
            // physical disk record.
            EnumerateRecords(WindowsStorage, $"SELECT MediaType,BusType,SerialNumber,Size FROM MSFT_PhysicalDisk WHERE DeviceId = '{number}'", (item) => FetchPhysicalDiskInfo(item, phyDisk));
            var objId = disk["ObjectId"].ToString().Replace("\\", "\\\\").Replace("\"", "\\\"");
            // ASSOCIATORS OF returns objects of several classes linked to this disk, and
            // FetchPartitionInfo keeps only the partitions.
            EnumerateRecords(WindowsStorage, @"ASSOCIATORS OF {MSFT_Disk.ObjectId=""" + objId + @"""}", item => FetchPartitionInfo(item, phyDisk));
            phyDisks.Add(phyDisk);
            return true;
        }

        /// <summary>
        /// Runs a WQL query in the given scope and passes each result to processor, stopping as
        /// soon as it returns false. The searcher and the collection are disposed either way.
        /// </summary>
        private static void EnumerateRecords(ManagementScope scope, string queryString, Func<ManagementBaseObject, bool> processor)
        {
            var queryObj = new WqlObjectQuery(queryString);
            using (var searcher = new ManagementObjectSearcher(scope, queryObj))
            using (var queryCollection = searcher.Get())
                foreach (var item in queryCollection)
                    if (!processor(item))
                        return;
        }

        private static bool FetchModelInfo(ManagementBaseObject item, PhyDisk disk)
        {
            disk.Manufacturer = string.Empty;

            disk.Model = item["Model"] as string;

            return false;
        }

        private static bool FetchPhysicalDiskInfo(ManagementBaseObject item, PhyDisk disk)
        {
            // The casts unbox WMI values directly, so they assume these property types.
            // AvailableSize is reset here and later summed by FetchPartitionInfo, whose query runs
            // after this one.
            disk.MediaType = ((DiskMediaType)item["MediaType"]).ToString();
            disk.BusType = (DiskBusType)item["BusType"];
            disk.SerialNumber = item["SerialNumber"] as string;
            disk.Size = (ulong)item["Size"];
            disk.AvailableSize = 0;

            return true;
        }

        private static bool FetchPartitionInfo(ManagementBaseObject partition, PhyDisk disk)
        {
            if (partition.ClassPath.ClassName != "MSFT_Partition")
                return true;
            // Hidden partitions are skipped, and a null IsHidden counts as visible.
            var isHidden = (bool?)partition["IsHidden"];
            if (isHidden != null && isHidden.Value)
                return true;
            var pt = new Partition
            {
                AvailableSize = 0,
                Index = (uint)partition["PartitionNumber"],
                Size = (ulong)partition["Size"],
                DriveLetter = (char)partition["DriveLetter"]
            };
            // A DriveLetter of char.MinValue means the partition has no letter; it is still listed
            // but adds no free space. Lettered partitions add theirs, so C with 10 GB free and D
            // with 5 GB free give the disk 15 GB.
            if (pt.DriveLetter != char.MinValue)
            {
                var drive = new DriveInfo(string.Format("{0}:\\", pt.DriveLetter));

                pt.AvailableSize = (ulong)drive.AvailableFreeSpace;
                disk.AvailableSize += pt.AvailableSize;
                disk.DriveType = drive.DriveType;
                // Once replaced, MediaType is no longer Unspecified, so the drive type of the
                // first lettered partition wins, for example Fixed.
                if (disk.MediaType == "Unspecified")
                {
                    disk.MediaType = disk.DriveType.ToString();
                }
            }
            disk.Partitions.Add(pt);
            return true;
        }
    }
}
