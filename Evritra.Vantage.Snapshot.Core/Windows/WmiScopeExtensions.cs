/*
 * Maps each WmiScope to the WMI namespace path that Wmi hands to ManagementObjectSearcher; Default
 * and any unlisted value fall back to root\CIMV2, the same as CIMV2.
 */
namespace Evritra.Vantage.Snapshot.Core.Windows
{
    public static class WmiScopeExtensions
    {
        public static string GetStringValue(this WmiScope wmiScope)
        {
            switch (wmiScope)
            {
                case WmiScope.CIMV2:
                    return @"root\CIMV2";

                case WmiScope.WMI:
                    return @"root\WMI";

                case WmiScope.Storage:
                    return @"root\Microsoft\Windows\Storage";

                case WmiScope.Default:
                default:
                    return @"root\CIMV2";
            }
        }
    }
}
