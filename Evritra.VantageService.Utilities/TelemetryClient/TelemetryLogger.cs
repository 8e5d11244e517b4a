/*
 * Turns each telemetry event into one info log line headed by the app's name, version and id.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.TelemetryClient
{
    /// <summary>Writes each telemetry event of an app to the log.</summary>
    public class TelemetryLogger
    {
        private readonly string _appName;
        private readonly string _appVersion;
        private readonly string _appId;

        public TelemetryLogger(string appName, string appVersion, string appId)
        {
            _appName = appName;
            _appVersion = appVersion;
            _appId = appId;
        }

        public void LogEvent(string eventName, object data)
        {
            // String data is logged as is and anything else as JSON, so null data prints as null,
            // e.g. "Telemetry App 1.0 (42) Start: {"A":1}".
            Logger.Info($"Telemetry {_appName} {_appVersion} ({_appId}) {eventName}: " + (data as string ?? JsonConvert.SerializeObject(data)));
        }
    }
}
