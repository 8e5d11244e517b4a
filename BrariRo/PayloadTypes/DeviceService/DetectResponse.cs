/*
 * Holds the result of device detection: OS name, version, architecture, type, and the Mtm and Sn
 * values that OsDiagData copies.
 */
using BrariRo.Model.Device;

namespace BrariRo.PayloadTypes.DeviceService
{
    public class DetectResponse
    {
        public ExceptionEnum Exception { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Arch { get; set; }
        public string Type { get; set; }
        public string Mtm { get; set; }
        public string Sn { get; set; }
    }
}
