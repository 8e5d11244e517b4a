namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    /// <summary>
    /// Represents the interface of a class that provides the information regarding the memory as SystemMemory.
    /// </summary>
    public interface ISystemMemoryInfo
    {
        /// <summary>
        /// Gets the information regarding the memory.
        /// </summary>
        /// <returns>An instance of <see cref="SystemMemory"/>that describes the RAM memory contained in the device.</returns>
        SystemMemory LoadMemoryInfo();
    }
}
