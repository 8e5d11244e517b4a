// Stand-in for the Managed Wifi API's WlanClient, the wrapper of Windows' wlanapi.dll that the network module calls
// in its own namespace, with only the members that it calls. It answers from the "wlan" section of the stand-in
// file: the machine's wireless interfaces, each member by its name here:
//   "wlan": [ { "InterfaceGuid": "…", "InterfaceDescription": "…",
//               "CurrentConnection": { "ProfileName": "…", "WlanSecurityAttributes": { "SecurityEnabled": true } },
//               "RadioState": { "PhyRadioState": [ { "Dot11HardwareRadioState": "On", "Dot11SoftwareRadioState": "On" } ] } } ]
// With no such section the WLAN service is not running, and the constructor fails as WlanOpenHandle does.
using System;
using System.ComponentModel;
using Evritra.Stubs;

namespace Evritra.Vantage.Snapshot.NetworkDevices
{
    public class WlanClient
    {
        private const int ErrorServiceNotActive = 1062;

        public WlanClient()
        {
            Interfaces = (StubsFile.Section("wlan") ?? throw new Win32Exception(ErrorServiceNotActive)).ToObject<WlanInterface[]>();
        }

        public WlanInterface[] Interfaces { get; }

        public class WlanInterface
        {
            public enum Dot11RadioState
            {
                Unknown,
                On,
                Off
            }

            public Guid InterfaceGuid { get; set; }

            public string InterfaceDescription { get; set; }

            public WlanConnectionAttributes CurrentConnection { get; set; } = new WlanConnectionAttributes();

            public WlanRadioState RadioState { get; set; } = new WlanRadioState();

            public class WlanConnectionAttributes
            {
                public string ProfileName { get; set; }

                public WlanSecurityAttributes WlanSecurityAttributes { get; set; } = new WlanSecurityAttributes();
            }

            public class WlanSecurityAttributes
            {
                public bool SecurityEnabled { get; set; }
            }

            public class WlanRadioState
            {
                public WlanPhyRadioState[] PhyRadioState { get; set; } = new WlanPhyRadioState[0];
            }

            public struct WlanPhyRadioState
            {
                public Dot11RadioState Dot11SoftwareRadioState { get; set; }

                public Dot11RadioState Dot11HardwareRadioState { get; set; }
            }
        }
    }
}
