namespace Evritra.Vantage.Snapshot.Core.Windows
{
    /// <summary>
    /// WmiScope. This enum provided the different scopes for WMI classes
    /// </summary>
    public enum WmiScope
    {
        /// <summary>
        /// Scope of CIMV2 WMI classes
        /// </summary>
        CIMV2,

        /// <summary>
        /// Scope of WMI WMI classes
        /// </summary>
        WMI,

        /// <summary>
        /// Scope of Storage WMI classes
        /// </summary>
        Storage,

        /// <summary>
        /// A default WMI scope
        /// </summary>
        Default,
    }
}
