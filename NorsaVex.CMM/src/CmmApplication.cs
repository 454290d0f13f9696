/*
 * Holds the root of the monitoring configuration, which XmlSerializer builds from the "CMM"
 * element, and drives its life cycle through Configure, Activate and Deactivate, which must run in
 * that order. Configure checks the setup version, configures the sample manager, collects every
 * device's input blocks into SystemInputs, and then configures the device descriptors, the MoD key
 * table, the system outputs and the machine monitors. Activate starts outputs, monitors and
 * devices in that order, then starts a thread-pool watchdog and the performance-counter timers.
 * Deactivate stops the same parts, with the outputs last. Shared settings live in static fields
 * and in the Instance singleton, and every change of MeasuringState is raised through
 * MeasStateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.ControlService;
using NorsaVex.CMM.Input;
using NorsaVex.CMM.Input.CmmInputBlock;
using NorsaVex.CMM.Input.Devices;
using NorsaVex.CMM.Input.Samples;
using NorsaVex.CMM.Monitoring;
using NorsaVex.CMM.Output;
using NorsaVex.CMM.SamWrapper;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM
{
    /// <summary>
    ///  <para>Represents the Condition Monitoring Management Program. </para>
    /// <para>This is the root of the object hierarchy. 
    /// It has instances of KMachineMonitor, the component which implements the CMM measurement logic.  </para>
    /// </summary>
    [XmlRoot("CMM", Namespace = "", IsNullable = false)]
    public class CmmApplication : CmmBaseBlock
    {
        #region Constants

        /// <summary>
        /// Configure compares the root's ConfigVersion attribute against this exact string. Any
        /// other value, including a missing attribute, sets MeasuringState to Error and stops
        /// configuration.
        /// </summary>
        public static readonly string ExpectedConfigVersion = "4.7";

        /// <summary>
        /// The getter creates an object only if none has been stored yet. The constructor also
        /// assigns itself here, so each new CmmApplication replaces the previous one, including one
        /// that XmlSerializer creates while deserializing.
        /// </summary>
        public static CmmApplication Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CmmApplication();
                }

                return _instance;
            }
            set { _instance = value; }
        }
        
        #endregion

        #region Instance variables

        private static CmmApplication _instance = null;

        /// <summary>
        /// Mirrors MeasurementStatisticsCollector.StatisticsActive. The public property keeps the
        /// two in step.
        /// </summary>
        private bool collectMeasurementStatistics;

        private string setupFileName;

        /// <summary>
        /// Contains a value which is a correction added to the UTC time in this computer.
        /// </summary>
        public static TimeSpan TimeCorrection = new TimeSpan(0, 0, 0, 0, 100);

        /// <summary>
        /// Defaults to 10 ms. Configure replaces it when the setup file's TimeResolution element is
        /// positive.
        /// </summary>
        public static TimeSpan TimeResolution = new TimeSpan(0, 0, 0, 0, 10);

        /// <summary>
        /// Time Accuracy
        /// </summary>
        public static TimeSpan TimeAccuracy = new TimeSpan(0, 0, 0, 0, 1);

        /// <summary>
        /// Default window sizes of one day and one hour. They are plain statics and nothing in this
        /// class changes them.
        /// </summary>
        public static TimeSpan AcceptablePast = TimeSpan.FromDays(1);
        public static TimeSpan AcceptableFuture = TimeSpan.FromHours(1);

        /// <summary>
        ///  maximum difference between two device times, which can still be considered as reliable
        /// </summary>
        public static TimeSpan AcceptableDeviation = TimeSpan.FromSeconds(8);

        /// <summary>
        /// maximum time difference, that is automatically corrected 
        /// </summary>
        public static TimeSpan CorrectableDeviation = TimeSpan.FromSeconds(10);

        /// <summary>
        /// <para>DeviceStatusDelay determines the time, that the CMM waits,</para>
        /// <para>to receive all device status information from devices after startup.</para>
        /// <para>If we are in SoE mode, the CMM does not start processing measurments </para>
        /// <para>before all status reports from all devices are known, 
        ///    which is detemined by the time DeviceStatusDelay. </para>
        /// <para>Also, if OK is not received from all devices within the time delay DeviceStatusDelay,</para>
        /// <para>then SoEActive is set to false.</para>
        /// </summary>
        public static TimeSpan DeviceStatusDelay = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Contains the timestamp of cmm application start time
        /// </summary>
        public static KTimestamp CmmStartTime = (KTimestamp) DateTime.UtcNow;

        /// <summary>
        /// Contains the flag which indicates, if device timestamps are used in SoE mode 
        /// of if local timestamps are used instead
        /// </summary>
        public static bool SoEActive { get; private set; }

        /// <summary>
        /// Contains the critical upper limit for maximum processing time of a measurement
        /// If this time limit is exceeded, it will be reported in the log file as critical error
        /// </summary>
        public static TimeSpan MaxProcessDelay = new TimeSpan(0, 0, 0, 0, 500);

        public static double NoiseThreshold = 0.002;

        /// <summary>
        /// max time in [ms] to wait for the opc server's answer 
        /// </summary>
        public static int OpcWaitTime = 2000;
        /// <summary>
        /// maximal number of retries on reqests to the opc server
        /// </summary>
        public static int OpcRetryCount = (int) 24000/OpcWaitTime;

        /// <summary>
        /// Contains the collection of performance hashlists
        /// </summary>
        public static ArrayList AllRequestCounts = new ArrayList();

        /// <summary>
        /// Contains the current amount of adapted measurements
        /// </summary>
        public static long AdaptedMeasurementCount = 0;

        /// <summary>
        /// Contains the system input blocks (channels)
        /// </summary>
        public InputBlockList SystemInputs = new InputBlockList();

        /// <summary>
        /// Contains the currect measuring state
        /// </summary>
        private CmmMeasuringState cmmMeasuringState = new CmmMeasuringState();

        #endregion

        #region .Net Helper for determining ServerVersion (no sense)
        /// <summary>
        /// Declares the fields in the order GetVersionEx fills them. FindServerVersion reads only
        /// wProductType from the result.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            // The OSVersionInfoSize field must be set to Marshal.SizeOf(this)
            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Called only from FindServerVersion. A missing DLL or entry point is caught there.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetVersionEx")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct W32TIME_ENTRY
        {
            public UInt32 ulSize;
            [MarshalAs(UnmanagedType.LPTStr)] public string wszName;
            [MarshalAs(UnmanagedType.LPTStr)] public string wszValue;
            [MarshalAs(UnmanagedType.LPTStr)] public string wszHelp;
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct W32TIME_STATUS_INFO
        {
            public UInt32 ulSize;
            public UInt32 eLeapIndicator;
            public UInt32 nStratum;
            public Int32 nPollInterval;
            public UInt32 refidSource;
            public Int64 qwLastSyncTicks;
            public Int64 toRootDelay;
            public UInt64 tpRootDispersion;
            public Int32 nClockPrecision;
            [MarshalAs(UnmanagedType.LPTStr)] public string wszSource;
            public Int64 toSysPhaseOffset;
            public UInt32 ulLcState;
            public UInt32 ulTSFlags;
            public UInt32 ulClockRate;
            public UInt32 ulNetlogonServiceBits;
            public UInt32 eLastSyncResult;
            public UInt64 tpTimeLastGoodSync;
            public UInt32 cEntries;
            public IntPtr pEntries; // Type : W32TIME_ENTRY*
        };

        [DllImport("w32time.dll", EntryPoint = "W32TimeQueryStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern ulong W32TimeQueryStatus(ref IntPtr statusInfo);
        #endregion

        #region Instance Members
        /// <summary>
        /// Gets/Sets CollectMeasurementStatistics flag
        /// </summary>
        public bool CollectMeasurementStatistics
        {
            get { return collectMeasurementStatistics; }
            // Updates the collector flag and the field first, then writes the value to the
            // application config file: CMM.config in service mode, otherwise CMMApp.config. If the
            // path lookup or the save fails, this only logs a warning, and the in-memory flag
            // keeps its new value.
            set
            {
                MeasurementStatisticsCollector.StatisticsActive = value;
                collectMeasurementStatistics = value;
                // so the config file does not have to clicked by the customer (it is supposed to be automated)
                string errorMessage;
                // Configure assigns this property from the value it just read from the same file,
                // so each Configure also writes that value back.
                var fullAppPath = KApplicationHelper.GetAbsoluteAppConfigFilename(this.ServiceMode ? "CMM.config" : "CMMApp.config", out errorMessage);
                if (errorMessage.Length > 0)
                {
                    Logger.WarnFormat("Failed to read the absolute filepath.");
                    return;
                }

                KApplicationHelper.SaveStatististicsCollectionToConfig(fullAppPath, value, out errorMessage);
                if (errorMessage.Length > 0)
                {
                    Logger.WarnFormat("Failed to save the new value for CollectMeasurementStatistics: {0}", value);
                }
            }
        }

        /// <summary>
        /// Contains the filename of the cmm's setup file (e.g. "cmmSetup_1.xml")
        /// </summary>
        public string SetupFilename
        {
            get { return setupFileName; }
            // Also passes the name to SampleProcessorSingleton.CmmConfigFile. Activate later hands
            // the same name to the statistics collector's Start.
            set
            {
                setupFileName = value;
                SampleProcessorSingleton.CmmConfigFile = value;
            }
        }

        /// <summary> 
        /// If enabled, measurements will be processed in a first come first serve way 
        /// with priority for 'MoD_Cmd_Reset_Alarm' related measurements.
        /// Else, measurements will be processed as they where read from databus.
        /// </summary>
        public bool SamPacketQueueEnabled { get; set; }

        private MeasStateType _measuringState;

        /// <summary>
        /// Runtime state only, so it is never written to or read from the setup XML.
        /// </summary>
        [XmlIgnore]
        public MeasStateType MeasuringState
        {
            get { return _measuringState; }

            set
            {
                // Setting the current value again is a no-op, so no log entry and no
                // MeasStateChanged event are produced.
                if (_measuringState != value)
                {
                    CmmMeasuringState oldMeasState = GetMeasuringState;
                    _measuringState = value;
                    // Both the enum field and the shared CmmMeasuringState object are updated.
                    // Subscribers receive that object, so they see the new CurrentState.
                    cmmMeasuringState.CurrentState = value;
                    Logger.Info("Current Measuring State: " + cmmMeasuringState);
                    OnMeasStateChanged(oldMeasState, GetMeasuringState);
                }
            }
        }

        /// <summary>
        /// Returns the same object on every call, and its CurrentState is changed in place by the
        /// MeasuringState setter.
        /// </summary>
        public CmmMeasuringState GetMeasuringState
        {
            get { return cmmMeasuringState; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Serialized as an attribute of the root element and checked against ExpectedConfigVersion
        /// in Configure.
        /// </summary>
        [XmlAttribute]
        public string ConfigVersion;

        /// <summary>
        /// Backing field for the static EnableSoE. Configure may set it to false when no device has
        /// NTP servers configured.
        /// </summary>
        [XmlElement("EnableSoE")]
        public bool _EnableSoE;

        /// <summary>
        /// Reads and writes go through Instance, so they reach whichever object is currently
        /// registered as the singleton, not necessarily this one.
        /// </summary>
        public static bool EnableSoE
        {
            get { return Instance._EnableSoE; }

            set { Instance._EnableSoE = value; }
        }

        /// <summary>
        /// Both values are in milliseconds. Zero, which is also what a missing element gives, keeps
        /// the static defaults. A positive value outside 1..1000 makes Milliseconds2Timespan throw
        /// inside Configure, and Configure does not catch it.
        /// </summary>
        [XmlElement("TimeAccuracy")]
        public int _TimeAccuracy;
        [XmlElement("TimeResolution")]
        public int _TimeResolution;

        /// <summary>
        /// Copied into every KCompassOutputBlock during Configure and written to the environment
        /// log.
        /// </summary>
        [XmlElement]
        public int SetupVersion;
        /// <summary>
        /// Chooses the config filename: CMM.config when true, CMMApp.config when false.
        /// </summary>
        public bool ServiceMode;

        [XmlIgnore]
        public override string LoggerPrefix
        {
            get { return "CMM"; }
        }

        [XmlIgnore]
        public override int LoggerIndex
        {
            get { return -1; }
        }
        #endregion

        /// <summary>
        /// The XML element name decides which descriptor type is created for each entry:
        /// DeviceDescriptor, SMDescriptor or VimDescriptor.
        /// </summary>
        [XmlArray("DeviceDescriptors"),
         XmlArrayItem("DeviceDescriptor", typeof (DeviceDescriptor)),
         XmlArrayItem("SMDescriptor", typeof (SmDescriptor)),
         XmlArrayItem("VimDescriptor", typeof (VimDescriptor))]
        public DeviceDescriptorList DeviceDescriptors;

        #region MoD
        [XmlElement("MoDNodeKeyTable", typeof (MoDNodeKeyTable))]
        public MoDNodeKeyTable MoDNodeKeyTable;

        #endregion

        /// <summary>
        /// enumeration of all MachineMonitors in the system.
        /// </summary>
        [XmlArray("MachineMonitors"),
         XmlArrayItem("MachineMonitor", typeof (KMachineMonitor))]
        public KMachineMonitorList MachineMonitors;

        /// <summary>
        /// TextFileOutput entries become KTextFileOutputBlock and CompassOutput entries become
        /// KCompassOutputBlock.
        /// </summary>
        [XmlArray("SystemOutputs"),
         XmlArrayItem("TextFileOutput", typeof (KTextFileOutputBlock)),
         XmlArrayItem("CompassOutput", typeof (KCompassOutputBlock))]
        public KSystemOutputBlockList SystemOutputs;

        #region Performance Counters

        /// <summary>
        /// A static field shared by all instances, so every constructor reconfigures the same
        /// counter object.
        /// </summary>
        public static PerformanceCounter MemoryUsagePerfCounter = new PerformanceCounter();

        private PerformanceCounter ThreadCountPerfCounter = new PerformanceCounter();

        private System.Timers.Timer ThreadCountTimer;
        private System.Timers.Timer MemoryUsageTimer;

        /// <summary>
        /// true if performance properties were initialized correctly.
        /// </summary>
        public static bool PerfCountersAreValid = false;

        /// <summary>
        /// Keeps the last logged thread count, so ThreadCountTimerMethod logs only when the count
        /// changes.
        /// </summary>
        int lastThreadCount = 0;

        /// <summary>
        /// Reads the built-in Process category counters for this process name. A missing "NorsaVex
        /// CMM" category only produces a warning and does not stop setup.
        /// </summary>
        private void ConfigureCounters()
        {
            if (!PerformanceCounterCategory.Exists("NorsaVex CMM"))
            {
                Logger.Warn(
                    "Performance counter category NorsaVex CMM does not exist.Please register CMM performance counters with <CmmPerfmonInstaller.exe install>");
            }

            MemoryUsagePerfCounter.ReadOnly = true;
            MemoryUsagePerfCounter.CategoryName = "Process";
            MemoryUsagePerfCounter.CounterName = "Private Bytes";

            ThreadCountPerfCounter.CategoryName = "Process";
            ThreadCountPerfCounter.CounterName = "Thread Count";

            string pn = Process.GetCurrentProcess().ProcessName;

            MemoryUsagePerfCounter.InstanceName = pn;
            ThreadCountPerfCounter.InstanceName = pn;

            // The flag is set optimistically, then proved by one real read. If NextValue throws,
            // the flag is cleared and no timers are created.
            PerfCountersAreValid = true;
            try
            {
                MemoryUsagePerfCounter.NextValue();
            }
            catch (Exception e)
            {
                PerfCountersAreValid = false;
                Logger.Error("Could not find performance counters for process. Not possible to log memory usage.", e);
            }

            if(PerfCountersAreValid)
            {
                // Both timers fire every 10 seconds and repeat. They stay disabled until Activate
                // enables them.
                MemoryUsageTimer = new System.Timers.Timer(10000);
                MemoryUsageTimer.Elapsed += new ElapsedEventHandler(MemoryUsageTimerMethod);
                MemoryUsageTimer.AutoReset = true;
                ThreadCountTimer = new System.Timers.Timer(10000);
                ThreadCountTimer.Elapsed += new ElapsedEventHandler(ThreadCountTimerMethod);
                ThreadCountTimer.AutoReset = true;
            }
        }

        /// <summary>
        /// Logs the Private Bytes counter divided by 1e6, so 52,428,800 bytes is logged as 52.429
        /// MB. A failed read is written to the console, not to the logger.
        /// </summary>
        private void MemoryUsageTimerMethod(object sender, ElapsedEventArgs e)
        {
            if (!PerfCountersAreValid)
            {
                throw new InvalidOperationException("PerfCounters are not available");
            }

            try
            {
                Logger.DebugFormat("Memory in use= {0:F3} MB", MemoryUsagePerfCounter.NextValue() / 1e+06);
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
            }
        }

        /// <summary>
        /// Casts the counter reading to int and logs it only when it differs from the previous
        /// value. For example, a reading of 41 after 40 is logged, and a second 41 is not.
        /// </summary>
        private void ThreadCountTimerMethod(object sender, ElapsedEventArgs e)
        {
            if (!PerfCountersAreValid)
            {
                MemoryUsageTimer.Stop();
                throw new InvalidOperationException("PerfCounters are not available");
            }

            try
            {
                int count = (int) ThreadCountPerfCounter.NextValue();

                if (lastThreadCount != count)
                {
                    lastThreadCount = count;
                    string countString = count.ToString();
                    Logger.Debug("Logical threads count= " + countString);
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
            }
        }

        private Thread CheckThreadCountThread;

        /// <summary>
        /// Runs on its own thread while Active is true and checks the thread pool roughly once per
        /// minute.
        /// </summary>
        private void CheckThreadCount()
        {
            while (Active)
            {
                // Waits 600 × 100 ms = 60 s in short steps, so that clearing Active in Deactivate
                // ends the thread within about 100 ms instead of a full minute.
                for (int i = 0; i < 600; i++)
                {
                    if (Active)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        break;
                    }
                }

                if (Active)
                {
                    int workerThreads;
                    int completionPortThreads;

                    // Only zero available worker threads counts as an error. Any other count,
                    // however low, is logged at debug level only.
                    ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);

                    // Normal situation (that's not an urgent error to report):
                    // Available worker threads: 32758, 
                    // I/O threads: 2

                    if (workerThreads == 0)
                    {
                        Logger.ErrorFormat("Available worker threads: {0}, I/O threads: {1}", workerThreads,
                                           completionPortThreads);

                        InvalidOperationException e = new InvalidOperationException("There are no more free threads in the ThreadPool.");
                        // Besides logging, the shortage is passed to the central exception handler
                        // as an InvalidOperationException.
                        CmmExceptionHandler.Handler.HandleException(e);
                    }
                    else
                    {
                        Logger.DebugFormat("Available worker threads: {0}, I/O threads: {1}", workerThreads,
                                           completionPortThreads);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs for every new instance, including one that XmlSerializer creates, so logger,
        /// resources, exception handler, counters and data-generator mode are all set up before any
        /// XML fields are filled.
        /// </summary>
        public CmmApplication()
        {
            Logger = KLogger.GetLogger(this);
            KResourceTable.LoadResources();
            CmmExceptionHandler.CreateInstance();
            // Binds the exception handler to this instance, the same handler CheckThreadCount
            // reports thread-pool exhaustion to.
            CmmExceptionHandler.Handler.CMM = this;

            ConfigureCounters();

            string errorMessage = string.Empty;
            // An error message from the config read is only logged, and whatever value was
            // returned is still used.
            SampleProcessorSingleton.UseDataGenerator =
                KApplicationHelper.LoadDataGeneratorModeFromConfig(out errorMessage);
            if (string.IsNullOrEmpty(errorMessage) == false)
            {
                Logger.Error(errorMessage);
            }

            // Puts the object in Stopped before it registers itself as Instance.
            MeasuringState = MeasStateType.Stopped;

            Instance = this;
        }

        public event EventHandler<bool> OnStartServiceRequest;

        public event EventHandler<CmmMeasuringState> MeasStateChanged;

        /// <summary>
        /// Copies the delegate to a local before the null check, so an unsubscribe between the
        /// check and the call cannot cause a null reference. The other raisers in this class follow
        /// the same pattern.
        /// </summary>
        protected void OnMeasStateChanged(CmmMeasuringState oldMeasState, CmmMeasuringState newMeasState)
        {
            Logger.DebugFormat(string.Format("Changed Measurement status from '{0} to '{1}'", oldMeasState, newMeasState));
            var measStateChanged = MeasStateChanged;
            if (measStateChanged != null)
            {
                measStateChanged(this, newMeasState);
            }
        }


        /// <summary>
        /// the application consumer should restart the cmm.
        /// </summary>
        public event EventHandler RestartRequired;

        protected virtual void OnRestartRequired(EventArgs e)
        {
            Logger.Debug("CmmApplication sends RestartRequired event!!!");
            var restartRequired = RestartRequired;
            if (restartRequired != null)
            {
                restartRequired(this, e);
            }
        }

        /// <summary>
        /// event is triggered after startup of cmm
        /// </summary>
        public event EventHandler<bool> StartCompleted;

        protected virtual void OnStartCompleted(bool startSuccessfull)
        {
            Logger.DebugFormat("CmmApplication Start {0}", startSuccessfull ? "successfully completed." : "failed.");
            var startCompleted = StartCompleted;
            if (startCompleted != null)
            {
                startCompleted(this, startSuccessfull);
            }
        }

        /// <summary>
        /// Subscribed to each system output's InvalidVersion in Configure and removed in
        /// Deactivate. It turns the output's report into a RestartRequired event.
        /// </summary>
        void HandleInvalidVersion(object sender, EventArgs e)
        {
            Logger.Warn("OutputBlock sends InvalidVersion event! Trying to restart.");
            OnRestartRequired(e);
        }

        /// <summary>
        /// if an critical error occurs, cmm requests to restart, but it should be
        /// the client's decision to quit the application. Even if it is a windows service. 
        /// </summary>
        public event EventHandler RestartService;

        /// <summary>
        /// Raises RestartService to the hosting client. The client decides whether to restart.
        /// </summary>
        public virtual void OnRestartService(EventArgs e)
        {
            Logger.Error("CmmApplication RestartService!!!");
            var restartService = RestartService;
            if (restartService != null)
            {
                restartService(this, e);
            }
        }

        /// <summary>
        /// Configures the CMM by loading the files and readin the infos
        /// </summary>
        /// <returns></returns>
        public bool Configure()
        {
            // The base block is configured first, and its failure ends with Error before any state
            // is touched. Every later failure also sets Error and returns false, leaving
            // Configured false.
            if (!base.Configure(null))
            {
                MeasuringState = MeasStateType.Error;
                return false;
            }

            MeasuringState = MeasStateType.Pending;

            Configured = false;
            Logger.Debug("Begin Configure.");
            
            string fullAppPath, errorMessage;
            fullAppPath = KApplicationHelper.GetAbsoluteAppConfigFilename(this.ServiceMode ? "CMM.config" : "CMMApp.config", out errorMessage);

            if (errorMessage.Length > 0)
            {
                Logger.WarnFormat("Failed to read the absolute filepath.");
                MeasuringState = MeasStateType.Error;
                return false;
            }

            // If the config value cannot be read, statistics collection defaults to false and the
            // error text is logged.
            bool valueFromConfig = KApplicationHelper.LoadStatististicsCollectionFromConfig(fullAppPath, out errorMessage);
            if (errorMessage.Length > 0)
            {
                Logger.WarnFormat("Failed to load the value for CollectMeasurementStatistics: {0}", false);
                Logger.WarnFormat("Return message: " + errorMessage);
                valueFromConfig = false;
            }
            CollectMeasurementStatistics = valueFromConfig;
            // Both run before the version check, so the environment is logged and the server flag
            // is set even for a setup file that is then rejected.
            FindServerVersion();
            LogEnvironmentInformation();

            // Only positive values replace the static defaults. Milliseconds2Timespan enforces the
            // 1..1000 ms range.
            if (_TimeAccuracy > 0)
            {
                TimeAccuracy = Milliseconds2Timespan(_TimeAccuracy);
            }

            if (_TimeResolution > 0)
            {
                TimeResolution = Milliseconds2Timespan(_TimeResolution);
            }

            // Resets the shared counters and creates ten empty tables, indexes 0 to 9, before the
            // sub-blocks are configured. The tables are read back after MachineMonitors.Configure.
            AllRequestCounts.Clear();
            AdaptedMeasurementCount = 0;
            for (int stateID = 0; stateID < 10; stateID++)
            {
                AllRequestCounts.Add(new Hashtable());
            }

            // Exact string comparison: "4.70" or a missing attribute fails just like a different
            // version.
            if (ConfigVersion != ExpectedConfigVersion)
            {
                Logger.ErrorFormat("Version '{0}' in setup file is invalid. Required version: '{1}'", ConfigVersion,
                                   ExpectedConfigVersion);
                MeasuringState = MeasStateType.Error;
                return false;
            }
            Logger.DebugFormat("ConfigVersion: {0} is valid.", ConfigVersion);

            if (!KSampleManager.Instance.Configure(this))
            {
                Logger.Error("Failed to configure SampleManager.");
                MeasuringState = MeasStateType.Error;
                return false;
            }

            KSampleManager.Instance.SamPacketQueueEnabled = SamPacketQueueEnabled;

            // A system input block connects inside Opc, a measured value and a table row,
            // to retrieve this measurement from the outside world.
            // The gathering of all inputblocks gives us the CMM's input interface and
            // the information, which are monitored by this application.
            SystemInputs = new InputBlockList();
            // SystemInputs is rebuilt from scratch on each Configure. It holds every device's
            // input blocks in descriptor order, and only after this do the monitors receive it.
            foreach (DeviceDescriptor device in DeviceDescriptors)
            {
                foreach (BaseInputBlock inputBasic in device.InputBlocks)
                {
                    SystemInputs.Add(inputBasic);
                }
            }

            // SoE stays enabled only if at least one descriptor has NtpServers other than zero.
            if (EnableSoE)
            {
                bool warning = true;

                foreach (DeviceDescriptor device in DeviceDescriptors)
                {
                    // warning starts true, and &= keeps it true only while every device has zero
                    // NTP servers. With devices reporting 0, 2 and 0 it ends false and SoE stays
                    // on. With no devices at all it stays true and SoE is disabled.
                    warning &= device.NtpServers == 0;
                }

                if (warning)
                {
                    // Writes through Instance._EnableSoE, so this changes the registered
                    // singleton's flag.
                    EnableSoE = false;
                    Logger.Info("No devices has NTP Servers configured. Disabling SoE.");
                }
            }

            if (!DeviceDescriptors.Configure(this))
            {
                Logger.Error("Failed to configure DeviceDescriptors.");
                MeasuringState = MeasStateType.Error;
                return false;
            }

            // The table is optional in the XML, so an empty one is created when it is absent. Its
            // Configure result is not checked.
            if (MoDNodeKeyTable == null)
            {
                MoDNodeKeyTable = new MoDNodeKeyTable();
            }
            MoDNodeKeyTable.Configure(this);

            // Each output block gets its owner, and compass blocks get the setup version, before
            // SystemOutputs.Configure runs.
            foreach (KBaseOutputBlock basicOutputBlock in SystemOutputs)
            {
                basicOutputBlock.Owner = this;
                KCompassOutputBlock compassBlock = basicOutputBlock as KCompassOutputBlock;
                if (compassBlock != null)
                {
                    compassBlock.SetupVersion = SetupVersion;
                }
                basicOutputBlock.InvalidVersion += HandleInvalidVersion;
            }

            if (!SystemOutputs.Configure(this))
            {
                Logger.Error("Failed to configure SystemOutputs.");
                MeasuringState = MeasStateType.Error;
                return false;
            }

            // The monitors are given the input and output lists before their own Configure, which
            // runs last of all sub-blocks.
            MachineMonitors.SystemInputs = SystemInputs;
            MachineMonitors.SystemOutputs = SystemOutputs;
            if (!MachineMonitors.Configure(this))
            {
                Logger.Error("Failed to configure MachineMonitors.");
                MeasuringState = MeasStateType.Error;
                return false;
            }

            // Each table maps an update time in milliseconds to a count, and both keys and values
            // must be boxed longs or the casts throw. Table index i is logged as state i-1.
            for (int stateID = 0; stateID < 10; stateID++)
            {
                Hashtable outputCnt = (Hashtable) AllRequestCounts[stateID];
                if (outputCnt.Count > 0)
                {
                    string msg = string.Format("Adapted Measurements (Update time[amount]). State {0}:", stateID - 1);
                    foreach (DictionaryEntry dt in outputCnt)
                    {
                        // Integer division turns a key of 60000 with value 5 into " 60s [5], " and
                        // adds 5 to AdaptedMeasurementCount.
                        msg += string.Format(" {0}s [{1}], ", ((long) dt.Key)/1000, (long)dt.Value);
                        AdaptedMeasurementCount += (long) dt.Value;
                    }
                    Logger.Info(msg);
                }
            }
            Logger.InfoFormat("This application has {0} adapted measurements.", AdaptedMeasurementCount);

            // Set only after every step has succeeded.
            Configured = true;
            Logger.DebugFormat("End Configure, result is {0}", Configured);
            return true;
        }

        /// <summary>
        /// Activation sets the CMM operational after configuration
        /// </summary>
        /// <returns></returns>
        public bool Activate()
        {
            Logger.Info("Begin Activate.");
            // One activation timestamp is taken here and passed to every sub-block's Activate. It
            // also replaces the static start time set when the type was loaded.
            CmmStartTime = (KTimestamp) DateTime.UtcNow;

            MeasuringState = MeasStateType.Pending;

            // The statistics collector starts before base.Activate, using the setup filename as
            // its argument.
            if (MeasurementStatisticsCollector.StatisticsActive)
            {
                MeasurementStatisticsCollector.Instance.Start(SetupFilename);
            }

            if (!base.Activate(CmmStartTime))
            {
                MeasuringState = MeasStateType.Error;
                OnStartCompleted(false);
                return false;
            }

            // The sample manager is activated before any outputs, monitors or devices.
            KSampleManager.Instance.Activate();

            Logger.Info("Activating SystemOutputs...");
            // An output failure returns Error without deactivating anything. Later failures
            // deactivate the parts that were already started.
            if (!SystemOutputs.Activate(CmmStartTime))
            {
                Logger.Error("Failed to activate SystemOutputs.");
                
                MeasuringState = MeasStateType.Error;
                // Don't deactivate. just return an error state.
                OnStartCompleted(false);
                return false;
            }

            Logger.Info("Activating MachineMonitors...");
            if (!MachineMonitors.Activate(CmmStartTime))
            {
                Logger.Error("Failed to activate MachineMonitors.");
                
                MeasuringState = MeasStateType.Error;
                SystemOutputs.Deactivate(CmmStartTime);
                OnStartCompleted(false);
                return false;
            }

            Logger.Info("Activating DeviceDescriptors and SystemInputs...");

            if (!EnableSoE)
            {
                Logger.Warn("CMM does not use NTP. Local timestamps will be assigned to all measurements.");
            }

            // The handler is attached before DeviceDescriptors.Activate, so status reports raised
            // during device activation already update SoEActive.
            foreach (DeviceDescriptor device in DeviceDescriptors)
            {
                device.DeviceStatusChanged += DeviceStatusChanged;
            }

            if (!DeviceDescriptors.Activate(CmmStartTime))
            {
                Logger.Error("Failed to activate DeviceDescriptors and SystemInputs.");
                
                SystemOutputs.Deactivate(CmmStartTime);
                MachineMonitors.Deactivate(CmmStartTime);
                
                MeasuringState = MeasStateType.Error;
                OnStartCompleted(false);
                return false;
            }

            // SoEActive starts false and becomes true only through DeviceStatusChanged. If no
            // complete, valid status arrived during activation, this warning is logged.
            if (EnableSoE && SoEActive == false)
            {
                Logger.Warn("SoEActive flag is False, Device Timestamps will not be used.");
            }
            // Active must be true before the watchdog thread starts, because CheckThreadCount
            // exits at once while Active is false.
            Active = true;

            // A named dedicated thread that is not joined. Deactivate ends it only by clearing
            // Active.
            CheckThreadCountThread = new Thread(CheckThreadCount);
            CheckThreadCountThread.Name = "ChkThrdCnt";
            CheckThreadCountThread.Start();

            // The timers are null when the performance counters failed validation in
            // ConfigureCounters.
            if (MemoryUsageTimer != null)
            {
                MemoryUsageTimer.Enabled = true;
            }
            if (ThreadCountTimer != null)
            {
                ThreadCountTimer.Enabled = true;
            }

            MeasuringState = MeasStateType.Running;
            Logger.Info("Completed Activation successfully.");
            OnStartCompleted(true);
            return true;
        }

        /// <summary>
        /// Returns at once when not active, so repeated calls do nothing. isRestarting picks
        /// JustRestarting instead of Stopped as the final state.
        /// </summary>
        public void Deactivate(bool isRestarting = false)
        {
            if (Active == false)
            {
                return;
            }

            Logger.Info("Begin Deactivate.");

            MeasuringState = MeasStateType.Pending;
            // Clearing Active first lets the CheckThreadCount thread leave its wait loop while the
            // remaining parts shut down.
            Active = false;

            if (MeasurementStatisticsCollector.StatisticsActive)
            {
                MeasurementStatisticsCollector.Instance.Stop();
            }

            // One timestamp is taken and shared by every sub-block's Deactivate.
            KTimestamp deActivateTime = KTimestamp.UtcNow;

            KSampleManager.Instance.Deactivate();

            // Removes the InvalidVersion subscriptions that Configure added, before the outputs
            // are shut down.
            foreach (KBaseOutputBlock outputBlock in SystemOutputs)
            {
                outputBlock.InvalidVersion -= HandleInvalidVersion;
            }

            // Devices are stopped before their status handler is removed. The monitors come next,
            // and the outputs last, after a 500 ms pause.
            DeviceDescriptors.Deactivate(deActivateTime);

            foreach (DeviceDescriptor device in DeviceDescriptors)
            {
                device.DeviceStatusChanged -= DeviceStatusChanged;
            }

            MachineMonitors.Deactivate(deActivateTime);
            // hack to allow last request to the SAM device to be handled.
            Thread.Sleep(500);
            // define SystemOutputs must be closed after all device descriptors 
            SystemOutputs.Deactivate(deActivateTime);
            // after all other deactivation functions
            if (MemoryUsageTimer != null)
            {
                MemoryUsageTimer.Stop();
                MemoryUsageTimer.Enabled = false;
            }
            if (ThreadCountTimer != null)
            {
                ThreadCountTimer.Stop();
                ThreadCountTimer.Enabled = false;
            }
            MemoryUsageTimer = null;
            // The final state is set only after every part and timer has been stopped.
            MeasuringState = isRestarting ? MeasStateType.JustRestarting : MeasStateType.Stopped;
            Logger.Info("End Deactivate.");
        }

        /// <summary>
        /// Runs only when SoE is enabled. Any device's status change re-evaluates the combined
        /// status of all devices.
        /// </summary>
        private void DeviceStatusChanged(object sender, DeviceStatusEventArgs args)
        {
            if (EnableSoE)
            {
                // Starts from all-None flags and merges each device's status with the DeviceStatus
                // | operator, so one device's flag is enough to appear in the combined status.
                DeviceStatus combinedStatus = new DeviceStatus
                {
                    Setup = StatusFlags.None,
                    Time = StatusFlags.None,
                    Ntp = StatusFlags.None
                };

                foreach (DeviceDescriptor device in DeviceDescriptors)
                {
                    combinedStatus |= device.DeviceStatus;
                }

                // If any device still reports Undefined for Ntp or Time, no decision is made and
                // SoEActive keeps its value. This holds even if another device already reports
                // Invalid.
                if (!EnumExtensions.Contains(combinedStatus.Ntp, StatusFlags.Undefined) &&
                    !EnumExtensions.Contains(combinedStatus.Time, StatusFlags.Undefined))
                {
                    // Once every status is defined, SoE is active only when no device has Invalid
                    // in Ntp or Time. The Setup flags are merged but not checked. For example, if
                    // one device reports an Invalid Ntp bit, SoEActive becomes false.
                    bool soeActive = !EnumExtensions.Contains(combinedStatus.Ntp, StatusFlags.Invalid) &&
                                     !EnumExtensions.Contains(combinedStatus.Time, StatusFlags.Invalid);

                    Logger.InfoFormat("Combined device status is [{0}]. SoEActive is {1}.", combinedStatus.ToString(), soeActive);

                    // Only a real transition is stored and logged as a warning, while the combined
                    // status is logged on every evaluation that reaches this point.
                    if (SoEActive != soeActive)
                    {
                        SoEActive = soeActive;
                        if (SoEActive)
                        {
                            Logger.Warn("SoEActive flag is True now. Device Timestamps will be used (This is good news).");
                        }
                        else
                        {
                            Logger.Warn("SoEActive flag is False now. Device Timestamps are replaced by local time stamps.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids of zero or below are ignored. The lookup uses the singleton's SystemInputs, so
        /// Configure must already have run.
        /// </summary>
        public static void ProcessMoD_Cmd(int inputBlockId)
        {
            if (inputBlockId > 0)
            {
                // Based on System input block Id find monitor to which the input belongs.
                // then for given monitor find parameter group where this input block is present
                // and start MoD wizard for this parameter group. 
                ScalarInputBlock sib = Instance.SystemInputs.InputBlockByID(inputBlockId) as ScalarInputBlock;
                // The as-cast yields null both when the id is not found and when the block is not
                // a ScalarInputBlock. In both cases every machine monitor receives StartMoDRequest
                // with the id.
                if (sib == null)
                {
                    for (int i = 0; i < Instance.MachineMonitors.Count; i++)
                    {
                        Instance.MachineMonitors[i].StartMoDRequest(inputBlockId);
                    }
                }
                else
                {
                    // A scalar input is only flagged as priority, and no monitor is called.
                    sib.PriorityFlag = true;
                }
            }
        }

        /// <summary>
        /// Sends system alarm to all system output blocks
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorChange"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public KMeasurementValue SendSystemAlarm(EErrorCode errorCode, EAlarmChange errorChange, int ID, List<string> addresses = null)
        {
            // The value is stamped with the current UTC time and carries the code, the change kind
            // and the input block id.
            KErrorValue errorValue = new KErrorValue();
            errorValue.ErrorCode = errorCode;
            errorValue.ErrorChange = errorChange;
            errorValue.SystemInputBlockID = ID;
            errorValue.Timestamp = KTimestamp.UtcNow;

            // Without addresses, nothing is queued and the value is only returned.
            if (addresses != null)
            {
                foreach (string address in addresses)
                {
                    // Each output block receives its own clone for each address. For example, 2
                    // addresses and 3 outputs put 6 values into the FIFOs. The returned original
                    // has no output address set.
                    foreach(KBaseOutputBlock outputBlock in SystemOutputs)
                    {
                        KMeasurementValue valueCopy = errorValue.Clone() as KErrorValue;
                        valueCopy.OutputAddress = address;
                        outputBlock.FIFO.PutValue(valueCopy);
                    }
                }
            }

            return errorValue;
        }

        /// <summary>
        /// Accepts 1 to 1000 inclusive: 250 becomes a 250 ms TimeSpan, while 0 or 1500 throws.
        /// </summary>
        private TimeSpan Milliseconds2Timespan(int ms)
        {
            if ((ms < 1) || (ms > 1000))
            {
                throw new ArgumentOutOfRangeException("Value must specify the resolution between 1 and 1000 milliseconds");
            }

            return new TimeSpan(0, 0, 0, 0, ms);
        }

        /// <summary>
        /// Everything is logged at Info level. The start time here is local time, while
        /// CmmStartTime is UTC.
        /// </summary>
        private void LogEnvironmentInformation()
        {
            // Version
            Logger.InfoFormat("CMM Version: {0}", GetType().Assembly.GetName().Version);

            // Service or Application
            string program = ServiceMode ? "Service" : "Application";
            Logger.InfoFormat("CMM Program: {0}", program);

            // Start time
            Logger.InfoFormat("Start Time: {0}", DateTime.Now);

            // Platform
            string platform;
            // Platform values not listed here, such as Unix or MacOSX, are logged as "Unknown".
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    platform = "Windows NT";
                    break;
                case PlatformID.Win32S:
                    platform = "Windows (16Bit)";
                    break;
                case PlatformID.Win32Windows:
                    platform = "Windows 95";
                    break;
                case PlatformID.WinCE:
                    platform = "Windows CE";
                    break;
                default:
                    platform = "Unknown";
                    break;
            }
            Logger.InfoFormat("Operating Platform: {0}", platform);

            // OS Version 
            Logger.InfoFormat("Operating System Version: {0}", Environment.OSVersion.Version);

            // Runtime Version
            Logger.InfoFormat(".NET Runtime Version: {0}", Environment.Version);

            // Setup Filename & Version
            Logger.InfoFormat("Setup Filename: {0} Version: {1}", SetupFilename, SetupVersion);

            // Machine
            Logger.Info("Machine Name: " + Environment.MachineName);

            // UserName
            Logger.InfoFormat("User Name: {0}", Environment.UserName);

            // Current Dir
            Logger.InfoFormat("Current Directory: {0}", Environment.CurrentDirectory);
        }

        private bool _isWindowsServer2008 = false;

        /// <summary>
        /// Combines the major and minor numbers from Environment.OSVersion with the product type
        /// byte from GetVersionEx.
        /// </summary>
        private void FindServerVersion()
        {
            // Get OS information
            Version osVersion = Environment.OSVersion.Version;

            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();

            // The size field must hold the struct size before the call. The return value of
            // GetVersionEx is not checked.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            try
            {
                GetVersionEx(ref osVersionInfo);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                // No kernel32 (Mono on Linux): no product type, so not a Windows server.
                Logger.DebugFormat("GetVersionEx not available: {0}", e.Message);
            }

            // Determine the Windows Server version
            byte productType = osVersionInfo.wProductType;
            // When GetVersionEx is unavailable or fills nothing, wProductType keeps its default of
            // 0, so the flag stays false. The & operator evaluates all three comparisons, and this
            // has no side effects.
            if (osVersion.Major == 6 & osVersion.Minor == 1 &
                productType == 3)
            {
                _isWindowsServer2008 = true;
            }
        }

        /// <summary>
        /// Reads the flag of the registered singleton. It reflects the OS check only after
        /// Configure has run on that instance.
        /// </summary>
        public static bool IsWindowsServer2008
        {
            get { return Instance._isWindowsServer2008; }
        }
    }
}
