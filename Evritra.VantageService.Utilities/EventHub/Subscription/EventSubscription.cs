/*
 * Holds one event subscription as an event name plus its arguments as a JSON string, which
 * serializes to JSON directly and to XML with the arguments in a CDATA section. Remove and Merge
 * parse an existing subscription, apply a removal or an addition to the parsed arguments, and
 * serialize the result into a new EventSubscription under the old name.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.EventHub.Subscription
{
    public class EventSubscription : Serialization<EventSubscription>
    {
        [XmlAttribute("event")] public string Name { get; set; }

        [XmlIgnore] public string SubscriptionArgsJson { get; set; }

        [JsonIgnore]
        [XmlElement(ElementName = "SubscriptionArgsJson")]
        public XmlCDataSection FilterXmlCData
        {
            // XML view of SubscriptionArgsJson; each get builds a CDATA node from a new
            // XmlDocument, so the JSON text sits unescaped inside the element.
            get => new XmlDocument().CreateCDataSection(SubscriptionArgsJson);
            set => SubscriptionArgsJson = value.Value;
        }

        [JsonIgnore]
        [XmlIgnore]
        public IEventSubArgs EventSubArgs => LazyEventSubArgs.Value;

        /// <summary>
        /// Expression-bodied, so every read creates a new Lazy and EventSubArgs parses the JSON
        /// again. Remove and Merge therefore read it once into a local, change that object, and
        /// serialize it; a second read would not see the change.
        /// </summary>
        private Lazy<IEventSubArgs> LazyEventSubArgs => new Lazy<IEventSubArgs>(
            () =>
            {
                return WellKnownEvent.ParseSubscriptionArgs(Name, SubscriptionArgsJson);
            });

        // Remove subscription and return the non-removed subscription
        public static Tuple<EventSubscription, bool> Remove(EventSubscription oldEventSubscription,
            EventSubscription eventSubscription)
        {
            if (oldEventSubscription == null)
            {
                return new Tuple<EventSubscription, bool>(null, false);
            }
            var unregisteringSubArgs = eventSubscription.EventSubArgs;
            var oldEventSubArgs = oldEventSubscription.EventSubArgs;
            var result = oldEventSubArgs.TryRemove(unregisteringSubArgs);

            // when a client unregistered an entire event response it doesn't care about the details
            if (result && oldEventSubArgs is CustomEventSubArgs)
            {
                // Custom event arguments hold only a name, so a successful removal drops the whole
                // subscription: null with true.
                return new Tuple<EventSubscription, bool>(null, true);
            }
            // Typed arguments are re-serialized with their runtime type; the flag is TryRemove's
            // result.
            return new Tuple<EventSubscription, bool>(new EventSubscription
            {
                Name = oldEventSubscription.Name,
                SubscriptionArgsJson = SerializationReflect.ToJson(oldEventSubArgs, oldEventSubArgs.GetType())
            }, result);
        }

        public static EventSubscription Merge(EventSubscription oldEventSubscription, EventSubscription eventSubscription)
        {
            if (oldEventSubscription == null)
            {
                // With nothing stored yet, the incoming instance itself is returned, not a copy.
                return eventSubscription;
            }
            var newEventSubArgs = oldEventSubscription.EventSubArgs;
            var toBeAddedEvent = eventSubscription.EventSubArgs;
            // Mutates the old parsed arguments in place; the incoming Name is not compared with
            // the old one.
            newEventSubArgs.AddOrUpdate(toBeAddedEvent);

            return new EventSubscription
            {
                Name = oldEventSubscription.Name,
                SubscriptionArgsJson = SerializationReflect.ToJson(newEventSubArgs, newEventSubArgs.GetType())
            };
        }
    }
}
