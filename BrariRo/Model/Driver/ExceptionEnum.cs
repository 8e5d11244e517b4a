/*
 * Driver error codes. Positive values run from 1 to 11, and CommunicationFailed, UserCancelled and
 * ResourceUsage are -1 to -3. ResourceUsage has the same value, -3, as in the Comm enum.
 */
namespace BrariRo.Model.Driver
{
    public enum ExceptionEnum
    {
        None = 0,
        SystemNotSupport = 1,
        NoTVSU = 2,
        ErrorLaunchTVSU = 3, 
        ErrorDownloadTVSU = 4, 
        UnhandledException = 5,
        WrongRequest = 6, 
        NotEvritra = 7,
        LowVersion = 8,
        Waiting = 9, 
        TVSUUpdateFailed = 10,
        ErrorInstallTVSU = 11, 
        CommunicationFailed = -1,
        UserCancelled = -2, 
        ResourceUsage = -3
    }
}
