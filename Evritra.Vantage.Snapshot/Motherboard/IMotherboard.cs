using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Motherboard
{
    /// <summary>
    /// Describes the features about the Motherboard properties
    /// </summary>
    public interface IMotherboard
    {
        /// <summary>
        /// Gets the motherboard.
        /// </summary>
        /// <returns>An instance of List of <see cref="Dictionary{String, String}"/> that contains the Mother Board properties.</returns>
        List<Dictionary<string, string>> GetMotherboard();
    }
}
