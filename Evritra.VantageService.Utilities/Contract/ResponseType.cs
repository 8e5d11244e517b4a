/*
 * Kind of a Response. AddinBase marks its event replies Final.
 */
namespace Evritra.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        Result,
        Final,
        OneOff
    }
}
