namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// CustomFlags. This enum contains the different flags
    /// </summary>
    public enum CustomFlags : long
    {
        /// <summary>
        /// Backup module
        /// </summary>
        System_ShowBackup = 1,

        /// <summary>
        /// Backup module with alert
        /// </summary>
        System_ShowBackupAlert_SA = 2,
      
        /// <summary>
        /// Battery module
        /// </summary>
        System_ShowBattery = 4,

        /// <summary>
        /// Battery module with alert
        /// </summary>
        System_ShowBatteryAlert_SA = 8,

        /// <summary>
        /// File and Printer module
        /// </summary>
        System_ShowFilePrinter = 16,

        /// <summary>
        /// Memory module
        /// </summary>
        System_ShowMemory = 32,

        /// <summary>
        /// Memory module with alert
        /// </summary>
        System_ShowMemoryAlert_SA = 64,

        /// <summary>
        /// Recovery Media module
        /// </summary>
        System_ShowRecoveryMedia = 128,

        /// <summary>
        /// Recovery Media module with alert
        /// </summary>
        System_ShowRecoveryMediaAlert_SA = 256,

        /// <summary>
        /// Software Updates module
        /// </summary>
        System_ShowSoftwareUpdates = 512,

        /// <summary>
        /// Software Updates module with alert
        /// </summary>
        System_ShowSoftwareUpdateAlert_SA = 1024,

        /// <summary>
        /// Storage Devices module
        /// </summary>
        System_ShowStorageDevices = 2048,

        /// <summary>
        /// Storage Devices module with alert
        /// </summary>
        System_ShowStorageDeviceAlert_SA = 4096,

        /// <summary>
        /// System module
        /// </summary>
        System_ShowSystem = 8192,

        /// <summary>
        /// System Information module
        /// </summary>
        System_ShowSystemInformation = 16384,

        /// <summary>
        /// Fingerprint module
        /// </summary>
        Security_ShowFingerprint = 32768,

        /// <summary>
        /// Firewall module
        /// </summary>
        Security_ShowFirewall = 65536,

        /// <summary>
        /// Firewall module with alert
        /// </summary>
        Security_ShowFirewallAlert_SA = 131072,

        /// <summary>
        /// Internet connection module
        /// </summary>
        Security_ShowInternetConnection = 262144,

        /// <summary>
        /// Password module
        /// </summary>
        Security_ShowPassword = 524288,

        /// <summary>
        /// Security module
        /// </summary>
        Security_ShowSecurity = 1048576,

        /// <summary>
        /// Virus Protecion module
        /// </summary>
        Security_ShowVirusProtection = 2097152,

        /// <summary>
        /// Virus Protecion with alert module
        /// </summary>
        Security_ShowVirusProtectionAlert_SA = 4194304,

        /// <summary>
        /// Checkup module
        /// </summary>
        Checkup_ShowCheckup = 8388608,

        /// <summary>
        /// Device Manager module
        /// </summary>
        Checkup_ShowDeviceManager = 16777216,

        /// <summary>
        /// Device Manager module with alert
        /// </summary>
        Checkup_ShowDeviceManagerAlert_SA = 33554432,

        /// <summary>
        /// Hardware Scan module
        /// </summary>
        Checkup_ShowHardwareScan = 67108864,

        /// <summary>
        /// Hardware Scan module with alert
        /// </summary>
        Checkup_ShowHardwareScanAlert_SA = 134217728,

        /// <summary>
        /// Predictive Monitoring module
        /// </summary>
        Checkup_ShowPredictiveMonitoring = 268435456,

        /// <summary>
        /// Predictive Monitoring module with alert
        /// </summary>
        Checkup_ShowPredictiveMonitoringAlert_SA = 536870912,

        /// <summary>
        /// Snapshot module
        /// </summary>
        Checkup_ShowSnapshot = 1073741824,

        /// <summary>
        /// System Monitor module
        /// </summary>
        Checkup_ShowSystemMonitor = 2147483648,

        /// <summary>
        /// System Monitor module with alert
        /// </summary>
        Checkup_ShowSystemMonitorAlert_SA = 4294967296,

        /// <summary>
        /// Access Online module
        /// </summary>
        Support_ShowAccessOnline = 8589934592,

        /// <summary>
        /// Configuration History module
        /// </summary>
        Support_ShowConfigurationHistory = 17179869184,

        /// <summary>
        /// Product Registration module
        /// </summary>
        Support_ShowProductRegistration = 34359738368,

        /// <summary>
        /// Product Registration module with alert
        /// </summary>
        Support_ShowProductRegistrationAlert_SA = 68719476736,

        /// <summary>
        /// Support module
        /// </summary>
        Support_ShowSupport = 137438953472,

        /// <summary>
        /// Warranty module
        /// </summary>
        Support_ShowWarranty = 274877906944,

        /// <summary>
        /// Warranty module with alert
        /// </summary>
        Support_ShowWarrantyAlert_SA = 549755813888,

        /// <summary>
        /// Premium Support module
        /// </summary>
        Support_ShowPremiumSupport = 1099511627776,

        /// <summary>
        /// Submit Service Request
        /// </summary>
        Support_ShowSubmitServiceRequest = 2199023255552,

        /// <summary>
        /// Check Repair Status module
        /// </summary>
        Support_ShowCheckRepairStatus = 4398046511104,

        /// <summary>
        /// Collect anonymous statistics
        /// </summary>
        Settings_CollectAnonymousStatistics = 8796093022208,

        /// <summary>
        /// Check for Updates module
        /// </summary>
        Settings_CheckupUpdates = 17592186044416,

        /// <summary>
        /// Show Evritra Vantage notifications
        /// </summary>
        Settings_ShowEvritraVantageNotify = 35184372088832,

        /// <summary>
        /// Show Settings
        /// </summary>
        Settings_ShowSettings = 70368744177664,

        /// <summary>
        /// Show welcome screen
        /// </summary>
        Settings_ShowWelcomeScreen = 140737488355328,

        /// <summary>
        /// Enable Predictive monitoring
        /// </summary>
        Settings_EnablePredictiveMonitoring = 281474976710656,
    }
}
