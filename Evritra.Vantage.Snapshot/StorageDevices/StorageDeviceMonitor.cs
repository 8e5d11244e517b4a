/*
 * Builds a tree of storage devices from WMI, with disks at the top, their partitions as SubDevices
 * and each partition's volumes below that. GetInfo turns each query row into a SnapshotDeviceInfo
 * whose properties are the row's non-null values. It links the levels by id: a volume joins a
 * partition when their DeviceIds are equal, and a partition joins a disk when its DiskId equals
 * the disk's Path. Each partition also gets a computed scheme and a type description. Only disks
 * are returned, so a partition or volume with no matching parent is left out.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.StorageDevices
{

    public class StorageDeviceMonitor : IStorageDeviceMonitor
    {
        /// <summary>
        /// Three tables come from the Storage WMI scope and the volume table from CIMV2. Each is
        /// queried for the columns in its matching property array.
        /// </summary>
        private static readonly string _msftPhysicalDiskTable = "MSFT_PhysicalDisk";
        private static readonly string _msftDiskTable = "MSFT_Disk";
        private static readonly string _msftPartitionTable = "MSFT_Partition";
        private static readonly string _win32VolumeTable = "Win32_Volume";

        /// <summary>
        /// The entries are the public static name fields, so changing a field changes both the
        /// queried column and the dictionary key read back.
        /// </summary>
        private static readonly string[] _physicalDiskProperties = new string[] {
            StorageDeviceMonitor.PhysicalDiskProperties.FriendlyName,
            StorageDeviceMonitor.PhysicalDiskProperties.Size,
            StorageDeviceMonitor.PhysicalDiskProperties.SerialNumber,
            StorageDeviceMonitor.PhysicalDiskProperties.DeviceId
        };

        /// <summary>
        /// Path supplies the disk id; the other columns are only copied into properties.
        /// </summary>
        private static readonly string[] _diskProperties = new string[] {
            StorageDeviceMonitor.DiskProperties.ObjectId,
            StorageDeviceMonitor.DiskProperties.FriendlyName,
            StorageDeviceMonitor.DiskProperties.Size,
            StorageDeviceMonitor.DiskProperties.SerialNumber,
            StorageDeviceMonitor.DiskProperties.Path,
             StorageDeviceMonitor.DiskProperties.BusType
        };

        /// <summary>
        /// DiskId links partitions to disks, and Guid, AccessPaths, MbrType and GptType drive the
        /// id, scheme and type description. The rest are only copied into properties.
        /// </summary>
        private static readonly string[] _partitionProperties = new string[] {
            StorageDeviceMonitor.PartitionProperties.Guid,
            StorageDeviceMonitor.PartitionProperties.AccessPaths,
            StorageDeviceMonitor.PartitionProperties.MbrType,
            StorageDeviceMonitor.PartitionProperties.DiskId,
            StorageDeviceMonitor.PartitionProperties.DriveLetter,
            StorageDeviceMonitor.PartitionProperties.DiskNumber,
            StorageDeviceMonitor.PartitionProperties.GptType,
            StorageDeviceMonitor.PartitionProperties.PartitionNumber,
            StorageDeviceMonitor.PartitionProperties.Size
        };

        /// <summary>
        /// DeviceId is the only volume column GetInfo reads itself; the rest become properties.
        /// </summary>
        private static readonly string[] _volumeProperties = new string[] {
            StorageDeviceMonitor.VolumeProperties.Capacity,
            StorageDeviceMonitor.VolumeProperties.DriveType,
            StorageDeviceMonitor.VolumeProperties.FileSystem,
            StorageDeviceMonitor.VolumeProperties.FreeSpace,
            StorageDeviceMonitor.VolumeProperties.DeviceId,
            StorageDeviceMonitor.VolumeProperties.Label,
            StorageDeviceMonitor.VolumeProperties.Caption
        };

        /// <summary>
        /// Builds the tree bottom-up so each level can look up its children: first volumes, then
        /// partitions that claim volumes, then disks that claim partitions. Disks come back in the
        /// order of the disk query results, and a disk with no partitions keeps SubDevices
        /// unassigned.
        /// </summary>
        public List<SnapshotDeviceInfo> GetInfo()
        {
            IWmi physicalDiskWMI = WmiProvider.CreateWmiInstance(_msftPhysicalDiskTable, WmiScope.Storage);
            IWmi diskWMI = WmiProvider.CreateWmiInstance(_msftDiskTable, WmiScope.Storage);
            IWmi partitionWMI = WmiProvider.CreateWmiInstance(_msftPartitionTable, WmiScope.Storage);
            IWmi volumeWMI = WmiProvider.CreateWmiInstance(_win32VolumeTable, WmiScope.CIMV2);

            physicalDiskWMI.Query(_physicalDiskProperties, true);
            List<Dictionary<string, object>> disksValues = diskWMI.Query(_diskProperties, true);
            List<Dictionary<string, object>> partitionsValues = partitionWMI.Query(_partitionProperties, true);
            List<Dictionary<string, object>> volumesValues = volumeWMI.Query(_volumeProperties, true);

            List<SnapshotDeviceInfo> volumeDevices = new List<SnapshotDeviceInfo>();
            foreach (Dictionary<string, object> volumeDictionary in volumesValues)
            {
                // A volume without a DeviceId column is dropped and can never be attached to a
                // partition.
                if (volumeDictionary.ContainsKey(VolumeProperties.DeviceId))
                {
                    // The id is cut from the volume DeviceId by StringHelper.Substring with { and
                    // \, the same call GuessPartitionDeviceId applies to a partition's access
                    // path, so both sides compare in the same form.
                    string id = StringHelper.Substring(volumeDictionary[VolumeProperties.DeviceId].ToString(), "{", "\\");
                    SnapshotDeviceInfo volume = new SnapshotDeviceInfo
                    {
                        DeviceId = id,
                        Properties = ConvertDictionaryToSnapshotPropertyInfoList(volumeDictionary)
                    };
                    volumeDevices.Add(volume);
                }
            }

            List<SnapshotDeviceInfo> partitionDevices = new List<SnapshotDeviceInfo>();
            foreach (Dictionary<string, object> partitionDictionary in partitionsValues)
            {
                // Every partition row becomes a device, even one whose id comes out empty.
                SnapshotDeviceInfo partition = new SnapshotDeviceInfo
                {
                    DeviceId = GuessPartitionDeviceId(partitionDictionary),
                    Properties = ConvertDictionaryToSnapshotPropertyInfoList(partitionDictionary)
                };

                // Scheme must be stored before TypeName, because GetSpecialPartitionDescription
                // reads the Scheme property back from the device rather than taking it as an
                // argument.
                PartitionStyle scheme = GuessPartitionScheme(partitionDictionary);
                partition.SetPropertyValue(PartitionProperties.Scheme, scheme.ToString(), true);
                partition.SetPropertyValue(PartitionProperties.TypeName, GetSpecialPartitionDescription(partition), true);

                if (!string.IsNullOrWhiteSpace(partition.DeviceId))
                {
                    // The match is exact, case-sensitive string equality. A partition with a blank
                    // id gets no volumes, even if a volume's id is also blank.
                    partition.SubDevices = volumeDevices.FindAll(volume => volume.DeviceId == partition.DeviceId);
                }
                partitionDevices.Add(partition);
            }

            List<SnapshotDeviceInfo> result = new List<SnapshotDeviceInfo>();
            foreach (Dictionary<string, object> diskDictionary in disksValues)
            {
                // The disk's Path becomes its DeviceId and is the value partitions are joined on.
                // A null Path leaves the id empty.
                string id = string.Empty;

                if (diskDictionary[DiskProperties.Path] != null)
                {
                    id = diskDictionary[DiskProperties.Path].ToString();
                }

                SnapshotDeviceInfo disk = new SnapshotDeviceInfo
                {
                    DeviceId = id,
                    Properties = ConvertDictionaryToSnapshotPropertyInfoList(diskDictionary)
                };

                // A partition with no DiskId property compares null against the id and never
                // matches. A partition whose DiskId matches no disk is absent from the result.
                var partitions = partitionDevices.FindAll(partition => partition.GetPropertyByName(PartitionProperties.DiskId)?.BaseValue == disk.DeviceId);
                if (partitions.Count > 0)
                {
                    disk.SubDevices = partitions;
                }

                result.Add(disk);
            }

            return result;
        }

        /// <summary>
        /// Try to guess the DeviceId of a partition using priorities
        /// </summary>
        /// <param name="partition">Dictionary with properties and its values</param>
        /// <returns>DeviceId</returns>
        private string GuessPartitionDeviceId(Dictionary<string, object> partition)
        {
            // WMI Guid
            string volumeId = string.Empty;

            // Guid is only a fallback. When AccessPaths is non-null it overwrites volumeId, so the
            // \\?\Volume access path wins.
            if (partition.ContainsKey(PartitionProperties.Guid))
            {
                if (partition[PartitionProperties.Guid] != null)
                {
                    volumeId = partition[PartitionProperties.Guid].ToString();
                }
            }

            // WMI AccessPaths
            if (partition[PartitionProperties.AccessPaths] != null)
            {
                // AccessPaths is read as a string array. Its first entry starting with \\?\Volume
                // is used, and other paths such as drive roots are ignored.
                List<string> accessPaths = new List<string>(partition[PartitionProperties.AccessPaths] as string[]);
                string accessPath = accessPaths.Find(path => path.StartsWith(@"\\?\Volume"));

                // Extract the guid part in \\?\Volume{f34df66c-c4cb-4c6c-8301-a21f4ddc20d7}\
                volumeId = StringHelper.Substring(accessPath, "{", @"\");
            }

            return volumeId;
        }

        private PartitionStyle GuessPartitionScheme(Dictionary<string, object> partition)
        {
            // The scheme is decided in order: a non-blank Guid means GPT, otherwise a non-empty
            // MbrType means MBR, otherwise Unknown. For example, Guid null and MbrType 7 gives
            // MBR.
            if (partition.ContainsKey(PartitionProperties.Guid))
            {
                if (!string.IsNullOrWhiteSpace(partition[PartitionProperties.Guid]?.ToString()))
                {
                    return PartitionStyle.GPT;
                }
            }

            if (partition.ContainsKey(PartitionProperties.MbrType))
            {
                if (!string.IsNullOrEmpty(partition[PartitionProperties.MbrType]?.ToString()))
                {
                    return PartitionStyle.MBR;
                }
            }

            return PartitionStyle.Unknown;
        }

        private string GetSpecialPartitionDescription(SnapshotDeviceInfo partition)
        {
            string description = string.Empty;

            // The scheme is parsed back from the string GetInfo stored. A scheme other than MBR or
            // GPT returns string.Empty, while the GPT and MBR lookups return null when they find
            // no match.
            Enum.TryParse(partition.GetPropertyByName(PartitionProperties.Scheme).BaseValue, out PartitionStyle parsed);
            switch (parsed)
            {
                case PartitionStyle.MBR:
                    description = GetSpecialPartitionDescFromMBR(partition);
                    break;
                case PartitionStyle.GPT:
                    description = GetSpecialPartitionDescriptionFromGptType(partition);
                    break;
            }

            return description;
        }

        private string GetSpecialPartitionDescriptionFromGptType(SnapshotDeviceInfo partition)
        {
            // The table keys are upper-case GUIDs in braces, so the WMI text is upper-cased and
            // the lookup succeeds only when that text has the same braced form.
            string typeGuid = partition.GetPropertyByName(PartitionProperties.GptType)?.BaseValue;
            if (!string.IsNullOrWhiteSpace(typeGuid))
            {
                if (gptType.TryGetValue(typeGuid.ToUpper(), out string value))
                {
                    return value;
                }
            }

            return null;
        }

        private string GetSpecialPartitionDescFromMBR(SnapshotDeviceInfo partition)
        {
            // MbrType is parsed as a decimal integer. Text that fails to parse becomes 0, which,
            // like every unlisted value, returns null.
            int.TryParse(partition.GetPropertyByName(PartitionProperties.MbrType).BaseValue, out int mbrValue);
            switch (mbrValue)
            {
                case 18:
                    return "Evritra Factory Recovery Partition";

                case 28:
                case 39:
                    return "Rescue and Recovery Partition";

                case 132:
                    return "Hibernation Partition";

                case 115:
                    return "ExpressCache Partition";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts dictionary to snapshot property info list.
        /// </summary>
        /// <param name="dict">The dictionary.</param>
        /// <returns>Snapshot property info list</returns>
        private List<SnapshotPropertyInfo> ConvertDictionaryToSnapshotPropertyInfoList(IDictionary<string, object> dict)
        {
            // Null values are left out. An array value becomes one property per element under the
            // same name, so AccessPaths can yield several properties. If conversion throws, the
            // error is logged and the properties gathered so far are returned.
            List<SnapshotPropertyInfo> listSnapshotPropertyInfo = new List<SnapshotPropertyInfo>();
            try
            {
                foreach (var entry in dict)
                {
                    if (entry.Value != null)
                    {
                        if (entry.Value.GetType().IsArray)
                        {
                            foreach (string item in (entry.Value as string[]))
                            {
                                listSnapshotPropertyInfo.Add(new SnapshotPropertyInfo { PropertyName = entry.Key, BaseValue = item });
                            }
                        }
                        else
                        {
                            listSnapshotPropertyInfo.Add(new SnapshotPropertyInfo { PropertyName = entry.Key, BaseValue = entry.Value.ToString() });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);
            }

            return listSnapshotPropertyInfo;
        }

        ///<summary>https://msdn.microsoft.com/en-us/library/windows/desktop/hh830612(v=vs.85).aspx</summary>
        public static class PartitionProperties
        {
            /// <summary>
            /// Scheme and TypeName are not queried columns; GetInfo adds them to each partition
            /// with SetPropertyValue.
            /// </summary>
            public static string Scheme = "PartitionScheme";
            public static string TypeName = "TypeName";
            /// <summary>
            /// DiskId is compared with a disk's Path to attach partitions to disks.
            /// </summary>
            public static string DiskId = "DiskId";
            public static string MbrType = "MbrType";
            public static string Guid = "Guid";
            public static string AccessPaths = "AccessPaths";
            public static string DriveLetter = "DriveLetter";
            public static string DiskNumber = "DiskNumber";
            public static string GptType = "GptType";
            public static string PartitionNumber = "PartitionNumber";
            public static string Size = "Size";
        }

        ///<summary>https://msdn.microsoft.com/en-us/library/windows/desktop/aa394515(v=vs.85).aspx</summary>
        public static class VolumeProperties
        {
            public static string Capacity = "Capacity";
            public static string DriveType = "DriveType";
            public static string FileSystem = "FileSystem";
            public static string FreeSpace = "FreeSpace";
            /// <summary>
            /// Source of the volume id that partitions are matched against.
            /// </summary>
            public static string DeviceId = "DeviceId";
            public static string Label = "Label";
            public static string Caption = "Caption";
        }

        ///<summary>https://msdn.microsoft.com/en-us/library/windows/desktop/hh830545(v=vs.85).aspx</summary>
        public static class DiskProperties
        {
            public static string ObjectId = "ObjectId";
            public static string FriendlyName = "FriendlyName";
            public static string Size = "Size";
            public static string SerialNumber = "SerialNumber";
            /// <summary>
            /// Used as each disk's DeviceId.
            /// </summary>
            public static string Path = "Path";
            public static string BusType = "BusType";
        }

        ///<summary>https://msdn.microsoft.com/en-us/library/windows/desktop/hh830592(v=vs.85).aspx</summary>
        public static class PhysicalDiskProperties
        {
            public static string FriendlyName = "FriendlyName";
            public static string Size = "Size";
            public static string SerialNumber = "SerialNumber";
            public static string DeviceId = "DeviceId";
        }

        /// <summary>
        /// https://en.wikipedia.org/wiki/GUID_Partition_Table#Partition_type_GUIDs
        /// </summary>
        static Dictionary<string, string> gptType = new Dictionary<string, string>()
        {
            {"{00000000-0000-0000-0000-000000000000}"
            ,"Unused entry"},
            {"{024DEE41-33E7-11D3-9D69-0008C781F39F}"
            ,"MBR\u00A0partition scheme"},
            {"{C12A7328-F81F-11D2-BA4B-00A0C93EC93B}"
            ,"EFI System partition"},
            {"{21686148-6449-6E6F-744E-656564454649}"
            ,"BIOS boot partition"},
            {"{D3BFE2DE-3DAF-11DF-BA40-E3A556D89593}"
            ,"Intel Fast Flash (iFFS) partition"},
            {"{F4019732-066E-4E12-8273-346C5641494F}"
            ,"Sony boot partition"},
           {"{BFBFAFE7-A34F-448A-9A5B-6213EB736C22}"
           ,"Evritra boot partition"},
            {"{E3C9E316-0B5C-4DB8-817D-F92DF00215AE}"
            ,"Microsoft Reserved Partition"},
            {"{EBD0A0A2-B9E5-4433-87C0-68B6B72699C7}"
            ,"Basic data partition"},
            {"{5808C8AA-7E8F-42E0-85D2-E1E90434CFB3}"
            ,"Logical Disk Manager\u00A0(LDM) metadata partition"},
            {"{AF9B60A0-1431-4F62-BC68-3311714A69AD}"
            ,"Logical Disk Manager data partition"},
            {"{DE94BBA4-06D1-4D40-A16A-BFD50179D6AC}"
            ,"Windows Recovery Environment"},
            {"{37AFFC90-EF7D-4E96-91C3-2D7AE055B174}"
            ,"IBM General Parallel File System\u00A0(GPFS) partition"},
            {"{E75CAF8F-F680-4CEE-AFA3-B001E56EFC2D}"
            ,"Storage Spaces\u00A0partition"},
            {"{558D43C5-A1AC-43C0-AAC8-D1472B2923D1}"
            ,"Storage Replica partition"},
            {"{75894C1E-3AEB-11D3-B7C1-7B03A0000000}"
            ,"Data partition"},
            {"{E2A1E728-32E3-11D6-A682-7B03A0000000}"
            ,"Service partition"},
            {"{0FC63DAF-8483-4772-8E79-3D69D8477DE4}"
            ,"Linux filesystem data"},
            {"{A19D880F-05FC-4D3B-A006-743F0F84911E}"
            ,"RAID partition"},
            {"{44479540-F297-41B2-9AF7-D131D5F0458A}"
            ,"Root partition (x86)"},
            {"{4F68BCE3-E8CD-4DB1-96E7-FBCAF984B709}"
            ,"Root partition (x86-64)"},
            {"{69DAD710-2CE4-4E3C-B16C-21A1D49ABED3}"
            ,"Root partition (32-bit ARM)"},
            {"{B921B045-1DF0-41C3-AF44-4C6F280D3FAE}"
            ,"Root partition (64-bit ARM/AArch64)"},
            {"{BC13C2FF-59E6-4262-A352-B275FD6F7172}",
            "/boot\u00A0partition"},
            {"{0657FD6D-A4AB-43C4-84E5-0933C84B4F4F}"
            ,"Swap partition"},
            {"{E6D6D379-F507-44C2-A23C-238F2A3DF928}"
            ,"Logical Volume Manager\u00A0(LVM) partition"},
            {"{933AC7E1-2EB4-4F13-B844-0E14E2AEF915}"
            ,"/home\u00A0partition"},
            {"{3B8F8425-20E0-4F3B-907F-1A25A76F98E8}"
            ,"/srv\u00A0(server data) partition"},
            {"{7FFEC5C9-2D00-49B7-8941-3EA10A5586B7}"
            ,"Plain\u00A0dm-crypt\u00A0partition"},
            {"{CA7D7CCB-63ED-4C53-861C-1742536059CC}"
            ,"LUKS\u00A0partition"},
            {"{8DA63339-0007-60C0-C436-083AC8230908}"
            ,"Reserved"},
            {"{83BD6B9D-7F41-11DC-BE0B-001560B84F0F}"
            ,"Boot partition"},
            {"{516E7CB4-6ECF-11D6-8FF8-00022D09712B}"
            ,"Data partition"},
            {"{516E7CB5-6ECF-11D6-8FF8-00022D09712B}"
            ,"Swap partition"},
            {"{516E7CB6-6ECF-11D6-8FF8-00022D09712B}"
            ,"Unix File System\u00A0(UFS) partition"},
            {"{516E7CB8-6ECF-11D6-8FF8-00022D09712B}"
            ,"Vinum volume manager\u00A0partition"},
            {"{516E7CBA-6ECF-11D6-8FF8-00022D09712B}"
            ,"ZFS\u00A0partition"},
            {"{48465300-0000-11AA-AA11-00306543ECAC}"
            ,"Hierarchical File System Plus\u00A0(HFS+) partition"},
            {"{7C3457EF-0000-11AA-AA11-00306543ECAC}"
            ,"APFS\u00A0FileVault\u00A0volume container"},
            {"{55465300-0000-11AA-AA11-00306543ECAC}"
            ,"Apple\u00A0UFS\u00A0container"},
            {"{6A898CC3-1DD2-11B2-99A6-080020736631}"
            ,"ZFS[h]"}
        };

    }
}
