/*
 * Payload for an app package deployment event, built on SerializeUtil.Serialization; the trigger
 * enum sets explicit numbers, with Unknown as 0, the value of an unset field.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    ///     AppxDeploymentTrigger
    /// </summary>
    public enum AppxDeploymentTrigger
    {
        Unknown = 0,
        Install = 1,
        Uninstall = 2,
        Update = 3
    };

    public class AppxDeploymentEventArgs : SerializeUtil.Serialization<AppxDeploymentEventArgs>
    {
        public bool HasAllUserUninstalled { get; set; }
        public string AppxPfn { get; set; }
        public AppxDeploymentTrigger Trigger { get; set; }
        public string User { get; set; }
    }
}
