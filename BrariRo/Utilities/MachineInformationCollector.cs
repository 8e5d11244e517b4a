using System;
using System.Linq;
using BrariRo.ServiceHandlers;
using Evritra.VantageService.Utilities.DeviceInformation;

namespace BrariRo.Utilities
{
    /// <summary>What the driver updates need to know of the machine, from DeviceService's data.</summary>
    public static class MachineInformationCollector
    {
        /// <summary>Windows 10 or later: its major version (CurrentMajorVersionNumber) is 10.</summary>
        public static bool IsWin10 => Device.Os.OsFullVersion?.StartsWith("10.") == true;

        /// <summary>The machine's family starts with THINK.</summary>
        public static bool IsThink => DeviceService.Query("Win32_ComputerSystem", "SystemFamily")?.Trim().StartsWith("THINK", StringComparison.OrdinalIgnoreCase) == true;

        /// <summary>The maker's machine (its caller has checked that) is a desktop (1) or a workstation (3) by its WMI system type.</summary>
        public static bool IsEvritraDesktop => new[] { "1", "3" }.Contains(DeviceService.Query("Win32_ComputerSystem", "PCSystemType"));
    }
}
