/*
 * Maps a UserModulesList member to the loader that reads that module's devices. A new loader
 * instance is built on every call, so no instance is shared between callers of this method.
 */
using Evritra.Vantage.Snapshot.Core.Helper;

namespace Evritra.Vantage.Snapshot
{
    public static class UserModulesListExtensions
    {
        /// <summary>
        /// The loader of the module's devices.
        /// </summary>
        public static ILoader GetLoader(this UserModulesList module)
        {
            // Sixteen members are mapped here. Any other value, including a numeric cast with no
            // listed case, throws ArgumentOutOfRangeException.
            switch (module)
            {
                case UserModulesList.UserCdRomDrives: return new CdRomDrives.Loader();
                case UserModulesList.UserDisplayDevices: return new DisplayDevices.Loader();
                case UserModulesList.UserKeyboardDevices: return new Keyboards.Loader();
                case UserModulesList.UserMemoryDevices: return new MemoryDevices.Loader();
                case UserModulesList.UserMotherboardDevices: return new Motherboard.Loader();
                case UserModulesList.UserMouseDevices: return new Mouse.Loader();
                case UserModulesList.UserNetworkDevices: return new NetworkDevices.Loader();
                case UserModulesList.UserOS: return new OperatingSystem.Loader();
                case UserModulesList.UserPrinterDevices: return new Printers.Loader();
                case UserModulesList.UserProcessors: return new Processors.Loader();
                case UserModulesList.UserInstalledPrograms: return new InstalledPrograms.Loader();
                case UserModulesList.UserSoundCardDevices: return new SoundCards.Loader();
                case UserModulesList.UserStartupPrograms: return new StartupPrograms.Loader();
                case UserModulesList.UserVideoCardDevices: return new VideoCards.Loader();
                case UserModulesList.UserWebBrowsers: return new WebBrowsers.Loader();
                // UserDriverDevices is served by the StorageDevices loader.
                case UserModulesList.UserDriverDevices: return new StorageDevices.Loader();
                default: throw new System.ArgumentOutOfRangeException(nameof(module), module, null);
            }
        }
    }
}
