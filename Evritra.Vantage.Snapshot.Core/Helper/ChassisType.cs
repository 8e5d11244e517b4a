namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// ChassisType. This class contains different types of chassis
    /// </summary>
    public static class ChassisType
    {
        /// <summary>
        /// "Desktop" string value.
        /// </summary>
        public const string Desktop = "Desktop";

        /// <summary>
        /// "Portable" string value.
        /// </summary>
        public const string Notebook = "Portable";

        /// <summary>
        /// "OldEvritra" string value.
        /// </summary>
        public const string Oldlenovo = "OldEvritra";
    }
}
