namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// AlertType. This class provides the different types of alerts
    /// </summary>
    public static class AlertType
    {
        /// <summary>
        /// "None" string value.
        /// </summary>
        public const string None = "None";

        /// <summary>
        /// "Critical" string value.
        /// </summary>
        public const string Critical = "Critical";

        /// <summary>
        /// "NonCritical" string value.
        /// </summary>
        public const string NonCritical = "NonCritical";
    }
}
