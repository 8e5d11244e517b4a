namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>The device event type of WM_DEVICECHANGE.</summary>
    public enum DeviceChangeTrigger
    {
        Arrival = 0x8000,
        RemoveComplete = 0x8004
    }

    /// <summary>The reason of a session change, as the service receives it.</summary>
    public enum SessionChangeTrigger
    {
        ConsoleConnect = 1,
        ConsoleDisconnect = 2,
        RemoteConnect = 3,
        RemoteDisconnect = 4,
        SessionLogon = 5,
        SessionLogoff = 6,
        SessionLock = 7,
        SessionUnlock = 8,
        SessionRemoteControl = 9
    }

    /// <summary>The power broadcast status, as the service receives it.</summary>
    public enum PowerTrigger
    {
        QuerySuspend = 0,
        QuerySuspendFailed = 2,
        Suspend = 4,
        ResumeCritical = 6,
        ResumeSuspend = 7,
        BatteryLow = 9,
        PowerStatusChange = 10,
        OemEvent = 11,
        ResumeAutomatic = 18
    }

    public enum NetworkChangeTrigger
    {
        AddressChanged,
        AvailabilityChanged
    }

    public enum ProcMonitorTrigger
    {
        Start,
        Stop
    }

    /// <summary>The WLAN auto-configuration notifications.</summary>
    public enum WlanEventTrigger
    {
        ScanComplete = 7,
        ScanFail = 8,
        ConnectionStart = 9,
        ConnectionComplete = 10,
        ConnectionAttemptFail = 11,
        InterfaceArrival = 13,
        InterfaceRemoval = 14,
        NetworkNotAvailable = 18,
        NetworkAvailable = 19,
        Disconnecting = 20,
        Disconnected = 21
    }
}
