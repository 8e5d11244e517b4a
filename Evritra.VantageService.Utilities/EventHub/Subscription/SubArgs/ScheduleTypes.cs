/*
 * Describes when a scheduled event fires: a schedule kind, plus bit flags for days, months and
 * weeks of a month that combine with OR.
 */
using System;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public enum ScheduleTypes
    {
        Daily,
        Weekly,
        Monthly,
        MonthlyDayOfWeek,
        Idle
    }

    [Flags]
    public enum DaysOfWeek
    {
        Sunday = 0x1,
        Monday = 0x2,
        Tuesday = 0x4,
        Wednesday = 0x8,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40,
        /// <summary>
        /// 0x7F sets all seven day bits. For example, Monday | Friday is 0x22.
        /// </summary>
        AllDays = 0x7F
    }

    [Flags]
    public enum MonthsOfYear
    {
        January = 0x1,
        February = 0x2,
        March = 0x4,
        April = 0x8,
        May = 0x10,
        June = 0x20,
        July = 0x40,
        August = 0x80,
        September = 0x100,
        October = 0x200,
        November = 0x400,
        December = 0x800,
        /// <summary>
        /// 0xFFF covers all twelve month bits.
        /// </summary>
        AllMonths = 0xFFF
    }

    [Flags]
    public enum WeeksOfMonth
    {
        FirstWeek = 0x1,
        SecondWeek = 0x2,
        ThirdWeek = 0x4,
        FourthWeek = 0x8,
        /// <summary>
        /// LastWeek is its own bit, separate from FourthWeek, so a month can name both.
        /// </summary>
        LastWeek = 0x10,
        AllWeeks = 0x1F
    }
}
