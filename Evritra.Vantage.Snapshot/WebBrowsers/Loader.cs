using System;
using System.Collections.Generic;
using System.Linq;

using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.VantageService.Utilities;

namespace Evritra.Vantage.Snapshot.WebBrowsers
{
    /// <summary>
    /// This class gather the web browser information responsible for load and update it.
    /// </summary>
    internal class Loader : ILoader
    {
        #region Constants
        //Constants
        /// <summary>
        /// API Web Browser Key for browser name.
        /// </summary>
        public const string WebBrowserName = "Name";

        /// <summary>
        /// API Web Browser Key for browser version.
        /// </summary>
        public const string WebBrowserVersion = "Version";

        /// <summary>
        /// API Web Browser Key check if this browser is the default one.
        /// </summary>
        public const string WebBrowserDefaultBrowser = "isDefaultBrowser";

        /// <summary>
        /// Name of the web browser device type in XML.
        /// </summary>
        public const string SnapshotWebBrowserTypeName = "SystemInfoWebBrowsers";

        /// <summary>
        /// Snapshot XML Name for web browser name.
        /// </summary>
        public const string SnapshotWebBrowserName = "SnapshotName";

        /// <summary>
        /// Snapshot XML Name for web browser version.
        /// </summary>
        public const string SnapshotWebBrowserVersion = "SystemInfoWebBrowserBrowserVersion";

        /// <summary>
        /// Snapshot XML Key check if this driver is the default browser.
        /// </summary>
        public const string SnapshotWebBrowserDefaultBrowser = "SystemInfoWebBrowserIsDefaultBrowser";

        #endregion

        #region Attributes

        /// <summary>
        /// The Web Browser instance.
        /// </summary>
        private readonly IWebBrowsers _webBrowsers;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for Snapshot.
        /// </summary>
        public Loader()
        {
            _webBrowsers = new WebBrowsers();
        }

        /// <summary>
        /// Constructor for test
        /// </summary>
        /// <param name="webBrowsers">Web Browser instance</param>
        public Loader(IWebBrowsers webBrowsers)
        {
            _webBrowsers = webBrowsers;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Populate the list with current information.
        /// </summary>
        /// <param name="snapshotWebBrowsers">The current/initial list to be populated</param>
        /// <param name="forBaseline">Flag indicating the data is for baseline file</param>
        /// <returns>The return code score</returns>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> snapshotWebBrowsers, bool forBaseline)
        {
            SnapshotInfo.SnapshotInfoReturnCode ret = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            bool valid = true;

            // A null list cannot be filled, so it is reported as unreadable before any browser is
            // queried.
            if (snapshotWebBrowsers == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                // Get all current web browsers
                List<Dictionary<string, string>> allWebBrowsers = _webBrowsers.GetWebBrowsers();
                SnapshotDeviceInfo snapshotDevice = null;

                // Clear current values to refresh with the real info
                snapshotWebBrowsers.ForEach(v => v.ClearCurrentValues());

                // Populate snapshot structure with existing browsers.
                foreach (Dictionary<string, string> webBrowser in allWebBrowsers)
                {
                    try
                    {
                        // An entry matches only when its DeviceId equals the browser name and its
                        // type is the web browser type. A browser without a "Name" key throws here
                        // and lands in the catch below.
                        snapshotDevice = snapshotWebBrowsers.FirstOrDefault(d => IsSameWebBrowser(d, webBrowser));

                        if (snapshotDevice != null)
                        {
                            snapshotDevice.ClearCurrentValues();
                        }
                        else
                        {
                            // New entries use the browser name as DeviceId and the web browser
                            // type name, so a later call matches them through IsSameWebBrowser.
                            snapshotDevice = new SnapshotDeviceInfo
                            {
                                DeviceTypeName = SnapshotWebBrowserTypeName,
                                DeviceId = webBrowser[WebBrowserName]
                            };

                            // The caller's list is changed in place. Stored entries for browsers
                            // no longer reported stay in it with their current values cleared.
                            snapshotWebBrowsers.Add(snapshotDevice);
                        }

                        // Populate device with property values.
                        PopulateProperties(snapshotDevice, webBrowser, forBaseline);
                    }
                    catch (Exception e)
                    {
                        // A failing browser is skipped and the loop goes on, but the whole result
                        // becomes UNABLE_TO_READ.
                        ErrorHandler.GetInstance().Handle(e);
                        valid = false;
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when fetching the browser list fails, including when it returns null,
                // which makes the foreach throw.
                ErrorHandler.GetInstance().Handle(e);
                valid = false;
            }

            // A read error wins over an empty list, so UNABLE_TO_READ is returned even when some
            // browsers loaded.
            if (!valid)
            {
                ret = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (snapshotWebBrowsers == null || snapshotWebBrowsers.Count == 0)
            {
                // No errors but no entries at all, for example no browsers reported and none
                // stored, gives INVALID_DATA.
                ret = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
            }

            return ret;
        }

        /// <summary>
        /// Check if the current APO Web Browser is the same from snapshot file info
        /// </summary>
        /// <param name="snapshotDevice">The lsit to check</param>
        /// <param name="installedBrowser">The device to check in the file</param>
        /// <returns>If this APO Web Browser is the same from snapshot file info</returns>
        private bool IsSameWebBrowser(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> installedBrowser)
        {
            bool nameIsEqual = StringHelper.Equals(snapshotDevice.DeviceId, installedBrowser[Loader.WebBrowserName]);
            bool isSchema = StringHelper.Equals(SnapshotWebBrowserTypeName, snapshotDevice.DeviceTypeName);

            // Both checks are needed so that an entry of another device type with the same id is
            // never taken for a browser.
            return (nameIsEqual && isSchema);
        }

        /// <summary>
        /// Populate the device with browser information
        /// </summary>
        /// <param name="snapshotDevice">The device to populate</param>
        /// <param name="installedBrowser">The installed web browser to retrieve information</param>
        /// <param name="forBaseline">Flag indicating the data is for baseline file</param>
        private void PopulateProperties(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> installedBrowser, bool forBaseline)
        {
            string version = string.Empty;

            // Version is optional and is stored as an empty string when absent. "Name" and
            // "isDefaultBrowser" are required, and a missing key throws.
            if (installedBrowser.ContainsKey(Loader.WebBrowserVersion))
            {
                version = installedBrowser[Loader.WebBrowserVersion];
            }

            snapshotDevice.SetPropertyValue(Loader.SnapshotWebBrowserName, installedBrowser[Loader.WebBrowserName], forBaseline);
            snapshotDevice.SetPropertyValue(Loader.SnapshotWebBrowserVersion, version, forBaseline);
            snapshotDevice.SetPropertyValue(Loader.SnapshotWebBrowserDefaultBrowser, installedBrowser[Loader.WebBrowserDefaultBrowser], forBaseline);
        }

        #endregion
    }
}
