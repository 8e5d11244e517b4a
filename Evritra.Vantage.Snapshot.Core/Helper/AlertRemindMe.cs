namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// AlertRemindMe. This class provides the different values for remind me option
    /// </summary>
    public static class AlertRemindMe
    {
        /// <summary>
        /// -1
        /// </summary>
        public const int Always = -1;

        /// <summary>
        /// 0 (The next day)
        /// </summary>
        public const int Tomorrow = 0;

        /// <summary>
        /// 1 (In two days)
        /// </summary>
        public const int TwoDays = 1;

        /// <summary>
        /// 2 (In five days)
        /// </summary>
        public const int FiveDays = 2;

        /// <summary>
        /// 3 (In a week)
        /// </summary>
        public const int Week = 3;

        /// <summary>
        /// 4 (In a Month)
        /// </summary>
        public const int Month = 4;

        /// <summary>
        /// 5 (Never)
        /// </summary>
        public const int Never = 5;
    }
}
