/*
 * Carries the catalog of available updates. A request asks for the catalog in a given language,
 * and the response returns a status with a list of UpdateInformation entries, one per package.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrariRo.PayloadTypes.DriverService
{
    /// <summary>
    /// Unlike the property-based types, this class uses public fields, which Json.NET serializes
    /// the same way. There is no constructor, so a key missing from the input leaves its field null
    /// rather than empty.
    /// </summary>
    public class UpdateInformation
    {
        /// <summary>
        /// PackageID
        /// </summary>
        [JsonProperty("packageID")]
        public string PackageID;
        /// <summary>
        /// CoreqPackageID
        /// </summary>
        [JsonProperty("coreqPackageID")]
        public string CoreqPackageID;
        /// <summary>
        /// PackageName
        /// </summary>
        [JsonProperty("packageName")]
        public string PackageName;
        /// <summary>
        /// PackageDesc
        /// </summary>
        [JsonProperty("packageDesc")]
        public string PackageDesc;
        /// <summary>
        /// PackageVersion
        /// </summary>
        [JsonProperty("packageVersion")]
        public string PackageVersion;
        /// <summary>
        /// CurrentInstalledVersion
        /// </summary>
        [JsonProperty("currentInstalledVersion")]
        public string CurrentInstalledVersion;
        /// <summary>
        /// PackageReleaseDate
        /// </summary>
        [JsonProperty("packageReleaseDate")]
        public string PackageReleaseDate;
        /// <summary>
        /// PackageVendor
        /// </summary>
        [JsonProperty("packageVendor")]
        public string PackageVendor;
        /// <summary>
        /// PackageType
        /// </summary>
        [JsonProperty("packageType")]
        public string PackageType;
        /// <summary>
        /// PackageSeverity
        /// </summary>
        [JsonProperty("packageSeverity")]
        public string PackageSeverity;
        /// <summary>
        /// PackageRebootType
        /// </summary>
        [JsonProperty("packageRebootType")]
        public string PackageRebootType;
        /// <summary>
        /// PackageSize
        /// </summary>
        [JsonProperty("packageSize")]
        public string PackageSize;
        /// <summary>
        /// diskSpaceRequired
        /// </summary>
        [JsonProperty("diskSpaceRequired")]
        public string DiskSpaceRequired;
        /// <summary>
        /// PackageTips
        /// </summary>
        [JsonProperty("packageTips")]
        public string PackageTips;
        /// <summary>
        /// readmeUrl
        /// </summary>
        [JsonProperty("readmeUrl")]
        public string ReadmeUrl;
        /// <summary>
        /// licenseUrl
        /// </summary>
        [JsonProperty("licenseUrl")]
        public string LicenseUrl;
    }

    public class UpdateInformationRequest : Serialization<UpdateInformationRequest>
    {
        /// <summary>
        /// The language code is sent as given; nothing here checks it.
        /// </summary>
        [JsonProperty("language")]
        public string Language { get; set; }
    }

    public class UpdateInformationResponse : Serialization<UpdateInformationResponse>
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// UpdateList is null when the reply has no "updateList" key.
        /// </summary>
        [JsonProperty("updateList")]
        public List<UpdateInformation> UpdateList { get; set; }
    }
}
