/*
 * Plain data carriers for the driver update flow. AdupData holds the environment checks,
 * AdupScanData holds scan progress with the packages found, PackageInstallingInfo holds the status
 * of one package, and PackageObj describes a package. None of these classes contains logic, and
 * every size, version and link is kept as a string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrariRo.Model.Driver
{
    public class AdupData
    {
        public ExceptionEnum Exception { get; set; }
        public bool IsWin10 { get; set; }
        public bool IsThink { get; set; }
        public bool IsEvritraDesktop { get; set; }
        public string MTM { get; set; }
        public string SN { get; set; }
    }

    public class AdupScanData
    {
        public ExceptionEnum Exception { get; set; }
        public int Progress { get; set; }
        public List<PackageObj> List { get; set; }
        public bool IsSearchList { get; set; }
        public bool IsCanceled { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class PackageInstallingInfo
    {
        public string PackageId { get; set; }
        public Status Status { get; set; }
        /// <summary>
        /// The date is a plain string, and nothing here checks its format.
        /// </summary>
        public string Date { get; set; }
    }

    public class PackageObj
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string InstalledVersion { get; set; }
        public string Severity { get; set; }
        public string RebootType { get; set; }
        /// <summary>
        /// The download size is text as received; no numeric conversion happens here.
        /// </summary>
        public string DownloadSize { get; set; }
        public string Readmelink { get; set; }
        public string License { get; set; }
        public string Url { get; set; }
        public string Dependency { get; set; }
    }
}
