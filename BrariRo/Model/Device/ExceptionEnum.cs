/*
 * Device error codes; zero means no error.
 */
namespace BrariRo.Model.Device
{
    public enum ExceptionEnum
    {
        None = 0,
        NotEvritra = 1,
    }
}
