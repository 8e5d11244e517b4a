namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// OperatingSystem. This class provide the different types of operating systems
    /// </summary>
    public static class OperatingSystem
    {
        /// <summary>
        /// "Win8" string value.
        /// </summary>
        public const string Win8 = "Win8";

        /// <summary>
        /// "Win7" string value.
        /// </summary>
        public const string Win7 = "Win7";

        /// <summary>
        /// "XP" string value.
        /// </summary>
        public const string XP = "XP";
    }
}
