namespace Evritra.VantageService.Utilities.Contract
{
    public enum ResponseType
    {
        Result,
        Progress,
        Final,
        OneOff
    }
}
