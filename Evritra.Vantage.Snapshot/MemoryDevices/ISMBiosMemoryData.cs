namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    /// <summary>
    /// Represents the interface of a class that provides the information from BIOS regarding the memory.
    /// </summary>
    public interface ISMBiosMemoryData
    {
        /// <summary>
        /// Gets the information regarding the memory.
        /// </summary>
        /// <returns>An instance of <see cref="SystemMemory"/>that describes the RAM memory contained in the device.</returns>
        SystemMemory GetInfo();

        /// <summary>
        /// Informs if the process is 64 bits.
        /// </summary>
        /// <returns>Boolean.</returns>
        bool Is64BitProcess();
    }
}
