/*
 * Return codes, with OK as 0 and each later member one higher.
 */
namespace BrariRo.Model.Comm
{
    public enum ReturnCodeEnum
    {
        OK,
        Error,
        NeedUpdate,
        InProgress
    }
}
