/*
 * Error codes for the Comm model. Success is an alias of None, so both equal 0, and ResourceUsage
 * is the only negative code.
 */
namespace BrariRo.Model.Comm
{
    public enum ExceptionEnum
    {
        None = 0,
        SystemNotSupport = 1,
        NoLSC = 2,
        ErrorLaunchLSC = 3,
        ErrorDownloadLSC = 4,
        LSCNotLaunch = 5,
        UnhandledException = 6,
        WrongRequest = 7,
        NotEvritra = 8,
        Wait = 9,
        ModuleNotSupport = 10,
        NoWebAPIData = 11,
        WrongWebAPIData = 12,
        ScanFailed = 13,
        Success = None,
        ResourceUsage = -3
    }
}
