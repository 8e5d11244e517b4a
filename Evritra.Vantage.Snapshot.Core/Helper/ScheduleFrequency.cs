namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// ScheduleFrequency. This enum provides the different frequency types for scan schedule
    /// </summary>
    public enum ScheduleFrequency
    {
        /// <summary>
        /// No Schedule
        /// </summary>
        ONCE = -1,

        /// <summary>
        /// Schedule Daily
        /// </summary>
        DAILY = 0,

        /// <summary>
        /// Schedule Weekly
        /// </summary>
        WEEKLY = 1,

        /// <summary>
        /// Schedule Every Two Weeks
        /// </summary>
        EVERY_TWO_WEEKS = 2,

        /// <summary>
        /// Schedule Monthly
        /// </summary>
        MONTHLY = 3,

        /// <summary>
        /// Schedule Last Day
        /// </summary>
        LAST_DAY = 4,

        /// <summary>
        /// Schedule On Startup
        /// </summary>
        ON_BOOT = 5,

        /// <summary>
        /// Schedule On Logon
        /// </summary>
        ON_LOGON = 6,

        /// <summary>
        /// Schedule Twice a day
        /// </summary>
        TWICE_A_DAY = 7,
    }
}
