namespace Evritra.Vantage.Snapshot.Metrics
{
    /// <summary>
    /// Wrapper to log events into the telemetry pipeline.
    /// </summary>
    public interface ITelemetryLoggerWrapper
    {
        /// <summary>
        /// Logs the event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="eData">The e data.</param>
        void LogEvent(string eventName, object eData);
    }
}
