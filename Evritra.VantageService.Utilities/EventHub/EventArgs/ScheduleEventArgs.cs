/*
 * Payload for a schedule event; ScheduleSubArgs matches its TaskName against subscribed schedules.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public class ScheduleEventArgs : SerializeUtil.Serialization<ScheduleEventArgs>
    {
        public string TaskName { get; set; }
    }
}
