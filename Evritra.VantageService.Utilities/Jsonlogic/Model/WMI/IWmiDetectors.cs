namespace Evritra.VantageService.Utilities.Jsonlogic.Model.WMI
{
    /// <summary>Handed in by the caller in the rule's context, as its "PnpDeviceDetector".</summary>
    public interface IPnpDeviceDetector
    {
        /// <summary>The value found for the PnP device, or null when there is none.</summary>
        string DetectPnpDevice(string name, string path);
    }

    /// <summary>Handed in by the caller in the rule's context, as its "WmiPropertyDetector".</summary>
    public interface IWmiPropertyDetector
    {
        /// <summary>The value of the property of the WMI class or path, or null when there is none.</summary>
        string DetectWmiProperty(string name, string path);
    }
}
