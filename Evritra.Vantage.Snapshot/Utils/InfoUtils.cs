using Evritra.VantageService.Utilities;
using System;

namespace Evritra.Vantage.Snapshot.Utils
{
    /// <summary>
    /// The information class instance
    /// </summary>
    public static class InfoUtils
    {
        /// <summary>
        /// Get OS Version
        /// </summary>
        /// <returns>OS Version</returns>
        public static string GetOsVersion()
        {
            try
            {
                return Environment.OSVersion.ToString();
            }
            catch (Exception ex)
            {
                // Any failure reading the OS version is logged and reported as "Unknown" instead
                // of thrown, so callers always get a string.
                LogUtil.Logger.Error("Exception in OsInfoUtils.GetOsVersion: " + ex.Message);
                return "Unknown";
            }
        }

        /// <summary>
        /// Calling method to retrieve the version number for the Snapshot Application
        /// </summary>
        /// <returns>version number</returns>
        public static string GetAddinVersion()
        {
            var assemblyVersion = typeof(InfoUtils).Assembly.GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, assemblyVersion.Revision);
        }
    }
}
