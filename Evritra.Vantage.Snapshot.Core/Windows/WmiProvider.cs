/*
 * Returns the protected shared IWmi when a subclass has set one, ignoring table and scope;
 * otherwise returns a new Wmi.
 */
namespace Evritra.Vantage.Snapshot.Core.Windows
{
    public class WmiProvider
    {
        protected static IWmi wmiInstance;

        public static IWmi CreateWmiInstance(string table, WmiScope scope = WmiScope.Default)
        {
            return wmiInstance ?? new Wmi(table, scope);
        }
    }
}
