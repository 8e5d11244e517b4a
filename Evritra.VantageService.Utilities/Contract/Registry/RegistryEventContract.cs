/*
 * Names the registry event contract and its commands to subscribe to and unsubscribe from registry
 * changes.
 */
namespace Evritra.VantageService.Utilities.Contract.Registry
{
    public class RegistryEventContract
    {
        public const string Contract = "Evritra.Vantage.RegistryEvent";
        public const string SubscribeRegChange = "SubscribeRegChange";
        public const string UnSubscribeRegChange = "UnSubscribeRegChange";
    }


}
