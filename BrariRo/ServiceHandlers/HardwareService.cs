/*
 * Runs a hardware diagnostic scan through a remote scan contract and keeps one shared SysDiagData
 * snapshot that callers poll as JSON. A start request, simple or module-based, first checks under
 * a static lock that no scan or other job is running. It then resets the snapshot and launches
 * StartRun asynchronously. StartRun calls FindDevice to fetch the items to scan and build modules,
 * devices and tests, then DoScan to send the scan and merge progress and results back through
 * DoScanCallBack and HandleDsResponse. GetSysDiagRunState and HandleSysDiagCancelRequest read or
 * change the same snapshot while the scan runs, and _isRunning, cleared when StartRun ends,
 * decides whether a new scan may start.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract.HardwareScan;
using Common.Service;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using BrariRo.PayloadTypes;
using System.Web.Script.Serialization;
using Evritra.VantageService.Utilities.Contract.HardwareScan.TypeScan;
using Evritra.VantageService.Utilities;
using Evritra.Vantage;
using Evritra.Vantage.RpcCommon;

namespace BrariRo.ServiceHandlers
{
    /// <summary>
    /// Scan state lives in instance fields, so start, poll and cancel calls only see each other's
    /// work when they all go through the one instance returned by Instance().
    /// </summary>
    public class HardwareService : BaseService
    {
        /// <summary>
        /// Contract name sent with every request built here; each of the four command names below
        /// selects one operation on it.
        /// </summary>
        private const string ContractName = "SystemManagement.HardwareScan.General";
        private const string GetItemsToScanCommandName = "Get-ItemsToScan";
        private const string DoScanCommandName = "Do-Scan";
        private const string CancelScanCommandName = "Cancel-Scan";
        private const string GetStatusCommandName = "Get-Status";
        /// <summary>
        /// Identifier passed to every RpcClient this class creates.
        /// </summary>
        private const string RpcClientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
        /// <summary>
        /// Language sent on the availability request and on each module scan request.
        /// </summary>
        private const string LangEn = "en";

        /// <summary>
        /// Guards changes to the snapshot's contents during device discovery, result merging and
        /// cancel, so the code paths that take it do not interleave with each other.
        /// </summary>
        private readonly object _hardwareLock = new object();

        /// <summary>
        /// Lazily created by Instance(); because the field is public and writable, any assignment
        /// to it replaces the instance that later Instance() calls return.
        /// </summary>
        public static HardwareService Singleton = null;

        private static readonly Object SingleLocker = new Object();

        /// <summary>
        /// Double-checked creation: the unlocked test skips locking once the instance exists, and
        /// the second test inside the lock stops two threads that both saw null from each creating
        /// one.
        /// </summary>
        public static HardwareService Instance()
        {
            if (Singleton == null)
            {
                lock (SingleLocker)
                {
                    if (Singleton == null)
                    {
                        Singleton = new HardwareService();
                    }
                }
            }

            return Singleton;
        }

        /// <summary>
        /// True from the moment a start request accepts a scan until StartRun finishes, whatever
        /// its outcome; start requests read and set it under IsRunningLocker.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// The snapshot serialized back to every caller. Each accepted start and each rejected
        /// start replaces it wholesale, and cancel or poll also replace it when no scan is running
        /// or none has run.
        /// </summary>
        private Model.Hardware.SysDiagData _sysDiagData;

        /// <summary>
        /// Modules requested for a custom scan; empty for a simple scan. FindDevice reads it to
        /// choose the test group and to pick categories in the custom branch.
        /// </summary>
        private List<Model.Hardware.Module> _specifiedModules;

        /// <summary>
        /// Chooses which branch FindDevice uses to turn the contract's categories into modules.
        /// </summary>
        private Model.Hardware.ScanType _scanType;

        /// <summary>
        /// Static, so start requests are serialized across every instance, not only the singleton.
        /// </summary>
        private static readonly Object IsRunningLocker = new Object();

        /// <summary>
        /// Starts a simple scan unless one is already running or IsResourceUsage reports other
        /// work. The remote status checks run inside the lock, so a second caller waits for them
        /// instead of starting a duplicate scan.
        /// </summary>
        public String HandleSysDiagRequest()
        {
            lock (IsRunningLocker)
            {
                if (_isRunning)
                {
                    // A second start while one runs gets the live snapshot, so its caller simply
                    // joins in polling the running scan.
                    return JsonConvert.SerializeObject(_sysDiagData);
                }

                if (IsResourceUsage())
                {
                    _sysDiagData = new Model.Hardware.SysDiagData();
                    // A rejected start replaces the previous snapshot, so pollers lose any earlier
                    // scan's results and see only ResourceUsage.
                    _sysDiagData.Exception = Model.Comm.ExceptionEnum.ResourceUsage;
                    return JsonConvert.SerializeObject(_sysDiagData);
                }
                else
                {
                    // A simple scan ignores requested modules; FindDevice then takes only the
                    // first category the contract reports.
                    _scanType = Model.Hardware.ScanType.SimpleScan;
                    _specifiedModules = new List<Model.Hardware.Module>();
                }

                // Set before the background run starts, so a start request arriving right after
                // this one returns the snapshot instead of launching a second scan.
                _isRunning = true;
                /**
                 * Init _sysDiagData
                 */
                _sysDiagData = new Model.Hardware.SysDiagData();
                // Wait and no progress until FindDevice overwrites Exception with the outcome of
                // the availability call.
                _sysDiagData.Exception = Model.Comm.ExceptionEnum.Wait;
                _sysDiagData.RunProgress = Model.Comm.ProgressStatus.None;
                // Machine identifiers come from DeviceService's detect response and are copied
                // into the snapshot once per scan.
                PayloadTypes.DeviceService.DetectResponse detectResponse = DeviceService.Instance().WrapDetectResponse();
                _sysDiagData.MTM = detectResponse.Mtm;
                _sysDiagData.SN = detectResponse.Sn;
                // Captured as true here; GetSysDiagRunState refreshes it from _isRunning on each
                // poll, because StartRun clears the field but not this copy.
                _sysDiagData.IsRunning = _isRunning;
                // Local date as yyyy-MM-dd; HandleDsResponse replaces it with the first ten
                // characters of the scan's start date when one arrives.
                _sysDiagData.TestDate = DateTime.Now.ToString("yyyy-MM-dd");

                /**
                 * Invoke by another thread, avoid ST timeout.
                 */
                new Action(StartRun).BeginInvoke(null, null);

                // Returns the initial snapshot at once; callers poll GetSysDiagRunState for
                // progress and results.
                return JsonConvert.SerializeObject(_sysDiagData);
            }
        }



        /// <summary>
        /// Same gating and initialization as HandleSysDiagRequest, but for a custom scan limited to
        /// the modules in the JSON list. A null or empty argument yields an empty module list, so
        /// FindDevice adds no modules and the scan queues no tests.
        /// </summary>
        public String HandleRunModuleBasedDiagRequest(String modules)
        {

            lock (IsRunningLocker)
            {
                if (_isRunning)
                {
                    return JsonConvert.SerializeObject(_sysDiagData);
                }

                if (IsResourceUsage())
                {
                    _sysDiagData = new Model.Hardware.SysDiagData();
                    _sysDiagData.Exception = Model.Comm.ExceptionEnum.ResourceUsage;
                    return JsonConvert.SerializeObject(_sysDiagData);
                }


                /**
                 * parse module info into memory.
                 */
                _scanType = Model.Hardware.ScanType.CustomScan;
                if (!String.IsNullOrEmpty(modules))
                {
                    // Each entry's Name is matched case-insensitively against category names in
                    // FindDevice, and its DiagType decides which tests are queued and whether the
                    // availability query asks for All.
                    _specifiedModules = JsonConvert.DeserializeObject<List<Model.Hardware.Module>>(modules);
                }
                else
                {
                    _specifiedModules = new List<Model.Hardware.Module>();
                }
                _isRunning = true;
                /**
                 * Init _sysDiagData
                 */
                _sysDiagData = new Model.Hardware.SysDiagData();
                _sysDiagData.Exception = Model.Comm.ExceptionEnum.Wait;
                _sysDiagData.RunProgress = Model.Comm.ProgressStatus.None;
                PayloadTypes.DeviceService.DetectResponse detectResponse = DeviceService.Instance().WrapDetectResponse();
                _sysDiagData.MTM = detectResponse.Mtm;
                _sysDiagData.SN = detectResponse.Sn;
                _sysDiagData.IsRunning = _isRunning;
                _sysDiagData.TestDate = DateTime.Now.ToString("yyyy-MM-dd");

                /**
                 * Invoke by another thread, avoid ST timeout.
                 */
                new Action(StartRun).BeginInvoke(null, null);

                return JsonConvert.SerializeObject(_sysDiagData);
            }
        }

        /// <summary>
        /// Asks the contract to cancel when a scan is running and records whether it agreed;
        /// otherwise replaces the snapshot with a WrongRequest one. Any exception from the call or
        /// parsing is logged, and the current snapshot is still returned.
        /// </summary>
        public String HandleSysDiagCancelRequest()
        {
            try
            {
                if (_isRunning)
                {
                    String request = BuildRequest(ContractName, CancelScanCommandName, null);
                    RpcClient client = new RpcClient(RpcClientId);
                    string response = client.MakeRequest(request, null, null);
                    BaseResponse csBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(response);
                    LogUtil.Logger.Info("csBaseResponse=" + JsonConvert.SerializeObject(csBaseResponse));
                    CancelScanResponse cancelScanResponse = SerializeUtil.Serialization<CancelScanResponse>.FromJson(csBaseResponse.Payload);
                    lock (_hardwareLock)
                    {
                        // Only a status that reads OK after trimming and upper-casing counts, so "
                        // ok " sets IsCanceled and anything else, including an empty status,
                        // clears it. A true flag makes DoScanCallBack answer NON_SUCCESS on its
                        // next progress message.
                        if (!String.IsNullOrEmpty(cancelScanResponse.CancelStatus) && "OK".Equals((cancelScanResponse.CancelStatus.Trim().ToUpper())))
                        {
                            _sysDiagData.IsCanceled = true;
                        }
                        else
                        {
                            _sysDiagData.IsCanceled = false;
                        }
                    }
                }
                else
                {
                    // Without a running scan there is nothing to cancel, so the caller gets a
                    // WrongRequest snapshot, which also discards a finished scan's results.
                    _sysDiagData = new Model.Hardware.SysDiagData();
                    _sysDiagData.Exception = Model.Comm.ExceptionEnum.WrongRequest;
                }
            }
            catch (Exception e)
            {
                LudpService.Instance().SendLog(e);
            }

            return JsonConvert.SerializeObject(_sysDiagData);
        }

        /// <summary>
        /// Poll entry point: takes no lock and only serializes the current snapshot, creating a
        /// WrongRequest placeholder when no start request has run yet.
        /// </summary>
        public String GetSysDiagRunState()
        {
            if (_sysDiagData == null)
            {
                _sysDiagData = new Model.Hardware.SysDiagData();
                _sysDiagData.Exception = Model.Comm.ExceptionEnum.WrongRequest;
                _sysDiagData.RunProgress = Model.Comm.ProgressStatus.None;
            }

            _sysDiagData.IsRunning = _isRunning;
            return JsonConvert.SerializeObject(_sysDiagData);
        }

        /// <summary>
        /// Background body of an accepted start. FindDevice must run first because DoScan builds
        /// its requests from the modules, devices and tests FindDevice put into the snapshot.
        /// </summary>
        public void StartRun()
        {
            /**
             * Invoke step by step.
             */
            try
            {
                FindDevice();
                DoScan();
            }
            catch (Exception e)
            {
                // Any exception escaping either step is logged and shows up to pollers as
                // UnhandledException.
                LudpService.Instance().SendLog(e);
                _sysDiagData.Exception = Model.Comm.ExceptionEnum.UnhandledException;
            }
            finally
            {
                // Cleared on every exit, so a failed scan never blocks the next start request.
                _isRunning = false;
            }

        }

        /// <summary>
        /// Calls Get-ItemsToScan and turns the returned categories, groups, metadata and tests into
        /// snapshot modules, devices and test lists, registering each device in DeviceMap for later
        /// result matching. It runs under _hardwareLock, so progress merges and cancel wait until
        /// the structure is built. It returns without doing any work if no snapshot exists.
        /// </summary>
        public void FindDevice()
        {
            lock (_hardwareLock)
            {
                if (_sysDiagData == null)
                {
                    return;
                }
                /**
                 * Invoke GetIst and fill the SysDiagData
                 */
                try
                {
                    ScanAvailabilityRequest scanAvailabilityRequest = new ScanAvailabilityRequest()
                    {
                        Lang = LangEn,
                    };
                    // Quick by default; a custom scan switches to All as soon as one requested
                    // module has DiagType 1, so a single such module widens the availability query
                    // for all of them.
                    scanAvailabilityRequest.TestGroup = TestType.Quick.ToString();
                    /**
                     * TestGroup is used here to determine whether the simple Quick Diag or the Full Diag scan is carried
                     * out as requested by the UI
                     */
                    if (_scanType.Equals(Model.Hardware.ScanType.CustomScan))
                    {
                        foreach (Model.Hardware.Module module in _specifiedModules)
                        {
                            if (module.DiagType == 1)
                            {
                                scanAvailabilityRequest.TestGroup = TestType.All.ToString();
                                break;
                            }
                        }
                    }

                    String itsRequestJson = BuildRequest(ContractName, GetItemsToScanCommandName, scanAvailabilityRequest.ToJson());
                    RpcClient rpcClient = new RpcClient(RpcClientId);
                    string itsString = rpcClient.MakeRequest(itsRequestJson, null, null);
                    BaseResponse itsBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(itsString);
                    LogUtil.Logger.Info("itsBaseResponse=" + JsonConvert.SerializeObject(itsBaseResponse));
                    // Parsed before the error code is checked; a Percentage that is not an integer
                    // string throws, and the catch below records UnhandledException.
                    _sysDiagData.OverallProgress = Int32.Parse(itsBaseResponse.Percentage);
                    // A non-zero error code adds no modules and leaves Inited unset, so DoScan has
                    // nothing of this call's to send.
                    if (itsBaseResponse.Errorcode != 0)
                    {
                        _sysDiagData.Exception = Model.Comm.ExceptionEnum.UnhandledException;
                    }
                    else
                    {
                        // Exception moves from Wait to None only when the availability call
                        // succeeded.
                        _sysDiagData.Exception = Model.Comm.ExceptionEnum.None;
                        ItemsToScanResponse itsResponse = SerializeUtil.Serialization<ItemsToScanResponse>.FromJson(itsBaseResponse.Payload);
                        LogUtil.Logger.Info("itsResponse=" + JsonConvert.SerializeObject(itsResponse));

                        if (_scanType.Equals(Model.Hardware.ScanType.SimpleScan))
                        {
                            if (itsResponse.CategoryInformation != null && itsResponse.CategoryInformation.Count > 0)
                            {
                                // The break at the end of this loop means only the first category
                                // is built; a missing or empty category list adds nothing.
                                foreach (CategoryInformation categoryInformation in itsResponse.CategoryInformation)
                                {
                                    Model.Hardware.Module module = new Model.Hardware.Module();
                                    module.Name = categoryInformation.Name;
                                    module.ID = categoryInformation.Id;
                                    module.DisplayName = categoryInformation.Name;
                                    module.Inited = true;
                                    if (categoryInformation.Groups != null && categoryInformation.Groups.Count > 0)
                                    {
                                        foreach (Group group in categoryInformation.Groups)
                                        {
                                            // Groups without an Id are skipped entirely, since the
                                            // Id becomes the device ID used in DeviceMap keys and
                                            // scan requests.
                                            if (!String.IsNullOrEmpty(group.Id))
                                            {
                                                Model.Hardware.Device device = new Model.Hardware.Device();
                                                device.ID = group.Id;
                                                device.DisplayName = group.Name;
                                                if (group.MetaInformation != null && group.MetaInformation.Count > 0)
                                                {
                                                    foreach (InfoSummary md in group.MetaInformation)
                                                    {
                                                        // Attribute keys join name and index with an
                                                        // underscore, so Name "Slot" with Index "2" becomes
                                                        // "Slot_2"; when a key repeats, the first value is
                                                        // kept.
                                                        String mdKey = md.Name;
                                                        if (!String.IsNullOrEmpty(md.Index))
                                                        {
                                                            mdKey = (mdKey + "_" + md.Index);
                                                        }

                                                        if (!device.Attributes.ContainsKey(mdKey))
                                                        {
                                                            device.Attributes.Add(mdKey, md.Value);
                                                        }
                                                    }
                                                }
                                                if (group.Tests != null && group.Tests.Count > 0)
                                                {
                                                    foreach (TestInformationSummary testInfo in group.Tests)
                                                    {
                                                        if (!String.IsNullOrEmpty(testInfo.Id))
                                                        {
                                                            Model.Hardware.Test test = new Model.Hardware.Test();
                                                            test.ID = testInfo.Id;
                                                            test.Name = testInfo.Name;
                                                            test.ShortName = testInfo.Name;
                                                            test.GroupId = device.ID;
                                                            test.TestType = testInfo.GroupID;
                                                            // A simple scan queues only tests whose GroupID
                                                            // trims to "1" and never fills ETests.
                                                            if (!String.IsNullOrEmpty(testInfo.GroupID) && testInfo.GroupID.Trim().Equals("1"))
                                                            {
                                                                device.QTests.Add(test);
                                                            }
                                                        }
                                                    }
                                                }

                                                module.Devices.Add(device);

                                                // Keyed by trimmed, lowercased module name and
                                                // device ID; a device whose key comes back empty
                                                // stays in the module but cannot receive results in
                                                // HandleDsResponse.
                                                String key = GetDeviceKey(module.Name, device.ID);
                                                if (!string.IsNullOrWhiteSpace(key))
                                                {
                                                    _sysDiagData.DeviceMap.Add(key, device);
                                                }
                                            }
                                        }
                                    }
                                    _sysDiagData.Modules.Add(module);
                                    // One module enough, avoid invoke slow down after Item client changed
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (itsResponse.CategoryInformation != null && itsResponse.CategoryInformation.Count > 0)
                            {

                                // The outer loop runs over requested modules, so output order
                                // follows the request list. The break after a match means each
                                // request takes only the first category with its name. A request
                                // naming no reported category adds nothing.
                                foreach (Model.Hardware.Module reqModule in _specifiedModules)
                                {
                                    foreach (CategoryInformation categoryInformation in itsResponse.CategoryInformation)
                                    {
                                        // Names are compared after trimming and upper-casing, so a
                                        // requested " storage " matches a category named
                                        // "Storage".
                                        if (!String.IsNullOrEmpty(reqModule.Name) && !String.IsNullOrEmpty(categoryInformation.Name) && reqModule.Name.Trim().ToUpper().Equals(categoryInformation.Name.Trim().ToUpper()))
                                        {
                                            Model.Hardware.Module module = new Model.Hardware.Module();
                                            module.Name = categoryInformation.Name;
                                            module.ID = categoryInformation.Id;
                                            module.DisplayName = categoryInformation.Name;
                                            module.Inited = true;
                                            if (categoryInformation.Groups != null && categoryInformation.Groups.Count > 0)
                                            {
                                                foreach (Group group in categoryInformation.Groups)
                                                {
                                                    if (!String.IsNullOrEmpty(group.Id))
                                                    {
                                                        Model.Hardware.Device device = new Model.Hardware.Device();
                                                        device.ID = group.Id;
                                                        device.DisplayName = group.Name;
                                                        if (group.MetaInformation != null && group.MetaInformation.Count > 0)
                                                        {
                                                            foreach (InfoSummary md in group.MetaInformation)
                                                            {
                                                                String mdKey = md.Name;
                                                                if (!String.IsNullOrEmpty(md.Index))
                                                                {
                                                                    mdKey = (mdKey + "_" + md.Index);
                                                                }

                                                                if (!device.Attributes.ContainsKey(mdKey))
                                                                {
                                                                    device.Attributes.Add(mdKey, md.Value);
                                                                }
                                                            }
                                                        }
                                                        if (group.Tests != null && group.Tests.Count > 0)
                                                        {
                                                            foreach (TestInformationSummary testInfo in group.Tests)
                                                            {
                                                                if (!String.IsNullOrEmpty(testInfo.Id))
                                                                {
                                                                    Model.Hardware.Test test = new Model.Hardware.Test();
                                                                    test.ID = testInfo.Id;
                                                                    test.Name = testInfo.Name;
                                                                    test.ShortName = testInfo.Name;
                                                                    test.GroupId = device.ID;
                                                                    test.TestType = testInfo.GroupID;
                                                                    // DiagType 0 queues only GroupID "1" tests into
                                                                    // QTests, and DiagType 1 also puts GroupID "2" tests
                                                                    // into ETests. Any other DiagType leaves the device
                                                                    // with no tests, though it is still added and
                                                                    // registered.
                                                                    if (reqModule.DiagType == 0 && !String.IsNullOrEmpty(testInfo.GroupID) && testInfo.GroupID.Trim().Equals("1"))
                                                                    {
                                                                        device.QTests.Add(test);
                                                                    }
                                                                    if (reqModule.DiagType == 1)
                                                                    {
                                                                        if (!String.IsNullOrEmpty(testInfo.GroupID) && testInfo.GroupID.Trim().Equals("1"))
                                                                        {
                                                                            device.QTests.Add(test);
                                                                        }
                                                                        if (!String.IsNullOrEmpty(testInfo.GroupID) && testInfo.GroupID.Trim().Equals("2"))
                                                                        {
                                                                            device.ETests.Add(test);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The device is added to the module even when it
                                                        // ended up with no queued tests.
                                                        module.Devices.Add(device);
                                                        {

                                                            String key = GetDeviceKey(module.Name, device.ID);
                                                            if (!string.IsNullOrWhiteSpace(key))
                                                            {
                                                                _sysDiagData.DeviceMap.Add(key, device);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            _sysDiagData.Modules.Add(module);
                                            // One module enough, avoid invoke slow down after Item client changed
                                            break;
                                        }

                                    }
                                }


                            }
                        }
                        // Set only after a successful availability call, once every module has
                        // been built.
                        _sysDiagData.Inited = true;
                    }
                }
                catch (Exception e)
                {
                    // Failures here are logged and recorded rather than rethrown, so StartRun
                    // still goes on to DoScan with whatever was built.
                    LudpService.Instance().SendLog(e);
                    _sysDiagData.Exception = Model.Comm.ExceptionEnum.UnhandledException;
                }

            }
        }

        /// <summary>
        /// Sends one Do-Scan request holding a ScanRequest per snapshot module and waits for its
        /// final response while progress arrives through DoScanCallBack. When no exception escapes,
        /// it ends by setting OverallProgress to 100 and Complete, so pollers can tell the run has
        /// finished.
        /// </summary>
        public void DoScan()
        {

            DoScanRequest doScanRequest = new DoScanRequest();
            List<ScanRequest> requests = new List<ScanRequest>();
            foreach (Model.Hardware.Module module in _sysDiagData.Modules)
            {
                ScanRequest request = new ScanRequest();
                /**
                 * Here use ID but not Name.
                 */
                request.Lang = LangEn;
                request.ModuleId = module.ID;
                foreach (Model.Hardware.Device device in module.Devices)
                {
                    // Within each device, ETests are listed before QTests; each entry sends the
                    // module ID in its ModuleName field and the device ID as GroupId.
                    foreach (Model.Hardware.Test testE in device.ETests)
                    {
                        TestRequest testRequest = new TestRequest();
                        testRequest.GroupId = testE.GroupId;
                        testRequest.TestType = testE.TestType;
                        testRequest.Id = testE.ID;
                        testRequest.ModuleName = module.ID;
                        request.Tests.Add(testRequest);
                    }
                    foreach (Model.Hardware.Test testQ in device.QTests)
                    {
                        TestRequest testRequest = new TestRequest();
                        testRequest.GroupId = testQ.GroupId;
                        testRequest.TestType = testQ.TestType;
                        testRequest.Id = testQ.ID;
                        testRequest.ModuleName = module.ID;
                        request.Tests.Add(testRequest);
                    }
                }
                requests.Add(request);
            }
            // A snapshot with no modules skips the call entirely; a module with no tests still
            // yields a request.
            if (requests.Count > 0)
            {
                doScanRequest.Requests = requests;
                String dsRequestJson = BuildRequest(ContractName, DoScanCommandName, doScanRequest.ToJson());
                // Response expected to be blocked here
                RpcClient rpcClient = new RpcClient(RpcClientId);
                // DoScanCallBack is handed to the client for progress messages while this call
                // waits for the final response.
                String dsResponseString = rpcClient.MakeRequest(dsRequestJson,
                    DoScanCallBack, null);
                BaseResponse dsBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(dsResponseString);
                LudpService.Instance().Info("dsBaseResponse=" + JsonConvert.SerializeObject(dsBaseResponse));
                if (dsBaseResponse.Errorcode != 0)
                {
                    // Error code 499 is recorded as a cancellation rather than a failure; any
                    // other non-zero code becomes UnhandledException.
                    if (dsBaseResponse.Errorcode == 499)
                    {
                        _sysDiagData.IsCanceled = true;
                    }
                    else
                    {
                        _sysDiagData.Exception = Model.Comm.ExceptionEnum.UnhandledException;
                    }
                }
                else
                {
                    // The final response is merged the same way as progress messages.
                    DoScanResponse doScanResponse = SerializeUtil.Serialization<DoScanResponse>.FromJson(dsBaseResponse.Payload);
                    HandleDsResponse(doScanResponse);
                    // This value, like the average computed in HandleDsResponse, is replaced by
                    // the 100 set below.
                    _sysDiagData.OverallProgress = doScanResponse.PercentageComplete;
                }
            }
            _sysDiagData.OverallProgress = 100;
            _sysDiagData.Complete = true;
        }

        /// <summary>
        /// Progress handler given to the Do-Scan call. Once cancel has set IsCanceled, it returns
        /// NON_SUCCESS without parsing the message. A message with a non-zero error code also
        /// returns NON_SUCCESS and marks UnhandledException. Otherwise the progress is merged
        /// through HandleDsResponse and SUCCESS is returned.
        /// </summary>
        public RpcCallbackResult DoScanCallBack(string doScanProgress)
        {
            LudpService.Instance().Info("doScanProgress=" + doScanProgress);
            RpcCallbackResult rpcCallbackResult = RpcCallbackResult.SUCCESS;
            if (_sysDiagData.IsCanceled)
            {
                rpcCallbackResult = RpcCallbackResult.NON_SUCCESS;
                return rpcCallbackResult;
            }
            BaseResponse dsBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(doScanProgress);
            if (dsBaseResponse.Errorcode != 0)
            {
                _sysDiagData.Exception = Model.Comm.ExceptionEnum.UnhandledException;
                rpcCallbackResult = RpcCallbackResult.NON_SUCCESS;
            }
            else
            {
                DoScanResponse doScanResponse = SerializeUtil.Serialization<DoScanResponse>.FromJson(dsBaseResponse.Payload);
                HandleDsResponse(doScanResponse);
            }
            return rpcCallbackResult;
        }

        /// <summary>
        /// Asks the contract through Get-Status, with no payload, whether a hardware scan is
        /// already in progress; IsResourceUsage calls it before a new start is allowed.
        /// </summary>
        public Boolean IsInProgress()
        {
            String hssRequestJson = BuildRequest(ContractName, GetStatusCommandName, null);
            RpcClient rpcClient = new RpcClient(RpcClientId);
            String hssResponseString = rpcClient.MakeRequest(hssRequestJson, null, null);
            BaseResponse hssBaseResponse = JsonConvert.DeserializeObject<BaseResponse>(hssResponseString);
            HardwareScanStatusResponse hardwareScanStatusResponse = SerializeUtil.Serialization<HardwareScanStatusResponse>.FromJson(hssBaseResponse.Payload);
            LudpService.Instance().Info("hssResponse=" + JsonConvert.SerializeObject(hardwareScanStatusResponse));
            return hardwareScanStatusResponse.IsScanInProgress;
        }

        /// <summary>
        /// Merges a Do-Scan response into the snapshot under _hardwareLock. It copies overall
        /// progress, final result code and start date, then finds each group's device through
        /// DeviceMap and updates its matching tests. Groups with no Id or no registered device are
        /// skipped.
        /// </summary>
        private void HandleDsResponse(DoScanResponse dsResponse)
        {
            lock (_hardwareLock)
            {
                _sysDiagData.OverallProgress = dsResponse.PercentageComplete;
                _sysDiagData.FinalResultCode = dsResponse.FinalResultCode;
                // Needs at least ten characters; a longer start date contributes its first ten,
                // the same length as the yyyy-MM-dd date set at start.
                if (!String.IsNullOrEmpty(dsResponse.StartDate) && dsResponse.StartDate.Length > 9)
                {
                    _sysDiagData.TestDate = dsResponse.StartDate.Substring(0, 10);
                }
                int testProgress = 0;
                int testCount = 0;

                if (dsResponse.Responses != null && dsResponse.Responses.Count > 0)
                {

                    foreach (ScanResponse response in dsResponse.Responses)
                    {
                        if (response.GroupResults != null && response.GroupResults.Count > 0)
                        {
                            foreach (GroupResult gr in response.GroupResults)
                            {
                                if (!string.IsNullOrEmpty(gr.Id))
                                {
                                    Model.Hardware.Device device = null;


                                    // Uses the same key scheme as registration, built from the
                                    // group's ModuleName and Id.
                                    String key = GetDeviceKey(gr.ModuleName, gr.Id);
                                    if (!string.IsNullOrWhiteSpace(key))
                                    {
                                        _sysDiagData.DeviceMap.TryGetValue(key, out device);
                                    }


                                    if (device != null)
                                    {
                                        device.ResultCode = gr.ResultCode.ToString();
                                        Boolean devicePassed = true;
                                        if (gr.TestResults != null && gr.TestResults.Count > 0)
                                        {
                                            // testCount and testProgress cover every reported test
                                            // of every matched device, including results whose ID
                                            // matches none of that device's tests.
                                            testCount = testCount + gr.TestResults.Count;

                                            foreach (TestResult tr in gr.TestResults)
                                            {
                                                // An empty PercentageComplete counts as 0; a
                                                // non-numeric one throws out of this method.
                                                testProgress = testProgress + (String.IsNullOrEmpty(tr.PercentageComplete) ? 0 : Int32.Parse(tr.PercentageComplete));

                                                // A result ID is compared case-insensitively against
                                                // both QTests and ETests; in each list only the
                                                // first matching test is updated.
                                                foreach (Model.Hardware.Test qTest in device.QTests)
                                                {
                                                    if (!string.IsNullOrEmpty(tr.ID) && qTest.ID.ToUpper().Equals(tr.ID.ToUpper()))
                                                    {
                                                        qTest.Progress = (String.IsNullOrEmpty(tr.PercentageComplete) ? 0 : Int32.Parse(tr.PercentageComplete));
                                                        // Anything other than Pass or Warning for a matched
                                                        // test marks the device as not passed.
                                                        if (!(tr.Result.Equals(TestResultType.Pass) || tr.Result.Equals(TestResultType.Warning)))
                                                        {
                                                            devicePassed = false;
                                                        }
                                                        qTest.Result = ParseTestResult(tr.Result);
                                                        // Elapsed time is written only when the result
                                                        // carries one, so an empty value keeps the test's
                                                        // earlier time.
                                                        if (!String.IsNullOrEmpty(tr.ElappsedMilliseconds))
                                                        {
                                                            qTest.TimeElepsed = Int32.Parse(tr.ElappsedMilliseconds);
                                                        }
                                                        break;
                                                    }
                                                }

                                                foreach (Model.Hardware.Test eTest in device.ETests)
                                                {
                                                    if (!string.IsNullOrEmpty(tr.ID) && eTest.ID.ToUpper().Equals(tr.ID.ToUpper()))
                                                    {
                                                        eTest.Progress = (String.IsNullOrEmpty(tr.PercentageComplete) ? 0 : Int32.Parse(tr.PercentageComplete));
                                                        if (!(tr.Result.Equals(TestResultType.Pass) || tr.Result.Equals(TestResultType.Warning)))
                                                        {
                                                            devicePassed = false;
                                                        }
                                                        eTest.Result = ParseTestResult(tr.Result);
                                                        if (String.IsNullOrEmpty(tr.ElappsedMilliseconds)) break;
                                                        eTest.TimeElepsed = Int32.Parse(tr.ElappsedMilliseconds);
                                                        break;
                                                    }
                                                }

                                            }
                                        }
                                        // Result is only ever set to 1 here; a device with a
                                        // failing test keeps whatever Result it already had, and a
                                        // device with no test results counts as passed.
                                        if (devicePassed)
                                        {
                                            device.Result = 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (testCount != 0)
                    {
                        // Integer average of the per-test percentages, replacing the
                        // PercentageComplete copied at the top: results of 100, 50 and 0 give 150
                        // / 3 = 50, and 100 with 45 gives 145 / 2 = 72.
                        _sysDiagData.OverallProgress = testProgress / testCount;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a test result to the integer code stored on the snapshot's tests: Fail 0, Pass 1,
        /// NotStarted, InProgress and Na 2, Warning 3, Cancelled 4, and 5 for any other value.
        /// </summary>
        private int ParseTestResult(TestResultType testResultType)
        {
            int res = 5;
            switch (testResultType)
            {
                case TestResultType.NotStarted:
                    res = 2;
                    break;
                case TestResultType.InProgress:
                    res = 2;
                    break;
                case TestResultType.Pass:
                    res = 1;
                    break;
                case TestResultType.Fail:
                    res = 0;
                    break;
                case TestResultType.Warning:
                    res = 3;
                    break;
                case TestResultType.Cancelled:
                    res = 4;
                    break;
                case TestResultType.Na:
                    res = 2;
                    break;
                default:
                    res = 5;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Builds the DeviceMap key as the trimmed, lowercased module name, a hyphen and the
        /// trimmed, lowercased device ID, so " Storage " and "Ab1" give "storage-ab1". Returns an
        /// empty string if either part is null or empty, which callers treat as no key.
        /// </summary>
        private String GetDeviceKey(String moduleName, String deviceId)
        {
            String key = string.Empty;

            if (string.IsNullOrEmpty(moduleName) || string.IsNullOrEmpty(deviceId))
            {
                return key;
            }
            key = moduleName.Trim().ToLower() + "-" + deviceId.Trim().ToLower();

            return key;
        }

        /// <summary>
        /// True when either a hardware scan or the DriverService reports work in progress; the
        /// driver check is skipped once the hardware check answers true. Each remote check is timed
        /// and its duration logged.
        /// </summary>
        private bool IsResourceUsage()
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            bool isInProgress = IsInProgress();
            stopwatch.Stop();
            LudpService.Instance().Info("get haredware IsInProgress Milliseconds=" + stopwatch.ElapsedMilliseconds);
            if (isInProgress)
            {
                return isInProgress;
            }

            stopwatch.Restart();
            isInProgress = DriverService.Instance().IsInProgress();
            stopwatch.Stop();
            LudpService.Instance().Info("get adup IsInProgress Milliseconds=" + stopwatch.ElapsedMilliseconds);
            return isInProgress;
        }
    }
}
