namespace Evritra.VantageService.Utilities.EventHub
{
    /// <summary>The EventHub's events; the names travel in Event.Name and EventSubscription.Name.</summary>
    public enum KnownEvents
    {
        /// <summary>
        /// The member names are sent as text, so renaming one changes the wire name.
        /// </summary>
        ProcessMonitorEvent,
        AppxDeploymentEvent,
        DeviceChangeEvent,
        NetworkChangeEvent,
        PowerEvent,
        RegistryChangeEvent,
        SessionChangeEvent,
        ScheduleEvent,
        WlanNotificationEvent
    }
}
