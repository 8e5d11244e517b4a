/*
 * Assembles a SystemMemory from SMBIOS module data and page file data, then adjusts it: it caps
 * the maximum memory in 32-bit processes, drops zero-capacity modules, and clears the INVALID flag
 * when modules remain. Both sources can be injected, and each falls back to its default
 * implementation when null.
 */
using System.Linq;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    internal class SystemMemoryInfo : ISystemMemoryInfo
    {
        /// <summary>
        /// Equal to 2^32 bytes, or 4 GiB, the upper limit applied to MaxMemory when the process is
        /// not 64-bit.
        /// </summary>
        private const long _maximumMemoryValue32Bits = 0x100000000;

        private readonly ISMBiosMemoryData _smBiosMemoryData;
        private readonly IPageFileData _pageFileData;

        public SystemMemoryInfo(ISMBiosMemoryData smBiosMemoryData = null, IPageFileData pageFileData = null)
        {
            _smBiosMemoryData = smBiosMemoryData ?? new SMBiosMemoryData();
            _pageFileData = pageFileData ?? new PageFileData();
        }

        public SystemMemory LoadMemoryInfo()
        {
            var info = _smBiosMemoryData.GetInfo();
            info.PageFiles = _pageFileData.GetInfo();

            if (!_smBiosMemoryData.Is64BitProcess())
            {
                // In a 32-bit process, 16 GiB is reduced to 4 GiB, while 2 GiB stays unchanged.
                info.MaxMemory = (ulong)(info.MaxMemory < _maximumMemoryValue32Bits ? (long)info.MaxMemory : _maximumMemoryValue32Bits);
            }

            if (info.PhysicalMemoriesList.Count > 0)
            {
                // Zero-capacity modules are removed here, so they count toward neither
                // TotalMachineMemory nor the check that clears INVALID.
                info.PhysicalMemoriesList = info.PhysicalMemoriesList.Where(m => m.Capacity != 0).ToList();
            }

            FillMemoryInfoReturnCode(info);

            return info;
        }

        private void FillMemoryInfoReturnCode(SystemMemory memoryInfo)
        {
            if (memoryInfo.PhysicalMemoriesList.Count > 0)
            {
                // Only the INVALID bit is cleared, so other flags such as
                // DISABLED_BY_ADMINISTRATOR stay set. If every module was filtered out, nothing is
                // cleared.
                memoryInfo.ReturnCode &= ~SystemMemory.MemoryInfoReturnCode.INVALID;
            }
        }
    }
}
