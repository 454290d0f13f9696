/*
 * A tray-resident control panel for a CMM measurement service. The operator enters a host, and the
 * panel fills the plant and CMM lists from that host's web directory listing. When the operator
 * starts or stops acquisition, the selection is saved and the panel talks to a Windows service
 * controller and a duplex control-service client. Main allows one running instance. A later launch
 * reads the first window's handle from shared memory and brings that window forward, asking for
 * the password if it is minimized. Service callbacks and the SvcTimer poll both feed
 * HandleBroadcast, which replaces MeasuringState; the property setter then calls
 * RefreshCmmServiceState to redraw buttons, status image and tray icon under LockObject.
 * ConnectTimer keeps retrying client registration while the CMM runs, and channel close or fault
 * events re-arm it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BKUtils;
using NorsaVex.CMM.ControlPanel.ControlService;
using NorsaVex.CMM.ControlPanel.StatisticsView;
using NorsaVex.Common.Util;
using log4net;
using log4net.Core;
using log4net.Repository;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

// ReSharper disable InvertIf
// ReSharper disable PossibleNullReferenceException

namespace NorsaVex.CMM.ControlPanel
{
  /// <summary>
  /// Summary description for frmCMMPanel.
  /// </summary>
  public class frmCMMPanel : Form
  {
    #region LOGGING
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Used only as the balloon display time that HandleBroadcast passes to NotifyBalloon when the
    /// form is minimized.
    /// </summary>
    private readonly int timeoutForInit = 30000;
    /// <summary>
    /// Interval of SvcTimer, set in InitializeCustom, so the measuring state is polled and the UI
    /// redrawn about every 2.5 seconds.
    /// </summary>
    private readonly int timeoutForControl = 2500;
    /// <summary>
    /// RefreshCmmServiceState runs its whole body inside a lock on this object, and
    /// FrmCmmPanelClosed enters the same monitor with Monitor.Enter and keeps it.
    /// </summary>
    private readonly object LockObject = new object();

    #endregion
    // Taskbar images
    private const string ICO_GREEN = "Ampel_gruen.gif";
    /// <summary>
    /// The ICO_ names are manifest resource file names. SwapStatusImage shows them as eight
    /// animation frames, red through green and back, while the state is Pending.
    /// RefreshCmmServiceState shows ICO_GREEN while running and ICO_RED while stopped.
    /// </summary>
    private const string ICO_RED = "Ampel_rot.gif";
    private const string ICO_RED_GREEN1 = "Ampel_rot_gruen1.gif";
    private const string ICO_RED_GREEN2 = "Ampel_rot_gruen2.gif";
    private const string ICO_RED_GREEN3 = "Ampel_rot_gruen3.gif";
    private const string ICO_GREEN_RED1 = "Ampel_gruen_rot1.gif";
    private const string ICO_GREEN_RED2 = "Ampel_gruen_rot2.gif";
    private const string ICO_GREEN_RED3 = "Ampel_gruen_rot3.gif";

    /// <summary>
    /// Drawn into the 16x16 tray icon by ShowIconImage: green while acquisition runs, red in every
    /// other UI state.
    /// </summary>
    private const string TASKBAR_GREEN = "analyzer3160-green-16.gif";
    private const string TASKBAR_RED = "analyzer3160-red-16.gif";

    #region PRIVATE DEFINES
    /// <summary>
    /// Serves as the mutex name and lock-file identity in Main and as the client id passed to
    /// RegisterClient in ConnectToCmm.
    /// </summary>
    internal const string CMM_UNIQUE_IDENT = "CMMPanel";

    /// <summary>
    /// Path within default server 
    /// </summary>
    private const string PATH_CMM = "Xplorer/config/cmm/";
    /// <summary>
    /// Appended to the CMM selection to build the file name given to cmmCheck, and removed from
    /// list entries and from the saved CMM name.
    /// </summary>
    private const string EXT_CMM = ".cmm";

    /// <summary>
    /// Registry for CMM settings
    /// </summary>
    public const string REG_CMM = @"Software\ExampleVendor\3160";
    /// <summary>
    /// Registry value for CMM settings
    /// </summary>
    public const string REG_APPDATA_PATH = "AppData";

    /// <summary>
    /// ShowWindow commands for a second launch: Main uses SW_SHOWNORMAL for a minimized first
    /// window after the password check and SW_RESTORE otherwise.
    /// </summary>
    private const int SW_SHOWNORMAL = 1;
    private const int SW_RESTORE = 9;
    #endregion

    #region PRIVATE
    /// <summary>
    /// Must pass Init in FrmCmmPanelLoad, or the form closes. After that it reads and writes the
    /// setup config, owns the Windows service controller and reports whether the CMM runs.
    /// </summary>
    private readonly KCMMCtrl CMMCtrl;
    /// <summary>
    /// Initialised in FrmCmmPanelLoad; supplies the stored password to the dialogs and saves a
    /// changed one.
    /// </summary>
    private readonly KPasswordHandling PWHandling;
    /// <summary>
    /// A single dialog instance reused for every prompt, which lets ShowMainWindow skip a new
    /// prompt while one is still visible.
    /// </summary>
    private readonly DlgPassword PasswordDialog;

    /// <summary>
    /// Starts as Stopped/Stopped/Unknown. It is normally replaced through the MeasuringState
    /// setter, so each change triggers a UI refresh.
    /// </summary>
    private CmmMeasuringState _measuringState = new CmmMeasuringState()
    {
      CurrentState = MeasStateType.Stopped,
      TargetState = MeasStateType.Stopped,
      Initiator = StateInitiator.Unknown
    };

    /// <summary>
    /// Gate for the "stopped" branch of RefreshCmmServiceState. BtnStartStopClick sets it false
    /// when the button shows the start text, so refreshes during start-up fall through to the Error
    /// or WAIT branch instead of snapping back to Start. Channel opened, closed and faulted events
    /// set it back to true.
    /// </summary>
    private bool isStartStateAllowed;

    /// <summary>
    /// Set by the channel's Opened event and cleared whenever a client is created, closed or
    /// faulted. Worker tasks read it in PollMeasuringState and StartStopMeasurmentAcquisition,
    /// which is why it is volatile.
    /// </summary>
    private volatile bool isControlServiceClientOpened;

    /// <summary>
    /// One-shot deferred action. StartStopMeasurmentAcquisition stores StartDataProcessing here
    /// when the service started before the channel opened, and ControlServiceClientOpened runs it
    /// once and then clears it.
    /// </summary>
    private Action controlServiceClientOpenedAction;

    private volatile bool isErrorPopupRaised = false;

    private volatile bool isUserStarted = false;

    /// <summary>
    /// The panel's own view of what the start/stop button does. RefreshCmmServiceState sets it, and
    /// StartStopMeasurmentAcquisition switches on it.
    /// </summary>
    private enum EMeasStartStopState { Started, Stopped };
    private EMeasStartStopState MeasStartStopState = EMeasStartStopState.Stopped;

    /// <summary>
    /// Created only by the first instance in Main; OnHandleCreated writes the window handle into it
    /// for a later launch to read.
    /// </summary>
    private static MemoryMappedFile sharedMemory;
    /// <summary>
    /// Can be null when CreateControlServiceClient fails. ConnectToCmm and MiPerfLogOnPopup replace
    /// it with a new client.
    /// </summary>
    private IControlService svcCtrlServer;
    /// <summary>
    /// Taken with initial ownership by the constructor under a name different from the mutex that
    /// Main uses for the single-instance test.
    /// </summary>
    private Mutex ApplicationMutex;
    #endregion

    #region Properties
    /// <summary>
    /// Current state of the controlpanel and cmm
    /// </summary>
    public CmmMeasuringState MeasuringState
    {
      get
      {
        return this._measuringState;
      }
      set
      {
        // Only a value that compares unequal triggers a refresh. Code that changes CurrentState on
        // the existing object, as ConnectToCmm does on failure, bypasses this setter and redraws
        // nothing until the next timer tick.
        if(this._measuringState != value)
        {
          this._measuringState = value;
          RefreshCmmServiceState();
        }
      }
    }


    private bool _collectStatistics;

    public bool CollectStatistics
    {
      get
      {
        return _collectStatistics;
      }

      set
      {
        // An unchanged value skips the service call. On a change, the field and the menu check
        // mark are updated first and only then is the service told.
        if(_collectStatistics != value)
        {
          _collectStatistics = value;
          this.miCollectStatistics.Checked = value;
          svcCtrlServer.SetStatisticsCollection(value);
          Log.DebugFormat($"Changed  CollectStatistics to {value}");
        }
      }
    }
    #endregion

    #region DesignerControls
    private IContainer components;
    public NotifyIcon niCMMTrayIcon;
    private ContextMenu cmInfo;
    private MainMenu mmMain;
    private OpenFileDialog OFD;
    private Timer SvcTimer;
    private Timer ConnectTimer;
    private GroupBox gbMeasAcq;
    private Label lblMeasAcq;
    private ToolTip toolTipBtnStartStop;
    private PictureBox pbMeasAcq;
    private Panel bkPanel;
    private Label lblIP;
    private Label lblDB;
    private Label lblCMM;
    private TextBox tbIP;
    private GroupBox gbCMMConfig;
    /// <summary>
    /// Neither check control is created by the designer; InitializeCustom builds both, places them
    /// and wires their events.
    /// </summary>
    private PingCheck pingCheck;
    private ComboBox plantSelectionBox;
    private ComboBox cmmSelectionBox;

    private CmmCheck cmmCheck;
    private MenuItem miFile;
    private MenuItem miFileExit;
    private MenuItem miTools;
    private MenuItem miChangePW;
    private MenuItem miTlsSeparator;
    private MenuItem miTraceLogOpt;
    private MenuItem miShowTraceLog;
    private MenuItem miPerformance;
    private MenuItem miPerfLog;
    private MenuItem miCollectStatistics;
    private MenuItem miShowStatistics;
    private MenuItem miDeleteStatistics;
    private MenuItem miHelp;
    private MenuItem miLanguages;
    private MenuItem miLangRu;
    private MenuItem miLangEn;
    private MenuItem miAbout;
    private MenuItem miShow;
    private MenuItem miExit;
    private MenuItem miPerfSeparator;
    private MenuItem miLoadConfig;

    #endregion
    /// <summary>
    /// Order matters here. The logger is set up before anything logs. The culture is set before
    /// InitializeComponent so that ApplyResources picks the localized texts. The resource assembly
    /// is registered before any KResManager lookup. The control-service client is created last,
    /// because it needs the form's handlers.
    /// </summary>
    private frmCMMPanel()
    {
      ApplicationMutex = new Mutex(true, "CMMCTRLPANEL");
      // Keeps OnHandleCreated from writing to shared memory; Main clears it only for the first
      // instance, just before Application.Run.
      ignoreHandles = true;
      string msg;

      //Init logger
      string logConfigFile = GetAbsoluteAppConfigFilename("CMMPanel.exe.config", out msg);
      // If the registry lookup failed, logConfigFile is an empty string, and msg is simply
      // overwritten by Init.
      KLogger.Init(logConfigFile, out msg);

      //Language Setting
      string currentCulture = this.GetLatestLanguageSelected();
      // An empty result, which GetLatestLanguageSelected returns on any registry error, leaves the
      // thread's default culture in place.
      if(!string.IsNullOrEmpty(currentCulture))
      {
        System.Globalization.CultureInfo ci =
          new System.Globalization.CultureInfo(currentCulture);

        System.Threading.Thread.CurrentThread.CurrentCulture = ci;
        System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
        Log.DebugFormat($"Switched GUI to: '{ci.DisplayName}'");
      }
      else
        Log.ErrorFormat("Failed to change to UI language.");


      // Without this registration, KResManager lookups such as START_MEASACQ or CTRL_PANEL_TITLE
      // could not find this panel's strings.
      KResManager.AddResourceAssembly(Assembly.GetAssembly(typeof(frmCMMPanel)), "NorsaVex.CMM.ControlPanel.RessourcenStrings");

      InitializeComponent();
      // Must follow InitializeComponent, because it positions the check controls relative to the
      // designer's combo box and text box.
      InitializeCustom();

      CMMCtrl = new KCMMCtrl();
      // May return null when no control service is reachable; ConnectTimer later retries through
      // ConnectToCmm.
      svcCtrlServer = CreateControlServiceClient();

      //Init the password Handling
      PWHandling = new KPasswordHandling();

      PasswordDialog = new DlgPassword();
      PasswordDialog.Owner = this;

      this.isStartStateAllowed = true;
      this.isErrorPopupRaised = false;
    }

    /// <summary>
    /// Builds the tray icon with its Show and Exit menu, the main menu, and the configuration and
    /// status group boxes. Texts, sizes and positions come from the form's resources through
    /// ApplyResources. The form starts minimized and hidden from the taskbar.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(frmCMMPanel));
      this.niCMMTrayIcon = new NotifyIcon(this.components);
      this.cmInfo = new ContextMenu();
      this.miShow = new MenuItem();
      this.miExit = new MenuItem();
      this.gbMeasAcq = new GroupBox();
      this.pbMeasAcq = new PictureBox();
      this.lblMeasAcq = new Label();
      this.toolTipBtnStartStop = new ToolTip(this.components);
      this.btnStartStop = new Button();
      this.mmMain = new MainMenu(this.components);
      this.miFile = new MenuItem();
      this.miFileExit = new MenuItem();
      this.miTools = new MenuItem();
      this.miChangePW = new MenuItem();
      this.miTlsSeparator = new MenuItem();
      this.miTraceLogOpt = new MenuItem();
      this.miShowTraceLog = new MenuItem();
      this.miLoadConfig = new MenuItem();
      this.miPerformance = new MenuItem();
      this.miPerfLog = new MenuItem();
      this.miPerfSeparator = new MenuItem();
      this.miCollectStatistics = new MenuItem();
      this.miShowStatistics = new MenuItem();
      this.miDeleteStatistics = new MenuItem();
      this.miHelp = new MenuItem();
      this.miLanguages = new MenuItem();
      this.miLangRu = new MenuItem();
      this.miLangEn = new MenuItem();
      this.miAbout = new MenuItem();
      this.OFD = new OpenFileDialog();
      this.SvcTimer = new Timer(this.components);
      this.ConnectTimer = new Timer(this.components);
      this.bkPanel = new Panel();
      this.gbCMMConfig = new GroupBox();
      this.tbIP = new TextBox();
      this.lblCMM = new Label();
      this.lblDB = new Label();
      this.lblIP = new Label();
      this.plantSelectionBox = new ComboBox();
      this.cmmSelectionBox = new ComboBox();
      this.gbMeasAcq.SuspendLayout();
      ((ISupportInitialize)(this.pbMeasAcq)).BeginInit();
      this.bkPanel.SuspendLayout();
      this.gbCMMConfig.SuspendLayout();
      this.SuspendLayout();
      // 
      // niCMMTrayIcon
      // 
      this.niCMMTrayIcon.ContextMenu = this.cmInfo;
      resources.ApplyResources(this.niCMMTrayIcon, "niCMMTrayIcon");
      this.niCMMTrayIcon.DoubleClick += this.NiSimsCmmDoubleClick;
      // 
      // cmInfo
      // 
      this.cmInfo.MenuItems.AddRange(new[] { this.miShow, this.miExit });
      // 
      // miShow
      // 
      this.miShow.Index = 0;
      resources.ApplyResources(this.miShow, "miShow");
      this.miShow.Click += this.MiShowClick;
      // 
      // miExit
      // 
      this.miExit.Index = 1;
      resources.ApplyResources(this.miExit, "miExit");
      this.miExit.Click += this.MiExitClick;
      // 
      // gbMeasAcq
      // 
      this.gbMeasAcq.Controls.Add(this.pbMeasAcq);
      this.gbMeasAcq.Controls.Add(this.lblMeasAcq);
      resources.ApplyResources(this.gbMeasAcq, "gbMeasAcq");
      this.gbMeasAcq.FlatStyle = FlatStyle.Flat;
      this.gbMeasAcq.ForeColor = Color.Black;
      this.gbMeasAcq.Name = "gbMeasAcq";
      this.gbMeasAcq.TabStop = false;
      // 
      // pbMeasAcq
      // 
      this.pbMeasAcq.BackColor = Color.Transparent;
      resources.ApplyResources(this.pbMeasAcq, "pbMeasAcq");
      this.pbMeasAcq.ForeColor = Color.DarkBlue;
      this.pbMeasAcq.Name = "pbMeasAcq";
      this.pbMeasAcq.TabStop = false;
      // 
      // lblMeasAcq
      // 
      resources.ApplyResources(this.lblMeasAcq, "lblMeasAcq");
      this.lblMeasAcq.ForeColor = SystemColors.ControlText;
      this.lblMeasAcq.Name = "lblMeasAcq";
      // 
      // btnStartStop
      // 
      resources.ApplyResources(this.btnStartStop, "btnStartStop");
      this.btnStartStop.ForeColor = SystemColors.ControlText;
      this.btnStartStop.Name = "btnStartStop";
      this.btnStartStop.Click += this.BtnStartStopClick;
      this.btnStartStop.MouseLeave += this.BtnStartStopMouseLeave;
      this.btnStartStop.MouseHover += this.BtnStartStopMouseHover;
      // 
      // mmMain
      // 
      this.mmMain.MenuItems.AddRange(new[] { this.miFile, this.miTools, this.miPerformance, this.miHelp });
      // 
      // miFile
      // 
      this.miFile.Index = 0;
      this.miFile.MenuItems.AddRange(new[] { this.miFileExit });
      resources.ApplyResources(this.miFile, "miFile");
      // 
      // miFileExit
      // 
      this.miFileExit.Index = 0;
      resources.ApplyResources(this.miFileExit, "miFileExit");
      this.miFileExit.Click += this.MiFileExitClick;
      // 
      // miTools
      // 
      this.miTools.Index = 1;
      this.miTools.MenuItems.AddRange(new[] { 
            this.miChangePW, 
            this.miTlsSeparator,
            this.miTraceLogOpt, 
            this.miShowTraceLog,
            this.miLoadConfig });
      resources.ApplyResources(this.miTools, "miTools");
      // 
      // miChangePW
      // 
      this.miChangePW.Index = 0;
      resources.ApplyResources(this.miChangePW, "miChangePW");
      this.miChangePW.Click += this.MiChangePwClick;
      // 
      // miTlsSeparator
      // 
      this.miTlsSeparator.Index = 1;
      resources.ApplyResources(this.miTlsSeparator, "miTlsSeparator");
      // 
      // miTraceLogOpt
      // 
      this.miTraceLogOpt.Index = 2;
      resources.ApplyResources(this.miTraceLogOpt, "miTraceLogOpt");
      this.miTraceLogOpt.Click += this.MiTraceLogOptClick;
      // 
      // miShowTraceLog
      // 
      this.miShowTraceLog.Index = 3;
      resources.ApplyResources(this.miShowTraceLog, "miShowTraceLog");
      this.miShowTraceLog.Click += this.MiShowTraceLogClick;
      // 
      // miLoadConfig
      // 
      this.miLoadConfig.Index = 4;
      resources.ApplyResources(this.miLoadConfig, "miLoadConfig");
      this.miLoadConfig.Click += this.miLoadConfig_Click;
      // 
      // miPerformance
      // 
      this.miPerformance.Index = 2;
      this.miPerformance.MenuItems.AddRange(new[] {
            this.miPerfLog,
            this.miPerfSeparator,
            this.miCollectStatistics,
            this.miShowStatistics,
            this.miDeleteStatistics
            });
      resources.ApplyResources(this.miPerformance, "miPerformance");
      this.miPerformance.Popup += this.MiPerfLogOnPopup;
      // 
      // miPerfLog
      // 
      this.miPerfLog.Index = 0;
      resources.ApplyResources(this.miPerfLog, "miPerfLog");
      this.miPerfLog.Click += this.MiPerformanceClick;
      // 
      // miPerfSeparator
      // 
      this.miPerfSeparator.Index = 1;
      resources.ApplyResources(this.miPerfSeparator, "miPerfSeparator");
      // 
      // miCollectStatistics
      // 
      this.miCollectStatistics.Index = 2;
      resources.ApplyResources(this.miCollectStatistics, "miCollectStatistics");
      this.miCollectStatistics.Click += this.MiCollectStatistics_Click;
      // 
      // miShowStatistics
      // 
      this.miShowStatistics.Index = 3;
      resources.ApplyResources(this.miShowStatistics, "miShowStatistics");
      this.miShowStatistics.Click += this.MiShowStatisticsOnClick;
      // 
      // miDeleteStatistics
      // 
      this.miDeleteStatistics.Index = 4;
      resources.ApplyResources(this.miDeleteStatistics, "miDeleteStatistics");
      this.miDeleteStatistics.Click += this.miDeleteStatisticsOnClick;
      // 
      // miHelp
      // 
      this.miHelp.Index = 3;
      this.miHelp.MenuItems.AddRange(new[] { this.miLanguages, this.miAbout });
      resources.ApplyResources(this.miHelp, "miHelp");
      // 
      // miLanguages
      // 
      this.miLanguages.Index = 0;
      this.miLanguages.MenuItems.AddRange(new[] { this.miLangRu, this.miLangEn });
      resources.ApplyResources(this.miLanguages, "miLanguages");
      this.miLanguages.Popup += this.MiLanguagePopup;
      // 
      // miLangRu
      // 
      this.miLangRu.Index = 0;
      this.miLangRu.Tag = "ru-ru";
      resources.ApplyResources(this.miLangRu, "miLangRu");
      this.miLangRu.Click += this.MiLangChangeClick;
      // 
      // miLangEn
      // 
      this.miLangEn.Index = 1;
      this.miLangEn.Tag = "en-us";
      resources.ApplyResources(this.miLangEn, "miLangEn");
      this.miLangEn.Click += this.MiLangChangeClick;
      // 
      // miAbout
      // 
      this.miAbout.Index = 1;
      resources.ApplyResources(this.miAbout, "miAbout");
      this.miAbout.Click += this.MiAboutClick;
      // 
      // OFD
      // 
      resources.ApplyResources(this.OFD, "OFD");
      // 
      // bkPanel
      // 
      this.bkPanel.Controls.Add(this.gbCMMConfig);
      this.bkPanel.Controls.Add(this.gbMeasAcq);
      resources.ApplyResources(this.bkPanel, "bkPanel");
      this.bkPanel.ForeColor = SystemColors.ControlText;
      this.bkPanel.Name = "bkPanel";
      // 
      // gbCMMConfig
      // 
      this.gbCMMConfig.Controls.Add(this.tbIP);
      this.gbCMMConfig.Controls.Add(this.lblCMM);
      this.gbCMMConfig.Controls.Add(this.lblDB);
      this.gbCMMConfig.Controls.Add(this.lblIP);
      this.gbCMMConfig.Controls.Add(this.btnStartStop);
      this.gbCMMConfig.Controls.Add(this.plantSelectionBox);
      this.gbCMMConfig.Controls.Add(this.cmmSelectionBox);
      resources.ApplyResources(this.gbCMMConfig, "gbCMMConfig");
      this.gbCMMConfig.FlatStyle = FlatStyle.Flat;
      this.gbCMMConfig.ForeColor = Color.Black;
      this.gbCMMConfig.Name = "gbCMMConfig";
      this.gbCMMConfig.TabStop = false;
      // 
      // tbIP
      // 
      resources.ApplyResources(this.tbIP, "tbIP");
      this.tbIP.Name = "tbIP";
      this.tbIP.TextChanged += this.IpAddressChanged;
      this.tbIP.KeyUp += this.IpAddressChanged;
      // 
      // lblCMM
      // 
      resources.ApplyResources(this.lblCMM, "lblCMM");
      this.lblCMM.ForeColor = SystemColors.ControlText;
      this.lblCMM.Name = "lblCMM";
      // 
      // lblDB
      // 
      resources.ApplyResources(this.lblDB, "lblDB");
      this.lblDB.ForeColor = SystemColors.ControlText;
      this.lblDB.Name = "lblDB";
      // 
      // lblIP
      // 
      resources.ApplyResources(this.lblIP, "lblIP");
      this.lblIP.ForeColor = SystemColors.ControlText;
      this.lblIP.Name = "lblIP";
      // 
      // plantSelectionBox
      // 
      resources.ApplyResources(this.plantSelectionBox, "plantSelectionBox");
      this.plantSelectionBox.Name = "plantSelectionBox";
      this.plantSelectionBox.SelectedValueChanged += this.PlantSelectionBoxSelectedValueChanged;
      this.plantSelectionBox.TextChanged += this.PlantSelectionBoxSelectedValueChanged;
      // 
      // cmmSelectionBox
      // 
      resources.ApplyResources(this.cmmSelectionBox, "cmmSelectionBox");
      this.cmmSelectionBox.Name = "cmmSelectionBox";
      this.cmmSelectionBox.SelectedValueChanged += this.CmmSelectionBoxSelectedValueChanged;
      this.cmmSelectionBox.TextChanged += this.CmmSelectionBoxSelectedValueChanged;
      // 
      // frmCMMPanel
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.bkPanel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.Menu = this.mmMain;
      this.Name = "frmCMMPanel";
      this.ShowInTaskbar = false;
      this.WindowState = FormWindowState.Minimized;
      this.Closed += this.FrmCmmPanelClosed;
      this.Load += this.FrmCmmPanelLoad;
      this.Resize += this.FrmCmmPanelResize;
      this.gbMeasAcq.ResumeLayout(false);
      this.gbMeasAcq.PerformLayout();
      ((ISupportInitialize)(this.pbMeasAcq)).EndInit();
      this.bkPanel.ResumeLayout(false);
      this.gbCMMConfig.ResumeLayout(false);
      this.gbCMMConfig.PerformLayout();
      this.ResumeLayout(false);

    }

    /// <summary>
    /// Deletes every .stats and .mstats file under the CMM's statistics folder (Example Vendor\CMM) in the common application data
    /// folder. The extension test ignores case. A file that cannot be deleted is reported and the
    /// rest are still tried; a missing folder ends silently.
    /// </summary>
    private void miDeleteStatisticsOnClick(object sender, EventArgs e)
    {
      try
      {
        // GetFiles lists only the folder's top level, so statistics files in subfolders are left
        // in place.
        foreach(var filename in Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Vendor", "CMM")).Where(s => s.ToLower().EndsWith(".stats") || s.ToLower().EndsWith(".mstats")))
        {
          try
          {
            File.Delete(filename);
          }
          catch(Exception)
          {
            // One message box appears per file that fails, so many locked files mean many boxes in
            // a row.
            MessageBox.Show("Could not delete file: " + filename, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          }
        }
      }
      catch(Exception)
      {
      }
    }

    /// <summary>
    /// Places each check control 16 pixels to the right of its input and one pixel lower, and wires
    /// their events. It also sets the service-poll and reconnect timer intervals without starting
    /// them; FrmCmmPanelLoad starts them.
    /// </summary>
    private void InitializeCustom()
    {
      cmmCheck = new CmmCheck();
      pingCheck = new PingCheck();

      cmmCheck.Parent = gbCMMConfig;
      cmmCheck.Name = "cmmCheck";
      // Example: a combo box at X=100 and 150 wide puts cmmCheck at X=266.
      cmmCheck.Location = new Point(cmmSelectionBox.Location.X + cmmSelectionBox.Width + 16, cmmSelectionBox.Location.Y + 1);
      cmmCheck.CmmStateChanged += CmmCheckCmmStateChanged;
      cmmCheck.CmmCheckSuccessfull += CmmCheckCmmCheckSuccessfull;

      pingCheck.Parent = gbCMMConfig;
      pingCheck.Name = "pingCheck";
      pingCheck.Location = new Point(tbIP.Location.X + tbIP.Width + 16, tbIP.Location.Y + 1);
      pingCheck.PingStatusChanged += PingCheckPingStatusChanged;
      pingCheck.PingSuccessful += PingCheckPingSuccessful;

      SvcTimer.Interval = timeoutForControl;
      SvcTimer.Tick += SvcTimerTick;
      // The field initializer runs before the constructor body, so reconnectPollPeriod already
      // holds 8000 here.
      ConnectTimer.Interval = reconnectPollPeriod;
      ConnectTimer.Tick += ConnectTimerOnTick;
    }

    #region EventHandling
    /// <summary>
    /// Counters that throttle list reloads: PingCheckPingSuccessful and CmmCheckCmmCheckSuccessfull
    /// reread the web listing only every few successes instead of on each one.
    /// </summary>
    private int pingCheckCounter;
    private int cmmCheckCounter;
    private bool ignoreHandles;
    private readonly int reconnectPollPeriod = 8000;
    /// <summary>
    /// Cleared by CreateControlServiceClient and set once HandleBroadcast sees a state other than
    /// Undefined.
    /// </summary>
    private bool _isStarted;
    /// <summary>
    /// True only while the panel itself started the Windows service, so PopupErrorAndStopService
    /// stops the service only in that case.
    /// </summary>
    private bool startByUserInput;


    [STAThread]
    private static void Main()
    {
      bool first = true;

      // The first-chance handler logs every thrown exception, including those later caught and
      // ignored, such as failed web downloads in ParsePlantPage.
      AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
      AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

      using(var ApplicationMutex = new System.Threading.Mutex(true, CMM_UNIQUE_IDENT, out first))
      {
        // Mono's named mutexes are per process; a lock file decides there.
        first = first && InstanceLock.TryAcquire(CMM_UNIQUE_IDENT);

        // The panel is built even for a later launch, because ShowPasswordWindow needs its
        // password handling and dialog. Its constructor leaves ignoreHandles true, so this copy
        // writes no handle.
        frmCMMPanel cmmPanel = new frmCMMPanel();

        if(first)
        {
          // The lock on the type object only orders threads within this process; other processes
          // meet only through the shared memory itself.
          lock(typeof(frmCMMPanel))
          {
            // The mapped region is exactly one pointer wide, 4 or 8 bytes, enough to hold a window
            // handle.
            var size = IntPtr.Size;
            sharedMemory = MemoryMappedFile.CreateMMF(sharedMemoryPath, MemoryMappedFile.FileAccess.ReadWrite, size);
          }
          // The first instance publishes its window handle for a later second instance.
          cmmPanel.ignoreHandles = false;
          // Returns when the form closes; the using block then releases the single-instance mutex.
          Application.Run(cmmPanel);
          return;
        }


        // App already exists
        // -> grab it's window handle and bring it into view
        try
        {
          IntPtr wndHandle = IntPtr.Zero;

          // Hides this launch's tray icon so that only the running instance shows one.
          cmmPanel.niCMMTrayIcon.Visible = false;

          #region SHARED MEMORY ACCESS
          lock(typeof(frmCMMPanel))
          {
            wndHandle = MemoryMappedFile.ReadHandle(sharedMemoryPath);
          }
          #endregion

          // A zero handle, meaning the first instance has not published its window yet, leaves
          // this launch to exit without doing anything.
          if(wndHandle != IntPtr.Zero)
          {
            // A minimized first window is restored only after a correct password; a visible one is
            // brought forward without a prompt.
            if(Win32Imports.IsIconic(wndHandle))
            {
              if(!cmmPanel.ShowPasswordWindow())
                return;
              // Restore the window
              Win32Imports.ShowWindow(wndHandle, SW_SHOWNORMAL);
            }
            else
              Win32Imports.ShowWindow(wndHandle, SW_RESTORE);

            Win32Imports.SetForegroundWindow(wndHandle);
            // SetForegroundWindow and UpdateWindow bring the first instance forward and repaint
            // it, after which this launch returns.
            Win32Imports.UpdateWindow(wndHandle);
          }

        }
        catch(Exception ex)
        {
          // Any failure while reading the handle or showing the window is only reported; this
          // launch then exits through the end of Main.
          MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace + "\n\nApplication Exiting...",
              "Exception thrown");
        }
      }
    }

    private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
    {
      // Logged only; the runtime's normal handling of the unhandled exception still follows.
      Log.Error($"An unhandled exception happenend. \r\n{unhandledExceptionEventArgs.ExceptionObject}");
    }

    private static void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
    {
      Log.Error($"A FirstChanceException exception happenend. \r\n{e.Exception}");
    }

    #region STATIC
    /// <summary> Get the absolute filename of the local file with the passed filename as stored in registry </summary>
    /// <param name="appCfgFileName"> Name of the configfile </param>
    /// <param name="errMessage"> Returns the errormessage </param>
    public static string GetAbsoluteAppConfigFilename(string appCfgFileName, out string errMessage)
    {
      // Init
      errMessage = null;

      try
      {

        // Reads value AppData under HKLM\REG_CMM; e.g. "X\Y" gives
        // <CommonApplicationData>\X\Y\CMMPanel.exe.config. An absolute value makes Path.Combine
        // drop the CommonApplicationData part. Every failure returns an empty string with
        // errMessage set.
        RegistryKey reg = Registry.LocalMachine.OpenSubKey(REG_CMM, false);

        if(reg == null)
        {
          errMessage = KResManager.GetResFormatString("REG_CMM_KEY_NOT_EXIST", $@"HKLM\{REG_CMM}");
          return string.Empty;
        }
        // Append the filename to the local path, stored in registry
        string relativePath = reg.GetValue(REG_APPDATA_PATH) as string;
        if(string.IsNullOrEmpty(relativePath))
        {
          errMessage = KResManager.GetResFormatString("REG_VALUE_NOT_EXIST", REG_APPDATA_PATH);
          return string.Empty;
        }
        // Ensures a trailing separator; on Windows, a value of X\Y becomes X\Y\ before the file
        // name is appended.
        if(relativePath[relativePath.Length - 1] != Path.DirectorySeparatorChar)
          relativePath += Path.DirectorySeparatorChar;

        return Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                relativePath),
            appCfgFileName);
      }
      catch(Exception ex)
      {
        // Init errorretach
        errMessage = ex.Message;
      }

      // Return an empty filename
      return string.Empty;
    }
    #endregion
    private void FrmCmmPanelResize(object sender, EventArgs e)
    {
      // Minimizing also hides the taskbar button and pauses both checks; ActivateCurrWindow
      // restarts them when the window is shown again.
      if(WindowState == FormWindowState.Minimized)
      {
        ShowInTaskbar = false;
        // Stop the web checking while beeing minimized
        if(pingCheck != null)
          pingCheck.StartStopCheck(false);
        if(cmmCheck != null)
          cmmCheck.StartStopCheck(false);
      }
    }

    /// <summary>
    /// Both Init calls must succeed, or the form closes after showing the messages. Next,
    /// LoadSetupFile fills the inputs, which fires their text handlers and so the ping, plant and
    /// CMM lookups. The password-protected main window follows, and the timers start last.
    /// </summary>
    private void FrmCmmPanelLoad(object sender, EventArgs e)
    {
      string errMessage;

      // Init the cmm handling methods
      if(CMMCtrl.Init(out errMessage) == false)
      {
        // Show an error message
        if(errMessage.Length > 0)
          ShowErrorMessageBox(errMessage);
        // Close the program
        ShowInfoMessageBox(KResManager.GetResString("PROGRAM_EXIT_ON_ERROR"));
        // Close inside Load ends Application.Run, so a failed Init terminates the first instance.
        Close();
        return;
      }
      // Init the password handling
      if(PWHandling.Init(out errMessage) == false)
      {
        // Show an error message
        if(errMessage.Length > 0)
          ShowErrorMessageBox(errMessage);
        // Close the program
        ShowInfoMessageBox(KResManager.GetResString("PROGRAM_EXIT_ON_ERROR"));
        Close();
        return;
      }
      niCMMTrayIcon.Text = KResManager.GetResString("CTRL_PANEL_TITLE");
      // Load the PLA server data file
      LoadSetupFile();

      // Show the main window
      ShowMainWindow();

      // Draws the initial UI from the default Stopped state before the first SvcTimer tick.
      RefreshCmmServiceState();

      // Start a polling to get the service state
      SvcTimer.Start();

      // Shows the open config file dialog
      try
      {
        // bool.Parse throws on a missing or non-boolean setting; that case is swallowed and the
        // menu item keeps its designer visibility.
        if(bool.Parse(ConfigurationManager.AppSettings["ShowCMMDetails"]))
          miLoadConfig.Visible = true;
      }
      catch
      {
      }

      // Starts periodic registration attempts with the control service; ConnectToCmm stops the
      // timer after a successful registration.
      ConnectTimer.Start();

      // Puts the keyboard focus in the host field, the first thing an operator edits.
      ActiveControl = tbIP;
    }

    private void FrmCmmPanelClosed(object sender, EventArgs e)
    {
      // The monitor is entered and kept, so a RefreshCmmServiceState that has started on another
      // thread finishes first, and later ones on other threads wait. The UI thread can still
      // re-enter, because monitors are reentrant.
      Monitor.Enter(LockObject);
    }

    private void IpAddressChanged(object sender, EventArgs e)
    {
      // Wired to both TextChanged and KeyUp, so each edit hands the current text to the ping
      // check.
      UpdateStartStop();
    }

    private void PlantSelectionBoxSelectedValueChanged(object sender, EventArgs e)
    {
      cmmCheck.Plant = plantSelectionBox.Text;

      string url = "http://" + tbIP.Text + '/' + PATH_CMM + plantSelectionBox.Text;
      List<string> cmmList = new List<string>();

      // The current text is kept before the items are replaced, so the same CMM can be reselected
      // if it is still listed.
      string cmmText = cmmSelectionBox.Text;

      using(WebClient wc = new WebClient())
      {
        try
        {
          string file_list = wc.DownloadString(url);

          // Pulls HREF targets ending in cmm out of the directory listing. Example: an entry
          // linking to Line%201.cmm yields Line%201.cmm in group 1, which becomes Line%201 after
          // the extension is removed.
          Regex r = new Regex(@".*<A HREF=""(:?.*.cmm)""(?!>Parent Directory)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

          MatchCollection _mc = r.Matches(file_list);
          if(_mc.Count > 0)
            foreach(Match _m in _mc)
              cmmList.Add(_m.Groups[1].ToString().Replace(EXT_CMM, ""));


          if(cmmSelectionBox != null && cmmList.Any())
          {
            cmmList = cmmList.Select(item => item.Replace("%20", " ")).ToList();

            cmmSelectionBox.Items.Clear();
            cmmSelectionBox.Items.AddRange(cmmList.ToArray());

            int found = cmmList.IndexOf(cmmText);
            // Falls back to the first entry when the old name is gone. Setting SelectedIndex
            // raises SelectedValueChanged, which updates cmmCheck.
            cmmSelectionBox.SelectedIndex = found > -1 ? found : 0;
          }
          else
            ClearCmmSelectionBox();
        }
        catch(Exception)
        {
          // A failed download, for example with the host unreachable, empties the item list but
          // keeps the typed CMM text.
          ClearCmmSelectionBox();
        }
      }

      UpdateStartStop();
    }

    private void CmmSelectionBoxSelectedValueChanged(object sender, EventArgs e)
    {
      cmmCheck.Host = tbIP.Text;
      cmmCheck.CMMPath = PATH_CMM;
      cmmCheck.Plant = plantSelectionBox.Text;
      if(string.IsNullOrEmpty(cmmSelectionBox.Text))
        cmmCheck.CMM = string.Empty;
      else
        cmmCheck.CMM = cmmSelectionBox.Text + EXT_CMM;

      UpdateStartStop();
    }

    private void PingCheckPingStatusChanged()
    {
      // While a measurement is running or pending, ping changes are ignored, so the plant list and
      // cmmCheck host stay as they were during acquisition.
      if(this.MeasuringState.CurrentState == MeasStateType.Running
        || this.MeasuringState.CurrentState == MeasStateType.Pending)
        return;

      // On success the plant list is reloaded from the host. On failure both lists are emptied and
      // cmmCheck loses its host, which in turn disables the start button through
      // CmmCheckCmmStateChanged.
      if(pingCheck.Successful)
      {
        ParsePlantPage(tbIP.Text);
        cmmCheck.Host = tbIP.Text;
      }
      else
      {
        ClearPlantSelectionBox();
        ClearCmmSelectionBox();
        cmmCheck.Host = string.Empty;
      }

      UpdateStartStop();
    }

    private void PingCheckPingSuccessful()
    {
      this.pingCheckCounter++;
      // The counter goes 1, 2, … 11; at 11 it exceeds 10 and resets, so every 11th successful ping
      // rereads the plant page.
      if(this.pingCheckCounter > 10)
      {
        this.pingCheckCounter = 0;
        ParsePlantPage(this.pingCheck.HostNameOrAddress);
      }
    }

    private void CmmCheckCmmCheckSuccessfull()
    {
      this.cmmCheckCounter++;
      // Every 51st successful CMM check reloads the CMM list through the selection handler, which
      // ignores its null sender and arguments.
      if(this.cmmCheckCounter > 50)
      {
        this.cmmCheckCounter = 0;
        PlantSelectionBoxSelectedValueChanged(null, null);
      }
    }

    private void CmmCheckCmmStateChanged()
    {
      // While running, the button stays enabled as Stop whatever the CMM check reports.
      if(this.MeasuringState.CurrentState == MeasStateType.Running)
        return;

      this.btnStartStop.Enabled = this.cmmCheck.Successful;
    }


    private void EnableDisableSetupEditControls(bool isEnabled)
    {
      // During Pending the inputs keep their current state, so neither enabling nor disabling
      // takes effect until the state leaves Pending.
      if(this.MeasuringState.CurrentState != MeasStateType.Pending)
      {
        this.tbIP.Enabled = isEnabled;
        this.plantSelectionBox.Enabled = isEnabled;
        this.cmmSelectionBox.Enabled = isEnabled;
      }
    }

    private void UpdateStartStop()
    {
      // Only passes the host to the ping check; the button's enabled state follows the later ping
      // and CMM check events.
      pingCheck.HostNameOrAddress = tbIP.Text;
    }

    private void ClearPlantSelectionBox()
    {
      if(plantSelectionBox != null)
      {
        plantSelectionBox.Items.Clear();
        plantSelectionBox.Text = string.Empty;
      }
    }


    private void ClearCmmSelectionBox()
    {
      // Unlike ClearPlantSelectionBox, this keeps the box's Text, so a remembered CMM name
      // survives an empty listing.
      if(cmmSelectionBox != null)
      {
        cmmSelectionBox.Items.Clear();
      }
    }

    #region MenuHandling
    private void MiShowClick(object sender, EventArgs e)
    {
      ShowMainWindow();
    }

    private void MiChangePwClick(object sender, EventArgs e)
    {
      string errMessage;

      // Show the dialog
      DlgChangePassword ChangePWDialog = new DlgChangePassword();

      //exit if the passwordentry in the file doesn't fit
      PWHandling.LoadPasswordFromFile(out errMessage);
      // The password file is read only to detect errors before the dialog opens; the loaded text
      // itself is not used here.
      if(errMessage.Length > 0)
      {
        ShowErrorMessageBox(errMessage);
        return;
      }

      if(ChangePWDialog.ShowDialog(this) != DialogResult.OK)
        return;

      // Save the new password
      PWHandling.SavePasswordToFile(ChangePWDialog.NewPassword, out errMessage);
      if(errMessage.Length > 0)
        ShowErrorMessageBox(errMessage);
    }

    private void MiPerformanceClick(object sender, EventArgs e)
    {
      var diag = new DlgPerformance();
      diag.ShowDialog(this);
    }

    private void MiLanguagePopup(object sender, EventArgs e)
    {
      var lastSetting = GetLatestLanguageSelected();
      // The registry holds only the language part, for example en, and en-us.StartsWith("en")
      // checks that item. An empty value matches every tag.
      foreach(MenuItem mi in ((MenuItem)sender).MenuItems)
        mi.Checked = (mi.Tag as string).StartsWith(lastSetting);
    }

    private void MiLangChangeClick(object sender, EventArgs eventArgs)
    {
      string errMessage = null;

      var MI = sender as MenuItem;
      // Tag en-us is stored as en under the value 3160Language. The culture is applied only in the
      // constructor, which is why the message asks for a restart.
      var newVal = (MI.Tag as string).Split('-')[0];

      var result = KRegistryHandling.SetCmmRegStringValue("3160Language", newVal, out errMessage);

      string msg = string.Format(KResManager.GetResString("CHANGED_GUI_LNG"));
      if(result)
      {
        msg = msg + ' ' + KResManager.GetResString("MSG_SUCCESSFULLY");
      }
      else
      {
        msg = msg + ' ' + KResManager.GetResString("MSG_FAILED") + errMessage;
      }
      ShowInfoMessageBox(msg + '\n' + KResManager.GetResString("MSGBOX_APP_RESTART_TO_APPLY_CHANGES"));
    }

    private void MiAboutClick(object sender, EventArgs e)
    {
      var diag = new DlgAbout();
      diag.ShowDialog(this);
    }

    private void MiFileExitClick(object sender, EventArgs e)
    {
      ExitProgram();
    }

    private void MiTraceLogOptClick(object sender, EventArgs e)
    {
      // The trace-log dialog gets the panel's own CMM control object rather than a new one.
      new DlgTraceLog() { CMMCtrl = CMMCtrl }.ShowDialog(this);
    }

    private void MiShowTraceLogClick(object sender, EventArgs e)
    {
      ShowTraceLogFile();
    }

    private void MiPerfLogOnPopup(object sender, EventArgs eventArgs)
    {
      try
      {
        // The statistics items are enabled only while measuring runs, and the service is asked for
        // the current collection flag each time the menu opens.
        if(MeasuringState.CurrentState == MeasStateType.Running)
        {
          bool isStatisticsCollection = svcCtrlServer.GetStatisticsCollection();
          this.miCollectStatistics.Enabled = true;
          this.miShowStatistics.Enabled = true;
          this.miCollectStatistics.Checked = isStatisticsCollection;


          string resString = KResManager.GetResString("CTRLSVC_STATISTICS_STARTED");
          Log.Debug(resString);
        }
        else
        {
          this.miCollectStatistics.Enabled = false;
          this.miShowStatistics.Enabled = false;
        }
      }
      catch(Exception exception)
      {
        this.miCollectStatistics.Enabled = false;
        this.miShowStatistics.Enabled = false;
        string errMsg = KResManager.GetResFormatString("CTRLSVC_START_STATISTICS_FAILED", exception.Message);
        Log.Error(errMsg);
        // A failed query replaces the client with a new one, which can be null if the service is
        // unreachable.
        svcCtrlServer = CreateControlServiceClient();
      }
    }

    private void MiShowStatisticsOnClick(object sender, EventArgs eventArgs)
    {
      OpenNewStatsForm();
    }

    private void MiCollectStatistics_Click(object sender, EventArgs e)
    {
      var mi = sender as MenuItem;
      if(mi == null)
        return;
      try
      {
        // The service receives the opposite of the current check mark; the mark flips only after
        // that call returns without an exception.
        svcCtrlServer.SetStatisticsCollection(!mi.Checked);
        mi.Checked = !mi.Checked;
      }
      catch(Exception exception)
      {
        Log.Error(exception.Message);
      }
    }

    private void NiSimsCmmDoubleClick(object sender, EventArgs e)
    {
      ShowMainWindow();
    }

    private void MiExitClick(object sender, EventArgs e)
    {
      ExitProgram();
    }

    private void BtnStartStopClick(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;

      //not possible to start from cmm panel
      if(IsCmmAppRunning())
      {
        var errorText = KResManager.GetResString("CMM_APP_FOUND_RUNNING");
        Log.Warn(errorText);
        ShowErrorMessageBox(errorText);
        this.Cursor = Cursors.Default;
        return;
      }
      try
      {
        Button btn = sender as Button;
        if(btn != null)
          isStartStateAllowed = btn.Text != KResManager.GetResString("START_MEASACQ");

        EnableDisableSetupEditControls(false);

        //swap the picture box imager to inidcate waiting
        Task.Factory.StartNew(() =>
        {
          this.SafeInvoke(a => SwapStatusImage());
        });

        Task.Factory.StartNew(
            StartStopMeasurmentAcquisition)
            .ContinueWith(a =>
            {
              // The continuation runs after the worker whatever its outcome. It re-enables the
              // button, reopens the inputs only when the panel considers acquisition stopped, and
              // redraws.
              this.SafeInvoke(control =>
              {
                btnStartStop.Enabled = true;
                if(MeasStartStopState == EMeasStartStopState.Stopped)
                  EnableDisableSetupEditControls(true);
                RefreshCmmServiceState();
              });
            });
      }
      catch(Exception exc)
      {
        Log.ErrorFormat("Unhandled exception occured. Error: '{0}'", exc.Message);
      }
      // The cursor returns to normal at once, because the actual work continues in the background
      // tasks.
      this.Cursor = Cursors.Default;
    }

    private void BtnStartStopMouseHover(object sender, EventArgs e)
    {
      // Only Running and Pending get a tooltip; in other states only the Active flag is set.
      if(MeasuringState.CurrentState == MeasStateType.Running)
        toolTipBtnStartStop.Show(KResManager.GetResString("TT_STOP_MEASACQ"), btnStartStop, 2000);
      else if(MeasuringState.CurrentState == MeasStateType.Pending)
        toolTipBtnStartStop.Show(KResManager.GetResString("WAIT"), btnStartStop, 2000);
      toolTipBtnStartStop.Active = true;
    }

    private void BtnStartStopMouseLeave(object sender, EventArgs e)
    {
      if(!string.IsNullOrEmpty(toolTipBtnStartStop.GetToolTip(sender as Control)))
        toolTipBtnStartStop.Active = false;
    }

    private void SvcTimerTick(object sender, EventArgs e)
    {
      // Each tick first asks the service for the state in the background and then redraws from
      // whatever state is currently known.
      PollMeasuringState();
      RefreshCmmServiceState();
    }

    /// <summary>
    /// Asks the open control channel for the measuring state and hands it on like a broadcast, so
    /// the panel follows the CMM also where the service's callbacks do not arrive (Mono).
    /// </summary>
    private void PollMeasuringState()
    {
      // The field is copied to a local variable, so a client replaced while the task runs is not
      // mixed with the one the call started on.
      var client = svcCtrlServer;
      if(client == null || !isControlServiceClientOpened)
        return;
      Task.Factory.StartNew(() => client.GetMeasuringState()).ContinueWith(task =>
      {
        // Faulted or cancelled queries and null results are dropped; the next tick tries again.
        if(task.Status == TaskStatus.RanToCompletion && task.Result != null)
          HandleBroadcast(new EventStateData { MeasuringState = task.Result }, EventArgs.Empty);
      });
    }

    private void miLoadConfig_Click(object sender, EventArgs e)
    {
    }
    #endregion

    #region LoadSaveControls
    private void LoadSetupFile()
    {
      string errMessage;

      // The three values are read from the setup config in turn, and each call writes its own
      // error text into errMessage.
      string name = CMMCtrl.LoadSetupServerFromConfig(out errMessage);
      string dbName = CMMCtrl.LoadSetupDbNameFromConfig(out errMessage);
      string cmmName = CMMCtrl.LoadSetupCmmNameFromConfig(out errMessage);
      if(errMessage.Length > 0)
      {
        // Display an error message
        ShowErrorMessageBox(errMessage);
      }

      else
      {
        tbIP.Text = name;
        plantSelectionBox.Text = dbName;
        cmmSelectionBox.Text = cmmName.Replace(EXT_CMM, "");
        // Sets the button's enabled state from the current cmmCheck result once the saved values
        // are in place.
        CmmCheckCmmStateChanged();
      }
    }

    private bool SaveSetupFile()
    {
      Log.Info($"Enter 'SaveSetupFile'");
      // Called from the worker thread. The body, which reads the controls and may show message
      // boxes, runs through SafeInvoke, and its bool result comes back to the caller.
      var bResult = this.SafeInvoke<frmCMMPanel, bool>(control =>
      {
        string name = tbIP.Text;
        string dbName = plantSelectionBox.Text;
        string cmmName = cmmSelectionBox.Text;
        string errMessage;

        // All three values must be non-empty; otherwise nothing is written, and the start is
        // cancelled by the caller.
        if(
            string.IsNullOrEmpty(name)
            || string.IsNullOrEmpty(dbName)
            || string.IsNullOrEmpty(cmmName)
            || (name.Length == 0)
            || (dbName.Length == 0)
            || (cmmName.Length == 0))
        {
          errMessage = "Canceled writing to config.\r\n\tError: " + KResManager.GetResString("INSUFFICIENT_CONN_DATA");
          Log.Error(errMessage);
          ShowErrorMessageBox(errMessage);
          return false;
        }

        // Set the mouse cursor
        this.Cursor = Cursors.WaitCursor;
        // Save the setup in XML format

        try
        {
          // The CMM name is saved as shown in the box, without the .cmm extension.
          CMMCtrl.SaveSetupDataToConfig(name, dbName, cmmName, out errMessage);
          if(errMessage.Length > 0)
          {
            // Display an error message
            ShowErrorMessageBox(errMessage);
            Log.Error(errMessage);
            return false;
          }
          Log.Debug($"Saved data successfully. ({name}/{dbName}/{cmmName})");
        }
        finally
        {
          this.Cursor = Cursors.Default;
        }

        return true;
      });

      return bResult;

    }
    #endregion

    #region CmmService
    private void ConnectTimerOnTick(object sender, EventArgs eventArgs)
    {
      try
      {
        // Registration is attempted only while CMMCtrl reports the CMM running. Any exception,
        // including the InvalidOperationException for a null client, is ignored and retried on the
        // next tick.
        if(CMMCtrl.IsCmmRunning())
        {
          ConnectToCmm();
        }
      }
      catch(Exception)
      {
      }
    }

    private bool ConnectToCmm()
    {
      // A missing client, or one closed after a fault and Abort, is replaced before registering.
      if(this.svcCtrlServer == null || ((ICommunicationObject)this.svcCtrlServer).State == CommunicationState.Closed)
      {
        svcCtrlServer = CreateControlServiceClient();
      }

      if(svcCtrlServer != null)
      {
        string msgPrefix = "Subscription to 'IControlService'";
        bool isRegistered = false;
        // Registration runs in the background, so a true return only means an attempt was started.
        // The continuation stops ConnectTimer only after the service accepts the registration.
        Task.Factory.StartNew(() =>
        {
          try
          {
            isRegistered = svcCtrlServer.RegisterClient(CMM_UNIQUE_IDENT);
          }
          catch(Exception ex)
          {
            isRegistered = false;
            this.SafeInvoke(control =>
            {
              // CurrentState is changed in place on the existing object, so the MeasuringState
              // setter and its refresh do not run here.
              MeasuringState.CurrentState = MeasStateType.Undefined;
            });
            string msg = msgPrefix + $" failed. Error: {ex.Message}-> Set states (service & measuring) to undefined.";
            Log.Debug(msg);
          }
        }).ContinueWith(task =>
        {
          try
          {
            if(isRegistered == false)
            {
              string msg = msgPrefix + " failed.";
              Log.Debug(msg);
            }
            else
            {
              ConnectTimer.Stop();
              string msgSuccesful = msgPrefix + " successful.";
              Log.Debug(msgSuccesful);
            }
          }
          catch(Exception)
          {
          }
        });

        return true;
      }
      else
      {
        throw new InvalidOperationException("Connect to CMM -> client is null.");
      }
    }

    private void ControlServiceClientOpened(object sender, EventArgs eventArgs)
    {
      Log.Debug("ControlServiceClientOpened");
      // Marks the channel usable, resets the start gate, and runs a start that was waiting for the
      // channel at most once.
      this.isControlServiceClientOpened = true;
      this.isStartStateAllowed = true;
      if(this.controlServiceClientOpenedAction != null)
      {
        this.controlServiceClientOpenedAction();
        this.controlServiceClientOpenedAction = null;
      }
    }


    private IControlService CreateControlServiceClient()
    {
      // Every new client starts unopened and not started. The callback handler sends service
      // broadcasts to HandleBroadcast, and the endpoint is chosen by the configuration name Tcp.
      this.isControlServiceClientOpened = false;
      this._isStarted = false;
      var handler = new ControlCallbackHandler();
      handler.SetHandler(HandleBroadcast);
      var svcClient = new ControlServiceClient(new InstanceContext(handler), "Tcp");
      try
      {
        svcClient.InnerDuplexChannel.Faulted += this.InnerDuplexChannel_Faulted;
        svcClient.InnerDuplexChannel.Closed += this.InnerDuplexChannelOnClosed;
        svcClient.InnerDuplexChannel.Opened += this.ControlServiceClientOpened;
        // Mono opens a duplex channel while creating it, before Opened can be hooked.
        if(svcClient.State == CommunicationState.Opened)
          ControlServiceClientOpened(svcClient, EventArgs.Empty);
      }
      catch(Exception ex) when(ex is CommunicationException || ex is System.Net.Sockets.SocketException)
      {
        // Mono only: no CMM to connect to yet; ConnectToCmm creates the client anew.
        Log.Debug("Control service not reachable: " + ex.Message);
        // The caller receives null, which ConnectToCmm treats as a reason to build a new client on
        // its next attempt.
        return null;
      }
      return svcClient;
    }

    private void InnerDuplexChannelOnClosed(object sender, EventArgs eventArgs)
    {
      using(ThreadContext.Stacks["Method"].Push("InnerDuplexChannelOnClosed"))
      {
        try
        {
          // Unhooks the current client's handlers, so a client that is later replaced no longer
          // reaches this form.
          ICommunicationObject svc = (ICommunicationObject)this.svcCtrlServer;
          svc.Faulted -= this.InnerDuplexChannel_Faulted;
          svc.Closed -= this.InnerDuplexChannelOnClosed;
          // Re-arms the reconnect timer only when it is not already running. The timer is started
          // through SafeInvoke, because channel events arrive off the UI thread.
          if(!ConnectTimer.Enabled)
          {
            this.SafeInvoke(control =>
            {
              ConnectTimer.Start();
            });
            string msg = $"Renew timer to connect to control service with '{reconnectPollPeriod}' ms.";
            Log.Debug(msg);
          }
          isControlServiceClientOpened = false;
          isStartStateAllowed = true;
        }
        catch(Exception)
        {
        }
      }
    }

    private void InnerDuplexChannel_Faulted(object sender, EventArgs e)
    {
      ((ICommunicationObject)this.svcCtrlServer).Abort();
      isControlServiceClientOpened = false;
      isStartStateAllowed = true;
    }

    private delegate void HandleBroadcastCallback(object sender, EventArgs e);

    /// <summary>
    /// Event gets raised when the control service sends the measring state.
    /// -> adjust measuring state and service state.
    /// </summary>
    /// <param name="sender">Measuring state.</param>
    /// <param name="e">Not used.</param>
    private void HandleBroadcast(object sender, EventArgs e)
    {
      using(ThreadContext.Stacks["Method"].Push("HandleBroadcast"))
      {
        // Service callbacks and poll continuations arrive on other threads, so they are re-posted
        // to the UI thread with BeginInvoke before any control is touched.
        if(this.InvokeRequired)
        {
          this.BeginInvoke(new HandleBroadcastCallback(HandleBroadcast), sender, e);
          return;
        }

        try
        {
          string msg = "Received state change trigger: ";
          // The sender must be an EventStateData; any other type fails here and is rethrown as
          // InvalidOperationException.
          var state = (EventStateData)sender;

          msg = "Received state change trigger: ";
          // Undefined states are ignored entirely, so a temporarily unreachable service does not
          // change the UI.
          if(state.MeasuringState.CurrentState != MeasStateType.Undefined)
          {
            if(MeasuringState.CurrentState != state.MeasuringState.CurrentState)
            {
              var prevState = MeasuringState;
              MeasuringState = state.MeasuringState;
              msg += $"Measuring ('{prevState}' -> '{MeasuringState}')";
              Log.Debug(msg);
              // Example: the previous state was Pending and the new state is ServiceStarted. The
              // start attempt ended with only the service up, so the service is stopped again.
              if(prevState.CurrentState == MeasStateType.Pending && MeasuringState.CurrentState == MeasStateType.ServiceStarted)
              {
                StopCmmService();
              }
            }
            else
            {
              msg += "Measuring state already adjusted.";
              Log.Info(msg);
            }
            //if window was hidden before this, we need to taskbarnotify later
            if(this.WindowState == FormWindowState.Minimized)
            {
              var resString = MeasuringState.CurrentState == MeasStateType.Running ? "MEASACQ_STARTED" : "MEASACQ_STOPPED";
              KBalloonToolTip.NotifyBalloon(niCMMTrayIcon
                , KResManager.GetResString("CTRL_PANEL_TITLE")
                , KResManager.GetResString(resString)
                , KBalloonToolTip.BalloonMessageType.Info
                , timeoutForInit);
            }
          }

          if(!_isStarted && MeasuringState.CurrentState != MeasStateType.Undefined)
          {
            _isStarted = true;
          }
        }
        catch(Exception exception)
        {
          throw new InvalidOperationException("HandleBroadcast -> Exception handling. Msg: '" + exception.Message + @"'");
        }
      }
    }

    private void StartDataProcessing()
    {
      try
      {
        // Requests the Running target state with the panel as initiator. CurrentState is left
        // unset, because the service reports the real state back through broadcasts.
        svcCtrlServer.SetMeasuring(new CmmMeasuringState()
        {
          TargetState = MeasStateType.Running,
          Initiator = StateInitiator.CmmPanel
        });
        this.SafeInvoke(control =>
        {
          // The button stays disabled until RefreshCmmServiceState sees Running and enables it as
          // Stop.
          btnStartStop.Enabled = false;
          string msg = "Start Measuring -> Successfully.";
          Log.Info(msg);
          return;
        });
      }
      catch(Exception ex)
      {
        Log.Error("StartDataProcessing:", ex);
      }
    }

    private void StopCmmService()
    {
      try
      {
        // Exceptions are grouped by cause for the log: a missing service, a system API failure,
        // and anything else.
        CMMCtrl.CmmServiceCtrl.Stop();
      }
      catch(System.InvalidOperationException e1)
      {
        Log.Error("StopCmmService: CMM service was not found.", e1);
      }
      catch(Win32Exception e2)
      {
        Log.Error("StopCmmService: An error occurred when accessing a system API.", e2);
      }
      catch(Exception e)
      {
        Log.Error("StopCmmService:", e);
      }
    }
    #endregion

    #region ImageHandling
    private Image GetImageFromResource(string filename)
    {
      Image _temp = null;
      // Resource name is namespace + ".Images." + file, e.g.
      // NorsaVex.CMM.ControlPanel.Images.Ampel_rot.gif; an unknown name yields a null stream.
      Stream _stream = GetType().Assembly.GetManifestResourceStream(GetType().Namespace + ".Images." + filename);
      _temp = Bitmap.FromStream(_stream);
      _stream.Close();
      return _temp;
    }

    private void SwapStatusImage()
    {
      this.SafeInvoke(control =>
      {
        // Runs as a blocking loop of eight frames at about 150 ms each, roughly 1.2 seconds per
        // cycle. It stops at any frame as soon as the state leaves Pending.
        while(MeasuringState.CurrentState == MeasStateType.Pending)
        {
          pbMeasAcq.Image = GetImageFromResource(ICO_RED);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_RED_GREEN1);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_RED_GREEN2);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_RED_GREEN3);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_GREEN);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_GREEN_RED1);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_GREEN_RED2);
          if(!WaitSwapImage())
            break;
          pbMeasAcq.Image = GetImageFromResource(ICO_GREEN_RED3);
          if(!WaitSwapImage())
            break;
        }
      });
    }

    private bool WaitSwapImage()
    {
      // DoEvents keeps the UI responsive and lets a queued HandleBroadcast change the state, which
      // is what ends the loop.
      Application.DoEvents();
      Thread.Sleep(150);
      return MeasuringState.CurrentState == MeasStateType.Pending;
    }
    #endregion

    #region STATIC

    #region SHARED MEMORY
    /// <summary>
    /// The name shared by CreateMMF in the first instance and ReadHandle in a later launch.
    /// </summary>
    private const string sharedMemoryPath = "Local\\sharedMemoryCmmControlPanel";
    #endregion // SHARED MEMORY


    #endregion

    #region DIALOGS

    /// <summary>
    /// Activates the main dialog and restarts the checking of host and cmm.
    /// </summary>
    private void ActivateCurrWindow()
    {
      // The window is restored, activated and put in the taskbar, and the checks paused by
      // FrmCmmPanelResize are restarted.
      WindowState = FormWindowState.Normal;
      this.Activate();
      ShowInTaskbar = true;
      // Restart the local web checking objects
      pingCheck.StartStopCheck(true);
      cmmCheck.StartStopCheck(true);
    }

    private void ShowMainWindow()
    {
      // An already restored window is only activated; the password is asked for only when coming
      // back from minimized.
      if(WindowState == FormWindowState.Normal)
      {
        ActivateCurrWindow();
        return;
      }
      // Don't show if already visible (... necessary if many clicks occur)
      if(PasswordDialog.Visible) return;

      // Check the password entry
      string errMessage;

      // Load the PW
      var PWText = PWHandling.LoadPasswordFromFile(out errMessage);
      if(errMessage.Length > 0)
      {
        ShowErrorMessageBox(errMessage);
        return;
      }
      // Share Password with Dialog
      PasswordDialog.PasswordInFile = PWText;
      DialogResult result = DialogResult.None;
      Func<bool> show = () =>
      {
        result = PasswordDialog.ShowDialog(this);
        return result == DialogResult.Retry;
      };

      int tries = 0;

      // A Retry result reopens the dialog. After the third Retry the method gives up; any other
      // result ends the loop, and only OK shows the window.
      while(show())
      {
        tries++;
        if(tries == 3)
          return;
      }

      if(result == DialogResult.OK)
        ActivateCurrWindow();
    }

    private bool ShowPasswordWindow()
    {
      string errMessage;

      // Used by a later launch in Main. Password handling is initialised here, because that launch
      // never reaches FrmCmmPanelLoad.
      ignoreHandles = true;
      PWHandling.Init(out errMessage);

      // Load the PW
      var PWText = PWHandling.LoadPasswordFromFile(out errMessage);
      if(errMessage.Length > 0)
      {
        ShowErrorMessageBox(errMessage);
        return false;
      }

      // Share Password with Dialog
      PasswordDialog.PasswordInFile = PWText;

      return PasswordDialog.ShowDialog(this) == DialogResult.OK;
    }
    #endregion DIALOGS

    public void OpenNewStatsForm()
    {
      // Opens a non-modal statistics window that shares the panel's current control-service
      // client.
      var form = new FrmStatisticsView(this.svcCtrlServer, this);
      form.Show();
    }
    #region Methods

    private void ShowTraceLogFile()
    {
      string errMessage = string.Empty;
      string filePath = System.IO.Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) ?? "", "SimpList.exe");
      string fileToOpen = string.Empty;

      try
      {
        // The session log is preferred when it exists, and the configured log file is the
        // fallback; a configured log file that is missing is reported and nothing is started.
        string sessionLogFile = CMMCtrl.LoadSessionFileFromConfig(out errMessage);
        if(errMessage.Length == 0)
        {
          FileInfo fileInfo = new FileInfo(sessionLogFile);
          if(fileInfo.Exists)
          {
            fileToOpen = sessionLogFile;
          }
        }

        if(fileToOpen == string.Empty)
        {
          string logFile = CMMCtrl.LoadLogFileFromConfig(out errMessage);
          if(errMessage.Length == 0)
          {
            FileInfo fileInfo = new FileInfo(logFile);
            if(fileInfo.Exists)
            {
              fileToOpen = logFile;
            }
            else
            {
              ShowErrorMessageBox(KResManager.GetResFormatString("LOG_FILE_NOT_EXISTS", logFile));
              return;
            }
          }
        }
      }
      catch(Exception exception)
      {
        ShowErrorMessageBox(exception.Message);
        return;
      }

      try
      {
        this.Cursor = Cursors.WaitCursor;
        // The path is quoted so that a log path containing spaces reaches the viewer as one
        // argument.
        fileToOpen = "\"" + fileToOpen + "\"";
        Process.Start(filePath, fileToOpen);
      }
      catch(Exception exception)
      {
        ShowErrorMessageBox(exception.Message);
      }
      finally
      {
        this.Cursor = Cursors.Default;
      }
    }

    private void ShowInfoMessageBox(string text)
    {
      this.SafeInvoke(control => MessageBox.Show(this, text,
          KResManager.GetResString("CTRL_PANEL_TITLE"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Asterisk));

    }

    private void PopupErrorAndStopService(string text)
    {
      isErrorPopupRaised = true;

      this.SafeInvoke(control =>
      {
        // The service is stopped only when this panel started it, and the flag is cleared so that
        // a later error does not stop it again.
        if(startByUserInput)
        {
          StopCmmService();
          startByUserInput = false;        
        }

        ShowBallonTip(KResManager.GetResString("CTRL_PANEL_TITLE"), text);
        isErrorPopupRaised = false;
      });
    }

    void ShowBallonTip(string caption, string body)
    {
      // A separate temporary tray icon with the form's icon and an error symbol carries the
      // balloon; it is disposed when the block ends.
      using(var notIcon = new NotifyIcon())
      {
        notIcon.Visible = true;
        notIcon.BalloonTipIcon = ToolTipIcon.Error;
        notIcon.Icon = this.Icon;
        if(caption != null)
          notIcon.BalloonTipTitle = caption;
        if(body != null)
          notIcon.BalloonTipText = body;


        notIcon.Visible = true;
        notIcon.ShowBalloonTip(15000);
      }
    }

    private void ShowErrorMessageBox(string text)
    {
      this.SafeInvoke(control =>
      {
        MessageBox.Show(control, text,
          KResManager.GetResString("CTRL_PANEL_TITLE"),
          MessageBoxButtons.OK,
          MessageBoxIcon.Error);
      });
    }

    private void ShowIconImage(string resString)
    {
      Bitmap _bitmap;

      try
      {
        // Set bitmap format to Format32bppArgb to support
        // transparency for taskbar icon
        _bitmap = new Bitmap(16, 16);

        Graphics _disp = Graphics.FromImage(_bitmap);
        _disp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        Rectangle _rect = new Rectangle(0, 0, _bitmap.Width, _bitmap.Height);

        // Init the bitmap with transparent (not white)
        _disp.FillRectangle(Brushes.Transparent, _rect);
        Image _image = GetImageFromResource(resString);
        _disp.DrawImage(_image, 0, 0);
        _disp.Dispose();

        IntPtr _ih = _bitmap.GetHicon();
        Icon _icon = Icon.FromHandle(_ih);
        this.SafeInvoke(control => control.niCMMTrayIcon.Icon = (Icon)_icon.Clone());
        _icon.Dispose();
        Win32Imports.DestroyIcon(_ih);
      }
      catch(Exception)
      {
      }
    }
    #endregion Methods

    private void ParsePlantPage(string Host)
    {
      string url = $"http://{Host}/{PATH_CMM}";
      List<string> DBList = new List<string>();
      string plantText = plantSelectionBox.Text;

      using(WebClient wc = new WebClient())
      {
        try
        {
          string plant_list = wc.DownloadString(url);

          // Matches directory links ending in one or more slashes; an entry linking to P1/ yields
          // P1.
          Regex r = new Regex(@".*<A HREF=""(:?.*)/+""(?!>Parent Directory)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

          MatchCollection _matches = r.Matches(plant_list);
          if(_matches.Count > 0)
            foreach(Match _m in _matches)
              DBList.Add(_m.Groups[1].ToString());

          if(plantSelectionBox != null && DBList.Any())
          {
            plantSelectionBox.Items.Clear();
            plantSelectionBox.Items.AddRange(DBList.ToArray());

            int found = DBList.IndexOf(plantText);
            // The previous plant is kept if still listed. Otherwise the text is cleared, and a
            // single listed plant is selected automatically, which triggers the CMM list lookup.
            if(found > -1)
              plantSelectionBox.SelectedIndex = found;
            else
            {
              plantSelectionBox.Text = string.Empty;

              // Select the default plant if there is just one plant
              if(DBList.Count == 1)
                plantSelectionBox.SelectedIndex = 0;
            }
          }
          else
            plantSelectionBox.Items.Clear();
        }
        catch(Exception)
        {

        }
      }
    }

    private void StartStopMeasurmentAcquisition()
    {
      using(ThreadContext.Stacks["Method"].Push("StartStopMeasurmentAcquisition"))
      {

        // Runs on a worker. The setup is saved before anything starts or stops, and a failed save
        // cancels the whole operation.
        try
        {
          //disable the button right away because this takes longer
          this.SafeInvoke(control =>
          {
            btnStartStop.Enabled = false;
          });

          if(!SaveSetupFile())
          {
            string msg = "Cancel to start Measurement Acquisition.";
            Log.Debug(msg);
            return;
          }
          Log.Debug(string.Format($"StartStopMeasurmentAcquisition: {this.MeasuringState}"));

          // With the service already up, only data processing needs to start, so the button state
          // is not consulted.
          if(this.MeasuringState.CurrentState == MeasStateType.ServiceStarted)
          {
            Log.Debug("Service running; Starting data processing");
            StartDataProcessing();
            return;
          }

          switch(MeasStartStopState)
          {

            case EMeasStartStopState.Stopped:
              // Starting requires the service on this machine and no running CMM application;
              // otherwise nothing happens and the click continuation re-enables the button.
              if(CMMCtrl.ExistCmmServiceOnSameMachine() && !IsCmmAppRunning())
              {
                this.SafeInvoke(control =>
                {
                  btnStartStop.Enabled = false;
                  SwapStatusImage();
                });
                // The service start runs as a long-running task, and the worker waits for it and
                // its continuation. Because of that wait, the click handler's own continuation
                // sees the final result.
                Task.Factory.StartNew(() =>
                {
                  Log.Debug("Starting service");
                  this.startByUserInput = true;
                  // StartCmmService returns null on success and an error text otherwise; only the
                  // null case goes on to data processing.
                  string errorMsg = CMMCtrl.StartCmmService();

                  if(errorMsg != null)
                  {
                    Log.Error(errorMsg);
                    ShowErrorMessageBox(errorMsg);
                  }
                  return errorMsg;
                }, TaskCreationOptions.LongRunning)
                    .ContinueWith(prev =>
                    {
                      if(prev.Result == null)
                      {
                        Log.Debug("Starting data processing");
                        if(isControlServiceClientOpened)
                        {
                          isUserStarted = true;
                          StartDataProcessing();
                        }
                        else
                        {
                          // The channel is not open yet, so the start is parked for
                          // ControlServiceClientOpened to run once the channel opens.
                          controlServiceClientOpenedAction = StartDataProcessing;
                        }
                      }
                    }).Wait();
              }
              break;

            case EMeasStartStopState.Started:
              string msg = "Stopping Measuring. ";

              // Stopping only requests the Stopped target. The UI changes when the service reports
              // the new state.
              svcCtrlServer.SetMeasuring(new CmmMeasuringState()
              {
                TargetState = MeasStateType.Stopped,
                Initiator = StateInitiator.CmmPanel
              });

              Task.Factory.StartNew(() =>
              {
                this.SafeInvoke(control => SwapStatusImage());
              });

              this.SafeInvoke(control =>
              {
                // The flag is cleared, so an error reported after a user stop no longer stops the
                // service.
                startByUserInput = false;
                btnStartStop.Enabled = false;
                msg += "-> Successfully.";
                Log.Info(msg);
              });

              break;

            default:
              Log.Warn($"StartStopMeasurmentAcquisition: {this.MeasStartStopState}");
              break;
          }
        }
        catch(Exception exc)
        {
          Log.Error("StartStopMeasurmentAcquisition:", exc);
          //there was an error - better stop here and restart everything again...
          this.SafeInvoke(control =>
          {
            // After any failure, registration is retried through ConnectTimer, which also rebuilds
            // a closed client.
            ConnectTimer.Start();
          });
        }
      }
    }

    private void RefreshCmmServiceState()
    {
      using(ThreadContext.Stacks["Method"].Push("RefreshCmmServiceState"))
      {
        lock(LockObject)
        {
          try
          {
            Log.Debug(string.Format($"MeasuringState: {this.MeasuringState}, ServiceStatus: {this.CMMCtrl?.CmmServiceCtrl?.Status}, isStartStateAllowed: {isStartStateAllowed}"));
            //Measurement is running?
            if(CMMCtrl?.CmmServiceCtrl != null &&
                (CMMCtrl.CmmServiceCtrl.Status == ServiceControllerStatus.Running || this.CMMCtrl.IsCmmRunning()))
            {
              if(MeasuringState.CurrentState == MeasStateType.Running)
              {
                Log.Debug("STOP");
                // Returning to the Running or Start branch resets the flag, so a later error gets
                // its own popup.
                this.printedErrorMessageBox = false;
                MeasStartStopState = EMeasStartStopState.Started;
                EnableDisableSetupEditControls(false);
                btnStartStop.Text = KResManager.GetResString("STOP_MEASACQ");
                pbMeasAcq.Image = GetImageFromResource(ICO_GREEN);
                lblMeasAcq.Text = KResManager.GetResString("MEASACQ_STARTED");
                ShowIconImage(TASKBAR_GREEN);
                btnStartStop.Enabled = true;
                return;
              }
            }
            //Measurement is stopped?
            if(CMMCtrl?.CmmServiceCtrl != null && isStartStateAllowed)
            {
              if(CMMCtrl.CmmServiceCtrl.Status == ServiceControllerStatus.Stopped || MeasuringState.CurrentState == MeasStateType.ServiceStarted)
              {
                Log.Debug("START");
                printedErrorMessageBox = false;
                MeasStartStopState = EMeasStartStopState.Stopped;
                EnableDisableSetupEditControls(true);
                this.miCollectStatistics.Enabled = false;
                this.miShowStatistics.Enabled = false;
                btnStartStop.Text = KResManager.GetResString("START_MEASACQ");
                btnStartStop.Enabled = this.cmmCheck.Successful;
                pbMeasAcq.Image = GetImageFromResource(ICO_RED);
                lblMeasAcq.Text = KResManager.GetResString("MEASACQ_STOPPED");
                ShowIconImage(TASKBAR_RED);
                return;
              }
            }
            if(MeasuringState.CurrentState == MeasStateType.Error)
            {
              MeasStartStopState = EMeasStartStopState.Stopped;
              // At most one popup per error episode, no matter how many timer ticks still report
              // Error.
              if(!printedErrorMessageBox)
              {
                PopupErrorAndStopService(KResManager.GetResString("START_MEAS_FAILED"));
                printedErrorMessageBox = true;
              }
              MeasStartStopState = EMeasStartStopState.Stopped;
              EnableDisableSetupEditControls(true);
              this.miCollectStatistics.Enabled = false;
              this.miShowStatistics.Enabled = false;
              btnStartStop.Text = KResManager.GetResString("START_MEASACQ");
              btnStartStop.Enabled = this.cmmCheck.Successful;
              pbMeasAcq.Image = GetImageFromResource(ICO_RED);
              lblMeasAcq.Text = KResManager.GetResString("MEASACQ_STOPPED");
              ShowIconImage(TASKBAR_RED);
            }
            else
            {
              Log.Debug("WAIT");
              printedErrorMessageBox = false;
              MeasStartStopState = EMeasStartStopState.Stopped;
              EnableDisableSetupEditControls(false);
              // The WAIT branch disables the inputs and the button and starts the pending
              // animation again on every refresh that lands here.
              Task.Factory.StartNew(() =>
              {
                this.SafeInvoke(a => SwapStatusImage());
              });
              btnStartStop.Text = KResManager.GetResString("WAIT");
              lblMeasAcq.Text = KResManager.GetResString("WAIT");
              btnStartStop.Enabled = false;
              ShowIconImage(TASKBAR_RED);
            }
          }
          catch(Exception exc)
          {
            ShowErrorMessageBox(exc.Message);
            Log.Error("Failed to refresh UI controls. Error: " + exc.Message);
          }
        }
      }
    }

    private string GetLatestLanguageSelected()
    {
      try
      {
        string errorMessage;
        var lastUserLanguage = KRegistryHandling.GetCmmRegLanguageValue(out errorMessage);

        // Any registry error gives an empty string, which callers treat as "no language chosen".
        if(errorMessage.Length > 0)
        {
          Log.ErrorFormat("Error while reading latest selected language from registry. Message: {0}", errorMessage);
          return string.Empty;
        }

        return lastUserLanguage;
      }
      catch(Exception exception)
      {
        Log.ErrorFormat("Failed reading language from registry. Message: {0}", exception.Message);
      }
      return string.Empty;
    }

    private bool IsCmmAppRunning()
    {
      using(ThreadContext.Stacks["Method"].Push("IsCmmAppRunning"))
      {
        Mutex cmmAppMutex;
        // The CMM application is taken to be running exactly when a mutex named CMMAPP exists.
        var isOpenExecuting = Mutex.TryOpenExisting("CMMAPP", out cmmAppMutex);

        if(cmmAppMutex != null)
        {
          Log.WarnFormat("Found running instance of CMM App.");
        }

        return isOpenExecuting;
      }
    }
    #endregion EventHandling
    #region Actions

    private void ExitProgram()
    {
      Close();
    }

    #endregion //Actions
    #region Protected

    #region Methods   
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);

      // Only the first instance, after Main clears ignoreHandles, publishes its handle. Reading
      // Handle here also covers a handle recreated while the form is alive.
      if(ignoreHandles) return;
      // Must be an I/O action here (in case of stopping the program
      // while PW handling)
      var wnd_handle = this.Handle;

      try
      {
        lock(this)
        {
          sharedMemory.WriteHandle(wnd_handle);
        }
      }
      catch(Exception ex)
      {
        MessageBox.Show(ex.Message + "\n\n" + ex.StackTrace + "\n\nApplication Exiting...",
            "Exception thrown");
        // Failing to publish the handle ends the application, since a later launch could not find
        // this window.
        Application.Exit();
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      // Hides the tray icon on close so it does not linger in the notification area after the
      // process ends.
      niCMMTrayIcon.Visible = false;
    }

    protected override void Dispose(bool disposing)
    {
      // The components container owns the tray icon, the tooltip, the main menu and both timers,
      // so disposing it stops the timers as well.
      if(disposing)
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }
    #endregion Methods
    #endregion
    private Button btnStartStop;

    /// <summary>
    /// Set once an Error popup is shown; cleared by the Running, Start and WAIT branches of
    /// RefreshCmmServiceState.
    /// </summary>
    private bool printedErrorMessageBox;
  }
}
