/*
 * Power event payload holding only a trigger, with serialization inherited from the generic base
 * class.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// Event arguments of power.
    /// </summary>
    public class PowerEventArgs : SerializeUtil.Serialization<PowerEventArgs>
    {
        public PowerTrigger Trigger { get; set; }
    }
}
