using System;

namespace Evritra.Vantage.Snapshot.Core.Helper
{
    /// <summary>
    /// FlagUtil. This class provides helper functionality to use flags
    /// </summary>
    public class FlagUtil
    {
        /// <summary>
        /// Represents the enabled bits up to 31 flags
        /// </summary>
        public const UInt32 EnabledBits = 2147483647;

        /// <summary>
        /// Determines if the flag is enabled
        /// </summary>
        /// <param name="flags">The actual flag value</param>
        /// <param name="selectedFlag">The flag that you want to check</param>
        /// <returns>Returns true if the flag is enabled, otherwise false</returns>
        public static bool IsFlagEnabled(long flags, long selectedFlag)
        {
            bool result = false;

            // True only when every bit of selectedFlag is set; a selectedFlag of 0 is always
            // enabled.
            if ((flags & selectedFlag) == selectedFlag)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Sets a flag with a new value
        /// </summary>
        /// <param name="flags">The actual flag value</param>
        /// <param name="selectedFlag">The flag that you want to edit</param>
        /// <param name="flagValue">The new value for the flag</param>
        public static void SetFlag(ref long flags, long selectedFlag, bool flagValue)
        {
            // Toggles only when the current state differs from flagValue. For example, flags
            // 0b0101 with selectedFlag 0b0100 and false gives 0b0001, and false again leaves it
            // unchanged.
            if (flagValue == ((flags & selectedFlag) != selectedFlag))
            {
                flags = flags ^ selectedFlag;
            }
        }
    }
}
