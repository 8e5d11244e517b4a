namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// AlertImage. This class provide the different types of images for alerts
    /// </summary>
    public static class AlertImage
    {
        /// <summary>
        /// "hardDriveAlert" string value.
        /// </summary>
        public const string HardDrive = "hardDriveAlert";

        /// <summary>
        /// "memoryAlert" string value.
        /// </summary>
        public const string Memory = "memoryAlert";

        /// <summary>
        /// "backupAlert" string value.
        /// </summary>
        public const string Backup = "backupAlert";

        /// <summary>
        /// "softwareUpdateAlert" string value.
        /// </summary>
        public const string SoftwareUpdate = "softwareUpdateAlert";

        /// <summary>
        /// "batteryAlert" string value.
        /// </summary>
        public const string Battery = "batteryAlert";

        /// <summary>
        /// "virusProtectionAlert" string value.
        /// </summary>
        public const string VirusProtection = "virusProtectionAlert";

        /// <summary>
        /// "warrantyAlert" string value.
        /// </summary>
        public const string Warranty = "warrantyAlert";

        /// <summary>
        /// "firewallAlert" string value.
        /// </summary>
        public const string Firewall = "firewallAlert";

        /// <summary>
        /// "diagAlert" string value.
        /// </summary>
        public const string HardwareScan = "diagAlert";

        /// <summary>
        /// "deviceManagerAlert" string value.
        /// </summary>
        public const string DeviceManager = "deviceManagerAlert";

        /// <summary>
        /// "recoveryMediaAlert" string value.
        /// </summary>
        public const string RecoveryMedia = "recoveryMediaAlert";

        /// <summary>
        /// "productRegistrationAlert" string value.
        /// </summary>
        public const string ProductRegistration = "productRegistrationAlert";

        /// <summary>
        /// "predictiveAlert" string value.
        /// </summary>
        public const string Predictive = "predictiveAlert";

        /// <summary>
        /// "systemMonitorAlert" string value.
        /// </summary>
        public const string SystemMonitor = "systemMonitorAlert";
    }
}
