/*
 * Tests the event hub client helpers and the subscription model. EventHelper calls are checked
 * against stubbed RPC answers on the event hub contract, and WellKnownEvent is checked parsing
 * subscription args by event name. EventSubscription.Merge and Remove are checked combining or
 * subtracting subscriptions to the same event. Each IEventSubArgs type decides through
 * ShouldHandleEvent whether an incoming event matches. The builders at the end store args as JSON
 * in SubscriptionArgsJson, so merging and removal are exercised on the serialized form the helpers
 * exchange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Vantage.RpcCommon;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Xunit;

namespace Evritra.Vantage.Tests
{
    public class EventHubTests
    {
        [Fact]
        public void EventHelperSendsEachCallToTheEventHubAndReadsItsAnswer()
        {
            // Each command returns a fixed response. Listen instead streams three progress
            // payloads before its final response with errorcode 3.
            TestMachine.Stubs(@"{ ""rpc"": { ""Evritra.Vantage.EventHub"": {
                ""FireEvent"": { ""response"": { ""errorcode"": 0 } },
                ""RegisterEvent"": { ""response"": { ""errorcode"": 0 } },
                ""UnRegisterEvent"": { ""response"": { ""errorcode"": 7 } },
                ""GetEventSubscription"": { ""response"": { ""payload"": { ""EventSubscriptions"": [
                    { ""Name"": ""PowerEvent"", ""SubscriptionArgsJson"": ""{\""Triggers\"":[\""Suspend\""]}"" } ] } } },
                ""GetNextRunTime"": { ""response"": { ""payload"": ""2026-03-01 04:30:00"" } },
                ""Listen"": { ""progress"": [
                    { ""payload"": { ""Name"": ""PowerEvent"", ""EventArgs"": ""{\""Trigger\"":4}"" } },
                    { ""payload"": { ""Name"": ""MyEvent"", ""EventArgs"": ""{}"" } },
                    { ""payload"": { ""Name"": ""NeverSeen"" } } ],
                  ""response"": { ""errorcode"": 3 } } } } }");

            // The helpers return the stubbed errorcode, so both unregister calls surface the 7
            // configured for UnRegisterEvent.
            Assert.Equal(0, EventHelper.FireCustomEvent(new Event { Name = "MyEvent", EventArgs = "{}" }));
            Assert.Equal(0, EventHelper.RegisterEvent(new PowerEventSubArgs { Triggers = new[] { PowerTrigger.Suspend } }));
            Assert.Equal(7, EventHelper.UnRegisterScheduleEvent("Nightly"));
            Assert.Equal(7, EventHelper.UnregisterRegistryEvents(new[] { "Theme", "Proxy" }));

            // The returned subscription's JSON args string is parsed by its event name, giving
            // PowerEventSubArgs for PowerEvent.
            var subscription = EventHelper.GetEventSubscription().Single();
            Assert.Equal(new[] { PowerTrigger.Suspend }, ((PowerEventSubArgs)subscription.EventSubArgs).Triggers);
            // The stubbed time string is expected back as a local DateTime.
            Assert.Equal(new DateTime(2026, 3, 1, 4, 30, 0, DateTimeKind.Local), EventHelper.GetNextRunTime("Nightly"));

            var received = new List<string>();
            // The received list is expected to stop after MyEvent, whose callback returns
            // NON_SUCCESS. PowerEvent returns Async, and the last payload, which also lacks
            // EventArgs, is never recorded. Listen returns the final errorcode.
            var code = EventHelper.Listen(e =>
            {
                received.Add(e.Name);
                return e.Name == "MyEvent" ? RpcCallbackResult.NON_SUCCESS : RpcCallbackResult.Async;
            });
            Assert.Equal(3, code);
            Assert.Equal(new[] { "PowerEvent", "MyEvent" }, received);
        }

        [Fact]
        public void SubscriptionArgsAreParsedByEventNameAndUnknownNamesAreCustomEvents()
        {
            // The name lookup ignores case, so powerevent still yields PowerEventSubArgs, and
            // trigger names in the JSON become PowerTrigger values.
            var power = WellKnownEvent.ParseSubscriptionArgs("powerevent", @"{""Triggers"":[""ResumeSuspend"",""BatteryLow""]}");
            Assert.Equal(new[] { PowerTrigger.ResumeSuspend, PowerTrigger.BatteryLow }, ((PowerEventSubArgs)power).Triggers);

            // An unrecognized event name yields CustomEventSubArgs carrying that name, and the
            // args string need not be JSON.
            var custom = WellKnownEvent.ParseSubscriptionArgs("Evritra.MyEvent", "whatever");
            Assert.Equal("Evritra.MyEvent", ((CustomEventSubArgs)custom).Name);
        }

        [Fact]
        public void MergeUpdatesEntriesWithTheSameNameAndAddsTheOthers()
        {
            // Registry entries merge by FriendlyName: the added Theme replaces the old key path
            // and value, and Proxy is appended after it.
            var old = Registry(new RegistryChangeSubscription { FriendlyName = "Theme", KeyPath = @"HKCU\Software\Theme", ValueName = "Dark" });
            var added = Registry(
                new RegistryChangeSubscription { FriendlyName = "Theme", KeyPath = @"HKCU/Software//Themes/", ValueName = "Light" },
                new RegistryChangeSubscription { FriendlyName = "Proxy", KeyPath = @"HKLM\Software\Proxy" });

            var keys = ((RegistryChangeEventSubArgs)EventSubscription.Merge(old, added).EventSubArgs).Keys;

            Assert.Equal(new[] { "Theme", "Proxy" }, keys.Select(k => k.FriendlyName));
            // The key path is normalized: slashes become backslashes, the doubled separator
            // collapses and the trailing one is dropped, so HKCU/Software//Themes/ becomes
            // HKCU\Software\Themes.
            Assert.Equal(@"HKCU\Software\Themes", keys[0].KeyPath);
            Assert.Equal("Light", keys[0].ValueName);
            // With no old subscription, Merge returns the added instance itself.
            Assert.Same(added, EventSubscription.Merge(null, added));

            // Power triggers merge as a union: Suspend plus {Suspend, BatteryLow} keeps Suspend
            // once and appends BatteryLow.
            var triggers = EventSubscription.Merge(Power(PowerTrigger.Suspend), Power(PowerTrigger.Suspend, PowerTrigger.BatteryLow));
            Assert.Equal(new[] { PowerTrigger.Suspend, PowerTrigger.BatteryLow }, ((PowerEventSubArgs)triggers.EventSubArgs).Triggers);
        }

        [Fact]
        public void RemoveTakesOutEntriesByNameOrTriggerAndReportsWhetherAnyWent()
        {
            var old = Registry(
                new RegistryChangeSubscription { FriendlyName = "Theme", KeyPath = @"HKCU\Software\Theme" },
                new RegistryChangeSubscription { FriendlyName = "Proxy", KeyPath = @"HKLM\Software\Proxy" });
            // what EventHelper.UnregisterRegistryEvent("Theme") sends: the friendly name alone
            var byName = Registry(new RegistryChangeSubscription { FriendlyName = "Theme" });

            // Remove returns the remaining subscription and whether anything was taken out. A
            // request carrying only the friendly name Theme leaves just Proxy.
            var (rest, removed) = EventSubscription.Remove(old, byName);
            Assert.True(removed);
            Assert.Equal("Proxy", ((RegistryChangeEventSubArgs)rest.EventSubArgs).Keys.Single().FriendlyName);
            // Repeating the same removal finds nothing, so the flag is false.
            Assert.False(EventSubscription.Remove(rest, byName).Item2);

            var schedules = new EventSubscription { Name = "ScheduleEvent", SubscriptionArgsJson = new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = "Nightly" } } }.ToJson() };
            var byTask = new EventSubscription { Name = "ScheduleEvent", SubscriptionArgsJson = new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = "Nightly" } } }.ToJson() };
            // Schedules are removed by TaskName, and removing the only task leaves an empty list
            // rather than null.
            Assert.Empty(((ScheduleSubArgs)EventSubscription.Remove(schedules, byTask).Item1.EventSubArgs).Schedules);

            // Power triggers are removed one by one: taking Suspend from {Suspend, BatteryLow}
            // leaves BatteryLow and reports true.
            var (powerRest, powerRemoved) = EventSubscription.Remove(Power(PowerTrigger.Suspend, PowerTrigger.BatteryLow), Power(PowerTrigger.Suspend));
            Assert.True(powerRemoved);
            Assert.Equal(new[] { PowerTrigger.BatteryLow }, ((PowerEventSubArgs)powerRest.EventSubArgs).Triggers);

            var custom = new EventSubscription { Name = "MyEvent" };
            // A custom event subscription has no entries, so removing it drops the whole
            // subscription and returns null with true. Removing from a null subscription returns
            // null with false.
            Assert.Equal(Tuple.Create<EventSubscription, bool>(null, true), EventSubscription.Remove(custom, custom));
            Assert.Equal(Tuple.Create<EventSubscription, bool>(null, false), EventSubscription.Remove(null, custom));
        }

        /// <summary>
        /// Each row holds a subscription, an event name, the event's args JSON and the expected
        /// answer. The name must fit the subscription type, and args that are not JSON are
        /// rejected. Schedules match on TaskName; Appx rows match on package name plus trigger.
        /// Process rows match on package name or a case-insensitive path regex plus trigger, and
        /// device rows match on a name regex. Registry rows accept the long hive name and differing
        /// case, but reject a subkey, or another value when one is named. Custom names compare
        /// case-sensitively.
        /// </summary>
        public static IEnumerable<object[]> Matches => new[]
        {
            Case(new PowerEventSubArgs { Triggers = new[] { PowerTrigger.Suspend } }, "PowerEvent", @"{""Trigger"":4}", true),
            Case(new PowerEventSubArgs { Triggers = new[] { PowerTrigger.Suspend } }, "PowerEvent", @"{""Trigger"":7}", false),
            Case(new PowerEventSubArgs { Triggers = new[] { PowerTrigger.Suspend } }, "SessionChangeEvent", @"{""Trigger"":4}", false),
            Case(new PowerEventSubArgs { Triggers = new[] { PowerTrigger.Suspend } }, "PowerEvent", "not json", false),
            Case(new NetworkEventSubArgs { Triggers = new[] { NetworkChangeTrigger.AvailabilityChanged } }, "NetworkChangeEvent", @"{""Trigger"":1,""IsConnected"":true}", true),
            Case(new SessionChangeSubArgs { Triggers = new[] { SessionChangeTrigger.SessionLock } }, "SessionChangeEvent", @"{""Trigger"":7,""SessionId"":1}", true),
            Case(new WlanEventSubArgs { Triggers = new[] { WlanEventTrigger.Disconnected } }, "WlanNotificationEvent", @"{""Trigger"":""Disconnected""}", true),
            Case(new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = "Nightly" } } }, "ScheduleEvent", @"{""TaskName"":""Nightly""}", true),
            Case(new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = "Nightly" } } }, "ScheduleEvent", @"{""TaskName"":""Weekly""}", false),
            Case(new AppxDeploymentSubArgs { Apps = new[] { new AppxDeploymentSubscription { AppxPfn = "Evritra.App_1", Triggers = new[] { AppxDeploymentTrigger.Install } } } }, "AppxDeploymentEvent", @"{""AppxPfn"":""Evritra.App_1"",""Trigger"":""Install""}", true),
            Case(new AppxDeploymentSubArgs { Apps = new[] { new AppxDeploymentSubscription { AppxPfn = "Evritra.App_1", Triggers = new[] { AppxDeploymentTrigger.Install } } } }, "AppxDeploymentEvent", @"{""AppxPfn"":""Other_1"",""Trigger"":""Install""}", false),
            Case(Device("USB#VID_17EF.*"), "DeviceChangeEvent", DeviceEvent(@"\\?\USB#VID_17EF&PID_3082"), true),
            Case(Device("USB#VID_17EF.*"), "DeviceChangeEvent", DeviceEvent(@"\\?\USB#VID_0000&PID_3082"), false),
            Case(Process(@".*\\notepad\.exe$", null), "ProcessMonitorEvent", @"{""ProcessFullPath"":""C:\\Windows\\NOTEPAD.EXE"",""Trigger"":""Start""}", true),
            Case(Process(@".*\\notepad\.exe$", null), "ProcessMonitorEvent", @"{""ProcessFullPath"":""C:\\Windows\\NOTEPAD.EXE"",""Trigger"":""Stop""}", false),
            Case(Process(null, "Evritra.App_1"), "ProcessMonitorEvent", @"{""AppxPfn"":""Evritra.App_1"",""Trigger"":""Start""}", true),
            Case(RegistryArgs(@"HKU\.DEFAULT\SOFTWARE\Evritra", null), "RegistryChangeEvent", @"{""KeyPath"":""HKEY_USERS\\.DEFAULT\\Software\\evritra"",""ValueName"":""Any""}", true),
            Case(RegistryArgs(@"HKLM\SOFTWARE\Evritra", "Theme"), "RegistryChangeEvent", @"{""KeyPath"":""HKLM\\SOFTWARE\\Evritra"",""ValueName"":""Other""}", false),
            Case(RegistryArgs(@"HKLM\SOFTWARE\Evritra", null), "RegistryChangeEvent", @"{""KeyPath"":""HKLM\\SOFTWARE\\Evritra\\Sub"",""ValueName"":""Any""}", false),
            Case(new CustomEventSubArgs { Name = "MyEvent" }, "MyEvent", null, true),
            Case(new CustomEventSubArgs { Name = "MyEvent" }, "myevent", null, false)
        };

        [Theory]
        [MemberData(nameof(Matches))]
        public void AnEventIsHandledOnlyWhenItsNameAndArgsMatchTheSubscription(IEventSubArgs subscription, string name, string args, bool expected)
        {
            // Each row becomes an Event from the name and raw args string; the custom rows pass
            // null args.
            Assert.Equal(expected, subscription.ShouldHandleEvent(new Event { Name = name, EventArgs = args }));
        }

        [Fact]
        public void ScheduleTriggersAreBuiltAndTravelByName()
        {
            // The delay string is read as a TimeSpan of thirty minutes, and the last argument
            // becomes the weeks interval of 2.
            var weekly = ScheduleTrigger.CreateWeeklyTrigger("2026-01-05T03:00:00", "00:30:00", DaysOfWeek.Monday | DaysOfWeek.Friday, 2);
            // Omitted months and days default to all months and all days, as the checks below read
            // back.
            var monthly = ScheduleTrigger.CreateMonthlyDayOfWeekTrigger(weeks: WeeksOfMonth.LastWeek);
            var args = new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = "Nightly", Triggers = new[] { weekly, monthly, ScheduleTrigger.CreateIdleTrigger() } } } };

            // Enums serialize by name and flag sets as a comma-separated list. Unset fields such
            // as DaysIntervals are left out of the JSON.
            var json = args.ToJson();
            Assert.Contains(@"""Type"":""Weekly""", json);
            Assert.Contains(@"""DaysOfWeek"":""Monday, Friday""", json);
            Assert.DoesNotContain("DaysIntervals", json);

            // Parsing the JSON back restores each trigger's time, delay, interval, type and flag
            // sets.
            var triggers = ScheduleSubArgs.FromJson(json).Schedules.Single().Triggers;
            Assert.Equal(new DateTime(2026, 1, 5, 3, 0, 0), triggers[0].TriggerTime);
            Assert.Equal(TimeSpan.FromMinutes(30), triggers[0].RandomDelay);
            Assert.Equal((short)2, triggers[0].WeeksIntervals);
            Assert.Equal(ScheduleTypes.MonthlyDayOfWeek, triggers[1].Type);
            Assert.Equal(MonthsOfYear.AllMonths, triggers[1].MonthsOfYear);
            Assert.Equal(DaysOfWeek.AllDays, triggers[1].DaysOfWeek);
            Assert.Equal(WeeksOfMonth.LastWeek, triggers[1].WeeksOfMonth);
            Assert.Equal(ScheduleTypes.Idle, triggers[2].Type);
            // CreateMonthlyTrigger keeps the given days of the month in order.
            Assert.Equal(new[] { 1, 15 }, ScheduleTrigger.CreateMonthlyTrigger(new[] { 1, 15 }).DaysOfMonth);
        }

        /// <summary>
        /// Packs one theory row in the order of the theory method's parameters.
        /// </summary>
        private static object[] Case(IEventSubArgs subscription, string name, string args, bool expected) => new object[] { subscription, name, args, expected };

        /// <summary>
        /// Builds a registry change subscription whose keys are serialized into
        /// SubscriptionArgsJson, the form Merge and Remove read.
        /// </summary>
        private static EventSubscription Registry(params RegistryChangeSubscription[] keys) =>
            new EventSubscription { Name = "RegistryChangeEvent", SubscriptionArgsJson = new RegistryChangeEventSubArgs { Keys = keys }.ToJson() };

        private static EventSubscription Power(params PowerTrigger[] triggers) =>
            new EventSubscription { Name = "PowerEvent", SubscriptionArgsJson = new PowerEventSubArgs { Triggers = triggers }.ToJson() };

        private static RegistryChangeEventSubArgs RegistryArgs(string keyPath, string valueName) =>
            new RegistryChangeEventSubArgs { Keys = new[] { new RegistryChangeSubscription { KeyPath = keyPath, ValueName = valueName } } };

        /// <summary>
        /// Device subscriptions here watch only Arrival for UsbGuid and match the device name with
        /// a regex.
        /// </summary>
        private static DeviceChangeSubArgs Device(string pattern) => new DeviceChangeSubArgs
        {
            Devices = new[] { new DeviceChangeSubscription { DeviceGuid = UsbGuid, DeviceNamePattern = pattern, Triggers = new[] { DeviceChangeTrigger.Arrival } } }
        };

        /// <summary>
        /// Every device event uses the same UsbGuid and code, so only the name differs between the
        /// matching and the rejected rows.
        /// </summary>
        private static string DeviceEvent(string name) => new DeviceChangeEventArgs(name, UsbGuid, 0x8000).ToJson();

        private static ProcessMonitorSubArgs Process(string pathPattern, string pfn) => new ProcessMonitorSubArgs
        {
            Apps = new[] { new ProcessMonitorSubscription { PathPattern = pathPattern, AppxPfn = pfn, Triggers = new[] { ProcMonitorTrigger.Start } } }
        };

        private static readonly Guid UsbGuid = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
    }
}
