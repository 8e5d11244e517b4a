/*
 * Refreshes a stored list of disk snapshot entries from the current readings of an
 * IStorageDeviceMonitor, skipping disks whose bus type is 7. Each disk is matched, or added, by
 * type name and DeviceId. Monitor property names are renamed to snapshot names, and name and
 * capacity are written. The disk's partitions and volumes are then flattened into temporary
 * entries: one per volume, or one per partition that has no volumes. Those entries are merged into
 * PARTITION sub-devices keyed by partition DeviceId. Failures are handled per partition, per disk
 * and for the whole run, and the method reports SUCCESS whenever the list is non-null.
 */
namespace Evritra.Vantage.Snapshot.StorageDevices
{
    using Evritra.Vantage.Snapshot.Core;
    using Evritra.Vantage.Snapshot.Core.Helper;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Loads StorageDevice snapshot information
    /// </summary>
    public class Loader : ILoader
    {
        /// <summary>
        /// These string constants are the property names written into snapshot entries. The disk
        /// name and the volume name share the same string, but they are stored at different levels:
        /// on the disk entry and on its PARTITION sub-devices.
        /// </summary>
        public static class StorageDeviceLoaderProperties
        {
            public static string SnapshotHardDriveName = "Snapshot_HardDrive_Name";
            public static string SnapshotHarddriveCapacity = "Snapshot_HardDrive_Capacity";
            public static string SnapshotHarddriveVolumeFreeSpace = "Snapshot_HardDrive_VolumeFreeSpace";
            public static string SnapshotHarddriveVolumeName = "Snapshot_HardDrive_Name";
            public static string SnapshotHarddriveFileSystem = "SystemInfoHardDriveFileSystem";
            public static string DeviceTypeName = "SystemInfoHD";
            public static string Partition = "PARTITION";
        }

        /// <summary>
        /// Supplies the current disk, partition and volume readings. The parameterless constructor
        /// uses StorageDeviceMonitor, and the other constructor takes any implementation.
        /// </summary>
        private IStorageDeviceMonitor _storageDeviceMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="Loader"/> class.
        /// </summary>
        public Loader()
        {
            _storageDeviceMonitor = new StorageDeviceMonitor();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Loader"/> class.
        /// </summary>
        public Loader(IStorageDeviceMonitor monitor)
        {
            _storageDeviceMonitor = monitor;
        }

        /// <summary>
        /// Loads the information.
        /// </summary>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> storageInfoList, bool isInitFile)
        {
            // retVal is never changed, so a non-null list always yields SUCCESS, even when
            // exceptions were handled along the way.
            var retVal = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;

            if (storageInfoList == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                // Every existing entry is cleared first, so a disk missing from this scan is
                // simply not refreshed. A disk with no BusType property makes the filter below
                // throw, which ends the whole scan in the outer catch.
                storageInfoList.ForEach(s => s.ClearCurrentValues());

                //Skip all Removable(BusType == 7) Hard Drive
                foreach (var storageDeviceInfo in _storageDeviceMonitor.GetInfo().Where(s => s.Properties.Find(property => property.PropertyName == StorageDeviceMonitor.DiskProperties.BusType).BaseValue != "7"))
                {
                    // The per-disk try means one failing disk is logged and skipped while the
                    // remaining disks are still processed.
                    try
                    {
                        // An existing entry is reused only when both its type name is SystemInfoHD
                        // and its DeviceId match. Otherwise a new entry is appended to the
                        // caller's list.
                        var snapshotDeviceInfo = storageInfoList.FirstOrDefault(d => StringHelper.Equals(d.DeviceTypeName, StorageDeviceLoaderProperties.DeviceTypeName) && StringHelper.Equals(d.DeviceId, storageDeviceInfo.DeviceId));
                        if (snapshotDeviceInfo == null)
                        {
                            snapshotDeviceInfo = new SnapshotDeviceInfo
                            {
                                DeviceId = storageDeviceInfo.DeviceId,
                                DeviceTypeName = StorageDeviceLoaderProperties.DeviceTypeName
                            };

                            storageInfoList.Add(snapshotDeviceInfo);
                        }

                        // The rename changes the monitor's own property objects in place, so the
                        // lookups below can use the snapshot names. The same map is applied again
                        // to each partition entry in the merge loop.
                        var diskPropertiesMap = new Dictionary<string, string>
                        {
                            { StorageDeviceMonitor.DiskProperties.FriendlyName, StorageDeviceLoaderProperties.SnapshotHardDriveName },
                            { StorageDeviceMonitor.PartitionProperties.Size, StorageDeviceLoaderProperties.SnapshotHarddriveCapacity }
                        };

                        foreach (var entry in diskPropertiesMap)
                        {
                            var driveProperty = storageDeviceInfo.Properties.Find(p => p.PropertyName == entry.Key);
                            if (driveProperty != null)
                            {
                                driveProperty.PropertyName = entry.Value;
                            }
                        }

                        // isInitFile is passed straight through. These lookups have no ?. guard,
                        // so if a disk lacks the renamed property, the failure goes to the
                        // per-disk catch.
                        snapshotDeviceInfo.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHardDriveName, storageDeviceInfo.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHardDriveName).BaseValue, isInitFile);
                        snapshotDeviceInfo.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveCapacity, StringHelper.FormatBytesToAppropriateUnit(storageDeviceInfo.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHarddriveCapacity).BaseValue), isInitFile);

                        // Existing partition sub-devices are cleared before the merge below, so
                        // partitions not seen this time stay cleared.
                        snapshotDeviceInfo.SubDevices.ForEach(p => p.ClearCurrentValues());

                        // Holds temporary partition entries, which are never stored directly.
                        // Their values are copied into the disk's PARTITION sub-devices
                        // afterwards.
                        List<SnapshotDeviceInfo> hardDriveDevicesList = new List<SnapshotDeviceInfo>();

                        // Some disks do not expose volume information (file system, name, capacity and free space); these are shown as RAW.
                        foreach (var hardDriveDeviceInfo in storageDeviceInfo.SubDevices)
                        {
                            // PartitionType will be used if there no Volume information associated with the hard drive
                            string partitionType = hardDriveDeviceInfo.GetPropertyByName(StorageDeviceMonitor.PartitionProperties.TypeName)?.BaseValue;

                            // Each volume of a partition becomes its own entry carrying the partition's id and properties; a partition without volumes is added once.
                            if (hardDriveDeviceInfo.SubDevices != null && hardDriveDeviceInfo.SubDevices.Count > 0)
                            {
                                // Every volume entry takes the partition's DeviceId. A partition
                                // with two volumes therefore yields two entries that merge into
                                // the same sub-device.
                                foreach (var volumeInfo in hardDriveDeviceInfo.SubDevices)
                                {
                                    SnapshotDeviceInfo selectedDiskPartition = new SnapshotDeviceInfo
                                    {
                                        // Here Id is the same but Partition type is different
                                        DeviceId = hardDriveDeviceInfo.DeviceId,
                                        Properties = hardDriveDeviceInfo.Properties
                                    };

                                    // Each read uses ?., so a missing volume property becomes null
                                    // and is handled by the fallbacks below.
                                    string volumeCaption = volumeInfo.GetPropertyByName(StorageDeviceMonitor.VolumeProperties.Caption)?.BaseValue;
                                    string volumeLabel = volumeInfo.GetPropertyByName(StorageDeviceMonitor.VolumeProperties.Label)?.BaseValue;
                                    string fileSystem = volumeInfo.GetPropertyByName(StorageDeviceMonitor.VolumeProperties.FileSystem)?.BaseValue;

                                    SnapshotPropertyInfo capacity = volumeInfo.GetPropertyByName(StorageDeviceMonitor.VolumeProperties.Capacity);
                                    SnapshotPropertyInfo freeSpace = volumeInfo.GetPropertyByName(StorageDeviceMonitor.VolumeProperties.FreeSpace);

                                    // The name is chosen in order: caption, unless it is a
                                    // \\?\Volume{ path, then label, then partition type. For
                                    // example, caption \\?\Volume{…}\ with label "Data" gives
                                    // "Data". If all three are blank, no name is set.
                                    if (!string.IsNullOrWhiteSpace(volumeCaption) && !volumeCaption.StartsWith(@"\\?\Volume{"))
                                    {
                                        selectedDiskPartition.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeName, volumeCaption, true);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(volumeLabel))
                                    {
                                        selectedDiskPartition.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeName, volumeLabel, true);
                                    }
                                    else if (!string.IsNullOrWhiteSpace(partitionType))
                                    {
                                        selectedDiskPartition.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeName, partitionType, true);
                                    }

                                    // A volume that reports no file system is recorded as RAW. The
                                    // merge loop uses that value to skip free space.
                                    if (string.IsNullOrWhiteSpace(fileSystem))
                                    {
                                        fileSystem = "RAW";
                                    }

                                    // These temporary entries are always written with true,
                                    // whatever isInitFile the caller passed. The caller's flag
                                    // applies only in the merge loop.
                                    selectedDiskPartition.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveFileSystem, fileSystem, true);
                                    selectedDiskPartition.SetPropertyBaseValueWithValidation(StorageDeviceLoaderProperties.SnapshotHarddriveCapacity, capacity);
                                    selectedDiskPartition.SetPropertyBaseValueWithValidation(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeFreeSpace, freeSpace);

                                    hardDriveDevicesList.Add(selectedDiskPartition);
                                }
                            }
                            else
                            {
                                // no volumes on this partition
                                SnapshotDeviceInfo selectedDiskPartition = new SnapshotDeviceInfo
                                {
                                    // Here Id is the same but Partition type is different
                                    DeviceId = hardDriveDeviceInfo.DeviceId,
                                    Properties = hardDriveDeviceInfo.Properties
                                };

                                if (!string.IsNullOrWhiteSpace(partitionType))
                                {
                                    selectedDiskPartition.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeName, partitionType, true);
                                }

                                // A partition without volumes is always RAW, takes its capacity
                                // from the partition size, and gets no free-space value.
                                string fileSystem = "RAW";
                                SnapshotPropertyInfo capacity = hardDriveDeviceInfo.GetPropertyByName(StorageDeviceMonitor.PartitionProperties.Size);

                                selectedDiskPartition.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveFileSystem, fileSystem, true);
                                selectedDiskPartition.SetPropertyBaseValueWithValidation(StorageDeviceLoaderProperties.SnapshotHarddriveCapacity, capacity);

                                hardDriveDevicesList.Add(selectedDiskPartition);
                            }
                        } // End of foreach (var hardDriveDeviceInfo in storageDeviceInfo.SubDevices)

                        // Merges each temporary entry into the PARTITION sub-device with the same
                        // DeviceId, creating one if needed. When several volume entries share a
                        // DeviceId, the last one's values are the ones left.
                        foreach (var diskPartition in hardDriveDevicesList)
                        {
                            try
                            {
                                var subDevice = snapshotDeviceInfo
                                    .SubDevices
                                    .FirstOrDefault(p => StringHelper.Equals(p.DeviceTypeName, StorageDeviceLoaderProperties.Partition) && StringHelper.Equals(p.DeviceId, diskPartition.DeviceId));

                                if (subDevice == null)
                                {
                                    subDevice = new SnapshotDeviceInfo
                                    {
                                        DeviceId = diskPartition.DeviceId,
                                        DeviceTypeName = StorageDeviceLoaderProperties.Partition
                                    };

                                    snapshotDeviceInfo.SubDevices.Add(subDevice);
                                }

                                // Now map the any new properties to old porperties. This is found in some of the devices.
                                foreach (var entry in diskPropertiesMap)
                                {
                                    var partitionProperty = diskPartition.Properties.FirstOrDefault(p => p.PropertyName == entry.Key);
                                    if (partitionProperty != null)
                                    {
                                        partitionProperty.PropertyName = entry.Value;
                                    }
                                }

                                // Volume name uses ?. because it may be unset when caption, label
                                // and partition type were all blank. File system and capacity have
                                // no such guard.
                                subDevice.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeName, diskPartition.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeName)?.BaseValue, isInitFile);
                                subDevice.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveFileSystem, diskPartition.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHarddriveFileSystem).BaseValue, isInitFile);
                                subDevice.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveCapacity, StringHelper.FormatBytesToAppropriateUnit(diskPartition.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHarddriveCapacity).BaseValue), isInitFile);

                                // Free space is written only for non-RAW entries. RAW covers both
                                // partitions without volumes and volumes that reported no file
                                // system, even though the latter did receive a free-space value.
                                if (!StringHelper.Equals(diskPartition.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHarddriveFileSystem).BaseValue, "RAW"))
                                {
                                    subDevice.SetPropertyValue(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeFreeSpace, StringHelper.FormatBytesToAppropriateUnit(diskPartition.GetPropertyByName(StorageDeviceLoaderProperties.SnapshotHarddriveVolumeFreeSpace).BaseValue), isInitFile);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one partition is logged, and merging continues with
                                // the next entry of the same disk.
                                ErrorHandler.GetInstance().Handle(ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.GetInstance().Handle(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-disk handler, such as the monitor query or the
                // bus-type filter. The method still returns SUCCESS afterwards.
                ErrorHandler.GetInstance().Handle(ex);
            }

            return retVal;
        }
    }
}
