using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Core.Windows
{
    /// <summary>
    /// IWmi. This interface provides the object structure for WMI interaction
    /// </summary>
    public interface IWmi
    {
        /// <summary>
        /// This methods list all class in CIMv2 scope
        /// </summary>
        /// <param name="properties">Selected properties</param>
        /// <param name="retry">Fast or slow Wmi query</param>
        /// <returns>Returns the information for the selected properties</returns>
        List<Dictionary<string, object>> Query(string[] properties, bool retry = false);

        /// <summary>
        /// This method list the classes in defined scope.
        /// </summary>
        /// <param name="properties">Selected properties</param>
        /// <param name="conditions">Conditions</param>
        /// <returns>Return a list of instances</returns>
        List<Dictionary<string, object>> Query(string[] properties, string conditions);
    }
}
