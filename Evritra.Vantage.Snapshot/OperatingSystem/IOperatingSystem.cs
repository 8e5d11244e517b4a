using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.OperatingSystem
{
    /// <summary>
    /// Gets the information about the Operating System.
    /// </summary>
    public interface IOperatingSystem
    {
        /// <summary>
        /// Gets the operating system.
        /// </summary>
        /// <returns>
        /// An instance of List of <see cref="Dictionary{String, String}"/> that contains the OS information.
        /// </returns>
        List<Dictionary<string, string>> GetOperatingSystem();
    }
}
