using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    public interface ISystemMemory
    {
        ulong TotalMachineMemory { get; }

        ulong MaxMemory { get; set; }

        List<PhysicalMemoryDevice> PhysicalMemoriesList { get; set; }

        Dictionary<string, string> PageFiles { get; set; }

        SystemMemory.MemoryInfoReturnCode ReturnCode { get; set; }
    }
}
