/*
 * Runs a measuring application whose setup comes from a file or http source, and keeps a WCF
 * control host open so remote clients can start and stop it. A mode change from the control
 * service or FireChangeMeasuringMode saves the start flag and then either starts (create,
 * configure, activate) or stops the application. The application's own events can trigger a
 * restart loop, forward state changes to the control service or end the process. All work on the
 * application instance is serialized on lockObject, and onlyOneAtATime keeps a mode change and a
 * restart from overlapping. Host faults and closes lead to a new host or a five-second retry timer
 * until StopService or Dispose sets stopService.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.ControlService;
using NorsaVex.Common.Util;
using CmmPerfmon;
using MeasStateType = NorsaVex.CMM.ControlService.MeasStateType;
using System.Threading.Tasks;

namespace NorsaVex.CMM
{
    public class CmmApplicationController : IDisposable
    {
        private readonly ILog log = KLogger.GetLogger("NorsaVex.CMM.CmmApplicationController");

        /// <summary>
        /// Guards CMM, controlService.CMM and SetupConfigFilePath. C# locks are re-entrant, so
        /// StartCmm can lock and then call CreateCmmApplication and StopCmm, which lock it again on
        /// the same thread.
        /// </summary>
        readonly object lockObject = new object();

        /// <summary>
        /// The application currently in use; null before the first start and after StopCmm. Only
        /// CreateCmmApplication assigns a non-null value.
        /// </summary>
        private CmmApplication CMM;
        private readonly string appConfigFilePath;
        private MeasStateType TargetState = MeasStateType.Undefined;
        private ControlService.ControlService controlService;
        private ServiceHost controlHost;
        private Task restartTask;
        /// <summary>
        /// Set while a mode change or restart is in progress, so that a second request arriving
        /// meanwhile returns at once. It is set and tested under lockObject and cleared in finally
        /// blocks only by the caller that set it.
        /// </summary>
        private bool onlyOneAtATime;
        /// <summary>
        /// When true, HostClosed and StartServiceHost do nothing, so a host closed on purpose is
        /// not reopened.
        /// </summary>
        private bool stopService;
        /// <summary>
        /// Retry timer created by HostClosed once a direct reopen fails; disposed by HostOpened and
        /// Dispose.
        /// </summary>
        private Timer HostStarter;
        private bool IsRunningAsWindowsService = false;
        /// <summary>
        /// Checked before a restart task is created and on each pass of its loop, so setting it
        /// stops further start attempts after the current one.
        /// </summary>
        public bool CancelRestart { get; set; }

        /// <summary>
        /// Setup source (file path or http URL) used by the last CreateCmmApplication call. It is
        /// assigned before validation, so it may hold a path that failed.
        /// </summary>
        public string SetupConfigFilePath { get; private set; }

        /// <summary>
        /// filePath is the application config file. The start-on-start flag is saved to it, and it
        /// is read to build the setup URL.
        /// </summary>
        public CmmApplicationController(string filePath, bool serviceMode = false)
        {
            this.IsRunningAsWindowsService = serviceMode;
            this.appConfigFilePath = filePath;
        }

        /// <summary>
        /// Events are registered before Open so that the first Opened and Closed notifications
        /// reach this controller. stopService is cleared first so a close during startup goes
        /// through the reopen path. A failed Open is only logged; no retry timer is started here.
        /// </summary>
        public void Start()
        {
            // Starting CmmApplicationController
            log.Debug("Instanciating Control Service class");
            controlService = new ControlService.ControlService();

            log.Debug("Instanciating Control Service host");
            controlHost = new ServiceHost(controlService);

            log.Debug("Registering Host Events");
            RegisterControlHostEvents();

            log.Debug("Registering Control Service Class Events");
            controlService.OnChangeMeasureingMode += this.ControlService_OnChangeMeasureingMode;

            try
            {
                log.Debug("Opening Host");
                stopService = false;
                controlHost.Open();
                log.Debug("Opening Host successful");
            }
            catch (Exception e)
            {
                log.Error("ControlHost.Open failed", e);
            }
        }

        /// <summary>
        /// Runs the mode change on a pool thread so the caller returns at once; the sender shows up
        /// in the log as the string passed here.
        /// </summary>
        public void FireChangeMeasuringMode(CmmMeasuringState measTarget)
        {
            Task.Factory.StartNew(
                () =>
                {
                    log.Info("Firing ChangeMeasurementMode now!");
                    ControlService_OnChangeMeasureingMode("FireChangeMeasuringMode", measTarget);
                });
        }


        // this is the entry point for changing measuring state from controlserviceclass called by remote client
        private void ControlService_OnChangeMeasureingMode(object sender, CmmMeasuringState measTarget)
        {
            string errType = string.Empty;
            bool acquired = false;

            try
            {
                log.Info(sender + " changes Measuring Mode to: " + measTarget);
                currentState = measTarget;

                // CmmApplication start/stop can take a long time.
                // It's wrong if the same process to start/stop the CmmApplication
                // will be executed at the same time from the control unit
                lock (lockObject)
                {
                    if (this.onlyOneAtATime)
                        return;

                    onlyOneAtATime = true;
                    acquired = true;
                }

                log.Debug(string.Format("ApplicationController: {0} changes Mode: {1}", sender, measTarget));

                // Save measuring setting to cmm.config
                KApplicationHelper.SaveStartMeasuringOnStartStateToConfig(this.appConfigFilePath, measTarget.TargetState == MeasStateType.Running, out errType);

                // Start CmmApplication
                if ((measTarget.TargetState == MeasStateType.Running) & ( ((this.CMM == null) || (this.CMM.MeasuringState == MeasStateType.Stopped) || (this.CMM.MeasuringState == MeasStateType.Error))))
                {
                    log.Debug("ApplicationController: Starting CMM");
                    this.StartMeasuring(measTarget);
                    log.Debug("ApplicationController: Started CMM");
                }
                else if ((measTarget.TargetState == MeasStateType.Stopped) & ( ((this.CMM == null) || (this.CMM.MeasuringState == MeasStateType.Running)  || (this.CMM.MeasuringState == MeasStateType.Error))))
                {
                    // Stop CmmApplication
                    log.Debug("ApplicationController: Stopping CMM");
                    this.StopCmm();
                    log.Debug("ApplicationController: Stopped CMM");
                }

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                log.Error(errType);
            }
            finally
            {
                if (acquired)
                    this.onlyOneAtATime = false;
            }
        }

        /// <summary>
        /// Returns once the work is queued, so ControlService_OnChangeMeasureingMode clears its
        /// busy flag without waiting for the start. On failure it reports Error, stops the
        /// half-started application and queues a retry five seconds later, which runs only if
        /// currentState still targets Running both before and after the wait.
        /// </summary>
        public void StartMeasuring(CmmMeasuringState measTarget)
        {
            Task.Factory.StartNew(() =>
            {
                using(log4net.ThreadContext.Stacks[KLogger.Method].Push("StartMeasuring"))
                {
                    log.Info("StartMeasuring: Starting CMM");

                    if (!this.StartCmm(measTarget))
                    {
                        // Firing Event to show Error in GUI will not work while this routine is
                        // running because this routine was initiated back from GUI!
                        Task.Factory.StartNew(() =>
                        {
                            // Reports Error with a Running target through the same path the
                            // application's own state events take.
                            CMM_MeasStateChanged(this, new CmmMeasuringState { CurrentState = MeasStateType.Error, TargetState = MeasStateType.Running });
                        });
                        log.Error("Starting the CMM failed. Target State is " + currentState.TargetState.ToString());
                        // The failed CMM is stopped (keeping the target state) so that it
                        // releases its outputs, such as the text file, before the retry.
                        this.StopCmm(true);

                        if (currentState.TargetState == MeasStateType.Running)
                        { 
                            Task.Factory.StartNew(() =>
                            {
                            this.log.ShowMessage("Trying to start again in 5 seconds.");
                            Thread.Sleep(5000);
                            // Checked again after the sleep, because a Stopped request can arrive
                            // during the five seconds.
                            if (currentState.TargetState == MeasStateType.Running)
                                this.StartMeasuring(measTarget);
                        });}
                    }
                }
            });
        }

        /// <summary>
        /// Holds the lock across both steps so no stop or restart can run between creation and
        /// activation. When activation fails, the new application stays assigned to CMM, so the
        /// caller's StopCmm tears it down.
        /// </summary>
        bool StartCmm(CmmMeasuringState measuringState)
        {
            lock (lockObject)
            {
                using(log4net.ThreadContext.Stacks[KLogger.Method].Push("StartCmm"))
                {
                    if (!this.CreateCmmApplication(measuringState))
                    {
                        log.Debug("Creating CMM Application failed");
                        return false;
                    }
                    log.Debug("Creating CMM Application succesful");

                    if (!this.ActivateCmmApplication())
                    {
                        log.Error("Activating CMM Application failed");
                        return false;
                    }
                    log.Debug("Activating CMM Application succesful");

                    return true;
                }
            }
        }

        /// <summary>
        /// deactivate CMM application e.g. to start new configuration handling or close all sockets to peripherals
        /// note that in order to work on pvss the config file must be changed manually
        /// </summary>
        /// <param name="isRestarting">Is the StopProcedure called as Part of a Restart Call</param>
        public void StopCmm(bool isRestarting = false)
        {
            lock (this.lockObject)
            {
                using (log4net.ThreadContext.Stacks[KLogger.Method].Push("StopCmm"))
                {
                    log.Debug("Stopping CMM");
                    if (this.CMM != null)
                    {
                        log.Debug("Deactivating CMM");
                        this.CMM.Deactivate(isRestarting);
                        log.Debug("Deactivated CMM");

                        if (this.controlService.CMM != null)
                        {
                            this.controlService.CMM = null;
                        }

                        log.Debug("Unregistering CMM Events");
                        this.CMM.RestartService -= CMM_RestartService;
                        this.CMM.MeasStateChanged -= CMM_MeasStateChanged;
                        this.CMM.RestartRequired -= CMM_RestartRequired;
                        this.CMM.StartCompleted -= CMM_StartCompleted;

                        this.CMM = null;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the setup source. In service mode, or when no path has been used yet, it is built
        /// again from the app config; otherwise the last path is reused. If GetSetupFile returns an
        /// empty string, the overload stores it, validation fails, and the next call resolves the
        /// path again.
        /// </summary>
        public bool CreateCmmApplication( CmmMeasuringState measuringState)
        {
            lock (this.lockObject)
            {
                using (log4net.ThreadContext.Stacks[KLogger.Method].Push("CreateCmmApplication"))
                {
                    if (string.IsNullOrEmpty(this.SetupConfigFilePath) || this.IsRunningAsWindowsService)
                    {
                        return CreateCmmApplication(this.GetSetupFile(this.appConfigFilePath), measuringState);
                    }

                    log.Debug("Creating CMM Application");
                }
                return CreateCmmApplication(this.SetupConfigFilePath, measuringState);
            }
        }

        /// <summary>
        /// The running application is replaced only after the new one has been validated, created
        /// and configured, so a bad setup file leaves the current application running. The old one
        /// is stopped with isRestarting true just before the swap.
        /// </summary>
        public bool CreateCmmApplication( string configeFilePath, CmmMeasuringState measuringState)
        {
            lock (this.lockObject)
            {
                using (log4net.ThreadContext.Stacks[KLogger.Method].Push("CreateCmmApplication: " + configeFilePath))
                {
                    SetupConfigFilePath = configeFilePath;

                    if (!this.ValidateSetupFile(this.SetupConfigFilePath))
                    {
                        this.log.ErrorFormat("Setup File is invalid: {0}", this.SetupConfigFilePath);
                        return false;
                    }

                    CmmApplication newCMM = this.CreateCMM(this.SetupConfigFilePath);
                    if (newCMM == null)
                    {
                        this.log.Error("Failed to create CMM");
                        return false;
                    }

                    // Only the initiator and target are copied from the request; the rest of the
                    // measuring state comes from the deserialized setup.
                    newCMM.GetMeasuringState.Initiator = measuringState.Initiator;
                    newCMM.GetMeasuringState.TargetState = measuringState.TargetState;

                    this.log.Debug("Current Measuring State: " + newCMM.GetMeasuringState);

                    if (!this.ConfigureCMM(newCMM, this.SetupConfigFilePath))
                    {
                        this.log.Error("Failed to configure CMM");
                        return false;
                    }

                    this.StopCmm(true);
                    this.CMM = newCMM;
                    this.controlService.CMM = this.CMM;

                    return true;
                }
            }
        }

        /// <summary>
        /// Needs CMM to be set by CreateCmmApplication first. Any exception from Activate,
        /// including a missing CMM, is logged and turns into a false result.
        /// </summary>
        public bool ActivateCmmApplication()
        {
            lock (this.lockObject)
            {
                using (log4net.ThreadContext.Stacks[KLogger.Method].Push("ActivateCmmApplication"))
                {
                    var ret = false;

                    try
                    {
                        this.log.Debug("Activating CMM Application");
                        ret = this.CMM.Activate();
                    }
                    catch (Exception ex)
                    {
                        this.log.Error("Error while activating CMM Application", ex);
                    }

                    if (!ret)
                    {
                        this.log.Error(KResManager.GetResString("SM_ACTIVATECOMPONENTS_ERROR"));
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Events are subscribed before Configure runs, so anything Configure raises already
        /// reaches this controller. Returns false only for a null application or a failed
        /// Configure; trouble reading the packet queue flag is only logged.
        /// </summary>
        private bool ConfigureCMM(CmmApplication cmm, string configFile)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("ConfigureCMM"))
            {

                if (cmm == null)
                    return false;

                log.Debug("Configuring CMM environment");
                cmm.ServiceMode = this.IsRunningAsWindowsService;
                cmm.SetupFilename = configFile;

                //subscribe events
                log.Debug("Configuring CMM Events");
                cmm.RestartService += CMM_RestartService;
                cmm.MeasStateChanged += CMM_MeasStateChanged;
                cmm.RestartRequired += CMM_RestartRequired;
                cmm.StartCompleted += CMM_StartCompleted;

                try
                {
                    string loadFlagError;
                    // The flag is read from a fixed relative file name chosen by service mode, not
                    // from appConfigFilePath.
                    string configFilename =  IsRunningAsWindowsService ? "CMM.config" : "CMMApp.config";
                    cmm.SamPacketQueueEnabled = KApplicationHelper.LoadSamPacketQueueFlag(configFilename, out loadFlagError);
                    if (!string.IsNullOrEmpty(loadFlagError))
                    {
                        this.log.Warn("Unable to determine SamPacketQueueEnabled "
                                      + "flag value. " + loadFlagError);
                    }
                    this.log.Info($"SamPacketQueueEnabled: {cmm.SamPacketQueueEnabled}");
                }
                catch (Exception ex)
                {
                    log.Error("LoadSamPacketQueueFlag failed", ex);
                }

                // configure the CMM object
                if (!cmm.Configure())
                {
                   log.Error(KResManager.GetResString("SM_CONFIGURECOMPONENTS_ERROR"));
                   return false;
                }

                return true;
            }
        }


        /// <summary>
        /// The handler runs on a pool thread, so StartCompleted subscribers do not run on the
        /// application's own thread.
        /// </summary>
        private void CMM_StartCompleted(object sender, bool e)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("StartCompletedEvent"))
            {
                this.log.Debug($"Start Completed {(e ? "successfully" : "unsucessfully")}");
                Task.Factory.StartNew(() =>
                {
                    this.OnStartCompleted(e);
                });
            }
        }

        /// <summary>
        /// A second call is ignored while restartTask is set, and no task is created while
        /// CancelRestart is true.
        /// </summary>
        private void CMM_RestartRequired(object sender, EventArgs e)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("RestartRequiredEvent"))
            {
                log.Debug("Call for Restart");
                if (this.restartTask != null)
                    return;

                if (this.CancelRestart)
                    return;

                this.restartTask = Task.Factory.StartNew(() =>
                {
                    using (log4net.ThreadContext.Stacks[KLogger.Method].Push("RestartTask"))
                    {
                        bool acquired = false;
                        try
                        {
                            log.Debug("New Restart Task started");
                            lock (this.lockObject)
                            {

                                // An inactive or missing application means there is nothing to
                                // restart, so the task returns; its finally still clears
                                // restartTask.
                                bool cmmActive = false;
                                if (this.CMM != null)
                                    cmmActive = this.CMM.Active;
                                // ignore multiple and echoed calls
                                if (this.onlyOneAtATime || !cmmActive)
                                    return;

                                this.onlyOneAtATime = true;
                                acquired = true;

                                // restart session
                                int newVersion = this.CMM.SetupVersion;
                                int setupVersion = this.CMM.SetupVersion;

                                // CMM is null from here on, so the StartCmm below creates a fresh
                                // instance from SetupConfigFilePath (in service mode the path is
                                // resolved again).
                                StopCmm(true);  // stop service but keep target state

                                // choose "next" setup version or where has it gone?
                                int count = 0;
                                // The loop ends when a start succeeds, when the setup file on the
                                // server reports a SetupVersion greater than the one the stopped
                                // CMM was running, or when CancelRestart is set. For example, with
                                // version 7 in use and failing starts, the loop keeps going while
                                // the file still says 7 and ends once it says 8.
                                while ((setupVersion <= newVersion) && !this.CancelRestart)
                                {
                                    log.DebugFormat("Loading new setup from {0}", SetupConfigFilePath);
                                    XmlDocument xmlDoc = new XmlDocument();
                                    if (LoadXMLDocument(xmlDoc, SetupConfigFilePath))
                                    {
                                        try
                                        {
                                            setupVersion = Int32.Parse(xmlDoc.DocumentElement.SelectSingleNode("SetupVersion").InnerText);
                                        }
                                        catch
                                        {
                                            log.DebugFormat(KResManager.GetResString("SM_E_RESTART_READ_SETUP_VERSION"), SetupConfigFilePath);
                                            // An unreadable version counts as unchanged, so the
                                            // loop continues. If the whole document fails to load,
                                            // the previous value is kept.
                                            setupVersion = newVersion;
                                        }
                                    }
                                    else
                                    {
                                        log.DebugFormat(KResManager.GetResString("SM_E_RESTART_LOAD_CONFIGURATION"), SetupConfigFilePath);
                                    }
                                    log.DebugFormat("New Version {0}", setupVersion);

                                    if (count > 0)
                                        Monitor.Wait(this.lockObject, 5000);

                                    count += 1;
                                    log.DebugFormat("Attempt #{0} to start CMM", count);

                                    // The request carries only the service as initiator; the
                                    // target keeps the default of the property.
                                    if (!StartCmm(new CmmMeasuringState { Initiator = StateInitiator.CmmService }))
                                    {
                                        log.ErrorFormat("Attempt #{0} to start CMM failed", count);
                                        this.StopCmm(true);

                                        // With this increment and the one above, a failed attempt
                                        // costs two counts and two five-second waits. Attempt #1
                                        // fails, count becomes 2, this wait runs, the next pass
                                        // waits again and logs attempt #3.
                                        count += 1; 
                                        log.Debug("Sleep 5 seconds.");
                                        Monitor.Wait(this.lockObject, 5000);
                                    }
                                    else break;
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            log.Error("CMM_RestartRequired: ", exp);
                        }
                        finally
                        {
                            // This runs on every exit path, including the early return, and
                            // clears the flag only when this task set it.
                            if (acquired)
                                this.onlyOneAtATime = false;
                            log.Debug("Restart Task completed");
                            this.restartTask = null;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Every defined target state is passed to the control service unchanged, and nothing is
        /// passed when the control service is null. A value outside the enum throws.
        /// </summary>
        private void CMM_MeasStateChanged(object sender, CmmMeasuringState e)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("MeasStateChangedEvent"))
            {
                log.DebugFormat("applicationController: MeasStateChanged by {1} to {0}", e, sender);
                // forward state change
                switch (e.TargetState)
                {
                    case MeasStateType.Undefined:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    case MeasStateType.Error:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    case MeasStateType.Stopped:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    case MeasStateType.Running:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    case MeasStateType.ServiceStarted:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    case MeasStateType.ServiceRestarting:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    case MeasStateType.Pending:
                        this.controlService?.CmmMeasStateChanged(sender, e);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(e), e, null);
                }
            }
        }

        /// <summary>
        /// Ends the whole process at once; no Dispose or StopCmm runs first.
        /// </summary>
        private void CMM_RestartService(object sender, EventArgs e)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("RestartServiceEvent"))
            {
                log.FatalFormat("Killing the process. Windows will manage the service restart.");
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// The first element named CMM is deserialized into a CmmApplication. A load failure, a
        /// missing element or a deserialization error returns null, and the exception is logged.
        /// </summary>
        private CmmApplication CreateCMM(string configFile)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("CreateCMM"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                CmmApplication cmm;

                // load configuration from XML file. reqired for config of sockets etc...
                try
                {
                    if (!this.LoadXMLDocument(xmlDoc, configFile))
                    {
                        return null;
                    }
                    XmlNodeReader Node = new XmlNodeReader(xmlDoc.GetElementsByTagName("CMM")[0]);

                    XmlSerializer s = new XmlSerializer(typeof(CmmApplication));
                    Object o = s.Deserialize(Node);
                    cmm = (CmmApplication)o;
                    log.Debug(KResManager.GetResString("SET_CTRL_SVC_SUCCESS"));
                }
                catch (Exception ex)
                {
                    log.Error(KResManager.GetResFormatString("LOAD_SETUPFILE_XML_FAILED", configFile, ex.Message), ex);
                    return null;
                }

                log.Debug(KResManager.GetResString("LOAD_SETUPFILE_SUCCESS"));

                return cmm;
            }
        }

        /// <summary>
        /// WebRequest.Create picks an http or file request from the URI scheme, so the same code
        /// reads server and local setup files. A response failure or timeout (5000 ms) returns
        /// false. The stream is read as UTF-8.
        /// </summary>
        private bool LoadXMLDocument(XmlDocument xmlDoc, string filename)
        {
            WebRequest wrq = WebRequest.Create(filename);     // open stream
            wrq.Timeout = 5000;
            WebResponse wrs = null;
            try
            {
                wrs = wrq.GetResponse();
            }
            catch (Exception ex)
            {
                log.Error(KResManager.GetResFormatString("LOAD_SETUPFILE_WEBSERVICE_FAILED", filename, ex.Message));
                return false;
            }

            Stream ModelStream = wrs.GetResponseStream();
            StreamReader SModel = new StreamReader(ModelStream, Encoding.GetEncoding("utf-8"));

            if (xmlDoc == null)
                xmlDoc = new XmlDocument();

            try
            {
                // With no resolver the parser does not fetch external resources the document
                // refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(SModel);
            }
            catch (Exception ex)
            {
                log.Error(KResManager.GetResFormatString("LOAD_SETUPFILE_XML_FAILED", filename, ex.Message));
                // This only clears the local parameter; the false result is how the caller learns
                // that parsing failed.
                xmlDoc = null;
            }
            finally
            {
                SModel.Close();
                ModelStream.Close();
                wrs.Close();
            }

            return xmlDoc != null;
        }

        /// <summary>
        /// Validity here means only that the source can be opened as an http or file stream; the
        /// content is checked later by CreateCMM.
        /// </summary>
        private bool ValidateSetupFile(string fileName)
        {
            FileState state = this.GetFileState(fileName);
            
            // state must be Http or File
            if (state == FileState.NotExist)
            {
                log.Error(KResManager.GetResFormatString("SETUPFILE_NOT_EXISTS", fileName));
                return false;
            }

            log.Debug(KResManager.GetResString("READ_SETUPFILE_SUCCESS"));
            return true;
        }

        /// <summary>
        /// Opens the source and reports its kind from the request type. Any exception, such as a
        /// bad URI, an empty string or a missing file, gives NotExist. So does a readable stream
        /// from any other request type.
        /// </summary>
        private FileState GetFileState(string filename)
        {

            // default unknown
            FileState state = FileState.NotExist;

            WebRequest wrq;
            WebResponse wrs = null;
            Stream fileOrHttpStream = null;

            try
            {
                wrq = WebRequest.Create(filename);     // open stream
                wrs = wrq.GetResponse();
                fileOrHttpStream = wrs.GetResponseStream();

                if (fileOrHttpStream.CanRead)
                {
                    if (wrq is HttpWebRequest)
                    {
                        state = FileState.Http;
                    }
                    else if (wrq is FileWebRequest)
                    {
                        state = FileState.File;
                    }
                }

            }
            catch (Exception ex)
            {
                this.log.Warn($"GetFileState('{filename}'):", ex);
                state = FileState.NotExist;
            }
            finally
            {
                if (fileOrHttpStream != null)
                {
                    fileOrHttpStream.Close();
                }

                if (wrs != null)
                {
                    wrs.Close();
                }
            }
            return state;
        }

        private enum FileState
        {
            NotExist,
            Http,
            File
        }

        /// <summary>
        /// Returns the built URL only if it can be opened, and an empty string on any error. All
        /// three loads write to the same result, so the check below sees the message left by the
        /// last load.
        /// </summary>
        private string GetSetupFile(string configFilename)
        {
            string result;
            // get setup file path from registry/CMM.config
            string SetupServerName = KApplicationHelper.LoadSetupServerNameFromConfig(configFilename, out result);
            string SetupDBName = KApplicationHelper.LoadSetupDbNameFromConfig(configFilename, out result);
            string SetupCmmName = KApplicationHelper.LoadSetupCmmNameFromConfig(configFilename, out result);
            // The URL joins the server name, a fixed path, the database name and the cmm name with
            // a .cmm extension.
            string fileName = $"http://{SetupServerName}/{"Xplorer/config/cmm"}/{SetupDBName}/{SetupCmmName + ".cmm"}";

            if (result.Length > 0)
            {
                log.Error(result);
                return string.Empty;
            }

            if (fileName.Length <= 0)
            {
                log.Error(KResManager.GetResString("ENTRY_SETUPFILE_MISSING"));
                return string.Empty;
            }

            if (this.GetFileState(fileName) == FileState.NotExist)
            {
                log.Error(KResManager.GetResFormatString("SETUPFILE_NOT_EXISTS", fileName));
                return string.Empty;
            }

            log.Debug(KResManager.GetResString("READ_SETUPFILE_SUCCESS"));
            return fileName;
        }

        #region ControlHost

        private void RegisterControlHostEvents()
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("RegisterControlHostEvents"))
            {
                log.Debug("Registering Control Host Events");
                controlHost.Closed += HostClosed;
                controlHost.Faulted += HostFaulted;
                controlHost.Opened += HostOpened;
            }
        }

        private void UnRegisterControlHostEvents()
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("UnRegisterControlHostEvents"))
            {
                if (controlHost != null)
                {
                    log.Debug("Unregistering Control Host Events");
                    controlHost.Closed -= HostClosed;
                    controlHost.Faulted -= HostFaulted;
                    controlHost.Opened -= HostOpened;
                }
            }
        }

        /// <summary>
        /// A successful open ends any retry cycle started by HostClosed.
        /// </summary>
        private void HostOpened(object sender, EventArgs e)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("HostOpened"))
            {
                HostStarter?.Dispose();
            }
        }

        /// <summary>
        /// The faulted host is aborted and replaced with a new one that has its handlers attached,
        /// but the new host is not opened here.
        /// </summary>
        private void HostFaulted(object sender, EventArgs eventArgs)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("HostFaulted"))
            {
                log.Error($"ControlHost.State: {controlHost.State}");
                controlHost.Abort();
                this.UnRegisterControlHostEvents();
                this.controlHost = new ServiceHost(this.controlService);
                this.RegisterControlHostEvents();
            }
        }

        /// <summary>
        /// Tries one direct reopen; if that throws, it waits five seconds and hands further tries
        /// to HostStarter.
        /// </summary>
        private void HostClosed(object sender, EventArgs eventArgs)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("HostClosed"))
            {
                // if closed ignore when stop service
                if (this.stopService)
                    return;

                try
                {
                    log.Debug($"ControlHost.State: {controlHost.State}");
                    log.Debug("Host closed. Trying to restart");
                    controlHost?.Open();
                }
                catch (Exception ex)
                {
                    log.Error("HostClosed failed", ex);
                    Thread.Sleep(5000);
                    // Once the direct reopen has failed, a timer retries. A due time of five seconds
                    // with a five-second period means the first try fires after five seconds and
                    // then again every five seconds until HostOpened disposes the timer.
                    HostStarter?.Dispose();
                    HostStarter = new Timer(StartServiceHost);
                    this.HostStarter.Change(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
                }
            }
        }

        /// <summary>
        /// Timer callback on a pool thread. Each tick builds a new host, moving the handlers from
        /// the old one, because a host that has failed to open is not reused.
        /// </summary>
        private void StartServiceHost(object state)
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("StartServiceHost"))
            {
                if (this.stopService)
                    return;
                log.Debug("Starting Host");
                UnRegisterControlHostEvents();
                this.controlHost = new ServiceHost(this.controlService);
                RegisterControlHostEvents();
                try
                {
                    controlHost.Open();
                }
                catch (Exception ex)
                {
                    // A failed open is left to the next tick of the timer.
                    log.Error("StartServiceHost failed", ex);
                }
            }
        }

        /// <summary>
        /// Only raises the flag. The host stays open, and it is not reopened once it closes.
        /// </summary>
        public void StopService()
        {
            this.stopService = true;
        }

        /// <summary>
        /// stopService is set first so the close below does not start the reopen path. Clients are
        /// told the state is Stopped before the host goes away; a failure there is logged and does
        /// not stop the shutdown.
        /// </summary>
        public void Dispose()
        {
            using (log4net.ThreadContext.Stacks[KLogger.Method].Push("Dispose"))
            {
                stopService = true;
                HostStarter?.Dispose();

                if (controlHost != null)
                {
                    try
                    {
                        this.controlService?.CmmMeasStateChanged(this, new CmmMeasuringState { CurrentState = MeasStateType.Stopped, TargetState = MeasStateType.Stopped, Initiator = StateInitiator.Unknown });
                    }
                    catch(Exception ex)
                    {
                        log.ErrorFormat("Failed to signalize stop. {0}", ex.ToString());
                    }

                    this.log.Debug("Disposing Control Host and Control Service");

                    controlService.OnChangeMeasureingMode -= this.ControlService_OnChangeMeasureingMode;
                    this.UnRegisterControlHostEvents();

                    // A faulted host can only be aborted; otherwise a close of up to three seconds
                    // is tried and any error from it is ignored.
                    if (this.controlHost.State == CommunicationState.Faulted)
                    {
                        this.controlHost.Abort();
                    }
                    else
                    {
                        try
                        {
                            this.controlHost.Close(TimeSpan.FromSeconds(3));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    ((IDisposable)this.controlHost)?.Dispose();
                    this.controlHost = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Raised on a pool thread with the current application as sender and whether the start
        /// succeeded.
        /// </summary>
        public EventHandler<bool> StartCompleted;

        private void OnStartCompleted(bool successful)
        {
            this.StartCompleted?.Invoke(this.CMM, successful);
        }

        /// <summary>
        /// Latest target from a mode change; StartMeasuring reads it to decide whether to keep
        /// retrying.
        /// </summary>
        CmmMeasuringState currentState;

    }
}
