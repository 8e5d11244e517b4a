using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Windows;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Keyboards
{
    /// <summary>
    /// Supplies one name-to-value dictionary per keyboard.
    /// </summary>
    public interface IKeyboard
    {
        /// <summary>
        /// Get a list of keyboards
        /// </summary>
        List<Dictionary<string, string>> GetKeyboards();
    }
}
