/*
 * Refreshes a caller-owned list of SnapshotDeviceInfo entries with the programs set to run at
 * startup. LoadInformation takes records from an IStartupPrograms source, which is StartupPrograms
 * unless another is injected, sorts them by caption and merges each into the list by its command
 * text. Entries whose command no longer appears stay in the list, but with their values cleared by
 * ClearCurrentValues.
 */
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Vantage.Snapshot.StartupPrograms
{
    class Loader : ILoader
    {
        /// <summary>
        /// These must equal the dictionary keys StartupPrograms writes, or the record lookups below
        /// throw.
        /// </summary>
        public const string Command = "Command";
        public const string Caption = "Caption";
        public const string SnapshotStartupProgramName = "Snapshot_StartupPrograms_Name";
        public const string SnapshotStartupProgramPath = "Snapshot_StartupPrograms_Path";
        public const string SnapshotStartupTypeName = "SystemInfoStartupPrograms";

        private readonly IStartupPrograms _startupPrograms;

        public Loader()
        {
            _startupPrograms = new StartupPrograms();
        }

        public Loader(IStartupPrograms startupPrograms)
        {
            _startupPrograms = startupPrograms;
        }

        /// <summary>
        /// A null list gives UNABLE_TO_READ. Any failure, of the whole read or of one record, is
        /// logged and turns SUCCESS into INVALID_DATA. isInitFile only passes through to
        /// SetPropertyValue.
        /// </summary>
        public SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> snapshotDevicesInfo, bool isInitFile)
        {
            SnapshotInfo.SnapshotInfoReturnCode returnCode = SnapshotInfo.SnapshotInfoReturnCode.SUCCESS;
            bool success = true;

            if (snapshotDevicesInfo == null)
            {
                return SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            try
            {
                // If the source or the sort throws, nothing has been cleared yet, so the caller's
                // list comes back unchanged.
                List<Dictionary<string, string>> listStartupPrograms = _startupPrograms.GetStartupProgramsFromRegistry().OrderBy(s => s[Caption]).ToList(); ;
                snapshotDevicesInfo.ForEach(p => p.ClearCurrentValues());

                foreach (var item in listStartupPrograms)
                {
                    try
                    {
                        // The command text is the entry's identity, so two records with the same
                        // command share one entry, and the later record's values replace the
                        // earlier's.
                        var device = snapshotDevicesInfo.Where(d =>
                            StringHelper.Equals(d.DeviceId, item[Command])).FirstOrDefault();

                        if (device == null)
                        {
                            // A command with no entry yet becomes a new entry, appended to the end
                            // of the caller's list.
                            device = new SnapshotDeviceInfo
                            {
                                DeviceId = item[Command],
                                DeviceTypeName = SnapshotStartupTypeName
                            };
                            snapshotDevicesInfo.Add(device);
                        }
                        else
                        {
                            device.ClearCurrentValues();
                        }
                        device.SetPropertyValue(SnapshotStartupProgramName, item[Caption], isInitFile);
                        device.SetPropertyValue(SnapshotStartupProgramPath, item[Command], isInitFile);
                    }
                    catch (System.Exception ex)
                    {
                        // One bad record does not stop the merge of the rest.
                        ErrorHandler.GetInstance().Handle(ex);
                        success = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                success = false;
            }

            

            if (snapshotDevicesInfo != null)
            {
                if (!success)
                {
                    returnCode = SnapshotInfo.SnapshotInfoReturnCode.INVALID_DATA;
                }
            }
            else
            {
                returnCode = SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ;
            }

            return returnCode;
        }
    }
}
