/*
 * Hardware scan kinds; SimpleScan is 0 and so the default value.
 */
namespace BrariRo.Model.Hardware
{
    public enum ScanType
    {
        SimpleScan,
        CustomScan
    }
}
