/*
 * Runs driver-update scans and driver download-and-install jobs by sending commands to the
 * "SystemOptimization.SystemUpdate" contract through an RPC client, and reports results to callers
 * as JSON strings. A detect request first checks the device state and the shared busy flag. It
 * then resets the scan state and starts StartScanning in the background. That scan's progress
 * callback and its final response both fill one shared AdupScanData, which the polling and cancel
 * methods serialize. An install request stores the requested packages and starts
 * StartDownloadAndInstall in the background, whose callback and final response update one shared
 * AdupInstallData. The single _isRunning flag, checked and set under IsRunningLocker, lets only
 * one scan or install run at a time, while _scanLock and _installLock keep callback writes from
 * interleaving with the final-result writes.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Common.Service;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.Vantage.RpcCommon;
using BrariRo.Model.Driver;
using BrariRo.PayloadTypes;
using BrariRo.PayloadTypes.DeviceService;
using BrariRo.PayloadTypes.DriverService;
using BrariRo.Utilities;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities;
using AdupData = BrariRo.Model.Driver.AdupData;
using AdupScanData = BrariRo.Model.Driver.AdupScanData;
using InstallAction = BrariRo.Model.Driver.InstallAction;
using PackageObj = BrariRo.Model.Driver.PackageObj;

namespace BrariRo.ServiceHandlers
{
    /// <summary>
    /// Holds all scan and install state as instance fields, so every caller must share the single
    /// object returned by Instance() for polling to see the running job.
    /// </summary>
    public class DriverService : BaseService
    {
        /// <summary>
        /// Set once by Instance() under SingleLocker and never cleared in this class.
        /// </summary>
        public static DriverService Singleton = null;
        private const string ContractName = "SystemOptimization.SystemUpdate";
        private const string GetAvailableUpdatesCommandName = "Get-AvailableUpdates";
        private const string DoDownloadAndInstallUpdatesCommandName = "Do-DownloadAndInstallUpdates";
        private const string DoControlUpdateProgressCommandName = "Do-ControlUpdateProgress";
        private const string GetUpdateStatusCommandName = "Get-UpdateStatus";
        /// <summary>
        /// Passed to each RpcClient constructed here; every RPC call builds a new client with this
        /// identifier.
        /// </summary>
        private const string RpcClientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
        private static readonly object SingleLocker = new object();
        /// <summary>
        /// Guards the check-and-set of _isRunning; the finally blocks of both background jobs clear
        /// the flag without taking this lock.
        /// </summary>
        private static readonly object IsRunningLocker = new object();
        /// <summary>
        /// Set by AdupScanCancel or by a failing progress message, after which ScanCallBack answers
        /// DD_SCAN_CANCELED; only ResetScan clears it.
        /// </summary>
        private readonly AtomicBoolean _scanningStop = new AtomicBoolean(false);
        private readonly object _scanLock = new object();
        private readonly object _installLock = new object();
        /// <summary>
        /// True while StartScanning or StartDownloadAndInstall is running; shared by both, so a
        /// scan blocks an install and the reverse.
        /// </summary>
        private bool _isRunning;
        private AdupInstallData _adupInstallData;
        private AdupScanData _adupScanData;
        /// <summary>
        /// BeforeScan after ResetScan, Scanning during a scan, None when the scan ends, and
        /// InstallingDrives once an install starts, which nothing here resets until the next
        /// ResetScan.
        /// </summary>
        private ProgressStatus _progressStatus;
        /// <summary>
        /// Yes after ResetScan; Confirmation() can switch it to Wait, and AdupInstallStatus then
        /// refuses to report install progress.
        /// </summary>
        private ConfirmationEnum _confirmation;
        /// <summary>
        /// Filled from the caller's JSON by HandleAdupInstallRequest and read by the install job
        /// and its callback; null after ResetScan.
        /// </summary>
        private List<PackageObj> _requestedPackages;

        /// <summary>
        /// Translates the reboot type reported by the update service into the name sent to callers;
        /// e.g. "RebootRequested" becomes "RebootRequired", "PowerOffForced" becomes "Shutdown",
        /// and any unlisted value becomes "Default" at the lookup in StartScanning.
        /// </summary>
        private readonly Dictionary<string, string> _rebootType = new Dictionary<string, string>
        {
            { "NoRebootRequired", "Default" },
            { "RebootDelayed", "RebootDelayed" },
            { "RebootForced", "RebootForced" },
            { "RebootRequested", "RebootRequired" },
            { "PowerOffForced", "Shutdown" }
        };


        /// <summary>
        /// Private, so instances are only created through Instance().
        /// </summary>
        private DriverService()
        {
        }

        public static DriverService Instance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both passed the outer test from each creating
            // one.
            if (Singleton == null)
            {
                lock (SingleLocker)
                {
                    if (Singleton == null)
                    {
                        Singleton = new DriverService();
                    }
                }
            }

            return Singleton;
        }

        public string HandleDetectRequest()
        {
            var adupData = new AdupData();
            try
            {
                LogUtil.Logger.Info("Adup5 HandleAdupRequest begin");

                // When the device check reports any exception, the device response itself is
                // returned unchanged instead of an AdupData.
                var detectData = DeviceService.Instance().WrapDetectResponse();

                if (Model.Device.ExceptionEnum.None.Equals(detectData.Exception))
                {
                    adupData.Exception = ExceptionEnum.None;
                    adupData.IsWin10 = MachineInformationCollector.IsWin10;
                    adupData.IsThink = MachineInformationCollector.IsThink;
                    adupData.IsEvritraDesktop = MachineInformationCollector.IsEvritraDesktop;
                    lock (IsRunningLocker)
                    {
                        // A scan or install is already running, so this returns a plain None
                        // result without starting anything; callers keep polling
                        // AdupTvsuProgressBar.
                        if (_isRunning)
                        {
                            return JsonConvert.SerializeObject(adupData);
                        }
                    }

                    // Another hardware job is busy, so the scan is refused with ResourceUsage
                    // rather than queued.
                    if (HardwareService.Instance().IsInProgress())
                    {
                        adupData.Exception = ExceptionEnum.ResourceUsage;
                        return JsonConvert.SerializeObject(adupData);
                    }
                    // Must run before the scan starts: StartScanning returns at once if
                    // _adupScanData is still set from an earlier scan. It also discards any
                    // install state and re-arms confirmation to Yes.
                    ResetScan();
                    // BeginInvoke runs StartScanning on a thread-pool thread and nothing waits on
                    // it, so this method returns immediately and StartScanning handles its own
                    // exceptions.
                    new Action(StartScanning).BeginInvoke(null, null);
                }
                else
                {
                    return JsonConvert.SerializeObject(detectData);
                }

                // Only reports that the scan was started; package results arrive through
                // AdupTvsuProgressBar.
                var jsonstr = JsonConvert.SerializeObject(adupData);
                LogUtil.Logger.Info("Adup5 HandleAdupRequest end response " + jsonstr);
                return jsonstr;
            }
            catch (Exception ex)
            {
                // Any exception, including from the device or hardware checks, is logged through
                // LudpService and reported as UnhandledException.
                adupData.Exception = ExceptionEnum.UnhandledException;
                var jsonstr = JsonConvert.SerializeObject(adupData);
                LudpService.Instance().SendLog(ex);
                return jsonstr;
            }
        }

        public void StartScanning()
        {
            // Check-and-set under one lock, so only the first of two racing callers proceeds.
            lock (IsRunningLocker)
            {
                if (_isRunning)
                {
                    return;
                }
                _isRunning = true;
            }

            try
            {
                // Runs one scan per ResetScan; returning here still passes through finally, which
                // clears _isRunning and sets _progressStatus to None.
                if (_adupScanData != null)
                {
                    return;
                }
                LogUtil.Logger.Info("_progressStatus=" + _progressStatus.ToString());
                _adupScanData = new AdupScanData();
                // Waiting stays until a progress message or the final response replaces it.
                _adupScanData.Exception = ExceptionEnum.Waiting;
                _progressStatus = ProgressStatus.Scanning;
                _adupScanData.List = new List<Model.Driver.PackageObj>();

                UpdateInformationRequest req = new UpdateInformationRequest() { Language = "en" };
                string cmd = BuildRequest(ContractName, GetAvailableUpdatesCommandName, req.ToJson());
                Evritra.Vantage.RpcClient client = new Evritra.Vantage.RpcClient(RpcClientId);
                // ScanCallBack receives the progress messages during the request; the returned
                // string is handled as the final response.
                string result = client.MakeRequest(cmd, ScanCallBack, null);

                BaseResponse baseUiResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
                LogUtil.Logger.Info("baseUiResponse=" + result);

                // Taken so a late progress callback cannot overwrite the final result halfway.
                lock (_scanLock)
                {
                    if (baseUiResponse.Errorcode != 0)
                    {
                        // A cancel code only sets IsCanceled, leaving Exception and Progress as
                        // the callbacks or AdupScanCancel last set them.
                        if ((int)RpcCallbackResult.DD_SCAN_CANCELED == baseUiResponse.Errorcode)
                        {
                            _adupScanData.IsCanceled = true;
                        }
                        else
                        {
                            // Progress -1 together with TVSUUpdateFailed marks a failed scan, with
                            // the service's error text passed through.
                            _adupScanData.Exception = ExceptionEnum.TVSUUpdateFailed;
                            _adupScanData.Progress = -1;
                            _adupScanData.ErrorMessage = baseUiResponse.Errordesc;
                        }

                        return;
                    }
                    else
                    {
                        _adupScanData.Exception = ExceptionEnum.None;
                        UpdateInformationResponse ui = UpdateInformationResponse.FromJson(baseUiResponse.Payload);
                        // Status "21" is reported as ResourceUsage; the list stays empty, and
                        // Progress and IsSearchList are left unset.
                        if (ui.Status == "21")
                        {
                            _adupScanData.Exception = ExceptionEnum.ResourceUsage;
                            return;
                        }

                        List<PackageObj> packageObjRes = new List<PackageObj>();
                        if (ui.UpdateList != null && ui.UpdateList.Count > 0)
                        {
                            foreach (UpdateInformation updateInfo in ui.UpdateList)
                            {
                                // Entries without a PackageID are dropped; e.g. three updates with
                                // one blank ID give a list of two.
                                if (!string.IsNullOrEmpty(updateInfo.PackageID))
                                {
                                    string type = null;
                                    // Dictionary.TryGetValue throws ArgumentNullException on a
                                    // null key, so a null reboot type ends in the catch below as
                                    // UnhandledException.
                                    if (!_rebootType.TryGetValue(updateInfo.PackageRebootType, out type))
                                    {
                                        type = "Default";
                                    }

                                    // Title uses PackageDesc and falls back to PackageName when
                                    // the description is empty.
                                    PackageObj package = new PackageObj
                                    {
                                        ID = updateInfo.PackageID,
                                        Title = string.IsNullOrEmpty(updateInfo.PackageDesc)
                                            ? updateInfo.PackageName
                                            : updateInfo.PackageDesc,
                                        Version = updateInfo.PackageVersion,
                                        InstalledVersion = updateInfo.CurrentInstalledVersion,
                                        Severity = updateInfo.PackageSeverity,
                                        RebootType = type,
                                        DownloadSize = updateInfo.PackageSize,
                                        Readmelink = updateInfo.ReadmeUrl,
                                        License = updateInfo.LicenseUrl,
                                        Url = updateInfo.LicenseUrl,
                                        Dependency = string.Empty
                                    };

                                    packageObjRes.Add(package);
                                }
                            }
                        }

                        // IsSearchList, the list and Progress 100 are written together under
                        // _scanLock, so a poller sees either all of them or none.
                        _adupScanData.IsSearchList = true;
                        _adupScanData.List = packageObjRes;
                        _adupScanData.Progress = 100;
                    }
                }
            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
                // Marks the scan failed with Progress -1 after logging the exception.
                _adupScanData.Exception = ExceptionEnum.UnhandledException;
                _adupScanData.Progress = -1;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a finished or failed
                // scan always frees the busy flag.
                _progressStatus = ProgressStatus.None;
                _isRunning = false;
            }
        }

        public void ResetScan()
        {
            // Clears scan and install state together, so starting a new scan drops any earlier
            // install status.
            _confirmation = ConfirmationEnum.Yes;
            _progressStatus = ProgressStatus.BeforeScan;
            _scanningStop.Set(false);
            _adupScanData = null;
            _adupInstallData = null;
            _requestedPackages = null;
        }

        /**
          * Scan progress call back
          */

        public RpcCallbackResult ScanCallBack(string progress)
        {
            // default(RpcCallbackResult) is the enum's zero value and is returned for every
            // accepted progress message; DD_SCAN_CANCELED is returned once the stop flag is set or
            // a message cannot be handled.
            var result = default(RpcCallbackResult);
            try
            {
                LogUtil.Logger.Info("progress=" + progress);
                // After a cancel or the first failing message, every later callback answers
                // DD_SCAN_CANCELED without touching the scan data.
                if (_scanningStop.Get())
                {
                    result = RpcCallbackResult.DD_SCAN_CANCELED;
                    return result;
                }

                lock (_scanLock)
                {
                    if (_adupScanData != null)
                    {
                        BaseResponse progressResponse = JsonConvert.DeserializeObject<BaseResponse>(progress);
                        // int.Parse on the percentage: "45" gives Progress 45, while a missing or
                        // non-numeric value throws and the catch answers DD_SCAN_CANCELED.
                        _adupScanData.Progress = int.Parse(progressResponse.Percentage);
                        // A non-zero error code fails the scan with Progress -1 and sets the stop
                        // flag, so the next callback cancels the request.
                        if (progressResponse.Errorcode != 0)
                        {
                            _adupScanData.Exception = ExceptionEnum.TVSUUpdateFailed;
                            _adupScanData.Progress = -1;
                            _adupScanData.ErrorMessage = progressResponse.Errordesc;
                            _adupScanData.List = new List<PackageObj>();
                            _scanningStop.Set(true);
                        }
                        else
                        {
                            _adupScanData.Exception = ExceptionEnum.None;
                            // The list is emptied on every progress message; packages are only
                            // filled in from the final response in StartScanning.
                            _adupScanData.List = new List<PackageObj>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
                result = RpcCallbackResult.DD_SCAN_CANCELED;
            }

            return result;
        }

        /**
         * get scan progress 
         */

        public string AdupTvsuProgressBar()
        {
            // Returns "{}" before any scan and after ResetScan, when no scan data exists.
            if (_adupScanData == null)
            {
                return "{}";
            }
            return JsonConvert.SerializeObject(_adupScanData);
        }

        /**
         * Scan cancel
         */

        public string AdupScanCancel()
        {
            // Cancel acts only while a scan is in progress. Otherwise the scan data is replaced by
            // a WrongRequest object, which also discards a finished scan's results.
            if (_progressStatus.Equals(ProgressStatus.Scanning))
            {
                // The flag is set before taking _scanLock, so a progress callback arriving
                // meanwhile already answers DD_SCAN_CANCELED.
                _scanningStop.Set(true); 
                lock (_scanLock)
                {
                    _adupScanData.Exception = ExceptionEnum.None;
                    // The visible state is reset to Progress 0 with an empty list whether or not
                    // the cancel command succeeds.
                    _adupScanData.Progress = 0;
                    _adupScanData.List = new List<PackageObj>();
                    try
                    {
                        ControlUpdateRequest req = new ControlUpdateRequest()
                        {
                            Control = new Control()
                            {
                                Type = ControlType.CancelSearch.ToString()
                            }
                        };

                        string cmd = BuildRequest(ContractName, DoControlUpdateProgressCommandName, req.ToJson());
                        Evritra.Vantage.RpcClient client = new Evritra.Vantage.RpcClient(RpcClientId);
                        string result = client.MakeRequest(cmd, null, null);

                        BaseResponse baseDcupResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
                        LogUtil.Logger.Info("baseDcupResponse=" + JsonConvert.SerializeObject(baseDcupResponse));
                        var scupResponse = ControlUpdateResponse.FromJson(baseDcupResponse.Payload);
                        // IsCanceled is set only when the control reply's status, trimmed and
                        // upper-cased, equals "SUCCESS"; e.g. " success " qualifies. StartScanning
                        // also sets it when the scan request ends with the cancel code.
                        if (scupResponse != null && scupResponse.Controlreturn != null && !string.IsNullOrEmpty(scupResponse.Controlreturn.Status) && scupResponse.Controlreturn.Status.Trim().ToUpper().Equals("SUCCESS"))
                        {
                            _adupScanData.IsCanceled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        LudpService.Instance().SendLog(ex);
                        // The stop flag stays set here, so the running scan is still answered with
                        // DD_SCAN_CANCELED on its next callback.
                        _adupScanData.Exception = ExceptionEnum.UnhandledException;
                    }
                }
            }
            else
            {
                _adupScanData = new AdupScanData();
                _adupScanData.Exception = ExceptionEnum.WrongRequest;
            }

            return JsonConvert.SerializeObject(_adupScanData);
        }

        /**
         * get scan status  
        */
        public string AdupStatus()
        {
            // Returns the raw status string from the update service, or null when the request or
            // parsing throws or the payload yields no response.
            SystemUpdateStatusResponse susResponse = null;
            try
            {
                SystemUpdateStatusRequest suReq = new SystemUpdateStatusRequest()
                {
                    ReportProgress = "false",
                    Lang = "en"
                };

                string cmd = BuildRequest(ContractName, GetUpdateStatusCommandName, suReq.ToJson());
                Evritra.Vantage.RpcClient client = new Evritra.Vantage.RpcClient(RpcClientId);
                string result = client.MakeRequest(cmd, null, null);
                BaseResponse baseSusResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
                LogUtil.Logger.Info("baseSusResponse=" + JsonConvert.SerializeObject(baseSusResponse));
                susResponse = SystemUpdateStatusResponse.FromJson(baseSusResponse.Payload);
            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
            }

            return susResponse == null ? null : susResponse.Status;
        }

        /**
         * download and install 
         */

        public string HandleAdupInstallRequest(string packagelist)
        {
            lock (IsRunningLocker)
            {
                if (_isRunning && _adupInstallData != null) // an install runs: its own state, kept
                {
                    return JsonConvert.SerializeObject(_adupInstallData);
                }
            }

            // A new install object replaces the previous one even when the checks below end up
            // starting nothing.
            _adupInstallData = new AdupInstallData();
            _adupInstallData.Action = InstallAction.RequestStart;
            _adupInstallData.Exception = ExceptionEnum.None;
            _adupInstallData.Progress = InstallAction.RequestStart.ToString();
            if (string.IsNullOrEmpty(packagelist))
            {
                // An empty or null package list is reported as UnhandledException and nothing is
                // started.
                _adupInstallData.Exception = ExceptionEnum.UnhandledException;
            }
            else
            {
                lock (IsRunningLocker)
                {
                    // A scan is running, so the fresh RequestStart object is returned without
                    // starting the install.
                    if (_isRunning)
                    {
                        return JsonConvert.SerializeObject(_adupInstallData);
                    }
                }

                // Another hardware job is busy, so the install is refused with ResourceUsage.
                if (HardwareService.Instance().IsInProgress())
                {
                    _adupInstallData.Exception = ExceptionEnum.ResourceUsage;
                    return JsonConvert.SerializeObject(_adupInstallData);
                }

                // Expects a JSON array of PackageObj; malformed input throws out of this method,
                // since nothing here catches it.
                _requestedPackages = new JavaScriptSerializer().Deserialize<List<PackageObj>>(packagelist);
                new Action(StartDownloadAndInstall).BeginInvoke(null, null);
            }

            return JsonConvert.SerializeObject(_adupInstallData);
        }

        /// <summary>
        /// Background install job that records per-package status and then sends one
        /// download-and-install request for all requested packages.
        /// </summary>
        public void StartDownloadAndInstall()
        {
            lock (IsRunningLocker)
            {
                if (_isRunning)
                {
                    return;
                }
                _isRunning = true;
            }

            try
            {
                // Returns when no install request is pending, e.g. after ResetScan; finally still
                // clears the busy flag.
                if (_adupInstallData == null)
                {
                    return;
                }
                _adupInstallData.Confirmation = _confirmation.ToString();
                _progressStatus = ProgressStatus.InstallingDrives;

                // Each requested package first appears with status Not_Started; the callback and
                // the final response update these entries.
                foreach (var package in _requestedPackages)
                {
                    PackageInstallingInfo pi = new PackageInstallingInfo()
                    {
                        PackageId = package.ID,
                        Status = Model.Driver.Status.Not_Started
                    };

                    _adupInstallData.Packages.Add(pi);
                }

                DownloadAndInstallRequest downloadAndInstallRequest = new DownloadAndInstallRequest();
                List<Item> Items = new List<Item>();
                foreach (var package in _requestedPackages)
                {
                    // Every package is sent with the "DownloadAndInstall" action and its own
                    // severity in a single request.
                    Item item = new Item()
                    {
                        PackageID = package.ID,
                        Action = "DownloadAndInstall",
                        Severity = package.Severity
                    };

                    Items.Add(item);
                }

                downloadAndInstallRequest.UpdateItem = Items;
                string cmd = BuildRequest(ContractName, DoDownloadAndInstallUpdatesCommandName,
                    downloadAndInstallRequest.ToJson());

                Evritra.Vantage.RpcClient client = new Evritra.Vantage.RpcClient(RpcClientId);
                // DownloadAndInstallCallBack receives progress messages while the request runs;
                // the returned string is handled as the final result.
                string result = client.MakeRequest(cmd, DownloadAndInstallCallBack, null);

                BaseResponse baseDaiResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
                LogUtil.Logger.Info("baseDaiResponse=" + JsonConvert.SerializeObject(baseDaiResponse));

                lock (_installLock)
                {
                    // Set before the error checks, so a failed request is left showing Downloading
                    // with its exception.
                    _adupInstallData.Action = InstallAction.Downloading;
                    if (baseDaiResponse.Errorcode != 0)
                    {
                        _adupInstallData.Exception = ExceptionEnum.UnhandledException;
                    }
                    else
                    {
                        DownloadAndInstallResponse dai = DownloadAndInstallResponse.FromJson(baseDaiResponse.Payload);
                        // Status "21" is reported as ResourceUsage, with package statuses left as
                        // the callback set them.
                        if (dai.Status == "21")
                        {
                            _adupInstallData.Exception = ExceptionEnum.ResourceUsage;
                        }
                        else
                        {
                            // Busy hardware at this point also reports ResourceUsage; the return
                            // still passes through finally, which clears _isRunning.
                            if (HardwareService.Instance().IsInProgress())
                            {
                                _adupInstallData.Exception = ExceptionEnum.ResourceUsage;
                                return;
                            }

                            _adupInstallData.Action = InstallAction.Done;
                            _adupInstallData.OngoingSequence = 0;
                            foreach (var info in _adupInstallData.Packages) {
                                // Each package defaults to Install_Fail and becomes
                                // Install_Successful only when a result item has a matching ID
                                // (trimmed, case-insensitive) and an ActionResult of SUCCESS; e.g.
                                // "abc" matches " ABC ", and a package with no result item stays
                                // failed.
                                info.Status = Model.Driver.Status.Install_Fail;
                                if (dai.UpdateResultItem != null)
                                {
                                    foreach (var resultItem in dai.UpdateResultItem)
                                    {
                                        if (!string.IsNullOrEmpty(resultItem.PackageID)
                                            && info.PackageId.Trim().ToUpper().Equals(resultItem.PackageID.Trim().ToUpper())
                                            && resultItem.ActionResult.ToUpper().Equals("SUCCESS"))
                                        {
                                            info.Status = Model.Driver.Status.Install_Successful;
                                            break;
                                        }
                                    }
                                }
                            }

                            _adupInstallData.Progress = "100";
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
                _adupInstallData.Exception = ExceptionEnum.UnhandledException;
            }
            finally
            {
                // Only the busy flag is cleared; _progressStatus keeps InstallingDrives until the
                // next ResetScan.
                _isRunning = false;
            }
        }

        /// <summary>
        /// Progress callback for the install request; it updates the shared install data and
        /// returns the enum's zero value unless handling a message throws.
        /// </summary>
        public RpcCallbackResult DownloadAndInstallCallBack(string downloadOrInstall)
        {
            var result = default(RpcCallbackResult);
            try
            {
                LogUtil.Logger.Info("downloadOrInstall=" + downloadOrInstall);
                // Messages are ignored when no install data exists.
                if (_adupInstallData != null)
                {
                    lock (_installLock)
                    {
                        // Starts from the requested package count; install-phase messages
                        // overwrite it with the service's own total.
                        _adupInstallData.TotalCount = _requestedPackages.Count;
                        BaseResponse progressResponse = JsonConvert.DeserializeObject<BaseResponse>(downloadOrInstall);
                        // The percentage is copied as a string, unlike the scan callback, which
                        // parses it.
                        _adupInstallData.Progress = progressResponse.Percentage;
                        if (progressResponse.Errorcode != 0)
                        {
                            _adupInstallData.Exception = ExceptionEnum.UnhandledException;
                        }
                        else
                        {
                            _adupInstallData.Exception = ExceptionEnum.None;
                            // The message kind is decided by whether the raw JSON contains
                            // "downloadSize"; download messages only switch Action to Downloading.
                            if (downloadOrInstall.Contains("downloadSize"))
                            {
                                DownloadProgressResponse downloadProgress =
                                        DownloadProgressResponse.FromJson(progressResponse.Payload);
                                    _adupInstallData.Action = InstallAction.Downloading;
                            }
                            else
                            {
                                InstallProgressResponse installProgress =
                                        InstallProgressResponse.FromJson(progressResponse.Payload);
                                    _adupInstallData.Action = InstallAction.Installing;
                                    // int.Parse on TotalNumber and DownloadNumber: "3" and "1"
                                    // give TotalCount 3 and OngoingSequence 1, while non-numeric
                                    // values throw into the catch below.
                                    _adupInstallData.TotalCount = int.Parse(installProgress.TotalNumber);
                                    _adupInstallData.OngoingId = installProgress.PackageID;
                                    _adupInstallData.OngoingSequence = int.Parse(installProgress.DownloadNumber);
                                    // The matching entry is marked Installing, and entries stay
                                    // Installing until the final response sets success or failure.
                                    foreach (var info in _adupInstallData.Packages)
                                    {
                                        if (!string.IsNullOrEmpty(installProgress.PackageID)
                                            && installProgress.PackageID.Trim().ToUpper().Equals(info.PackageId.Trim().ToUpper()))
                                        {
                                            info.Status = Model.Driver.Status.Installing;
                                        }
                                    }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
                // Any exception answers DD_SCAN_CANCELED, the same value the scan callback uses
                // for cancel.
                result = RpcCallbackResult.DD_SCAN_CANCELED;
            }

            return result;
        }

        /// <summary>
        /// Reports install progress only after an install request with confirmation Yes; otherwise
        /// it returns a WrongRequest object.
        /// </summary>
        public string AdupInstallStatus()
        {
            // Missing install data, a missing package list or confirmation Wait replaces the
            // install data with a fresh WrongRequest object, discarding any progress recorded so
            // far.
            if (_adupInstallData == null || _requestedPackages == null || !ConfirmationEnum.Yes.Equals(_confirmation))
            {
                _adupInstallData = new AdupInstallData();
                _adupInstallData.Action = InstallAction.RequestStart;
                _adupInstallData.Exception = ExceptionEnum.WrongRequest;
                _adupInstallData.Confirmation = _confirmation.ToString();
            }
            else if (_requestedPackages.Count <= 0)
            {
                // An empty package list keeps the existing object but overwrites its Action and
                // Exception.
                _adupInstallData.Action = InstallAction.RequestStart;
                _adupInstallData.Exception = ExceptionEnum.WrongRequest;
            }

            return JsonConvert.SerializeObject(_adupInstallData);
        }

        /// <summary>
        /// Case-insensitive: "yes" or "YES" gives Yes, and any other text, including an empty
        /// string, gives Wait; a null argument throws at ToUpper.
        /// </summary>
        public string Confirmation(string confirmation)
        {
            if (ConfirmationEnum.Yes.ToString().ToUpper().Equals(confirmation.ToUpper()))
            {
                _confirmation = ConfirmationEnum.Yes;
            }
            else
            {
                _confirmation = ConfirmationEnum.Wait;
            }

            return _confirmation.ToString();
        }

        /// <summary>
        /// True only when the update service reports a non-empty status other than IDLE (trimmed,
        /// case-insensitive), e.g. "Idle " gives false and any other non-empty value gives true.
        /// </summary>
        public bool IsInProgress()
        {
            var res = false;
            SystemUpdateStatusRequest suReq = new SystemUpdateStatusRequest()
            {
                ReportProgress = "false",
                Lang = "en"
            };
            try
            {
                string cmd = BuildRequest(ContractName, GetUpdateStatusCommandName, suReq.ToJson());
                Evritra.Vantage.RpcClient client = new Evritra.Vantage.RpcClient(RpcClientId);
                string result = client.MakeRequest(cmd, null, null);
                BaseResponse baseSusResponse = JsonConvert.DeserializeObject<BaseResponse>(result);
                // A null parsed response makes the Status read throw, which the catch turns into
                // false like any other failure.
                var susResponse = SystemUpdateStatusResponse.FromJson(baseSusResponse.Payload);
                LogUtil.Logger.Info("susResponse=" + JsonConvert.SerializeObject(susResponse));
                if (!string.IsNullOrEmpty(susResponse.Status) && !susResponse.Status.Trim().ToUpper().Equals("IDLE"))
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                LudpService.Instance().SendLog(ex);
            }

            return res;
        }
    }
}
