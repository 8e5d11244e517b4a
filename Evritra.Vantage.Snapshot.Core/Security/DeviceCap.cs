namespace Evritra.Vantage.Snapshot.Core.Security
{
    /// <summary>
    /// DeviceCap. This enum provides the capabilities to a device
    /// </summary>
    internal enum DeviceCap
    {
        /// <summary>
        /// Logical pixels inch in X
        /// </summary>
        LOGPIXELSX = 88,

        /// <summary>
        /// Logical pixels inch in Y
        /// </summary>
        LOGPIXELSY = 90,
    }
}
