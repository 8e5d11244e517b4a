/*
 * Merges the displays reported by an IDisplay into a caller-owned list of SnapshotDeviceInfo
 * entries. Each display is matched to an existing DISPLAY entry by its ID, or by its serial number
 * against the stored serial's BaseValue; otherwise a new entry is appended. Six display fields are
 * then written into the matched or new entry. The merge flow and the mapping to return codes
 * follow the same pattern as the CD-ROM loader.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.DisplayDevices
{
    /// <summary>
    /// Display Loader
    /// </summary>
    internal class Loader : ILoader
    {
        /// <summary>
        /// The constants in this first group are keys read from the dictionaries that Display
        /// builds by reflection. Each one must match a DisplayInformation property name, or the
        /// indexer throws KeyNotFoundException for that display.
        /// </summary>
        public const string DisplayID = "ID";
        public const string SerialNumber = "Serial";
        public const string DisplayName = "Name";
        public const string DisplayMode = "Mode";
        public const string DisplayPreferredMode = "PreferredMode";
        public const string DisplayManufactureYear = "ManufactureYear";
        public const string DisplayManufactureWeek = "ManufactureWeek";
        public const string DisplaySignalType = "SignalType";
        public const string DisplayDriverVersion = "Driver";

        public const string SnapshotDisplayTypeName = "DISPLAY";
        public const string SnapshotDisplayName = "SnapshotName";
        public const string SnapshotDisplayMode = "SystemInfoMonitorMode";
        public const string SnapshotDisplayPreferredMode = "SystemInfoMonitorPreferredMode";
        public const string SnapshotDisplaySignalType = "SystemInfoMonitorSignalType";
        public const string SnapshotDisplayDriverVersion = "DRIVER_VERSION";
        public const string SnapshotDisplaySerialNumber = "SystemInfoDisplaySerialNumber";

        private readonly IDisplay _display;

        public Loader()
        {
            _display = new Display();
        }

        public Loader(IDisplay displays)
        {
            _display = displays;
        }

        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> displayDevices, bool forBaseline)
        {
            var result = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            var success = true;

            if (displayDevices == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                var wmiDisplays = _display.GetDisplays();

                SnapshotDeviceInfo snapshotDevice = null;

                // Every entry is cleared before matching, so displays that are no longer connected
                // are reset as well.
                displayDevices.ForEach(d => d.ClearCurrentValues());

                foreach (var wmiDisplay in wmiDisplays)
                {
                    try
                    {
                        snapshotDevice = displayDevices.FirstOrDefault(d => IsSameDisplay(d, wmiDisplay));
                        if (snapshotDevice != null)
                        {
                            snapshotDevice.ClearCurrentValues();
                        }
                        else
                        {
                            // A new entry takes its DeviceId from the ID key. An entry matched by
                            // serial keeps its old DeviceId, even when the display now reports a
                            // different ID.
                            snapshotDevice = new SnapshotDeviceInfo()
                            {
                                DeviceTypeName = SnapshotDisplayTypeName,
                                DeviceId = wmiDisplay[DisplayID],
                            };

                            displayDevices.Add(snapshotDevice);
                        }

                        PopulateProperties(snapshotDevice, wmiDisplay, forBaseline);
                    }
                    catch (Exception ex)
                    {
                        // One failing display is logged and skipped while the others are still
                        // merged. The overall result becomes UNABLE_TO_READ.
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

            // Any caught exception gives UNABLE_TO_READ, an empty list after a clean run gives
            // INVALID_DATA, and otherwise the result is SUCCESS.
            if (!success)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }
            else if (displayDevices == null || displayDevices.Count == 0)
            {
                result = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
            }

            return result;
        }

        private bool IsSameDisplay(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDisplay)
        {
            bool sameSerialNumber = false;
            var serialNumberProperty = snapshotDevice.Properties.FirstOrDefault(property => property.PropertyName == SnapshotDisplaySerialNumber);
            // Serial matching needs both a stored serial property and a non-empty current serial,
            // so displays that report no serial can match only by ID.
            if (serialNumberProperty != null && !string.IsNullOrEmpty(wmiDisplay[SerialNumber]))
            {
                sameSerialNumber = StringHelper.Equals(serialNumberProperty.BaseValue, wmiDisplay[SerialNumber]);
            }

            bool sameDevice = StringHelper.Equals(snapshotDevice.DeviceId, wmiDisplay[DisplayID]);
            bool displayDevice = StringHelper.Equals(SnapshotDisplayTypeName, snapshotDevice.DeviceTypeName);

            // Either identity test is enough, but the entry must also carry the DISPLAY type name.
            // For example, a display whose ID changed but whose serial equals the stored base
            // serial still reuses its old entry.
            return (sameDevice || sameSerialNumber) && displayDevice;
        }

        private void PopulateProperties(SnapshotDeviceInfo snapshotDevice, Dictionary<string, string> wmiDisplay, bool forBaseline)
        {
            // Each value is passed with the forBaseline flag taken from LoadInformation.
            snapshotDevice.SetPropertyValue(SnapshotDisplayName, wmiDisplay[DisplayName], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotDisplaySerialNumber, wmiDisplay[SerialNumber], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotDisplayMode, wmiDisplay[DisplayMode], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotDisplayPreferredMode, wmiDisplay[DisplayPreferredMode], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotDisplaySignalType, wmiDisplay[DisplaySignalType], forBaseline);
            snapshotDevice.SetPropertyValue(SnapshotDisplayDriverVersion, wmiDisplay[DisplayDriverVersion], forBaseline);
        }
    }
}
