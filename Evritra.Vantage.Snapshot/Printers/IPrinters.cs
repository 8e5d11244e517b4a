using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Printers
{
    /// <summary>
    /// Gets information about printers.
    /// </summary>
    public interface IPrinters
    {
        /// <summary>
        /// Gets the printers attached.
        /// </summary>
        /// <returns>List of Dictionary.</returns>
        List<Dictionary<string, string>> Get();
    }
}
