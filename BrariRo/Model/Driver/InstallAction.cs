/*
 * Stages of a driver install action, from request to completion.
 */
namespace BrariRo.Model.Driver
{
    public enum InstallAction
    {
        RequestStart, 
        Downloading, 
        Installing, 
        Done
    }
}
