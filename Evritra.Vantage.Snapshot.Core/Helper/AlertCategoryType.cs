namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// AlertCategoryType. This class provides the different types of alerts
    /// </summary>
    public static class AlertCategoryType
    {
        /// <summary>
        /// "HDFreeSpace" string value.
        /// </summary>
        public const string HardDrive = "HDFreeSpace";

        /// <summary>
        /// "MemoryPerformance" string value.
        /// </summary>
        public const string Memory = "MemoryPerformance";

        /// <summary>
        /// "BackupPerformance" string value.
        /// </summary>
        public const string Backup = "BackupPerformance";

        /// <summary>
        /// "SoftwareUpdatePerformance" string value.
        /// </summary>
        public const string SoftwareUpdate = "SoftwareUpdatePerformance";

        /// <summary>
        /// "BatteryPerformance" string value.
        /// </summary>
        public const string Battery = "BatteryPerformance";

        /// <summary>
        /// "VirusProtectionPerformance" string value.
        /// </summary>
        public const string VirusProtection = "VirusProtectionPerformance";

        /// <summary>
        /// "WarrantyPerformance" string value.
        /// </summary>
        public const string Warranty = "WarrantyPerformance";

        /// <summary>
        /// "FirewallPerformance" string value.
        /// </summary>
        public const string Firewall = "FirewallPerformance";

        /// <summary>
        /// "DiagnosticPerformance" string value.
        /// </summary>
        public const string HardwareScan = "DiagnosticPerformance";

        /// <summary>
        /// "DeviceManager" string value.
        /// </summary>
        public const string DeviceManager = "DeviceManager";

        /// <summary>
        /// "RecoveryMediaPerformance" string value.
        /// </summary>
        public const string RecoveryMedia = "RecoveryMediaPerformance";

        /// <summary>
        /// "ProductRegistrationPerformance" string value.
        /// </summary>
        public const string ProductRegistration = "ProductRegistrationPerformance";

        /// <summary>
        /// "PredictivePerformance" string value.
        /// </summary>
        public const string Predictive = "PredictivePerformance";

        /// <summary>
        /// "SystemMonitorPerformance" string value.
        /// </summary>
        public const string SystemMonitor = "SystemMonitorPerformance";
    }
}
