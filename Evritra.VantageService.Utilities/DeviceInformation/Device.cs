/*
 * Exposes one process-wide set of device information objects through static get-only properties,
 * built once by static initializers. The Windows info, processor and tag agent all share one
 * registry helper, and the tag agent reuses the same Windows info instance.
 */
using Evritra.VantageService.Utilities.DeviceInformation.Disk;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.DeviceInformation.Tag;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    public static class Device
    {
        /// <summary>
        /// Declared ahead of the properties because static initializers run in text order;
        /// Registry, Os, Processor and Tag below read these fields.
        /// </summary>
        private static readonly IRegistryQuery Reg = new RegistryHelper();
        private static readonly IWindowsInfo Win = new WindowsInfo(Reg);

        public static IRegistryQuery Registry { get; } = Reg;

        public static ISmbInfo Smbios { get; } = SmbInfoFactory.GenerateSmbInfo();

        public static IWindowsInfo Os { get; } = Win;

        public static IProcessor Processor { get; } = new Processor(Reg);

        public static IMemoryUsage MemoryUsage { get; } = new MemoryUsage();

        public static IDiskInformation Disk { get; } = new DiskInformation();

        public static IDeviceTagAgent Tag { get; } = new VantageTagAgent(Win, Reg);
    }
}
