namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// ScheduleType. This enum provides the different types for schedule
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// Hardware Scan Schedule
        /// </summary>
        HARDWARESCAN,

        /// <summary>
        /// Software Update Schedule
        /// </summary>
        SOFTWAREUPDATE,
    }
}
