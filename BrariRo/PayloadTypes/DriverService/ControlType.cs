/*
 * Control actions for search, download, install and UI; the enum is internal to this assembly.
 */
namespace BrariRo.PayloadTypes.DriverService
{
    enum ControlType
    {
        CancelSearch,
        PauseDownload,
        ResumeDownload,
        CancelDownload,
        InstallCancel,
        CloseUI,
    }
}
