namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// StorageFileSystem. This class contains different types of file systems for storage
    /// </summary>
    public static class StorageFileSystem
    {
        /// <summary>
        /// "RAW" file system
        /// </summary>
        public const string Raw = "RAW";

        /// <summary>
        /// "FAT" file system
        /// </summary>
        public const string Fat = "FAT";

        /// <summary>
        /// "FAT32" file system
        /// </summary>
        public const string Fat32 = "FAT32";

        /// <summary>
        /// "NTFS" file system
        /// </summary>
        public const string Ntfs = "NTFS";
    }
}
