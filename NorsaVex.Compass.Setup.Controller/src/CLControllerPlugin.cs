/*
 * Hooks the setup controller into the plugin host. The constructor registers a single static
 * instance, and OnLoad copies host services into fields. Start creates the CLController singleton
 * and attaches it to one SetupModelSubsystem, which is handed out for both setup model service
 * names. The controller's initialization reads NodeService and StatusBarService through Instance,
 * so OnLoad must run before Start or those values arrive as null. Stop and OnUnLoad release
 * nothing, and the controller stays alive.
 */
using System;

using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Subsystem;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;

namespace NorsaVex.Compass.Setup.Controller
{
	/// <summary>
	/// Plugin that provides the host services to the setup controller, and publishes the
	/// controller's setup model as ISetupModelService and ISetupModelDbService.
	/// </summary>
	public class CLControllerPlugin : IPluginAdaptor, ISubsystem, ISubSystemServices
	{
		/// <summary>
		/// Set by the first constructor call and never cleared. Instance is null until a plugin has
		/// been constructed, and any later construction throws.
		/// </summary>
		static CLControllerPlugin _Instance = null;

		IPluginHost _PluginHost = null;
		IUserService _UserService = null;
		INodeService _NodeService = null;
		ITreeViewService _TreeViewService = null;
		IWindowService _WindowService = null;
		IStatusBarService _StatusBarService = null;
		IConnectionService _ConnectionService = null;
		/// <summary>
		/// One subsystem object serves both published service names, and Start attaches the
		/// controller to it.
		/// </summary>
		readonly SetupModelSubsystem _SetupModel = new SetupModelSubsystem();

		internal static readonly ILog log = LogManager.GetLogger("ControllerPlugin");

		public CLControllerPlugin()
		{
			if (_Instance != null)
			{
				throw new System.NotSupportedException("Not allowed to create CLControllerPlugin more than once!");
			}

			_Instance = this;
		}

		public bool IsSafetySystem
		{
			// False when OnLoad found no connection service, so CLController then reports
			// VC6000Only as false.
			get { return _ConnectionService != null && _ConnectionService.IsSafetySystem; }			
		}

		public IUserService UserService
		{
			get { return _UserService; }
		}

		public INodeService NodeService
		{
			get { return _NodeService; }
		}

		public ITreeViewService TreeViewService
		{
			get { return _TreeViewService; }
		}

		public IWindowService WindowService
		{
			get { return _WindowService; }
		}

		public IStatusBarService StatusBarService
		{
			get { return _StatusBarService; }
		}

		public static CLControllerPlugin Instance
		{
			get { return _Instance; }
		}

        public bool IsWindowsCVM(string serverName)
        {
            // Also false without a connection service, whatever the server name is.
            return _ConnectionService != null && _ConnectionService.IsCVMWindowsServer(serverName);
        }

	    #region IPluginAdaptor

		public void OnLoad()
		{
			log.Debug("Controller Plugin is being loaded.");
			// Without a host nothing is fetched and every service stays null. A missing service is
			// only logged, and a service of another type also leaves its field null because of the
			// as cast.
			if (this._PluginHost != null)
			{
				if (_PluginHost.HasPluginService("NorsaVex.Compass.Plugin.IUserService"))
				{
					_UserService = _PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IUserService") as IUserService;
				}
				else
				{
					log.Error("IUserService is not available!");
				}

				if (_PluginHost.HasPluginService("NorsaVex.Compass.Plugin.INodeService"))
				{
					_NodeService = _PluginHost.GetPluginService("NorsaVex.Compass.Plugin.INodeService") as INodeService;
				}
				else
				{
					log.Error("INodeService is not available!");
				}

				if (_PluginHost.HasPluginService("NorsaVex.Compass.Plugin.ITreeViewService"))
				{
					_TreeViewService = _PluginHost.GetPluginService("NorsaVex.Compass.Plugin.ITreeViewService") as ITreeViewService;
				}
				else
				{
					log.Error("ITreeViewService is not available!");
				}

				if (_PluginHost.HasPluginService("NorsaVex.Compass.Plugin.IWindowService"))
				{
					_WindowService = _PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IWindowService") as IWindowService;
				}
				else
				{
					log.Error("IWindowService is not available!");
				}

				if (_PluginHost.HasPluginService("NorsaVex.Compass.Plugin.IStatusBarService"))
				{
					_StatusBarService = _PluginHost.GetPluginService("NorsaVex.Compass.Plugin.IStatusBarService") as IStatusBarService;
				}
				else
				{
					log.Error("IStatusBarService is not available!");
				}
				
				// The connection service is optional. Its absence is not logged and only makes
				// IsSafetySystem and IsWindowsCVM return false.
				if (this.PluginHost.HasPluginService("NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService"))
					_ConnectionService = this.PluginHost.GetPluginService("NorsaVex.CompassCore.DataCollectorFacade.Interfaces.IConnectionService") as IConnectionService;

				log.Debug("Controller Plugin has been loaded.");
			}
		}

		public void OnUnLoad()
		{
		}

		public IPluginHost PluginHost
		{
			get
			{
				return this._PluginHost;
			}
			set
			{
				this._PluginHost = value;
			}
		}

		#endregion

		#region ISubsystem Members

		public string PluginType
		{
			get { return typeof(CLControllerPlugin).FullName; }
		}

		public string PluginName
		{
			get { return PluginType; }
		}

		public void Start()
		{
			log.Debug("Controller Plugin is being started.");
			// Create throws InvalidOperationException when a controller already exists, so a
			// second Start fails before attaching anything.
			CLController.Create();
			_SetupModel.Attach(CLController.Instance);
			log.Debug("Controller Plugin has been started.");
		}

		public bool CanStop()
		{
			return true;
		}

		public void Stop()
		{
			log.Debug("Controller Plugin is being stopped.");
			log.Debug("Controller Plugin has been stopped.");
		}

		#endregion

		#region ISubSystemServices Members

		public System.Collections.ArrayList SubSystemServices
		{
			// A new list is built on each call, and GetServiceObject builds one per lookup.
			// Entries are full type names, so callers must ask with exactly those strings.
			get { return new System.Collections.ArrayList { typeof(NorsaVex.Compass.Setup.ISetupModelService).FullName, typeof(NorsaVex.Compass.Setup.ISetupModelDbService).FullName }; }
		}

		public IPluginService GetServiceObject(string serviceName)
		{
			// Any name not in the list, including null, yields null.
			return SubSystemServices.Contains(serviceName) ? _SetupModel : null;
		}

		#endregion
	}
}
