/*
 * Holds the machine's memory totals, module list and page file values as returned by
 * ISystemMemoryInfo. The total memory is not stored but summed from the module capacities each
 * time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    public class SystemMemory : ISystemMemory
    {
        public SystemMemory()
        {
            ReturnCode = MemoryInfoReturnCode.INVALID;
        }

        [Flags()]
        public enum MemoryInfoReturnCode : uint
        {
            SUCCESS = 0x00000000,
            DISABLED_BY_ADMINISTRATOR = 0x40000000,
            INVALID = 0x80000000
        }
     
        /// <summary>
        /// Recomputed on every read, so it always reflects the current PhysicalMemoriesList. A null
        /// list makes the Aggregate call throw.
        /// </summary>
        public ulong TotalMachineMemory { get => GetTotalMachineMemory(); }

        public ulong MaxMemory { get; set; }

        public List<PhysicalMemoryDevice> PhysicalMemoriesList { get; set; }

        public Dictionary<string, string> PageFiles { get; set; }

        public MemoryInfoReturnCode ReturnCode { get; set; }

        public ulong GetTotalMachineMemory()
        {
            // Sums the capacities starting from zero. For example, two 8 GiB modules give
            // 17179869184 bytes, and an empty list gives 0.
            return PhysicalMemoriesList.Aggregate(0ul, (total, current) => total + current.Capacity);
        }
    }
}
