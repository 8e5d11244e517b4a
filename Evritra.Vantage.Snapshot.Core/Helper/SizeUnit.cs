namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// SizeUnit. This class contains different size units
    /// </summary>
    public static class SizeUnit
    {
        /// <summary>
        /// Kilobyte size unit
        /// </summary>
        public const ulong KB = 1024;

        /// <summary>
        /// Megabyte size unit
        /// </summary>
        public const ulong MB = KB * KB;

        /// <summary>
        /// Gigabyte size unit
        /// </summary>
        public const ulong GB = KB * KB * KB;

        /// <summary>
        /// Terabyte size unit
        /// </summary>
        public const ulong TB = KB * KB * KB * KB;

        /// <summary>
        /// Petabyte size unit
        /// </summary>
        public const ulong PB = KB * KB * KB * KB * KB;

        /// <summary>
        /// Exabyte size unit
        /// </summary>
        public const ulong EB = KB * KB * KB * KB * KB * KB;
    }
}
