/*
 * Event envelope: a name plus its arguments as a JSON string, parsed per event type.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class Event : SerializeUtil.Serialization<Event>
    {
        public string Name { get; set; }
        public string EventArgs { get; set; }
    }
}
