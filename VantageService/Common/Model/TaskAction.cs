/*
 * Plain data records for telemetry events, with a subclass that adds a stack trace field for
 * exception reports.
 */
namespace Common.Model
{
    public class TaskAction
    {
        public string TaskName { get; set; }
        public string TaskParm { get; set; }
        public string TaskResult { get; set; }
        public string TaskMessage { get; set; }
    }

    public class TaskLogAction : TaskAction
    {
        public string StackTrace { get; set; }
    }
}
