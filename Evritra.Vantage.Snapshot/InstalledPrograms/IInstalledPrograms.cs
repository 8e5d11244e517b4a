using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.InstalledPrograms
{
    /// <summary>
    /// Returns installed software read from the registry. ISoftwareChange declares Equals and
    /// GetHashCode so that implementations decide when two records match; both must agree for
    /// hashed collections to work.
    /// </summary>
    public interface IInstalledPrograms
    {
        /// <summary>
        /// Get a list of software
        /// </summary>
        List<ISoftwareChange> GetCurrentSoftwareFromRegistry();
    }

    /// <summary>
    /// Interface for software records
    /// </summary>
    public interface ISoftwareChange
    {
        /// <summary>
        /// Software name
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Software description
        /// </summary>
        string Description { get; set; }
        /// <summary>
        /// Software caption
        /// </summary>
        string Caption { get; set; }
        /// <summary>
        /// Identifying number
        /// </summary>
        string IdentifyingNumber { get; set; }
        /// <summary>
        /// Install date
        /// </summary>
        string InstallDate { get; set; }
        /// <summary>
        /// Software version
        /// </summary>
        string Version { get; set; }
        /// <summary>
        /// Package publisher
        /// </summary>
        string Publisher { get; set; }
        /// <summary>
        /// Get string from object
        /// </summary>
        string ToString();
        /// <summary>
        /// Compare two object to validate if it is equals.
        /// </summary>
        bool Equals(object obj); 
        /// <summary>
        /// Get hashcode
        /// </summary>
        int GetHashCode();
    }
}
