/*
 * Progress stages for driver scans and installs; None, value 0, is the default.
 */
namespace BrariRo.Model.Driver
{
    public enum ProgressStatus
    {
        None,
        BeforeScan,
        Scanning,
        InstallingDrives, 
        DownloadingTVSU, 
        InstallingTVSU,
        ScanningAfterInstallTVSU,
        NoTVSU,
        LowVersion
    }
}
