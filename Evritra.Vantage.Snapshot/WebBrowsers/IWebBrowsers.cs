using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.WebBrowsers
{
    /// <summary>
    /// Defines the interface to get the web browsers installed in the computer.
    /// </summary>
    public interface IWebBrowsers
    {
        /// <summary>
        /// Gets the web browsers.
        /// </summary>
        /// <returns>
        /// An instance of List of Dictionary with the information of the web browsers installed.
        /// </returns>
        List<Dictionary<string, string>> GetWebBrowsers();
    }
}
