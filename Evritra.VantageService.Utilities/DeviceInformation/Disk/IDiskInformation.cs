/*
 * Declares a source of physical disk records, plus numeric codes for a disk's bus and media type.
 * A raw uint16 cast to either enum lands on a named member only for the values listed.
 */
namespace Evritra.VantageService.Utilities.DeviceInformation.Disk
{
    public interface IDiskInformation
    {
        PhyDisk[] FetchPhysicalDisks();
    }

    /// <summary>MSFT_PhysicalDisk.BusType (a WMI uint16).</summary>
    public enum DiskBusType : ushort
    {
        Unknown = 0,
        /// <summary>
        /// The members count up implicitly from Unknown, so SCSI is 1 and UFS is 19.
        /// </summary>
        SCSI,
        ATAPI,
        ATA,
        IEEE1394,
        SSA,
        FibreChannel,
        USB,
        RAID,
        iSCSI,
        SAS,
        SATA,
        SD,
        MMC,
        Virtual,
        FileBackedVirtual,
        StorageSpaces,
        NVMe,
        SCM,
        UFS
    }

    /// <summary>MSFT_PhysicalDisk.MediaType (a WMI uint16).</summary>
    public enum DiskMediaType : ushort
    {
        Unspecified = 0,
        /// <summary>
        /// Codes 1 and 2 have no member, so casting them gives unnamed values.
        /// </summary>
        HDD = 3,
        SSD = 4,
        SCM = 5
    }
}
