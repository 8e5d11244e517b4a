/*
 * Serializable setup reports: a named step with its percentage, the type, stack and message of an
 * exception, and a final result that pairs a success flag with the last exception report.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Xml.Serialization;

namespace Evritra.VantageService.Utilities.Contract.Setup
{
    public class ProgressReport : Serialization<ProgressReport>
    {
        public string StepName { get; set; }
        public int Percentage { get; set; }
    }

    public class ExceptionReport : Serialization<ExceptionReport>
    {
        public string ExceptionType { get; set; }
        public string ExceptionStack { get; set; }
        public string ExceptionMessage { get; set; }
    }

    public class SetupResult : Serialization<SetupResult>
    {
        public bool Succeed { get; set; }
        public ExceptionReport LastException { get; set; }
    }
}
