namespace Evritra.Vantage.Snapshot.Metrics
{
    /// <summary>
    /// Exposes features to send data inside the vantage metrics pipeline.
    /// </summary>
    public interface IMetricsRecorder
    {
        /// <summary>
        /// Sends the data to the telemetry pipeline.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        /// <param name="type">The type.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        GenericActionEvent SendMetricsData(string taskName, string type, string data);
    }
}
