/*
 * Merges the optical drives read by an ICdRomDrive into a caller-owned list of SnapshotDeviceInfo
 * entries and reports how the merge went. Each reported drive is matched to an existing entry by
 * its Identification value and the OPTICAL_DRIVE type name, or else a new entry is appended. Four
 * drive fields are then written into that entry under SystemInfoCdRom-prefixed property names. The
 * isInitFile flag is passed through unchanged to SetPropertyValue as its baseline argument.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.CdRomDrives
{
    /// <summary>
    /// CDROM Loader
    /// </summary>
    internal class Loader : ILoader
    {
        public const string CdRomId = "Identification";

        public const string CdRomModelNumber = "ModelNumber";
        public const string CdRomDriveSerialNumber = "DriveSerialNumber";
        public const string CdRomFirmwareRevision = "FirmwareRevision";
        public const string CdRomDriveLetter = "DriveLetter";

        public const string SnapshotCdRomTypeName = "OPTICAL_DRIVE";
        /// <summary>
        /// Format pattern for the stored property names; for example, DriveLetter becomes
        /// SystemInfoCdRomDriveLetter.
        /// </summary>
        public const string SnapshotSystemInfo = "SystemInfoCdRom{0}";

        private readonly ICdRomDrive _cdromDrives;

        /// <summary>
        /// The only drive keys copied into properties. Identification is left out because it is
        /// stored as the DeviceId instead.
        /// </summary>
        private readonly string[] _cdRomProperties = new string[]
        {
            "ModelNumber", "DriveSerialNumber", "FirmwareRevision", "DriveLetter"
        };

        public Loader()
        {
            _cdromDrives = new CdRomDrive();
        }

        public Loader(ICdRomDrive cdromDrives)
        {
            _cdromDrives = cdromDrives;
        }

        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> deviceList, bool isInitFile)
        {
            var result = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            var success = true;

            // A null list cannot be merged into, so it returns UNABLE_TO_READ before any WMI
            // access.
            if (deviceList == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                var cdromDrives = _cdromDrives.GetDiskDrive();

                SnapshotDeviceInfo snapshotDevice = null;

                // ClearCurrentValues is called on every listed device before matching, so devices
                // missing from this scan are reset too, not only the ones found again.
                deviceList.ForEach(d => d.ClearCurrentValues());

                foreach (var wmiCdRom in cdromDrives)
                {
                    try
                    {
                        // Two drives that report the same Identification resolve to the same
                        // entry, so the later drive's values are written over the earlier one's.
                        snapshotDevice = deviceList.FirstOrDefault(d => IsSameCdRomDrive(d, wmiCdRom));
                        if (snapshotDevice != null)
                        {
                            snapshotDevice.ClearCurrentValues();
                        }
                        else
                        {
                            snapshotDevice = new SnapshotDeviceInfo()
                            {
                                DeviceTypeName = SnapshotCdRomTypeName,
                                DeviceId = wmiCdRom[CdRomId],
                            };

                            deviceList.Add(snapshotDevice);
                        }

                        PopulateProperties(snapshotDevice, wmiCdRom, isInitFile);
                    }
                    catch (Exception ex)
                    {
                        // The per-drive catch lets the remaining drives still be merged. The
                        // failure still turns the overall result into UNABLE_TO_READ, even though
                        // the entries already written stay in the list.
                        ErrorHandler.GetInstance().Handle(ex);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                success = false;
            }

            // Result mapping: any caught exception gives UNABLE_TO_READ. A clean run that leaves
            // the list empty gives INVALID_DATA. Everything else gives SUCCESS.
            if (!success)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (deviceList == null || deviceList.Count == 0)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
            }

            return result;
        }

        private bool IsSameCdRomDrive(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDevice)
        {
            // Both the identity and the type name must match, so an entry of another device type
            // with the same DeviceId is never reused.
            bool sameDevice = StringHelper.Equals(snapshotDevice.DeviceId, wmiDevice[CdRomId]);
            bool cdromDevice = StringHelper.Equals(SnapshotCdRomTypeName, snapshotDevice.DeviceTypeName);

            return sameDevice && cdromDevice;
        }

        private void PopulateProperties(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDevice, bool forBaseline)
        {
            foreach (string property in _cdRomProperties)
            {
                snapshotDevice.SetPropertyValue(
                    string.Format(SnapshotSystemInfo, property),
                    wmiDevice[property],
                    forBaseline);
            }
        }
    }
}
