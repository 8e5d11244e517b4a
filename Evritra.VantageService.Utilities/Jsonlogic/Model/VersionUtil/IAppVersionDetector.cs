namespace Evritra.VantageService.Utilities.Jsonlogic.Model.VersionUtil
{
    /// <summary>Handed in by the caller in the rule's context, as its "AppVersionDetector".</summary>
    public interface IAppVersionDetector
    {
        /// <summary>The installed version of the app, or null or empty when it is not installed.</summary>
        string DetectVersion(string appId);
    }
}
