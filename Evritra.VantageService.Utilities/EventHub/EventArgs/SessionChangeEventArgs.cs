using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// Event arguments of session change.
    /// </summary>
    public class SessionChangeEventArgs : SerializeUtil.Serialization<SessionChangeEventArgs>
    {
        /// <summary>
        ///     Gets or sets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        public int SessionId { get; set; }

        /// <summary>
        /// Tells what happened to the session given by SessionId; unset leaves the enum's zero
        /// value.
        /// </summary>
        public SessionChangeTrigger Trigger { get; set; }
    }
}
