/*
 * States a hardware scan test can report, numbered from zero in declaration order.
 */
namespace Evritra.VantageService.Utilities.Contract.HardwareScan
{
    public enum TestResultType
    {
        NotStarted, //0
        InProgress, //1
        Pass, //2
        Fail, //3
        Warning, //4
        Cancelled, //5
        Na //6
    }
}
