/*
 * Payload for a network change; IsConnected is nullable so the connection state can be left
 * unknown.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class NetworkChangeEventArgs : SerializeUtil.Serialization<NetworkChangeEventArgs>
    {
        public NetworkChangeTrigger Trigger { get; set; }
        public bool? IsConnected { get; set; }
    }
}
