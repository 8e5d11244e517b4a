// The shared library in use, as a caller uses it: fires a custom event and lists this client's subscriptions
// through the EventHub, prints the OS and the disks, and evaluates a JsonLogic rule against the device.
using System;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.Jsonlogic;
using Newtonsoft.Json.Linq;

namespace LibraryExample
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("FireCustomEvent: " + EventHelper.FireCustomEvent(new Event { Name = "Evritra.Example.Started", EventArgs = "{}" }));
            foreach (var subscription in EventHelper.GetEventSubscription())
                Console.WriteLine("Subscription: " + subscription.Name + " " + subscription.SubscriptionArgsJson);

            var os = Device.Os;
            Console.WriteLine($"OS: {os.OsName}, {os.OsFullVersion}, {os.OsSku}, {os.OsBitness}-bit, locale {os.CurrentLocale}, S mode {os.IsSMode}");
            foreach (var disk in Device.Disk.FetchPhysicalDisks())
                Console.WriteLine($"Disk: {disk.Model}, {disk.MediaType}, {disk.BusType}, {disk.Size} bytes, {disk.Partitions.Count} partition(s)");

            var rule = @"{""and"":[{""OperationSystems.Any"":[""WIN10"",""WIN11""]},{""DeviceTags.Any"":[""System.Camera.Installed""]}]}";
            var context = new { OS = os.OsSku, DeviceTags = Device.Tag.DeviceTags };
            Console.WriteLine("Rule " + rule + ": " + new JsonLogicProcessor().Evaluate(JToken.Parse(rule), context));
        }
    }
}
