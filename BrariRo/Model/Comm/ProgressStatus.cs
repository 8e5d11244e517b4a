/*
 * Progress stages for the Comm model, numbered from zero by default.
 */
namespace BrariRo.Model.Comm
{
    public enum ProgressStatus
    {
        None,
        Scanning,
        DownloadingLSC,
        InstallingLSC,
        NoLSC
    }
}
