/*
 * One app deployment subscription entry, keyed by FriendlyName and carrying AppxPfn and Triggers;
 * the triggers serialize to JSON as enum names.
 */
using System.Security.Principal;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    public class AppxDeploymentSubscription
    {
        public string FriendlyName { get; set; }

        public string AppxPfn { get; set; }


        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public AppxDeploymentTrigger[] Triggers { get; set; }

        /// <summary>
        /// Matches by case-sensitive FriendlyName equality. On a match it replaces AppxPfn and
        /// Triggers, sharing the other object's Triggers array, and returns true.
        /// </summary>
        public bool TryUpdate(AppxDeploymentSubscription another)
        {
            if (this.FriendlyName != another.FriendlyName)
            {
                return false;
            }

            this.AppxPfn = another.AppxPfn;
            this.Triggers = another.Triggers;

            return true;
        }
    }
}
