namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// UserModulesList. This enum provides the different modules for users
    /// </summary>
    public enum UserModulesList : int
    {
        /// <summary>
        /// CD-ROM Drives component
        /// </summary>
        UserCdRomDrives,

        /// <summary>
        /// Display Devices component
        /// </summary>
        UserDisplayDevices,

        /// <summary>
        /// Keyboard component
        /// </summary>
        UserKeyboardDevices,

        /// <summary>
        /// Memory component
        /// </summary>
        UserMemoryDevices,

        /// <summary>
        /// Motherboard component
        /// </summary>
        UserMotherboardDevices,

        /// <summary>
        /// Mouse Devices component
        /// </summary>
        UserMouseDevices,

        /// <summary>
        /// Network devices component
        /// </summary>
        UserNetworkDevices,

        /// <summary>
        /// OS Information
        /// </summary>
        UserOS,

        /// <summary>
        /// Printers component
        /// </summary>
        UserPrinterDevices,

        /// <summary>
        /// Processor component
        /// </summary>
        UserProcessors,

        /// <summary>
        /// Programs component
        /// </summary>
        UserInstalledPrograms,

        /// <summary>
        /// Sound Cards component
        /// </summary>
        UserSoundCardDevices,

        /// <summary>
        /// Start Up Programs component
        /// </summary>
        UserStartupPrograms,

        /// <summary>
        /// Video Cards component
        /// </summary>
        UserVideoCardDevices,

        /// <summary>
        /// Browsers component
        /// </summary>
        UserWebBrowsers,

        /// <summary>
        /// Storage devices component
        /// </summary>
        UserDriverDevices,
    }
}
