/*
 * Two-valued outcome: Success is 0, Failure is 1.
 */
namespace Evritra.VantageService.Utilities.Contract.Messaging
{
    public enum Result
    {
        Success,
        Failure
    }
}
