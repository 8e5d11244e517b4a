/*
 * Gathers facts about the running Windows installation. The constructor reads the NT
 * CurrentVersion registry key once into a dictionary. From it and other registry values and WMI,
 * it derives the version, SKU, bitness, first run date, product name, an enterprise or domain flag
 * and the preload image type. Any exception is logged, so values set before the failure stay and
 * the rest keep their defaults. Locale and geography are computed on every read while an
 * impersonation helper is alive, and the last result is reused when impersonation fails.
 */
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.StringUtil;
using Evritra.VantageService.Utilities.WinRTHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using Windows.System.UserProfile;
using Environment = System.Environment;

namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    public class WindowsInfo : IWindowsInfo
    {
        /// <summary>
        /// Registry values by name; the ?[] reads only guard a null dictionary, and a missing name
        /// throws from the indexer, which the constructor's catch handles.
        /// </summary>
        private readonly Dictionary<string, string> _ntDict;
        private readonly IRegistryQuery _regQuery;
        /// <summary>
        /// Last computed locale and region, returned only when impersonation fails and a value is
        /// already cached.
        /// </summary>
        private string _locale;
        private string _region;

        public WindowsInfo(IRegistryQuery regQuery)
        {
            try
            {
                _regQuery = regQuery;
                // Loaded before the getters below, because GetOsFullVersion, GetOsSku and OsName
                // read this dictionary.
                _ntDict = _regQuery.QueryAll(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", true);
                OsFullVersion = GetOsFullVersion();
                OsSku = GetOsSku();
                OsBitness = GetOsBitness();
                FirstRunDate = GetFirstRunDate();
                OsName = _ntDict?["ProductName"];
                // The checks short-circuit, so WMI is queried only when neither the product name
                // nor the cloud join keys identify the machine.
                IsEnterpriseDomain = IsEnterpriseSku(OsName) || CloudDomainExists() || IsLeDomainRole();
                PreloadSignature = _regQuery.QueryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\Signature", "ImageType", true);
            }
            catch (Exception e) { Logger.Error("failed to construct WindowsInfo, ErrorMessage:" + e.Message); }
        }

        /// <summary>
        /// Computed on every read rather than stored, so each call reflects the settings seen at
        /// that time.
        /// </summary>
        public string CurrentLocale => GetLocale();

        public string CurrentGeo => GetGeoInfo();

        public bool IsSMode => WinRtUtil.IsSmode();

        public string OsFullVersion { get; }

        public string OsSku { get; }

        public string OsName { get; }

        public string OsBitness { get; }

        public DateTime FirstRunDate { get; }

        public bool IsEnterpriseDomain { get; }

        public string PreloadSignature { get; }

        private string GetOsFullVersion()
        {
            // Joins four values with dots, so 10, 0, 19045 and 3803 give 10.0.19045.3803; with a
            // null dictionary every part is empty and the result is three dots.
            return _ntDict?["CurrentMajorVersionNumber"] + "." + _ntDict?["CurrentMinorVersionNumber"] + "." + _ntDict?["CurrentBuildNumber"] + "." + _ntDict?["UBR"];
        }

        /// <summary>
        /// Return the desc of OS platform
        /// </summary>
        /// <returns>OS platform like 'WIN10'</returns>
        private string GetOsSku()
        {
            var productName = _ntDict?["ProductName"];
            if (productName == null) return null;

            // Split() with no arguments splits on whitespace. Windows 10 Pro gives Windows, 10 and
            // Pro; Windows fails to parse, 10 parses, and the loop stops with version 10.
            var parts = productName.Split();
            double version = 0;
            var index = 0;

            while (index < parts.Length && !double.TryParse(parts[index], out version)) index++;
            if (index == parts.Length) return null;

            // Takes the first three letters of the product name in upper case, then the version,
            // so Windows 10 Pro becomes WIN10.
            return productName.Substring(0, 3).ToUpperInvariant() + version;
        }

        /// <summary>
        /// Get OS bit
        /// </summary>
        /// <returns>x86 => 32, x64 => 64</returns>
        private string GetOsBitness()
        {
            var processorArchitecture = _regQuery.QueryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_ARCHITECTURE", true);

            // A missing or empty value, or one without 64 such as x86, gives 32; AMD64 or ARM64
            // give 64.
            if (string.IsNullOrEmpty(processorArchitecture))
                return "32";

            if (!processorArchitecture.Contains("64"))
                return "32";

            return "64";
        }

        /// <summary>
        /// Return the language for current system.
        /// </summary>
        /// <returns>zh-CN or en-US .. Etc</returns>
        private string GetLocale()
        {
            using (var impersonateHelper = new ImpersonateHelper())
            {
                // When impersonation failed, the cached locale is reused; with nothing cached yet,
                // the values visible to the current process are read instead.
                if (!impersonateHelper.SuccessfullyImpersonated && !string.IsNullOrEmpty(_locale))
                {
                    return _locale;
                }

                // ClearCachedData drops cached culture data, so the name reflects current
                // settings.
                CultureInfo.CurrentUICulture.ClearCachedData();
                var locale = CultureInfo.CurrentUICulture.Name;
                // The first entry of the user's preferred language list, when present, replaces
                // the UI culture name.
                var topLanguage = GlobalizationPreferences.Languages.FirstOrDefault();
                if (topLanguage != null)
                {
                    locale = new CultureInfo(topLanguage).Name;
                }

                // Translate to the same locale format we used in Rainbow
                if (string.IsNullOrEmpty(locale))
                    return null;

                var localeValue = locale.ToLowerInvariant();
                // zh-CN becomes zh-hans, zh-HK becomes zh-hant, no becomes nb, and pt-BR stays
                // pt-br. Anything else keeps only its language part, so en-US becomes en.
                switch (localeValue)
                {
                    case "zh-cn":
                    case "zh-sg":
                        localeValue = "zh-hans";
                        break;

                    case "zh-tw":
                    case "zh-hk":
                    case "zh-mo":
                        localeValue = "zh-hant";
                        break;

                    case "no":
                        localeValue = "nb";
                        break;

                    case "pt-br":
                        localeValue = "pt-br";
                        break;

                    default:
                        var parts = localeValue.Split('-');
                        if (parts.Length >= 1)
                            localeValue = parts[0];
                        break;
                }
                // The mapped form is what gets cached.
                _locale = localeValue;
                return localeValue;
            }
        }


        /// <summary>
        /// Return the geography for current system.
        /// </summary>
        /// <returns>us or zh Geographic Information</returns>
        private string GetGeoInfo()
        {
            using (var impersonateHelper = new ImpersonateHelper())
            {
                try
                {
                    // Same fallback rule as GetLocale: the cached region is used only when
                    // impersonation failed.
                    if (!impersonateHelper.SuccessfullyImpersonated && !string.IsNullOrEmpty(_region))
                    {
                        return _region;
                    }
                    // Throws when GetGeoInfo fails; the catch logs the message and falls through
                    // to the culture-based region.
                    var currentLocation = RegionHelper.GetMachineCurrentLocation();
                    _region = currentLocation;
                    return currentLocation;
                }
                catch (Exception ex)
                {
                    Logger.Info()?.Invoke(ex.Message);
                }

                Thread.CurrentThread.CurrentCulture.ClearCachedData();
                // Fallback value: the current culture's two-letter region in lower case, so US
                // becomes us. It is not cached.
                return RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Returns the time elapsed since this machine was setup
        /// This is calculated by looking at the last write time of the default profile's Documents folder
        /// </summary>
        /// <returns></returns>
        private DateTime GetFirstRunDate()
        {
            // In audit mode the current time is returned instead of a folder date.
            if (IsInAuditMode())
                return DateTime.Now;

            // Reads the path of the default profile folder.
            var publicPath = _regQuery.QueryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "Default", true);

            // Documents is appended only on 64-bit Windows; on 32-bit the profile folder's own
            // write time is used.
            if (publicPath != null && Environment.Is64BitOperatingSystem)
                publicPath = Path.Combine(publicPath, "Documents");

            return publicPath != null ? Directory.GetLastWriteTime(publicPath) : DateTime.Now;
        }

        /// <summary>
        /// Returns whether the current system is in Audit mode
        /// </summary>
        /// <returns></returns>
        private bool IsInAuditMode()
        {
            var auditBootVal = _regQuery.QueryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\Setup\Status", "AuditBoot", true);
            // Any value other than 0 means audit mode; a missing value means not.
            return auditBootVal != null && auditBootVal != "0";
        }

        private bool IsEnterpriseSku(string osName)
        {
            if (osName == null)
            {
                return false;
            }

            // Case-insensitive substring match, so Windows 10 Enterprise and Windows 11 Education
            // both count.
            return osName.Contains("enterprise", StringComparison.InvariantCultureIgnoreCase)
                   || osName.Contains("education", StringComparison.InvariantCultureIgnoreCase);
        }


        /// <summary>
        ///  This method checks if the HKLM\System\CurrentControlSet\Control\CloudDomainJoin\JoinInfo and 
        ///  TenantInfo\ folder or registries exists which indicates that it is an 
        ///  LE System. LVTP not tested for any other enterprise systems.
        /// </summary>
        /// <returns></returns>
        private bool CloudDomainExists()
        {
            try
            {
                var joinInfo = _regQuery.QueryAll(@"HKLM\System\CurrentControlSet\Control\CloudDomainJoin\JoinInfo", true);
                var tenantInfo = _regQuery.QueryAll(@"HKLM\System\CurrentControlSet\Control\CloudDomainJoin\TenantInfo", true);

                // One key returning data is enough; only when both queries return null is the
                // result false.
                if (tenantInfo == null && joinInfo == null)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Warn(e.Message + ", Exception thrown trying to check the cloud domain in registry key.");
                return false;
            }
            Logger.Trace("LE system identified: As cloud domain folder exists.");

            return true;
        }

        /// <summary>
        /// Indicates if the local system is not a Standalone Workstation (when TRUE).
        /// </summary>
        /// <returns></returns>
        private bool IsLeDomainRole()
        {
            string domainRole = null;
            try
            {
                // Any WMI failure here is logged and treated as not domain joined.
                ManagementScope scope = new ManagementScope("\\\\.\\root\\cimv2");
                scope.Connect();

                // Only the first Win32_ComputerSystem record is read.
                var qryObj = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");

                using (var searcher = new ManagementObjectSearcher(scope, qryObj))
                using (var queryCollection = searcher.Get())
                    foreach (var item in queryCollection)
                    {
                        var managementObject = (ManagementObject)item;
                        domainRole = managementObject["DomainRole"].ToString();
                        break;
                    }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message + ", Exception thrown trying to check the local domain role.");
                return false;
            }

            // A role of 0 is a standalone workstation, and any higher value marks the machine.
            if (!string.IsNullOrWhiteSpace(domainRole) && Convert.ToUInt16(domainRole) > 0)
            {
                Logger.Info("LE system identified: Domain Role is not Standalone Workstation (0).");
                return true;
            }

            return false;
        }
    }
}
