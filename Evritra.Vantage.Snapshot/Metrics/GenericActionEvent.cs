namespace Evritra.Vantage.Snapshot.Metrics
{
    /// <summary>
    /// The event that <see cref="IMetricsRecorder.SendMetricsData"/> sends to the telemetry pipeline.
    /// </summary>
    public class GenericActionEvent
    {
    }
}
