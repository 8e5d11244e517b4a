/*
 * Names the event hub contract and its command strings, and defines a serializable wrapper around
 * an array of event subscriptions.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.Contract
{
    public class EventContract
    {
        /// <summary>
        /// Request.Contract and Request.Command take string values like these, and Request.Id joins
        /// them with its random part, so these literals also appear inside request ids.
        /// </summary>
        public const string Contract = "Evritra.Vantage.EventHub";
        public const string RegisterEventCommand = "RegisterEvent";
        public const string FireEventCommand = "FireEvent";
        public const string StartMonitorEventCommand = "Listen";
        public const string UnRegisterEventCommand = "UnRegisterEvent";
        public const string GetEventSubscriptionCommand = "GetEventSubscription";
        public const string GetNextRunTimeCommand = "GetNextRunTime";
        public const string EventReceivedCommand = "EventRecieved";
    }

    public class FullEventSubscription : Serialization<FullEventSubscription>
    {
        /// <summary>
        /// XmlArray and XmlArrayItem make the XML an EventSubscriptions element holding one
        /// EventSubscription element per entry.
        /// </summary>
        [XmlArray("EventSubscriptions"), XmlArrayItem("EventSubscription")]
        public EventSubscription[] EventSubscriptions { get; set; }
    }
}
