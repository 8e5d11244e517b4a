/*
 * Marker interfaces for processor and memory-usage information, with member-less implementations.
 * Processor is constructed from an IRegistryQuery.
 */
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    public interface IProcessor
    {
    }

    public class Processor : IProcessor
    {
        public Processor(IRegistryQuery registryQuery)
        {
        }
    }

    public interface IMemoryUsage
    {
    }

    public class MemoryUsage : IMemoryUsage
    {
    }
}
