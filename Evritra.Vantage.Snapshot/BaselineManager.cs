/*
 * Keeps one JSON file per user, named from the user's SID, under the Snapshot folder. All
 * instances share one static lock, so reads, writes and deletes within the process do not
 * interleave. UpdateBaseline copies each module's current values into its base values, prunes
 * devices left empty and replaces the module of the same name in the file. Modules are matched by
 * name, so a module written twice keeps only its latest copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.Vantage.Snapshot.Core.Helper;
using Evritra.Vantage.Snapshot.Core.Security;
using Newtonsoft.Json;

namespace Evritra.Vantage.Snapshot
{
    /// <summary>
    /// The user's baseline: a file under the Evritra Vantage program data folder holding the snapshot whose values are the base ones.
    /// </summary>
    public class BaselineManager : IBaselineManager
    {
        private static readonly object FileLock = new object();

        public string BaselineFileName
        {
            get
            {
                var sid = UserHelper.GetCurrentUserSIDAsService();
                // A null or empty SID gives "Baseline_User.json"; otherwise the SID is placed in
                // the name.
                return "Baseline_" + (string.IsNullOrEmpty(sid) ? "User" : sid) + ".json";
            }
        }

        public string BaselineDir => Path.Combine(PathHelper.GetProgramDataEvritraVantagePath(), "Snapshot");

        private string BaselineFile => Path.Combine(BaselineDir, BaselineFileName);

        public void AssertBaselineUserExists()
        {
            lock (FileLock)
            {
                if (!File.Exists(BaselineFile))
                {
                    // Writes an empty snapshot, so the file exists before anything reads or
                    // updates it.
                    Write(new SnapshotInfo());
                }
            }
        }

        public void DeleteBaseline()
        {
            lock (FileLock)
            {
                if (File.Exists(BaselineFile))
                {
                    File.Delete(BaselineFile);
                }
            }
        }

        public SnapshotModule GetFromBaseline(UserModulesList moduleType)
        {
            // Each call reads the file again. It returns null when no module has the enum value's
            // name.
            return Read().Modules.FirstOrDefault(m => m.ModuleName == moduleType.ToString());
        }

        /// <summary>
        /// Removes, at every level, the devices with neither a base nor a current value nor a sub-device left.
        /// </summary>
        public void RemoveEmptyDevices(List<SnapshotDeviceInfo> snapshotDevices)
        {
            // Sub-devices are pruned first, so a parent whose sub-devices have all been removed
            // can then be removed itself. For example, if B is A's only sub-device and all its
            // values are empty, B goes, and A goes too if its own values are empty.
            snapshotDevices.ForEach(d => RemoveEmptyDevices(d.SubDevices));
            snapshotDevices.RemoveAll(d => d.SubDevices.Count == 0 && d.Properties.All(p => string.IsNullOrEmpty(p.BaseValue) && string.IsNullOrEmpty(p.CurrentValue)));
        }

        /// <summary>
        /// Makes the current values of each module the base ones and stores the modules in the baseline.
        /// </summary>
        public void UpdateBaseline(SnapshotInfo snapshotRequestInfo)
        {
            foreach (var module in snapshotRequestInfo.Modules)
            {
                // Base values are set before pruning, so a property with a current value also has
                // a base value and its device survives.
                module.Devices.ForEach(SetBaseToCurrent);
                RemoveEmptyDevices(module.Devices);
                UpdateBaselineFile(module, module.ModuleName);
            }
        }

        public void UpdateBaselineFile(SnapshotModule snapshotModule, string moduleName)
        {
            lock (FileLock)
            {
                var baseline = Read();
                // The name is set before the removal and the add, so the stored entry and the
                // entry being removed always match.
                snapshotModule.ModuleName = moduleName;
                baseline.Modules.RemoveAll(m => m.ModuleName == moduleName);
                baseline.Modules.Add(snapshotModule);
                Write(baseline);
            }
        }

        private static void SetBaseToCurrent(SnapshotDeviceInfo device)
        {
            device.Properties.ForEach(p => p.BaseValue = p.CurrentValue);
            device.SubDevices.ForEach(SetBaseToCurrent);
        }

        private SnapshotInfo Read()
        {
            lock (FileLock)
            {
                // A missing file gives an empty snapshot and does not create the file. The lock is
                // re-entrant, so calling Read from inside another locked method works.
                return File.Exists(BaselineFile) ? JsonConvert.DeserializeObject<SnapshotInfo>(File.ReadAllText(BaselineFile)) : new SnapshotInfo();
            }
        }

        private void Write(SnapshotInfo baseline)
        {
            // Holds no lock itself: every caller calls it while holding FileLock. CreateDirectory
            // does nothing when the folder already exists.
            Directory.CreateDirectory(BaselineDir);
            File.WriteAllText(BaselineFile, JsonConvert.SerializeObject(baseline, Formatting.Indented));
        }
    }
}
