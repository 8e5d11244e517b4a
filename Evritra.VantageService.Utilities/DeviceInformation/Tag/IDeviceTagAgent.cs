/*
 * Exposes tag name-value maps for device scope, user scope and both combined.
 */
using System.Collections.Generic;

namespace Evritra.VantageService.Utilities.DeviceInformation.Tag
{
    public interface IDeviceTagAgent
    {
        Dictionary<string, string> DeviceTags { get; }

        Dictionary<string, string> UserTags { get; }

        Dictionary<string, string> AllTags { get; }
    }
}
