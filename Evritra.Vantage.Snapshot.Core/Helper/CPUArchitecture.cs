namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// CPUArchitecture. This class provides the CPU architecture
    /// </summary>
    public enum CPUArchitecture
    {
        /// <summary>
        /// Operating System with 32 bits
        /// </summary>
        OS_32_Bits,

        /// <summary>
        /// Operating System with 64 bits
        /// </summary>
        OS_64_Bits,
    }
}
