namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// MenuType. This class provides the different types of menu
    /// </summary>
    public static class MenuType
    {
        /// <summary>
        /// "home" string value.
        /// </summary>
        public const string HOME = "home";

        /// <summary>
        /// "dashboard" string value.
        /// </summary>
        public const string DASHBOARD = "dashboard";

        /// <summary>
        /// "system" string value.
        /// </summary>
        public const string SYSTEM = "system";

        /// <summary>
        /// "support" string value.
        /// </summary>
        public const string SUPPORT = "support";

        /// <summary>
        /// "checkup" string value.
        /// </summary>
        public const string CHECKUP = "checkup";

        /// <summary>
        /// "security" string value.
        /// </summary>
        public const string SECURITY = "security";

        /// <summary>
        /// "settings" string value.
        /// </summary>
        public const string SETTINGS = "settings";
    }
}
