namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// SettingsTags. This class provides the different tags for settings
    /// </summary>
    public static class SettingsTags
    {
        /// <summary>
        /// SettingFileVersion setting tag
        /// </summary>
        public const string SettingsFileVersion = "SettingsFileVersion";

        /// <summary>
        /// WarrantySdfDesc setting tag
        /// </summary>
        public const string WarrantySdfDesc = "WarrantySDFDesc";

        /// <summary>
        /// WarrantyWed setting tag
        /// </summary>
        public const string WarrantyWed = "WarrantyWED";

        /// <summary>
        /// WarrantyWedLastServerAcessDate setting tag
        /// </summary>
        public const string WarrantyWedLastServerAcessDate = "WarrantyWEDLastServerAcessDate";

        /// <summary>
        /// SupportedBit setting tag
        /// </summary>
        public const string SupportedBit = "SupportedBit";

        /// <summary>
        /// HardwareCheckLastScan setting tag
        /// </summary>
        public const string HardwareCheckLastScan = "HardwareCheckLastScan";

        /// <summary>
        /// LaunchHardwareCheck setting tag
        /// </summary>
        public const string LaunchHardwareCheck = "LaunchHardwareCheck";

        /// <summary>
        /// AntivirusIdeaExe setting tag
        /// </summary>
        public const string AntivirusIdeaExe = "AntivirusIdeaExe";

        /// <summary>
        /// EvritraUpdateExe setting tag
        /// </summary>
        public const string EvritraUpdateExe = "EvritraUpdateExe";

        /// <summary>
        /// ProductRegistrationDate setting tag
        /// </summary>
        public const string ProductRegistrationDate = "ProductRegistrationDate";

        /// <summary>
        /// EvritraMoreHelps setting tag
        /// </summary>
        public const string EvritraMoreHelps = "EvritraMoreHelps";

        /// <summary>
        /// ExtendWarrantyidea setting tag for Idea Products
        /// </summary>
        public const string ExtendWarrantyidea = "ExtendWarrantyIdea";

        /// <summary>
        /// ExtendWarrantythink setting tag for Think Products
        /// </summary>
        public const string ExtendWarrantythink = "ExtendWarrantyThink";

        /// <summary>
        /// MonitorSoftwareupdate setting tag
        /// </summary>
        public const string MonitorSoftwareupdate = "MonitorSoftwareUpdate";

        /// <summary>
        /// MonitorBackup setting tag
        /// </summary>
        public const string MonitorBackup = "MonitorBackup";

        /// <summary>
        /// Virus setting tag
        /// </summary>
        public const string Virus = "Virus";

        /// <summary>
        /// Internet setting tag
        /// </summary>
        public const string Internet = "Internet";

        /// <summary>
        /// MonitorBattery setting tag
        /// </summary>
        public const string MonitorBattery = "MonitorBattery";

        /// <summary>
        /// Fingerprint setting tag
        /// </summary>
        public const string Fingerprint = "Fingerprint";

        /// <summary>
        /// Firewall setting tag
        /// </summary>
        public const string Firewall = "Firewall";

        /// <summary>
        /// AlertCleaner setting tag
        /// </summary>
        public const string AlertCleaner = "AlertCleaner";

        /// <summary>
        /// MonitorWarranty setting tag
        /// </summary>
        public const string MonitorWarranty = "MonitorWarranty";

        /// <summary>
        /// MonitorMemory setting tag
        /// </summary>
        public const string MonitorMemory = "MonitorMemory";

        /// <summary>
        /// MonitorHardDriveFreeSpace setting tag
        /// </summary>
        public const string MonitorHdfreespace = "MonitorHDFreeSpace";

        /// <summary>
        /// MonitorDiag setting tag
        /// </summary>
        public const string MonitorDiag = "MonitorDiag";

        /// <summary>
        /// SoftwareChanges setting tag
        /// </summary>
        public const string SoftwareChanges = "SoftwareChanges";

        /// <summary>
        /// FileAndPrinter setting tag
        /// </summary>
        public const string FileAndPrinter = "FileAndPrinter";

        /// <summary>
        /// DeviceManager setting tag
        /// </summary>
        public const string DeviceManager = "DeviceManager";

        /// <summary>
        /// MonitorRecoveryMedia setting tag
        /// </summary>
        public const string MonitorRecoveryMedia = "MonitorRecoveryMedia";

        /// <summary>
        /// ProductRegistration setting tag
        /// </summary>
        public const string ProductRegistration = "ProductRegistration";

        /// <summary>
        /// SerialNumber setting tag
        /// </summary>
        public const string SerialNumber = "serialNumber";

        /// <summary>
        /// Product setting tag
        /// </summary>
        public const string Product = "product";

        /// <summary>
        /// Barcode setting tag
        /// </summary>
        public const string Barcode = "barCode";

        /// <summary>
        /// UpdateScheduleEnabled setting tag
        /// </summary>
        public const string UpdateScheduleEnabled = "UpdateScheduleEnabled";

        /// <summary>
        /// UpdateSchedule setting tag
        /// </summary>
        public const string UpdateSchedule = "UpdateSchedule";

        /// <summary>
        /// UpdateScheduleFrequency setting tag
        /// </summary>
        public const string UpdateScheduleFrequency = "UpdateScheduleFrequency";

        /// <summary>
        /// UpdateScheduleNextRun setting tag
        /// </summary>
        public const string UpdateScheduleNextRun = "UpdateScheduleNextRun";

        /// <summary>
        /// UpdateScheduleFrequencyIndex setting tag
        /// </summary>
        public const string UpdateScheduleFrequencyIndex = "UpdateScheduleFrequencyIndex";

        /// <summary>
        /// UpdateScheduletimeIndex setting tag
        /// </summary>
        public const string UpdateScheduletimeIndex = "UpdateScheduleTimeIndex";

        /// <summary>
        /// UpdateScheduleDayIndex setting tag
        /// </summary>
        public const string UpdateScheduleDayIndex = "UpdateScheduleDayIndex";

        /// <summary>
        /// UpdateScheduleDayOfWeekIndex setting tag
        /// </summary>
        public const string UpdateScheduleDayOfWeekIndex = "UpdateScheduleDayOfWeekIndex";

        /// <summary>
        /// HardwareCheckScheduleEnabled setting tag
        /// </summary>
        public const string HardwareCheckScheduleEnabled = "HardwareCheckScheduleEnabled";

        /// <summary>
        /// HardwareCheckSchedule setting tag
        /// </summary>
        public const string HardwareCheckSchedule = "HardwareCheckSchedule";

        /// <summary>
        /// HardwareCheckScheduleFrequency setting tag
        /// </summary>
        public const string HardwareCheckScheduleFrequency = "HardwareCheckScheduleFrequency";

        /// <summary>
        /// HardwareCheckScheduleNextRun setting tag
        /// </summary>
        public const string HardwareCheckScheduleNextRun = "HardwareCheckScheduleNextRun";

        /// <summary>
        /// HardwareCheckLastScanResult setting tag
        /// </summary>
        public const string HardwareCheckLastScanResult = "HardwareCheckLastResult";

        /// <summary>
        /// HardwareCheckScheduleFrequencyIndex setting tag
        /// </summary>
        public const string HardwareCheckScheduleFrequencyIndex = "HardwareCheckScheduleFrequencyIndex";

        /// <summary>
        /// HardwareCheckScheduleTimeIndex setting tag
        /// </summary>
        public const string HardwareCheckScheduleTimeIndex = "HardwareCheckScheduleTimeIndex";

        /// <summary>
        /// HardwareCheckScheduleDayIndex setting tag
        /// </summary>
        public const string HardwareCheckScheduleDayIndex = "HardwareCheckScheduleDayIndex";

        /// <summary>
        /// HardwareCheckScheduleDayOfWeekIndex setting tag
        /// </summary>
        public const string HardwareCheckScheduleDayOfWeekIndex = "HardwareCheckScheduleDayOfWeekIndex";

        /// <summary>
        /// ApplicationWidth setting tag
        /// </summary>
        public const string ApplicationWidth = "ApplicationWidth";

        /// <summary>
        /// ApplicationHeight setting tag
        /// </summary>
        public const string ApplicationHeight = "ApplicationHeight";

        /// <summary>
        /// DefaultApplicationWidth setting tag
        /// </summary>
        public const string DefaultApplicationWidth = "DefaultApplicationWidth";

        /// <summary>
        /// DefaultApplicationHeight setting tag
        /// </summary>
        public const string DefaultApplicationHeight = "DefaultApplicationHeight";

        /// <summary>
        /// DebugMode setting tag
        /// </summary>
        public const string DebugMode = "DebugMode";

        /// <summary>
        /// BatteryWarrantyDate setting tag
        /// </summary>
        public const string BatteryWarrantyDate = "BatteryWarrantyDate";

        /// <summary>
        /// BatteryBarcode setting tag
        /// </summary>
        public const string BatteryBarcode = "BatteryBarCode";

        /// <summary>
        /// ValidBarcode setting tag
        /// </summary>
        public const string ValidBarcode = "ValidBarCode";

        /// <summary>
        /// HasPartInfo setting tag
        /// </summary>
        public const string HasPartInfo = "HasPartInfo";

        /// <summary>
        /// AccessibilityEnabled setting tag
        /// </summary>
        public const string AccessibilityEnabled = "AccessibilityEnabled";

        /// <summary>
        /// PredictiveRequestDate setting tag
        /// </summary>
        public const string PredictiveRequestDate = "PredictiveRequestDate";

        /// <summary>
        /// ShowPredictiveScreen setting tag
        /// </summary>
        public const string ShowPredictiveScreen = "ShowPredictiveScreen";
    }
}
