/*
 * Contract for a source of displays returned as string dictionaries.
 */
using Evritra.Vantage.Snapshot.Core.SystemInfo.Display;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.DisplayDevices
{
    public interface IDisplay
    {
        List<Dictionary<string, string>> GetDisplays();
    }
}
