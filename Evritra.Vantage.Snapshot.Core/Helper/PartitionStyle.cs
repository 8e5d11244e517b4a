namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// PartitionStyle. This class provides the different partition styles
    /// </summary>
    public enum PartitionStyle
    {
        /// <summary>
        /// MBR partition style
        /// </summary>
        MBR,

        /// <summary>
        /// GPT partition style
        /// </summary>
        GPT,

        /// <summary>
        /// RAW partition style
        /// </summary>
        RAW,

        /// <summary>
        /// Unknown partition style
        /// </summary>
        Unknown,
    }
}
