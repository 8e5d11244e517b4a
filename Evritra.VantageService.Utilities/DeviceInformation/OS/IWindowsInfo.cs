/*
 * Read-only facts about the Windows installation and its regional settings. Most are strings, with
 * a DateTime for the first run and two flags.
 */
using System;

namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    public interface IWindowsInfo
    {
        string CurrentLocale { get; }

        string CurrentGeo { get; }

        bool IsSMode { get; }

        string OsFullVersion { get; }

        string OsSku { get; }

        string OsName { get; }

        string OsBitness { get; }

        DateTime FirstRunDate { get; }

        bool IsEnterpriseDomain { get; }

        string PreloadSignature { get; }
    }
}
