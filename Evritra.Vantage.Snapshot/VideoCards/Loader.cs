using System;
using System.Collections.Generic;
using System.Linq;

using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
namespace Evritra.Vantage.Snapshot.VideoCards
{
    /// <summary>
    /// This class gather the Video Cards information responsible for load and update it.
    /// </summary>
    internal class Loader : ILoader
    {
        #region Constants

        //Constants
        /// <summary>
        /// API Main Key for video card name.
        /// </summary>
        public const string Name = "Name";

        /// <summary>
        /// API Video Card Key for video card name.
        /// </summary>
        public const string VideoCardName = "VideoCardName";

        /// <summary>
        /// API Video Card Key for video card memory in GigaBytes.
        /// </summary>
        public const string VideoCardMemory = "VideoCardMemory";

        /// <summary>
        /// API Video Card Provider.
        /// </summary>
        public const string DriverProvider = "DriverProvider";

        /// <summary>
        /// API Video Card Driver Version only.
        /// </summary>
        public const string DriverVersionOnly = "DriverVersionOnly";

        /// <summary>
        /// API Video Card PNP Device ID
        /// </summary>
        public const string PnpDeviceId = "PNPDeviceID";

        //XML Version Constants
        /// <summary>
        /// Snapshot XML Key for video card name.
        /// </summary>
        public const string SnapshotVideoCardName = "Snapshot_Videocard_Name";

        /// <summary>
        /// Snapshot XML Name for video card memoery.
        /// </summary>
        public const string SnapshotVideoCardMemory = "Snapshot_Videocard_CardMemory";

        /// <summary>
        /// Shapshot XML Video Card Driver Version.
        /// </summary>
        public const string SnapshotVideoCardDriverVersion = "Snapshot_Videocard_DriverVersion";

        /// <summary>
        /// Shapshot XML Video Card Provider.
        /// </summary>
        public const string SnapshotVideoCardProvider = "Snapshot_Videocard_Provider";

        /// <summary>
        /// Name of the video card device type in XML.
        /// </summary>
        public const string SnapshotVideoCardTypeName = "SystemInfoVideoCard";

        #endregion

        #region Attributes

        //Attributes
        /// <summary>
        /// The Video Card instance.
        /// </summary>
        private readonly IVideoCards _videoCards;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Loader()
        {
            _videoCards = new VideoCards();
        }

        /// <summary>
        /// Constructor for test
        /// </summary>
        /// <param name="videoCards">Video card instance</param>
        public Loader(IVideoCards videoCards)
        {
            _videoCards = videoCards;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Populate the list with current information.
        /// </summary>
        /// <param name="videoCardList">The current/initial list to be populated</param>
        /// <param name="isInitFile">Flag indicating the data is for default file</param>
        /// <returns>The return code score</returns>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(
            List<SnapshotDeviceInfo> videoCardList,
            bool isInitFile)
        {
            SnapshotInfo.SnapshotInfoReturnCode ret =
                SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;

            bool valid = true;

            // A null list returns at once, without clearing or querying anything.
            if (videoCardList == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                // Every entry's current values are cleared before the query. A card that is no
                // longer reported therefore keeps no current values, and a card that matches is
                // cleared again below.
                List<Dictionary<string, string>> allCurrentDevices;

                // Clear current values to refresh with the real info
                videoCardList.ForEach(v => v.ClearCurrentValues());

                //Get all current video cards
                allCurrentDevices = _videoCards.GetVideoCard();

                SnapshotDeviceInfo snapshotDevice;

                foreach (Dictionary<string, string> properties in allCurrentDevices)
                {
                    // A failure for one card, such as a key missing from its dictionary, marks the
                    // result invalid but still lets later cards load.
                    try
                    {
                        // Get video card that have the same name
                        snapshotDevice =
                            videoCardList.FirstOrDefault(
                                d => StringHelper.Equals(d.DeviceTypeName, SnapshotVideoCardTypeName)
                                && StringHelper.Equals(
                                    d.DeviceId,
                                    properties[Loader.Name] + "|" + properties[Loader.PnpDeviceId]));

                        // Create the video card data for INIT entry if not exist
                        if (snapshotDevice == null)
                        {
                            // A new entry is added to the list before its values are set. A card
                            // that fails partway stays listed with only some of its values.
                            snapshotDevice = new SnapshotDeviceInfo();
                            // The id joins Name and PNPDeviceID with "|", e.g. "CardA|DEV1". It
                            // must be built the same way as in the lookup above, or every load
                            // would add a duplicate entry.
                            snapshotDevice.DeviceId = properties[Loader.Name] + "|"
                                + properties[Loader.PnpDeviceId];
                            snapshotDevice.DeviceTypeName = SnapshotVideoCardTypeName;
                            videoCardList.Add(snapshotDevice);
                        }
                        else
                        {
                            snapshotDevice.ClearCurrentValues();
                        }

                        // Populate Data
                        snapshotDevice.SetPropertyValue(
                            Loader.SnapshotVideoCardName,
                            properties[Loader.VideoCardName],
                            isInitFile);
                        snapshotDevice.SetPropertyValue(
                            Loader.SnapshotVideoCardMemory,
                            properties[Loader.VideoCardMemory],
                            isInitFile);
                        snapshotDevice.SetPropertyValue(
                            Loader.SnapshotVideoCardDriverVersion,
                            properties[Loader.DriverVersionOnly],
                            isInitFile);
                        snapshotDevice.SetPropertyValue(
                            Loader.SnapshotVideoCardProvider,
                            properties[Loader.DriverProvider],
                            isInitFile);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.GetInstance().Handle(e);
                        valid = false;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the per-card loop, such as one from GetVideoCard, leaves the
                // entries with their current values already cleared.
                ErrorHandler.GetInstance().Handle(e);
                valid = false;
            }

            // An empty list ends as UNABLE_TO_READ even when no error occurred. A non-empty list
            // with any failure gives INVALID_DATA; otherwise the result is SUCCESS.
            if (videoCardList != null && videoCardList.Count > 0)
            {
                if (!valid)
                {
                    ret = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
                }
            }
            else
            {
                ret = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            return ret;
        }

        #endregion
    }
}
