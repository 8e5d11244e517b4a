using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Processors
{
    /// <summary>
    /// Describes the processors of the computer.
    /// </summary>
    public interface IProcessors
    {
        /// <summary>
        /// Gets the CPU caches.
        /// </summary>
        /// <returns>
        /// An object of <see cref="List{T}"/> of <see cref="CacheInfo"/> that describes the resource cache.
        /// </returns>
        List<CacheInfo> GetCacheInfo();
    }
}
