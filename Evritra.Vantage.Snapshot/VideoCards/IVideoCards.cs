using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.VideoCards
{
    /// <summary>
    /// Gets the information about Video Cards properties.
    /// </summary>
    public interface IVideoCards
    {
        /// <summary>
        /// Gets the video card.
        /// </summary>
        /// <returns>An instance of List of Dictionary of String and String</returns>
        List<Dictionary<string, string>> GetVideoCard();
    }
}
