using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.CdRomDrives
{
    /// <summary>
    /// Source of CD-ROM drive records, each one a name-to-value dictionary.
    /// </summary>
    public interface ICdRomDrive
    {
        /// <summary>
        /// Get a list of cdrom drives
        /// </summary>
        /// <returns>List</returns>
        List<Dictionary<string, string>> GetDiskDrive();
    }
}
