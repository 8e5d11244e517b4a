/*
 * Describes scheduled-task subscriptions and matches schedule events against them. ScheduleTrigger
 * holds one timing rule whose factory methods fill only the fields its type uses;
 * ScheduleSubscription groups triggers under a task name; ScheduleSubArgs decides whether an
 * incoming Event is a schedule event for one of its tasks and merges or removes subscriptions by
 * task name. Both mutators work on a list copy and then replace Schedules with a new array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// Fields that a trigger type does not use stay null, and the NullValueHandling.Ignore
    /// attributes keep them out of the JSON.
    /// </summary>
    public class ScheduleTrigger : SerializeUtil.Serialization<ScheduleTrigger>
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ScheduleTypes Type { get; set; }

        [JsonProperty(ItemConverterType = typeof(IsoDateTimeConverter))]
        public DateTime TriggerTime { get; set; }

        /// <summary>
        /// Not nullable, so it is always written; the factories parse it from a string and the idle
        /// factory leaves it zero.
        /// </summary>
        public TimeSpan RandomDelay { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public short? DaysIntervals { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public short? WeeksIntervals { get; set; }


        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public DaysOfWeek? DaysOfWeek { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? RandomDays { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public MonthsOfYear? MonthsOfYear { get; set; }


        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int[] DaysOfMonth { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public WeeksOfMonth? WeeksOfMonth { get; set; }

        /// <summary>
        /// Both strings go through Parse, so a malformed value throws FormatException; "01:30:00"
        /// gives a 90-minute delay and "1.02:00:00" one day and two hours. A null daysIntervals is
        /// left out of the JSON.
        /// </summary>
        public static ScheduleTrigger CreateDailyTrigger(string triggerTime = "2019-01-01T00:00:00",
            string randomDelay = "00:00:00",
            short? daysIntervals = null)
        {
            var trTime = DateTime.Parse(triggerTime, System.Globalization.CultureInfo.InvariantCulture);
            var rdTime = TimeSpan.Parse(randomDelay);

            return new ScheduleTrigger()
            {
                Type = ScheduleTypes.Daily,
                TriggerTime = trTime,
                RandomDelay = rdTime,
                DaysIntervals = daysIntervals,
            };
        }

        /// <summary>
        /// Defaults to every day of the week; the interval and random-day values are optional and
        /// omitted from the JSON when null.
        /// </summary>
        public static ScheduleTrigger CreateWeeklyTrigger(string triggerTime = "2019-01-01T00:00:00",
            string randomDelay = "00:00:00",
            DaysOfWeek days = Subscription.SubArgs.DaysOfWeek.AllDays,
            short? weeksIntervals = null,
            int? randomDays = null)
        {
            var trTime = DateTime.Parse(triggerTime, System.Globalization.CultureInfo.InvariantCulture);
            var rdTime = TimeSpan.Parse(randomDelay);

            return new ScheduleTrigger()
            {
                Type = ScheduleTypes.Weekly,
                TriggerTime = trTime,
                RandomDelay = rdTime,
                WeeksIntervals = weeksIntervals,
                DaysOfWeek = days,
                RandomDays = randomDays,
            };
        }

        /// <summary>
        /// days comes first because it has no default; the array is stored by reference, so later
        /// edits by the caller show in the trigger.
        /// </summary>
        public static ScheduleTrigger CreateMonthlyTrigger(int[] days, string triggerTime = "2019-01-01T00:00:00",
            string randomDelay = "00:00:00",
            MonthsOfYear months = Subscription.SubArgs.MonthsOfYear.AllMonths)
        {
            var trTime = DateTime.Parse(triggerTime, System.Globalization.CultureInfo.InvariantCulture);
            var rdTime = TimeSpan.Parse(randomDelay);

            return new ScheduleTrigger()
            {
                Type = ScheduleTypes.Monthly,
                TriggerTime = trTime,
                RandomDelay = rdTime,
                MonthsOfYear = months,
                DaysOfMonth = days,
            };
        }

        /// <summary>
        /// Combines month, week-of-month and day-of-week selections, each defaulting to its All
        /// member.
        /// </summary>
        public static ScheduleTrigger CreateMonthlyDayOfWeekTrigger(string triggerTime = "2019-01-01T00:00:00",
            string randomDelay = "00:00:00",
            MonthsOfYear months = Subscription.SubArgs.MonthsOfYear.AllMonths,
            DaysOfWeek days = Subscription.SubArgs.DaysOfWeek.AllDays,
            WeeksOfMonth weeks = Subscription.SubArgs.WeeksOfMonth.AllWeeks)
        {
            var trTime = DateTime.Parse(triggerTime, System.Globalization.CultureInfo.InvariantCulture);
            var rdTime = TimeSpan.Parse(randomDelay);

            return new ScheduleTrigger()
            {
                Type = ScheduleTypes.MonthlyDayOfWeek,
                TriggerTime = trTime,
                RandomDelay = rdTime,
                MonthsOfYear = months,
                WeeksOfMonth = weeks,
                DaysOfWeek = days,
            };
        }

        /// <summary>
        /// Only Type and a constant trigger time are set, so RandomDelay stays zero and every
        /// optional field stays null.
        /// </summary>
        public static ScheduleTrigger CreateIdleTrigger()
        {
            return new ScheduleTrigger()
            {
                Type = ScheduleTypes.Idle,
                TriggerTime = DateTime.Parse("2019-01-01T00:00:00"),
            };
        }
    }

    public class ScheduleSubscription : SerializeUtil.Serialization<ScheduleSubscription>
    {
        public string TaskName { get; set; }
        public ScheduleTrigger[] Triggers { get; set; }

        /// <summary>
        /// Matches on an exact, case-sensitive TaskName; on a match the other's triggers replace
        /// these wholesale rather than being merged, and true is returned.
        /// </summary>
        public bool TryUpdate(ScheduleSubscription another)
        {
            if (TaskName != another.TaskName) return false;

            Triggers = another.Triggers;
            return true;
        }
    }

    public class ScheduleSubArgs : SerializeUtil.Serialization<ScheduleSubArgs>, IEventSubArgs
    {
        /// <summary>
        /// Public field the three methods expect to be non-null: if it is null, ShouldHandleEvent
        /// catches the failure and returns false, while AddOrUpdate and TryRemove throw.
        /// </summary>
        public ScheduleSubscription[] Schedules;

        public bool ShouldHandleEvent(Event e)
        {
            try
            {
                // A null event falls through here, since e?.Name is null and the string never
                // equals it.
                if (!$"{KnownEvents.ScheduleEvent}".Equals(e?.Name)) return false;

                if (e?.EventArgs == null) return false;

                var schedulerEventArgs = ScheduleEventArgs.FromJson(e.EventArgs);
                if (schedulerEventArgs == null) return false;

                // Case-sensitive match against any subscription; a subscription with a null
                // TaskName throws, which the catch turns into false for the whole event.
                return Schedules.Any(scheduler => scheduler.TaskName.Equals(schedulerEventArgs.TaskName));
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Each incoming schedule updates the first existing one with the same TaskName, as Any
        /// stops at the first TryUpdate that succeeds, or else is appended: existing A and B plus
        /// incoming B and C give A, B with the incoming triggers, then C. A name repeated in the
        /// input is appended once and then updated by its second copy, because the list already
        /// holds it.
        /// </summary>
        public void AddOrUpdate(IEventSubArgs another)
        {
            if (!(another is ScheduleSubArgs arg)) return;

            var originalSchedules = Schedules.ToList();
            foreach (var schedule in arg.Schedules)
            {
                if (!originalSchedules.Any(originalSchedule => originalSchedule.TryUpdate(schedule)))
                {
                    originalSchedules.Add(schedule);
                }
            }

            Schedules = originalSchedules.ToArray();
        }

        /// <summary>
        /// Removes every existing subscription whose TaskName equals an incoming one, ignoring
        /// triggers: existing A and B minus incoming B and X leave A and return true, while
        /// removing only X returns false. Schedules is reassigned even when nothing was removed.
        /// </summary>
        public bool TryRemove(IEventSubArgs another)
        {
            if (!(another is ScheduleSubArgs arg)) return false;

            var originalSchedules = Schedules.ToList();
            var removed = 0;
            foreach (var schedule in arg.Schedules)
            {
                removed += originalSchedules.RemoveAll(oldSchedule => oldSchedule.TaskName == schedule.TaskName);
            }

            Schedules = originalSchedules.ToArray();
            return removed > 0;
        }
    }
}
