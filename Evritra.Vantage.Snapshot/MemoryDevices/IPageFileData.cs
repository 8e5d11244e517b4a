/*
 * Contract for page file details returned as a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.MemoryDevices
{
    public interface IPageFileData
    {
        Dictionary<string, string> GetInfo();
    }
}
