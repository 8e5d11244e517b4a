using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;
using System.Linq;
using Wmi = Evritra.Vantage.Snapshot.Core.Windows.WmiProvider;

namespace Evritra.Vantage.Snapshot.Processors
{
    /// <summary>
    /// Loads and parses the processor information.
    /// </summary>
    internal class Loader : ILoader
    {
        /// <summary>
        /// The device type for processors.
        /// </summary>
        public const string ProcessorDeviceType = "SystemInfoProcessors";

        /// <summary>
        /// The Name of the processor's device.
        /// </summary>
        public const string ProcessorName = "Snapshot_Processor_Name";

        /// <summary>
        /// The manufacturer of the processor's device.
        /// </summary>
        public const string ProcessorManufacturer = "Snapshot_Processor_Manufacturer";

        /// <summary>
        /// The amount of cores on the processor's device.
        /// </summary>
        public const string ProcessorCores = "Snapshot_Processor_Cores";

        /// <summary>
        /// The family of the processor's device.
        /// </summary>
        public const string ProcessorFamily = "SystemInfoProcessorsFamily";

        /// <summary>
        /// The amount of threads on the processor's device.
        /// </summary>
        public const string ProcessorThreads = "SystemInfoProcessorsThreads";

        /// <summary>
        /// The revision of the processor's device.
        /// </summary>
        public const string ProcessorRevision = "SystemInfoProcessorsRevision";

        /// <summary>
        /// The name of the processor cache.
        /// </summary>
        public const string ProcessorCacheName = "CACHE";

        /// <summary>
        /// The level of the processor cache.
        /// </summary>
        public const string ProcessorCacheLevel = "SystemInfoProcessorsLevel";

        /// <summary>
        /// The type of the processor cache.
        /// </summary>
        public const string ProcessorCacheType = "SystemInfoProcessorsType";

        /// <summary>
        /// The size of the processor cache.
        /// </summary>
        public const string ProcessorCacheSize = "SystemInfoProcessorsSize";

        /// <summary>
        /// The assosicativity of the processor cache.
        /// </summary>
        public const string ProcessorCacheAssociativity = "SystemInfoProcessorsAssociativity";

        private readonly IProcessors _processors;
        private readonly IWmi _wmi;

        /// <summary>
        /// Initializes a new instance of the <see cref="Loader"/> class.
        /// </summary>
        public Loader()
        {
            // Without injected dependencies, the real cache reader and a Win32_Processor WMI query
            // are used.
            _processors = new Processors();
            _wmi = Wmi.CreateWmiInstance("Win32_Processor");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Loader"/> class.
        /// </summary>
        /// <param name="processors">The system processor.</param>
        /// <param name="wmi">The wmi instance to use.</param>
        public Loader(IProcessors processors, IWmi wmi)
        {
            _processors = processors;
            _wmi = wmi;
        }

        /// <summary>
        /// Gets the CPU list.
        /// </summary>
        /// <returns>A list of cpu information objects.</returns>
        public List<CPUInfo> GetCPU()
        {
            // Processor read failures are reported and then rethrown, unlike the cache read, so
            // LoadInformation can mark the result INVALID_DATA.
            var list = new List<CPUInfo>();
            try
            {
                var processors = _wmi.Query(new string[] { "DeviceID", "Name", "Manufacturer", "NumberOfCores", "NumberOfLogicalProcessors", "Revision", "Family" });

                foreach (var processor in processors)
                {
                    var cpu = new CPUInfo()
                    {
                        DeviceID = StringHelper.GetValue(processor["DeviceID"]),
                        Name = StringHelper.GetValue(processor["Name"]),
                        Manufacturer = StringHelper.GetValue(processor["Manufacturer"]),
                        Core = StringHelper.GetValue(processor["NumberOfCores"]),
                        NumberOfLogicalProcessors = StringHelper.GetValue(processor["NumberOfLogicalProcessors"]),
                        Revision = StringHelper.GetValue(processor["Revision"]),
                        Family = StringHelper.GetValue(processor["Family"]),
                    };

                    list.Add(cpu);
                }
            }
            catch (System.Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);
                throw;
            }

            return list;
        }

        /// <inheritdoc />
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            // A null list returns UNABLE_TO_READ before anything is read. An empty list after
            // loading also gives UNABLE_TO_READ, which wins over INVALID_DATA. Otherwise any
            // exception gives INVALID_DATA and none gives SUCCESS.
            var rc = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            var hasValidData = true;

            if (snapshotDevicesInfo == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                // Both reads run before the current values are cleared, so if the processor read
                // throws, the previous current values stay in place.
                var listCpu = GetCPU();

                // GetCacheInfo reports its own errors and returns what it read, possibly nothing,
                // so a cache failure alone still yields SUCCESS.
                var listCache = _processors.GetCacheInfo();

                // Only current values are cleared, even when isInitFile writes base values. A
                // device missing from this read keeps a null current value.
                snapshotDevicesInfo.ForEach(p => p.ClearCurrentValues());

                // Cache sizes are summed as plain byte counts, so FormatCacheSize must run after
                // both passes and only once per load.
                ProcessCpuData(snapshotDevicesInfo, listCpu, isInitFile);

                ProcessCacheData(snapshotDevicesInfo, listCache, isInitFile);

                FormatCacheSize(snapshotDevicesInfo, isInitFile);
            }
            catch (System.Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);

                hasValidData = false;
            }

            if (snapshotDevicesInfo == null || snapshotDevicesInfo.Count <= 0)
            {
                rc = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (!hasValidData)
            {
                rc = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
            }

            return rc;
        }

        /// <summary>
        /// Devices are matched by DeviceID, and an unmatched processor becomes a new device of type
        /// ProcessorDeviceType. isInitFile selects the base value, otherwise the current value is
        /// written.
        /// </summary>
        private static void ProcessCpuData(IList<SnapshotDeviceInfo> snapshotDevicesInfo, IList<CPUInfo> listCpu, bool isInitFile)
        {
            foreach (var cpu in listCpu)
            {
                var deviceInfo = snapshotDevicesInfo.FirstOrDefault(d => StringHelper.Equals(d.DeviceId, cpu.DeviceID));

                if (deviceInfo == null)
                {
                    deviceInfo = new SnapshotDeviceInfo();
                    deviceInfo.DeviceId = cpu.DeviceID;
                    deviceInfo.DeviceTypeName = ProcessorDeviceType;

                    snapshotDevicesInfo.Add(deviceInfo);
                }

                deviceInfo.SetPropertyValue(ProcessorManufacturer, cpu.Manufacturer, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorCores, cpu.Core, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorName, cpu.Name, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorThreads, cpu.NumberOfLogicalProcessors, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorFamily, cpu.Family, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorRevision, cpu.Revision, isInitFile);
            }
        }

        /// <summary>
        /// Cache devices are keyed as name, hyphen, type. A cache named N of type Data gets id
        /// "N-Data" and the type name N.
        /// </summary>
        private static void ProcessCacheData(IList<SnapshotDeviceInfo> snapshotDevicesInfo, IList<CacheInfo> listCache, bool isInitFile)
        {
            foreach (var cache in listCache)
            {
                var deviceInfo = snapshotDevicesInfo.FirstOrDefault(d => StringHelper.Equals(d.DeviceId, cache.Name + "-" + cache.Type));
                var isNewDeviceInfo = false;

                if (deviceInfo == null)
                {
                    deviceInfo = new SnapshotDeviceInfo();
                    deviceInfo.DeviceId = cache.Name + "-" + cache.Type;
                    deviceInfo.DeviceTypeName = cache.Name;
                    isNewDeviceInfo = true;

                    snapshotDevicesInfo.Add(deviceInfo);
                }

                // Level, type and associativity are written before the duplicate test, so that
                // test really turns on the type name and the stored size.
                deviceInfo.SetPropertyValue(ProcessorCacheName, cache.Name, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorCacheLevel, cache.Level, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorCacheType, cache.Type, isInitFile);
                deviceInfo.SetPropertyValue(ProcessorCacheAssociativity, cache.Associativity, isInitFile);

                // A further row with the same id adds its size to the stored one, e.g. 32768 and
                // 262144 give 294912. A row matching the stored values exactly replaces the size
                // instead, so two 32768 rows stay 32768. A device carried over from an earlier
                // load is not new, so its first row this time goes through the same test against
                // whatever its slot holds.
                if (!isNewDeviceInfo && !IsDuplicatedCache(deviceInfo, cache, isInitFile))
                {
                    var sizeProp = deviceInfo.Properties.FirstOrDefault(x => x.PropertyName == ProcessorCacheSize);
                    // Reads the slot this pass writes: the base value for an init file, otherwise
                    // the current value.
                    var originalValue = !isInitFile ? sizeProp?.CurrentValue : sizeProp?.BaseValue;
                    var value = (NumberHelper.GetDecimal(originalValue) + NumberHelper.GetDecimal(cache.Size)).ToString();
                    deviceInfo.SetPropertyValue(ProcessorCacheSize, value, isInitFile);
                }
                else
                {
                    deviceInfo.SetPropertyValue(ProcessorCacheSize, cache.Size, isInitFile);
                }
            }
        }

        /// <summary>
        /// Turns the raw byte count in the slot written this pass into a unit string. The other
        /// slot is left as it is.
        /// </summary>
        private static void FormatCacheSize(IList<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            foreach (var deviceInfo in snapshotDevicesInfo)
            {
                if (deviceInfo.Properties.Select(x => x.PropertyName).Contains(ProcessorCacheSize))
                {
                    var sizeProp = deviceInfo.Properties?.FirstOrDefault(x => x.PropertyName == ProcessorCacheSize);
                    // sizeProp cannot be null here because the property name was found just above.
                    if (isInitFile && !string.IsNullOrEmpty(sizeProp.BaseValue))
                    {
                        sizeProp.BaseValue = StringHelper.FormatBytesToAppropriateUnit(sizeProp.BaseValue);
                    }
                    else if (!isInitFile && !string.IsNullOrEmpty(sizeProp.CurrentValue))
                    {
                        sizeProp.CurrentValue = StringHelper.FormatBytesToAppropriateUnit(sizeProp.CurrentValue);
                    }
                }
            }
        }

        /// <summary>
        /// All five fields must match as exact strings, read from the base or current slot as
        /// isBaseValue chooses.
        /// </summary>
        private static bool IsDuplicatedCache(SnapshotDeviceInfo deviceInfo, CacheInfo cacheInfo, bool isBaseValue) => deviceInfo.DeviceTypeName == cacheInfo.Name && deviceInfo.GetPropertyValueByName(ProcessorCacheSize, isBaseValue) == cacheInfo.Size && deviceInfo.GetPropertyValueByName(ProcessorCacheType, isBaseValue) == cacheInfo.Type
&& deviceInfo.GetPropertyValueByName(ProcessorCacheAssociativity, isBaseValue) == cacheInfo.Associativity && deviceInfo.GetPropertyValueByName(ProcessorCacheLevel, isBaseValue) == cacheInfo.Level;
    }

    /// <summary>
    /// Stores information on the CPU.
    /// </summary>
    public class CPUInfo
    {
        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the manufacterer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the number of cores.
        /// </summary>
        public string Core { get; set; }

        /// <summary>
        /// Gets or sets the number of logical processors.
        /// </summary>
        public string NumberOfLogicalProcessors { get; set; }

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        public string Revision { get; set; }

        /// <summary>
        /// Gets or sets the family.
        /// </summary>
        public string Family { get; set; }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        public string Error { get; set; }
    }
}
