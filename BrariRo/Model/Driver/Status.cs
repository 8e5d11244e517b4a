/*
 * Download and install states, with success and failure as separate values.
 */
namespace BrariRo.Model.Driver
{
    public enum Status
    {
        Not_Started, 
        Downloading, 
        Download_Successful, 
        Download_Fail, 
        Installing, 
        Install_Successful, 
        Install_Fail
    }
}
