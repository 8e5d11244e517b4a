using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot.SoundCards
{
    /// <summary>
    /// Defines the method that gets the sound cards.
    /// </summary>
    public interface ISoundCards
    {
        /// <summary>
        /// Gets the sound cards.
        /// </summary>
        /// <returns>An instance of List of Dictionary of String and String</returns>
        List<Dictionary<string, string>> GetSoundCard();
    }
}
