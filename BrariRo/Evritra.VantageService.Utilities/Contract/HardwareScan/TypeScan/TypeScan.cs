/*
 * Request and response shapes for hardware scans. The catalogue answer nests categories, then
 * groups, then each group's meta information and tests. A scan request lists one entry per module,
 * each with its own tests. The scan answer gives overall progress and a start date, then results
 * per group and per test. The cancel and status answers carry one field each. Of these classes,
 * only the two top-level requests derive from Serialization<T>.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

// The payloads of the host's hardware scan add-in (contract "SystemManagement.HardwareScan.General"):
// Get-ItemsToScan, Do-Scan, Cancel-Scan and Get-Status.
namespace Evritra.VantageService.Utilities.Contract.HardwareScan.TypeScan
{
    /// <summary>
    /// By declaration order Quick is 0 and All is 1. TestRequest.TestType is a string and does not
    /// use this enum.
    /// </summary>
    public enum TestType
    {
        Quick,
        All
    }

    public class ScanAvailabilityRequest : Serialization<ScanAvailabilityRequest>
    {
        public string Lang { get; set; }
        public string TestGroup { get; set; }
    }

    /// <summary>
    /// Each list in these classes stays null until it is set, except ScanRequest.Tests.
    /// </summary>
    public class ItemsToScanResponse
    {
        public List<CategoryInformation> CategoryInformation { get; set; }
    }

    public class CategoryInformation
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<Group> Groups { get; set; }
    }

    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<InfoSummary> MetaInformation { get; set; }
        public List<TestInformationSummary> Tests { get; set; }
    }

    public class InfoSummary
    {
        public string Name { get; set; }
        public string Index { get; set; }
        public string Value { get; set; }
    }

    public class TestInformationSummary
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string GroupID { get; set; }
    }

    public class DoScanRequest : Serialization<DoScanRequest>
    {
        public List<ScanRequest> Requests { get; set; }
    }

    public class ScanRequest
    {
        public string Lang { get; set; }
        public string ModuleId { get; set; }
        /// <summary>
        /// The empty list lets a caller add tests to a new request without first creating the list.
        /// </summary>
        public List<TestRequest> Tests { get; set; } = new List<TestRequest>();
    }

    public class TestRequest
    {
        public string Id { get; set; }
        public string GroupId { get; set; }
        public string TestType { get; set; }
        public string ModuleName { get; set; }
    }

    public class DoScanResponse
    {
        public int PercentageComplete { get; set; }
        public string FinalResultCode { get; set; }
        public string StartDate { get; set; }
        public List<ScanResponse> Responses { get; set; }
    }

    public class ScanResponse
    {
        public List<GroupResult> GroupResults { get; set; }
    }

    public class GroupResult
    {
        public string Id { get; set; }
        public string ModuleName { get; set; }
        public int ResultCode { get; set; }
        public List<TestResult> TestResults { get; set; }
    }

    public class TestResult
    {
        public string ID { get; set; }
        public string PercentageComplete { get; set; }
        public TestResultType Result { get; set; }
        public string ElappsedMilliseconds { get; set; }
    }

    public class CancelScanResponse
    {
        public string CancelStatus { get; set; }
    }

    public class HardwareScanStatusResponse
    {
        public bool IsScanInProgress { get; set; }
    }
}
