/*
 * Merges the sound cards from ISoundCards into the caller's list of snapshot devices, writing
 * baseline or current values depending on isInitFile. An existing entry is matched by type name
 * SystemInfoSoundCard and DeviceID, and an unmatched card is appended as a new entry. Each card's
 * Name, DriverProvider and DriverVersion are stored under property names built from one shared
 * format string.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System.Collections.Generic;
using System.Linq;
using static Evritra.Vantage.Snapshot.SnapshotInfo;

namespace Evritra.Vantage.Snapshot.SoundCards
{
    /// <summary>
    /// Loads data about the SoundCards.
    /// </summary>
    internal class Loader : ILoader
    {
        /// <summary>
        /// {0} takes a driver property key, so "DriverVersion" becomes
        /// "Snapshot_Soundcard_DriverVersion".
        /// </summary>
        private const string SnapshotSoundCardPrefix = "Snapshot_Soundcard_{0}";
        private readonly ISoundCards _soundCards;

        /// <summary>
        /// Every key must exist in each dictionary that GetSoundCard returns. A missing key throws
        /// inside the per-card try, which marks the data invalid but still lets the other cards
        /// load.
        /// </summary>
        private readonly string[] _snapshotSoundCardDriverProperties = { "Name", "DriverProvider", "DriverVersion" };

        /// <summary>
        /// Gets a new instance of the Loader class.
        /// </summary>
        public Loader()
        {
            _soundCards = new SoundCards();
        }

        /// <summary>
        /// Gets a new instance of the Loader class.
        /// </summary>
        /// <param name="soundCards">The sound card loader.</param>
        public Loader(ISoundCards soundCards)
        {
            _soundCards = soundCards;
        }

        /// <inheritdoc/>
        public SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            var informationRc = SnapshotInfoReturnCode.SUCCESS;
            var hasValidData = true;

            if (snapshotDevicesInfo == null)
            {
                return SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                var soundCards = _soundCards.GetSoundCard();

                // Current values on all entries are cleared before merging, so a device that is no
                // longer reported keeps no stale current values.
                snapshotDevicesInfo.ForEach(s => s.ClearCurrentValues());

                foreach (var soundCard in soundCards)
                {
                    try
                    {
                        // Matching needs both the type name and the id, so an entry of another
                        // device type with the same id is never reused.
                        var device = snapshotDevicesInfo.FirstOrDefault(d => StringHelper.Equals(d.DeviceTypeName, "SystemInfoSoundCard") && StringHelper.Equals(d.DeviceId, soundCard["DeviceID"]));

                        if (device == null)
                        {
                            device = new SnapshotDeviceInfo();
                            device.DeviceId = soundCard["DeviceID"];
                            device.DeviceTypeName = "SystemInfoSoundCard";

                            snapshotDevicesInfo.Add(device);
                        }
                        else
                        {
                            device.ClearCurrentValues();
                        }

                        foreach (var driverProperty in _snapshotSoundCardDriverProperties)
                        {
                            device.SetPropertyValue(string.Format(SnapshotSoundCardPrefix, driverProperty), soundCard[driverProperty], isInitFile);
                        }
                    }
                    catch (System.Exception e)
                    {
                        ErrorHandler.GetInstance().Handle(e);

                        hasValidData = false;
                    }
                }
            }
            catch (System.Exception e)
            {
                ErrorHandler.GetInstance().Handle(e);

                hasValidData = false;
            }

            // Any exception, whether from fetching the cards or from a single card, leads to
            // INVALID_DATA. A run with no cards and no errors still returns SUCCESS.
            if (snapshotDevicesInfo == null)
            {
                informationRc = SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (!hasValidData)
            {
                informationRc = SnapshotInfoReturnCode.INVALID_DATA;
            }

            return informationRc;
        }
    }
}
