/*
 * Builds tag dictionaries that describe this machine and its user. Device tags start from live
 * hardware and OS checks and are then overlaid with three registry reads, so a later source
 * overwrites an earlier key; user tags come from an HKCU location read inside an ImpersonateHelper
 * scope. Each set is cached for three seconds under its own lock, and AllTags combines both on
 * every read, with device values winning. SetUserTags writes new user tags to the same location
 * that UserTags reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.Standard;
using Evritra.VantageService.Utilities.WinRTHelper;
using ImpersonateHelper = Evritra.VantageService.Utilities.Impersonate.ImpersonateHelper;

namespace Evritra.VantageService.Utilities.DeviceInformation.Tag
{
    public class VantageTagAgent : IDeviceTagAgent
    {
        /// <summary>
        /// Class registration keys; if any one of them exists, GetSystemTags adds
        /// System.Audio.Dolby.
        /// </summary>
        private const string Pcee = @"HKEY_CLASSES_ROOT\CLSID\{E0760680-E3E3-41A6-A5BE-275F5C21BDD9}";
        private const string Ds1 = @"HKEY_CLASSES_ROOT\CLSID\{54E2FC61-FA9E-4667-BC4B-005BD2EF3EA1}";
        private const string Dax2 = @"HKEY_CLASSES_ROOT\CLSID\{6A28A945-790C-4B68-B0F4-34EEB1626EE3}";
        private const string TagLocation = @"HKLM\SOFTWARE\Evritra\ImController\Applicability\Tags";
        private const string VantageDeviceTagLocation =
            @"HKLM\SOFTWARE\WOW6432Node\Evritra\VantageService\DeviceTags";
        private const string VantageUserTagLocation = @"HKCU\SOFTWARE\Evritra\VantageService\UserTags";
        private const string DefaultDateTimeFormat = @"yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// A file whose existence marks a preload system and whose creation time becomes
        /// System.Os.Preload.DateTime.
        /// </summary>
        private static readonly string ModulesLogPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "modules.log");
        private readonly IWindowsInfo _windowsInfo;
        private readonly IRegistryQuery _registryQuery;

        /// <summary>
        /// Cached results; each refresh assigns a new dictionary, and the getters hand out the
        /// cached instance itself, so a caller's edits persist until the next refresh.
        /// </summary>
        private Dictionary<string, string> _deviceTags;
        private Dictionary<string, string> _userTags;

        private readonly object _deviceTagLock = new object();
        private readonly object _userTagLock = new object();

        /// <summary>
        /// Starting one minute in the past makes the first read of each tag set always fetch, since
        /// the three-second window has already run out.
        /// </summary>
        private DateTime _deviceTagLastFetchTime = DateTime.Now.AddMinutes(-1);
        private DateTime _userTagLastFetchTime = DateTime.Now.AddMinutes(-1);

        public VantageTagAgent(IWindowsInfo windowsInfo, IRegistryQuery registryQuery)
        {
            _windowsInfo = windowsInfo;
            _registryQuery = registryQuery;
        }

        public Dictionary<string, string> DeviceTags
        {
            get
            {
                lock (_deviceTagLock)
                {
                    // Refetch only when more than three seconds have passed since the last fetch
                    // finished: reads at 0 s and 2.5 s share one fetch, while a read at 3.5 s
                    // fetches again.
                    if (DateTime.Now - _deviceTagLastFetchTime > TimeSpan.FromSeconds(3))
                    {
                        _deviceTags = new Dictionary<string, string>();
                        // Merge order sets precedence: system tags, then TagLocation read with the
                        // flag true, then with false, then the Vantage device location, each
                        // overwriting earlier keys.
                        MergeTags(GetSystemTags(), _deviceTags);
                        MergeTags(_registryQuery.QueryAll(TagLocation, true), _deviceTags);
                        MergeTags(_registryQuery.QueryAll(TagLocation, false), _deviceTags);
                        MergeTags(_registryQuery.QueryAll(VantageDeviceTagLocation, true), _deviceTags);
                        _deviceTagLastFetchTime = DateTime.Now;
                    }

                    return _deviceTags;
                }
            }
        }

        public Dictionary<string, string> UserTags
        {
            get
            {
                lock (_userTagLock)
                {
                    if (DateTime.Now - _userTagLastFetchTime > TimeSpan.FromSeconds(3))
                    {
                        _userTags = new Dictionary<string, string>();
                        // Only the registry read sits inside the ImpersonateHelper scope; the
                        // scope is disposed before the fetch time is stamped.
                        using (new ImpersonateHelper())
                        {
                            MergeTags(_registryQuery.QueryAll(VantageUserTagLocation, true), _userTags);
                        }

                        _userTagLastFetchTime = DateTime.Now;
                    }

                    return _userTags;
                }
            }
        }

        public Dictionary<string, string> AllTags
        {
            get
            {
                // A fresh dictionary on each call, not cached itself; user tags go in first so a
                // device tag with the same key replaces them. The two getters lock separately, so
                // the halves can come from fetches made at different moments.
                var allTags = new Dictionary<string, string>();
                MergeTags(UserTags, allTags);
                MergeTags(DeviceTags, allTags);
                return allTags;
            }
        }

        /// <summary>
        /// Writes each pair as a string value under the user tag location inside an
        /// ImpersonateHelper scope; null input does nothing. Being static, it cannot reset an
        /// instance's cache, so UserTags can return old values for up to three seconds after a
        /// write.
        /// </summary>
        public static void SetUserTags(Dictionary<string, string> tagsDictionary)
        {
            if (tagsDictionary == null)
            {
                return;
            }

            var registryHelper = new RegistryHelper();
            using (new ImpersonateHelper())
            {
                foreach (var kvPair in tagsDictionary)
                {
                    registryHelper.WriteValue(
                        VantageUserTagLocation,
                        kvPair.Key,
                        kvPair.Value,
                        true,
                        RegistryValueType.String);
                }
            }
        }

        /// <summary>
        /// Copies every pair into the target, overwriting existing keys, so the last merged source
        /// wins; a null source adds nothing.
        /// </summary>
        private static void MergeTags(Dictionary<string, string> sourceTags, Dictionary<string, string> tagDictionary)
        {
            if (sourceTags == null)
            {
                return;
            }

            foreach (var kvPair in sourceTags)
            {
                tagDictionary[kvPair.Key] = kvPair.Value;
            }
        }

        /// <summary>
        /// Exceptions are logged as warnings and reported as no camera; a null list also gives
        /// false, because a lifted comparison with null is false.
        /// </summary>
        private static bool IsCameraInstalled()
        {
            try
            {
                var cameraList = Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(Windows.Devices.Enumeration.DeviceClass.VideoCapture).Result(-1);
                return cameraList?.Count >= 1;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message + ", HardwareTagAgent: Error while checking the camera");
            }

            return false;
        }

        private static bool IsBatteryInstalled()
        {
            try
            {
                var batteryList = Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(Windows.Devices.Power.Battery.GetDeviceSelector()).Result(-1);
                return batteryList?.Count >= 1;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message + ", HardwareTagAgent: Error while checking the battery");
            }

            return false;
        }

        private static bool IsMicrophoneInstalled()
        {
            try
            {
                var microphoneList = Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(Windows.Devices.Enumeration.DeviceClass.AudioCapture).Result(-1);
                return microphoneList?.Count >= 1;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message + ", HardwareTagAgent: Error while checking the microphone");
            }

            return false;
        }

        /// <summary>
        /// Unlike the other hardware checks this has no catch, so an exception leaves GetSystemTags
        /// and the DeviceTags getter before the fetch time is stamped, and the next read tries
        /// again.
        /// </summary>
        private static bool IsTouchEnabled()
        {
            var touchDevice = new Windows.Devices.Input.TouchCapabilities();
            return touchDevice.TouchPresent > 0;
        }

        /// <summary>
        /// Called only after IsPreloadSystem found the file; the invariant format gives a 24-hour
        /// time with no fraction or offset.
        /// </summary>
        private static string GetPreloadDatetime()
        {
            return File.GetCreationTime(ModulesLogPath).ToString(DefaultDateTimeFormat, CultureInfo.InvariantCulture);
        }

        private static bool IsPreloadSystem()
        {
            return File.Exists(ModulesLogPath);
        }

        /// <summary>
        /// The first four tags are always present; every other tag is added only with the value
        /// "true", so an absent key means the check was false or failed.
        /// </summary>
        private Dictionary<string, string> GetSystemTags()
        {
            var rawTags = new Dictionary<string, string>
            {
                ["System.OsVersion"] = _windowsInfo.OsFullVersion,
                ["System.Os.FirstRunDateTime"] = _windowsInfo.FirstRunDate.ToString(
                    DefaultDateTimeFormat,
                    CultureInfo.InvariantCulture),
                ["System.Os.DaysFromOobe"] = GetDaysAfterOobe().ToString(),
                ["System.Os.OobeWeek"] = IsOobeWeek().ToString().ToLowerInvariant()
            };

            if (IsPreloadSystem())
            {
                // The signature tag is skipped when the signature is null, but the preload time
                // tag is still written.
                if (_windowsInfo.PreloadSignature != null)
                {
                    rawTags["System.Preload.Signature"] = _windowsInfo.PreloadSignature;
                }

                rawTags["System.Os.Preload.DateTime"] = GetPreloadDatetime();
            }

            if (_windowsInfo.IsSMode)
            {
                rawTags["System.SMode"] = "true";
            }

            if (_windowsInfo.IsEnterpriseDomain)
            {
                rawTags["System.IsEnterpriseDevice"] = "true";
            }

            if (IsBatteryInstalled())
            {
                rawTags["System.Battery.Installed"] = "true";
            }

            if (IsCameraInstalled())
            {
                rawTags["System.Camera.Installed"] = "true";
            }

            if (IsMicrophoneInstalled())
            {
                rawTags["System.Microphone.Installed"] = "true";
            }

            if (IsTouchEnabled())
            {
                rawTags["System.Touch.IsEnabled"] = "true";
            }

            // Short-circuits at the first existing key, so the later keys are not queried.
            if (RegistryKeyExists(Pcee) || RegistryKeyExists(Ds1) || RegistryKeyExists(Dax2))
            {
                rawTags["System.Audio.Dolby"] = "true";
            }

            // Only the exact string "0" adds the MaxxAudio tag; a missing value or any other code
            // leaves it out.
            string value = _registryQuery.QueryValue(@"HKEY_USERS\.DEFAULT\Software\Waves Audio\Installer", @"Error Code", true);
            if (value == "0")
            {
                rawTags["System.Audio.MaxxAudio"] = "true";
            }

            return rawTags;
        }

        /// <summary>
        /// Whole days via TimeSpan.Days, which truncates: 7 days 23 hours since first run counts as
        /// 7 and is still the OOBE week, while 8 full days is not. A first-run time in the future
        /// gives a negative count, which also passes.
        /// </summary>
        private bool IsOobeWeek()
        {
            return (DateTime.Now - _windowsInfo.FirstRunDate).Days < 8;
        }

        private int GetDaysAfterOobe()
        {
            return (DateTime.Now - _windowsInfo.FirstRunDate).Days;
        }

        /// <summary>
        /// A key counts as present when QueryAll returns non-null; an exception is logged and
        /// treated as absent.
        /// </summary>
        private bool RegistryKeyExists(string path)
        {
            try
            {
                var result = _registryQuery.QueryAll(path, true);
                return result != null;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex.Message + ", checking registry key " + path);
            }

            return false;
        }
    }
}
