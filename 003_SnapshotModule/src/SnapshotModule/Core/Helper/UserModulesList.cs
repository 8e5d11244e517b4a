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
        CdRomDrives,

        /// <summary>
        /// Display Devices component
        /// </summary>
        DisplayDevices,

        /// <summary>
        /// Keyboard component
        /// </summary>
        Keyboards,

        /// <summary>
        /// Memory component
        /// </summary>
        Memory,

        /// <summary>
        /// Motherboard component
        /// </summary>
        Motherboard,

        /// <summary>
        /// Mouse Devices component
        /// </summary>
        MouseDevices,

        /// <summary>
        /// Network devices component
        /// </summary>
        Network,

        /// <summary>
        /// OS Information
        /// </summary>
        OperatingSystems,

        /// <summary>
        /// Printers component
        /// </summary>
        Printers,

        /// <summary>
        /// Processor component
        /// </summary>
        Processors,

        /// <summary>
        /// Programs component
        /// </summary>
        Programs,

        /// <summary>
        /// Sound Cards component
        /// </summary>
        SoundCards,

        /// <summary>
        /// Start Up Programs component
        /// </summary>
        StartupPrograms,

        /// <summary>
        /// Video Cards component
        /// </summary>
        VideoCards,

        /// <summary>
        /// Browsers component
        /// </summary>
        WebBrowsers,

        /// <summary>
        /// Storage devices component
        /// </summary>
        HardDrives,
    }
}
