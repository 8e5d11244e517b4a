namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// ModuleType. This class provides the different module screens
    /// </summary>
    public static class ModuleType
    {
        /// <summary>
        /// "hardDriveScreen" string value.
        /// </summary>
        public const string HardDrive = "hardDriveScreen";

        /// <summary>
        /// "memoryScreen" string value.
        /// </summary>
        public const string Memory = "memoryScreen";

        /// <summary>
        /// "backupScreen" string value.
        /// </summary>
        public const string Backup = "backupScreen";

        /// <summary>
        /// "latestUpdatesScreen" string value.
        /// </summary>
        public const string SoftwareUpdate = "latestUpdatesScreen";

        /// <summary>
        /// "batteryScreen" string value.
        /// </summary>
        public const string Battery = "batteryScreen";

        /// <summary>
        /// "virusScreen" string value.
        /// </summary>
        public const string VirusProtection = "virusScreen";

        /// <summary>
        /// "warrantyScreen" string value.
        /// </summary>
        public const string Warranty = "warrantyScreen";

        /// <summary>
        /// "firewallScreen" string value.
        /// </summary>
        public const string Firewall = "firewallScreen";

        /// <summary>
        /// "hardwareCheckScreen" string value.
        /// </summary>
        public const string HardwareScan = "hardwareCheckScreen";

        /// <summary>
        /// "deviceManagerScreen" string value.
        /// </summary>
        public const string DeviceManager = "deviceManagerScreen";

        /// <summary>
        /// "recoveryMediaScreen" string value.
        /// </summary>
        public const string RecoveryMedia = "recoveryMediaScreen";

        /// <summary>
        /// "productRegistrationScreen" string value.
        /// </summary>
        public const string ProductRegistration = "productRegistrationScreen";

        /// <summary>
        /// "predictiveScreen" string value.
        /// </summary>
        public const string Predictive = "predictiveScreen";

        /// <summary>
        /// "systemMonitorScreen" string value.
        /// </summary>
        public const string SystemMonitor = "systemMonitorScreen";
    }
}
