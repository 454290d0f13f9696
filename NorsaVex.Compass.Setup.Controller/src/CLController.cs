using NorsaVex.Compass;
using NorsaVex.Compass.Setup.ModbusEditorCtrl;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.Controller.Commander;
using NorsaVex.Compass.Setup.Controller.DatabaseConnection;
using NorsaVex.Compass.Setup.Controller.OPCConnection;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup.XmlTransmitter;
using System;
using System.Configuration;
using System.Threading;
using NorsaVex.Compass.CommonDataModel;
using log4net;

namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// This class is the controller of the setup station. 
	/// It provides access to the objects containing all 
	/// application data. 
	/// </summary>
	public class CLController
	{
		/// <summary>
		/// Guards Initialize against running twice on the same instance.
		/// </summary>
		bool Initialized = false;

		/// <summary>
		/// Used when the backend.subdir setting is absent, giving "/cgi-bin/cmm/3.4/cmmServer".
		/// </summary>
		private const string DEFAULT_CVM_BACKEND_SUB_DIR = "3.4";
		private const string CVM_BACKEND_DIR_FORMAT_STR = "/cgi-bin/cmm/{0}/cmmServer";

		#region class variables
		static private CLController _Instance = null;
		static private readonly object LockObject = new object ();
		/// <summary>
		/// True while the constructor and Initialize run, so Instance rejects access during
		/// creation instead of handing out a half-built controller.
		/// </summary>
		static private bool Creating = false;
		#endregion

		#region Initialize Controller 

		/// <summary>
		/// Access to the only instance of the controller
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown when the controller has not been created yet.
		/// </exception>
		public static CLController Instance
		{
			get
			{
				// Also throws during Create, so code called from Initialize must not use Instance.
				if (_Instance == null || Creating)
				{
					throw new System.InvalidOperationException("Controller has not already been created!");
				}
				return _Instance;
			}
		}

		private CLController ()
		{
			// Default port; OPCPort in the application settings overrides it.
			this.OPCPort = 8080;
		}

		/// <summary>
		/// Creates the only allowed instance of the controller
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown when Create is called to often.
		/// </exception>
		internal static void Create()
		{
			// The lock makes a second concurrent Create wait and then throw, so only one instance
			// is ever built.
			Monitor.Enter(LockObject);
			try
			{
				if (_Instance == null)
				{
					Creating = true;
					_Instance = new CLController();
					_Instance.Initialize();
					// If Initialize throws, Creating stays true and _Instance is already set, so
					// Instance keeps throwing and a later Create throws as well.
					Creating = false;
				}
				else
				{
					throw new System.InvalidOperationException(
						"Controller has already been created!");
				}
			}
			finally
			{
				Monitor.Exit(LockObject);
			}
		}

		private void Initialize ()
		{
			if (Initialized)
			{
				throw new System.InvalidOperationException("Controller has already been initialized!");
			}

			string showDesigner = ConfigurationManager.AppSettings["ShowDesigner"];
			// Comparison is case-insensitive against "true"; any other value, including a missing
			// key, turns the feature off.
			if (showDesigner != null && showDesigner.ToLower() == true.ToString().ToLower())
				this.ShowDesigner = true;
			else
				this.ShowDesigner = false;

			string showBigSMGrid = ConfigurationManager.AppSettings["ShowBigSMGrid"];
			if (showBigSMGrid != null && showBigSMGrid.ToLower() == true.ToString().ToLower())
				this.ShowBigSMGrid = true;
			else
				this.ShowBigSMGrid = false;

			string showBatchTools = ConfigurationManager.AppSettings["ShowBatchTools"];
			if (showBatchTools != null && showBatchTools.ToLower() == true.ToString().ToLower())
				this.ShowBatchTools = true;
			else
				this.ShowBatchTools = false;

			string showReportTools = ConfigurationManager.AppSettings["ShowReportTools"];
			if (showReportTools != null && showReportTools.ToLower() == true.ToString().ToLower())
				this.ShowReportTools = true;
			else
				this.ShowReportTools = false;

			string showReportToolsDesigner = ConfigurationManager.AppSettings["ShowReportToolsDesigner"];
			if (showReportToolsDesigner != null && showReportToolsDesigner.ToLower() == true.ToString().ToLower())
				this.ShowReportToolsDesigner = true;
			else
				this.ShowReportToolsDesigner = false;

			string showDiagnostics = ConfigurationManager.AppSettings["ParameterDiagnosis"];
			if (showDiagnostics != null && showDiagnostics.ToLower() == true.ToString().ToLower())
				this.ShowDiagnostics = true;
			else
				this.ShowDiagnostics = false;

			string backendSubDir = ConfigurationManager.AppSettings["backend.subdir"];
			// For example backend.subdir "4.0" gives "/cgi-bin/cmm/4.0/cmmServer".
			if (backendSubDir != null)
				this.CVMBackendDir = string.Format(CVM_BACKEND_DIR_FORMAT_STR, backendSubDir);
			else
				this.CVMBackendDir = string.Format(CVM_BACKEND_DIR_FORMAT_STR, DEFAULT_CVM_BACKEND_SUB_DIR);

			// Depends on the plugin having been loaded first; Instance is null before the plugin
			// is constructed.
			if (CLControllerPlugin.Instance.NodeService != null)
				this.CombinedVersion = true;
			else
				this.CombinedVersion = false;

			string opcProtocoll = ConfigurationManager.AppSettings["OpcProtocol"];
			// Only the value "opcda" in any case selects DCOM; anything else leaves UseDCOM false.
			if (opcProtocoll != null && opcProtocoll.ToLower() == "opcda")
				UseDCOM = true;
			else
				UseDCOM = false;

			string opcPort = ConfigurationManager.AppSettings["OPCPort"];
			if (opcPort != null && opcPort.Length > 0)
			{
				// A non-numeric or out-of-range port is logged and the default 8080 is kept.
				try
				{
					OPCPort = Convert.ToInt32(opcPort);
				}
				catch
				{
					_Log.Error("Error parsing port number");
				}
			}

			this.Commander = new CLCommander();

			DesCommander = new CLCommander();
			this.DataModel = new CLDataModel(CombinedVersion);
			ClipboardHandler = new CLClipboardHandler ();
			XmlHandler = new CLXmlHandler ();
			this.DatabaseConnection = new CLDatabaseConnection();
			// Receives the status bar service from the plugin, which is null if the host did not
			// offer it.
			OPCConnector = new CLOPCConnector(CLControllerPlugin.Instance.StatusBarService);
            SMMBlockNameProvider = new CLSMMBlockNameProvider();
            this.UserAuthorization = new CLUserAuthorization();
            // The lookup and packet file providers are started last, after the data model and
            // handlers exist.
            CLLookupListProvider.Initialize();
            CLPacketFileProvider.Initialize();

		    this.Initialized = true;
		}

	    #endregion

		#region public properties
		/// <summary>
		/// This event is raised every time the update counter changes
		/// </summary>
		public event EventHandler UpdateChanged;

		/// <summary>
		/// Access to the commander
		/// </summary>
		public CLCommander Commander { get; private set; }

		public CLCommander DesCommander { get; private set; }

		/// <summary>
		/// Access to the data model
		/// </summary>
		public CLDataModel DataModel { get; private set;}

		/// <summary>
		/// Access to the clipboard
		/// </summary>
		public CLClipboardHandler ClipboardHandler { get; private set;}

		/// <summary>
		/// Access to xml file handling
		/// </summary>
		public CLXmlHandler XmlHandler { get; private set;}

		public NorsaVex.Compass.Setup.XmlTransmitter.CLLayoutFileProvider LayoutFileProvider
		{
			get { return NorsaVex.Compass.Setup.XmlTransmitter.CLLayoutFileProvider.Instance; }
		}

		/// <summary>
		/// For generating xml data from a CLDB file.
		/// </summary>
		public CLDatabaseConnection DatabaseConnection { get; private set;}

		/// <summary>
		/// Access to the OPC Connector
		/// </summary>
		public CLOPCConnector OPCConnector { get; private set; }

        
        public CLSMMBlockNameProvider SMMBlockNameProvider { get; private set; }

		public CLUserAuthorization UserAuthorization { get; private set; }

		public ITreeViewService TreeViewService
		{
			get { return CLControllerPlugin.Instance.TreeViewService; }
		}

		public IWindowService WindowService
		{
			get { return CLControllerPlugin.Instance.WindowService; }
		}

		public bool VC6000Only
		{
			get { return CLControllerPlugin.Instance.IsSafetySystem; }
		}

		public bool CombinedVersion { get; private set; }

		public bool VimEnabled
		{
			get { return (GlobalSettings.Installation != GlobalSettings.ProductMode.Treatment) && !CLControllerPlugin.Instance.IsSafetySystem; }
		}

		public bool ImexEnabled
		{
			get { return (GlobalSettings.Installation != GlobalSettings.ProductMode.Treatment) && !CLControllerPlugin.Instance.IsSafetySystem; }
		}

		/// <summary>
		/// Determines if the CompassSetup should show the designer features
		/// </summary>
		public bool ShowDesigner { get; private set; }

		/// <summary>
		/// Determines if batch tools should be shown
		/// </summary>
		public bool ShowBatchTools { get; private set; }

		/// <summary>
		/// Determines if the CompassSetup should show the ReportTools
		/// </summary>
		public bool ShowReportTools { get; private set; }

		/// <summary>
		/// Determines if the CompassSetup should show the ReportTools designer features
		/// </summary>
		public bool ShowReportToolsDesigner { get; private set; }

		/// <summary>
		/// Determines if setup should show his diagnostic features:
		/// e.g. AlarmDiagnosis, ParameterDiagnosis, ...
		/// </summary>
		public bool ShowDiagnostics { get; private set; }

		public bool UseDCOM { get; private set; }

		public int OPCPort { get; private set; }
        
        public bool ShowBigSMGrid { get; private set; }
        
        public string CVMBackendDir { get; private set; }

	    public bool IgnoreOfflineMessage { get; set; }

		private static readonly ILog _Log = LogManager.GetLogger("Controller");
	    #endregion

		#region public methods

		private NorsaVex.Compass.Setup.DataModel.CLModule _SMMNeededForUpdate;
		private NorsaVex.Compass.Setup.ModbusEditorCtrl.ModbusEditor _ModbusNeededForUpdate;
		/// <summary>
		/// Remembers the open Modbus editor and the module it shows so RefreshCurrentModbus can
		/// reload it later.
		/// </summary>
		public void SetCurrentModbus(CLModule smm, ModbusEditor modbus)
		{
			_SMMNeededForUpdate = smm;
			_ModbusNeededForUpdate = modbus;
		}

		public void RefreshCurrentModbus()
		{
            if (_ModbusNeededForUpdate == null || _SMMNeededForUpdate == null)
				return;

		    // The refresh is skipped if no tree node is selected.
		    if (TreeViewService.SelectedNode == null)
				return;
		    CLElementBase selectedNode = CLController.Instance.DataModel.FindNodeByKey(TreeViewService.SelectedNode.Key);
            // The stored editor is dropped once the selection is no longer an SMM, so later calls
            // do nothing until SetCurrentModbus is called again.
            if (!(selectedNode is CLSMM))
            {
                _ModbusNeededForUpdate = null;
                _SMMNeededForUpdate = null;
                return;
            }
            // Reference comparison: the editor reloads only while the very same module object is
            // still selected.
            if ((CLModule)selectedNode != _SMMNeededForUpdate)
			{
				_ModbusNeededForUpdate = null;
				_SMMNeededForUpdate = null;
				return;
			}

			_ModbusNeededForUpdate.Reload();
		}

		private int _UpdateCounter = 0;
		public int RunningUpdateCount
		{
			get { return _UpdateCounter; }
		}
		/// <summary>
		/// Calls are meant to be paired with EndUpdate; nesting is counted and UpdateChanged is
		/// raised on every change.
		/// </summary>
		public void StartUpdate()
		{
			_UpdateCounter += 1;
			if (this.UpdateChanged != null)
				this.UpdateChanged(this, System.EventArgs.Empty);
			CompassDebugger.Debug("Controller", "StartUpdate, RunningUpdateCount='{0}'", _UpdateCounter);
		}

		public void EndUpdate()
		{
			_UpdateCounter -= 1;
			if (this.UpdateChanged != null)
				this.UpdateChanged(this, System.EventArgs.Empty);

			// An EndUpdate without a matching StartUpdate is reported and the counter is reset to
			// zero; listeners already saw the negative value.
			if (_UpdateCounter < 0)
			{
				CompassDebugger.Debug("Controller", "ForceUpdateError, RunningUpdateCount='{0}'", _UpdateCounter);
				ErrorHandler.GetInstance().Debug(new BaseException("Error in update counter"));
				_UpdateCounter = 0;
			}
			CompassDebugger.Debug("Controller", "EndUpdate, RunningUpdateCount='{0}'", _UpdateCounter);
		}
        
        /// <summary>
        /// Raises UpdateChanged without changing the counter.
        /// </summary>
        public void ForceUpdate()
        {
            if (this.UpdateChanged != null)
                this.UpdateChanged(this, System.EventArgs.Empty);
            CompassDebugger.Debug("Controller", "ForceUpdate, RunningUpdateCount='{0}'", _UpdateCounter);
        }

		/// <summary>
		/// This method shows the given text on the StatusBar. 
		/// </summary>
		/// <param name="text">the text which should be shown</param>
		public void ShowStatusBarText(string text)
		{
			try
			{
				CLControllerPlugin.Instance.StatusBarService.ShowText(text);
			}
			catch (Exception ex)
			{
				_Log.Error("ShowStatusBarText", ex);
			}
		}

		/// <summary>
		/// This method shows the given text on StatusBar for the specified interval.
		/// </summary>
		/// <param name="text">The given text</param>
		/// <param name="interval">The time interval</param>
		public void ShowStatusBarTextTimed(string text, int interval)
		{
			try
			{
				CLControllerPlugin.Instance.StatusBarService.ShowTextTimed(text, interval);
			}
			catch (Exception ex)
			{
				_Log.Error("ShowStatusBarTextTimed", ex);
			}
		}

		public event GlobalDelegates.DelegateForNodeKey OnRequestOpenArrayLimitEditor;

		public void RequestOpenArrayLimitEditor(NodeKey nodeKey)
		{
			if (OnRequestOpenArrayLimitEditor != null)
				OnRequestOpenArrayLimitEditor(nodeKey);
		}
		#endregion
	}
}
