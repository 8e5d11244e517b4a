using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.StartupPrograms
{
    /// <summary>
    /// Interface to get the Startup Programs.
    /// </summary>
    public interface IStartupPrograms
    {
        /// <summary>
        /// Gets the startup programs from registry.
        /// </summary>
        /// <returns>An instance of List of Dictionary of String and String</returns>
        List<Dictionary<string, string>> GetStartupProgramsFromRegistry();
    }
}
