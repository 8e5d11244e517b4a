/*
 * Defines the driver download-and-install bodies. AdupInstallData tracks every package and the one
 * in progress. A request lists Items to act on, the response gives an overall status with one
 * ResultItem per package, and three message types report download, install and search progress.
 * Sizes and counts are all carried as strings.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using BrariRo.Model.Driver;
using Newtonsoft.Json;

namespace BrariRo.PayloadTypes.DriverService
{
    public class AdupInstallData
    {
        /// <summary>
        /// Packages is a public field set to an empty list, so it is not null unless someone
        /// assigns null.
        /// </summary>
        public List<PackageInstallingInfo> Packages = new List<PackageInstallingInfo>();
        public ExceptionEnum Exception { get; set; }
        public InstallAction Action { get; set; }
        public string Confirmation { get; set; }
        public string OngoingId { get; set; }
        public string OngoingTitle { get; set; }
        public string OngoingSize { get; set; }
        public int OngoingSequence { get; set; }
        public int TotalCount { get; set; }
        public string Progress { get; set; }
        public string Log { get; set; }
    }

    public sealed class DownloadAndInstallRequest : Serialization<DownloadAndInstallRequest>
    {
        /// <summary>
        /// The C# name UpdateItem maps to the JSON key "updateList".
        /// </summary>
        [JsonProperty("updateList")]
        public List<Item> UpdateItem { get; set; }
    }

    public sealed class DownloadAndInstallResponse : Serialization<DownloadAndInstallResponse>
    {
        public DownloadAndInstallResponse()
        {
            // Status defaults to an empty string, so an unset status serializes as "" rather than
            // null. The progress and item constructors below follow the same pattern.
            Status = string.Empty;
        }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// No constructor sets this array, so it stays null unless the results are assigned or
        /// deserialized.
        /// </summary>
        [JsonProperty("updateResultList")]
        public ResultItem[] UpdateResultItem { get; set; }
    }

    public sealed class DownloadProgressResponse : Serialization<DownloadProgressResponse>
    {
        public DownloadProgressResponse()
        {
            DownloadSize = string.Empty;
            // Both sizes stay text, so any progress ratio has to be parsed by the caller.
            TotalSize = string.Empty;
        }

        [JsonProperty("downloadSize")]
        public string DownloadSize { get; set; }

        [JsonProperty("totalSize")]
        public string TotalSize { get; set; }
    }

    public sealed class InstallProgressResponse : Serialization<InstallProgressResponse>
    {
        public InstallProgressResponse()
        {
            PackageID = string.Empty;
            DownloadNumber = string.Empty;
            // DownloadNumber and TotalNumber are strings, not ints. A value such as "3" of "7"
            // must be parsed before any arithmetic.
            TotalNumber = string.Empty;
        }

        [JsonProperty("packageID")]
        public string PackageID { get; set; }

        [JsonProperty("downloadNumber")]
        public string DownloadNumber { get; set; }

        [JsonProperty("totalNumber")]
        public string TotalNumber { get; set; }
    }

    /// <summary>
    /// One entry of the request list, pairing a package ID with the action to take and its
    /// severity. Each field defaults to an empty string.
    /// </summary>
    public sealed class Item
    {
        public Item()
        {
            PackageID = string.Empty;
            Action = string.Empty;
            Severity = string.Empty;
        }

        [JsonProperty("packageID")]
        public string PackageID { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("severity")]
        public string Severity { get; set; }
    }

    /// <summary>
    /// Pairs a package ID with its action result text, one entry for each requested package.
    /// </summary>
    public sealed class ResultItem
    {
        public ResultItem()
        {
            PackageID = string.Empty;
            ActionResult = string.Empty;
        }

        [JsonProperty("packageID")]
        public string PackageID { get; set; }

        [JsonProperty("actionResult")]
        public string ActionResult { get; set; }
    }

    public sealed class SearchProgressResponse : Serialization<SearchProgressResponse>
    {
        public SearchProgressResponse()
        {
            CurrentStep = string.Empty;
        }

        /// <summary>
        /// The current search step is passed on as free text.
        /// </summary>
        [JsonProperty("currentStep")]
        public string CurrentStep { get; set; }
    }
}
