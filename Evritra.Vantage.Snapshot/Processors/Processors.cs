using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;
using Wmi = Evritra.Vantage.Snapshot.Core.Windows.WmiProvider;

namespace Evritra.Vantage.Snapshot.Processors
{
    /// <summary>
    /// Reads processor caches from Win32_CacheMemory into CacheInfo records.
    /// </summary>
    internal class Processors : IProcessors
    {
        /// <summary>
        /// MaxCacheSize is multiplied by this to give bytes, e.g. 256 becomes 262144.
        /// </summary>
        public const int BYTES = 1024;

        /// <summary>
        /// Gets cache information.
        /// </summary>
        /// <returns>A list of cache information objects.</returns>
        public List<CacheInfo> GetCacheInfo()
        {
            // Errors are reported and not rethrown. The rows read before the failure are returned.
            var list = new List<CacheInfo>();
            try
            {
                IWmi wmi = Wmi.CreateWmiInstance("Win32_CacheMemory");

                var cacheMemories = wmi.Query(new string[] { "Purpose", "Level", "CacheType", "MaxCacheSize", "Associativity" });

                foreach (var cacheMemory in cacheMemories)
                {
                    // Enum casts keep unknown codes as digits, e.g. level 6 prints "6".
                    // Associativity loses its "Cache_" prefix and underscores, so code 7 gives "8
                    // way Set Associative".
                    var cache = new CacheInfo()
                    {
                        Name = StringHelper.GetValue(cacheMemory["Purpose"]),
                        Level = ((CacheInfo.ECacheLevel)NumberHelper.GetInt(cacheMemory["Level"])).ToString(),
                        Type = ((CacheInfo.ECacheType)NumberHelper.GetInt(cacheMemory["CacheType"])).ToString(),
                        Size = (NumberHelper.GetDecimal(cacheMemory["MaxCacheSize"]) * BYTES).ToString(),
                        Associativity = ((CacheInfo.EAssociative)NumberHelper.GetInt(cacheMemory["Associativity"])).ToString().Replace("Cache_", string.Empty).Replace("_", " "),
                    };

                    list.Add(cache);
                }
            }
            catch (System.Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);
            }

            return list;
        }
    }

    /// <summary>
    /// Cache information.
    /// </summary>
    public class CacheInfo
    {
        /// <summary>
        /// Defines possible cache levels.
        /// </summary>
        public enum ECacheLevel
        {
            /// <summary>
            /// Level codes start at 3, so 3 is L1, 4 is L2 and 5 is L3.
            /// </summary>
            L1 = 3,
            L2,
            L3
        }

        /// <summary>
        /// Defines possible cache types.
        /// </summary>
        public enum ECacheType
        {
            /// <summary>
            /// Codes 1 to 5. The member name is stored as it stands.
            /// </summary>
            Other = 1,
            Unknown,
            Instruction,
            Data,
            Unified,
        }

        /// <summary>
        /// Defines possible cache associativity types.
        /// </summary>
        public enum EAssociative
        {
            /// <summary>
            /// Codes 1 to 14 in WMI order, not by way count, so 12-way comes after 16-way.
            /// </summary>
            Other = 1,
            Unknown,
            Direct_Mapped,
            Cache_2_way_Set_Associative,
            Cache_4_way_Set_Associative,
            Fully_Associative,
            Cache_8_way_Set_Associative,
            Cache_16_way_Set_Associative,
            Cache_12_way_Set_Associative,
            Cache_24_way_Set_Associative,
            Cache_32_way_Set_Associative,
            Cache_48_way_Set_Associative,
            Cache_64_way_Set_Associative,
            Cache_20_way_Set_Associative,
        }

        /// <summary>
        /// Gets or sets the cache level.
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// Gets or sets the cache type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the cache size.
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Gets or sets the cache assosiativity.
        /// </summary>
        public string Associativity { get; set; }

        /// <summary>
        /// Gets or sets the cache name.
        /// </summary>
        public string Name { get; set; }
    }
}
