namespace Evritra.Vantage.Snapshot.Core.Security
{
    /// <summary>
    /// GeoClass. This enum contains different types of geographic classifications
    /// </summary>
    internal enum GeoClass
    {
        /// <summary>
        /// Nation class
        /// </summary>
        Nation = 16,

        /// <summary>
        /// Region class
        /// </summary>
        Region = 14,
    }
}
