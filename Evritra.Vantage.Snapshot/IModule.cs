using Evritra.Vantage.Snapshot.Core.Helper;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Vantage.Snapshot
{
    /// <summary>
    /// Implementations fill or update the given device list in place and report the outcome as a
    /// return code; isInitFile is passed on to each property that is set.
    /// </summary>
    public interface ILoader
    {
        /// <summary>
        /// Load Information
        /// </summary>
        /// <param name="deviceList"> deviceList</param>
        /// <param name="isInitFile">boolean value when it's called from initial snapshot</param>
        SnapshotInfo.SnapshotInfoReturnCode LoadInformation(List<SnapshotDeviceInfo> deviceList, bool isInitFile);
    }

    /// <summary>
    /// Each operation takes a JSON request and returns a success flag, with the JSON reply handed
    /// back through the out parameter.
    /// </summary>
    public interface IModuleInterface
    {
        /// <summary>
        /// Assert baseline file for admin exists
        /// </summary>
        bool AssertBaselineFileAdminExists(string inputJson, out string outputJson);

        /// <summary>
        /// Assert baseline file for user exists
        /// </summary>
        bool AssertBaselineFileUserExists(string inputJson, out string outputJson);

        /// <summary>
        /// Update baseline for user
        /// </summary>
        bool UpdateBaselineUser(string inputJson, out string outputJson);

        /// <summary>
        /// Load module information
        /// </summary>
        /// <param name="moduleType">Module type</param>
        /// <param name="loader">loader</param>
        bool LoadModuleInfo(Core.Helper.UserModulesList moduleType, ILoader loader, string inputJson, out string outputJson);
    }

    /// <summary>
    /// Manages the baseline file named by BaselineFileName within BaselineDir; modules can be read
    /// and replaced one at a time, or the whole baseline updated from a snapshot.
    /// </summary>
    public interface IBaselineManager
    {
        /// <summary>
        /// Baseline name
        /// </summary>
        string BaselineFileName { get; }

        /// <summary>
        /// Baseline dir
        /// </summary>
        string BaselineDir { get; }

        /// <summary>
        /// Assert baseline for user exists
        /// </summary>
        void AssertBaselineUserExists();

        /// <summary>
        /// Delete baseline
        /// </summary>
        void DeleteBaseline();

        /// <summary>
        /// Get module information from baseline file.
        /// </summary>
        /// <param name="moduleType">Module type</param>
        /// <returns>Module</returns>
        SnapshotModule GetFromBaseline(UserModulesList moduleType);

        /// <summary>
        /// Remove empty devices
        /// </summary>
        /// <param name="snapshotDevices">snapshot device</param>
        void RemoveEmptyDevices(List<SnapshotDeviceInfo> snapshotDevices);

        /// <summary>
        /// Update baseline with current snapshot device
        /// </summary>
        /// <param name="snapshotRequestInfo">snapshot info</param>
        void UpdateBaseline(SnapshotInfo snapshotRequestInfo);

        /// <summary>
        /// Update single module inside the baseline
        /// </summary>
        /// <param name="snapshotModule">Module</param>
        /// <param name="moduleName">Module Name</param>
        void UpdateBaselineFile(SnapshotModule snapshotModule, string moduleName);
    }
}
