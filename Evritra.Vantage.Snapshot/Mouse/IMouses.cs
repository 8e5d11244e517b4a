using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.Mouse
{
    /// <summary>
    /// Describe the features to get the mouse information.
    /// </summary>
    public interface IMouses
    {
        /// <summary>
        /// Gets the mouse.
        /// </summary>
        /// <returns>An instance of List of Dictionary of String and String</returns>
        List<Dictionary<string, string>> GetMouse();
    }
}
