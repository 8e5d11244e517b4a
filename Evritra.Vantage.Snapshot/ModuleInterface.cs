/*
 * Every public command runs its job through Run. Run answers true with the job's text, or false
 * with the exception's message after ErrorHandler has handled it. UpdateBaselineUser goes through
 * each UserModulesList value. It starts from the module stored in the baseline, reads current
 * values into it and hands the readable modules to the baseline manager. LoadModuleInfo records a
 * first baseline for a module that has none, then reads the module again for its current values.
 */
using System;
using Evritra.Vantage.Snapshot.Core;
using Evritra.Vantage.Snapshot.Core.Helper;
using Newtonsoft.Json;

namespace Evritra.Vantage.Snapshot
{
    /// <summary>
    /// The snapshot jobs of the user add-in: each module's devices read against the user's baseline, and the baseline's update.
    /// </summary>
    public class ModuleInterface : IModuleInterface
    {
        private readonly IBaselineManager _baselineManager = new BaselineManager();

        public bool AssertBaselineFileAdminExists(string inputJson, out string outputJson)
        {
            // Always false, with this text as the output.
            outputJson = "The user add-in keeps no admin baseline";
            return false;
        }

        public bool AssertBaselineFileUserExists(string inputJson, out string outputJson)
        {
            return Run(() =>
            {
                _baselineManager.AssertBaselineUserExists();
                // true.ToString() gives the output "True".
                return true.ToString();
            }, out outputJson);
        }

        /// <summary>
        /// Reads every module and makes what it reads the baseline; answers the new baseline.
        /// A module that cannot be read keeps its baseline.
        /// </summary>
        public bool UpdateBaselineUser(string inputJson, out string outputJson)
        {
            return Run(() =>
            {
                var snapshot = new SnapshotInfo();
                foreach (UserModulesList moduleType in Enum.GetValues(typeof(UserModulesList)))
                {
                    // Starting from the stored module keeps devices that are no longer present, so
                    // their base values carry on.
                    var module = _baselineManager.GetFromBaseline(moduleType) ?? new SnapshotModule { ModuleName = moduleType.ToString() };
                    module.ReturnCode = moduleType.GetLoader().LoadInformation(module.Devices, false);
                    // A module that cannot be read is left out of the update, so its stored entry
                    // in the file stays unchanged.
                    if (module.ReturnCode != SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ)
                    {
                        snapshot.Modules.Add(module);
                    }
                }

                _baselineManager.UpdateBaseline(snapshot);
                // UpdateBaseline changed these same objects, so every property in the answer has
                // its base value equal to its current value.
                return JsonConvert.SerializeObject(snapshot);
            }, out outputJson);
        }

        /// <summary>
        /// Reads the module's devices, each property with its base value and its current one. The first read of a module records its baseline.
        /// </summary>
        public bool LoadModuleInfo(UserModulesList moduleType, ILoader loader, string inputJson, out string outputJson)
        {
            return Run(() =>
            {
                // Creates the baseline file, if it is missing, before the module is looked up.
                _baselineManager.AssertBaselineUserExists();
                var module = _baselineManager.GetFromBaseline(moduleType);
                if (module == null)
                {
                    module = new SnapshotModule();
                    // isInitFile true records what is read as base values. A read that fails
                    // stores nothing, and the module still goes on to the current read below.
                    module.ReturnCode = loader.LoadInformation(module.Devices, true);
                    if (module.ReturnCode != SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ)
                    {
                        _baselineManager.RemoveEmptyDevices(module.Devices);
                        _baselineManager.UpdateBaselineFile(module, moduleType.ToString());
                    }
                }

                // The loader clears the current values and then sets them again from this read. A
                // freshly recorded module therefore ends with matching base and current values,
                // while a device that is gone keeps only its base values.
                module.ReturnCode = loader.LoadInformation(module.Devices, false);
                _baselineManager.RemoveEmptyDevices(module.Devices);
                if (module.ReturnCode == SnapshotInfo.SnapshotInfoReturnCode.UNABLE_TO_READ)
                {
                    // Run catches this, so the caller gets false and the text "Unable to read"
                    // followed by the module name.
                    throw new InvalidOperationException("Unable to read " + moduleType);
                }

                return JsonConvert.SerializeObject(module);
            }, out outputJson);
        }

        private static bool Run(Func<string> job, out string outputJson)
        {
            try
            {
                outputJson = job();
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Handle(ex);
                // On failure the output is the exception's message, not JSON.
                outputJson = ex.Message;
                return false;
            }
        }
    }
}
