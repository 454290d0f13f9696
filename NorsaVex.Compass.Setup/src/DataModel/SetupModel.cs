using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using System.Collections.Generic;
namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Description of Model.
	/// </summary>
	public sealed class SetupModel
	{
		#region properties

		public NorsaVex.Compass.Plugin.ITreeViewService Tree { get; set; }

		public NorsaVex.Compass.Plugin.IWindowService WindowService { get; set; }

		public NorsaVex.Compass.Plugin.INodeService NodeService { get; set; }

		public NorsaVex.Compass.Plugin.ITreeNodeContextMenuService ContextService { get; set; }

		public NorsaVex.Compass.Plugin.IUserService UserService { get; set; }
		public NorsaVex.Compass.Plugin.IPreferenceService PreferenceService { get; set; }

		public NorsaVex.Compass.Plugin.IWorkSheetService SheetService { get; set; }

		public NorsaVex.Compass.Plugin.IWebRequestService RequestService { get; set; }

		public NorsaVex.Compass.Plugin.IStatusBarService StatusBarService { get; set; }

		public ISetupModelService SetupModelService { get; set; }

	    public IConnectionService ConnectionService { get; set; }

		private readonly Hashtable serverrequests = new Hashtable();

		/// <summary>
		/// Checks if the server requests contains the specified key, and filters valid from non valid request
		/// to avoid Compass-Server being hammered with useless and/or multiple requests of same kind.
		/// 
		/// A timeout system is security against griefers (unresponsive serverrequests)
		/// </summary>
		/// <param name="key"></param>
		/// <returns>False if the serverrequest was added, true if server is already requested with same key</returns>
		public bool AddServerrequest(CacheKey key)
		{
			bool ret = true;
			// The Hashtable uses CacheKey's own equality and hash code.
			if (!serverrequests.Contains(key))
			{
				ret = false;
				serverrequests.Add(key, DateTime.Now);
			}
			else
			{
				// A request older than 5 seconds is cleared but still reported as pending this
				// time; the next call adds it again.
				if ((DateTime)serverrequests[key] + TimeSpan.FromSeconds(5) < DateTime.Now)
					ClearServerrequest(key);
			}

			return ret;
		}


		/// <summary>
		/// Setup server connection state. Use to indicate connection state in various UI.
		/// </summary>
		private SetupServerStatus connstate = SetupServerStatus.ServerModeUnConnected;
		public SetupServerStatus ConnectionsState
		{
			get { return connstate; }
			set
			{
				// On a safety system the state is always PCMode, whatever value is assigned.
				if (ConnectionService.IsSafetySystem)
				{
					connstate = SetupServerStatus.PCMode;
				}
				else
				{
					connstate = value;
				}
			}
		}

		public bool IsConnected(string server)
		{
			IServerConnection conn = ConnectionService.GetConnection(server);

			// Only an opened remote connection counts, so a local connection never reports as
			// connected.
			return conn != null && conn.GetState() == ConnectionState.Opened &&
				conn.Type == ConnectorType.Remote;  // returns sensible results in situation where S4 SetupServer is used as DataServer
		}

		// user rule constraints --> 

		public bool IsViewAllowed(NodeKey plant, Guid PlantGuid)
		{
			if (ConnectionService.IsSafetySystem)
			{
				return false;
			}
			if (!GlobalSettings.Disconnected)
			{
				DatabaseListProvider prov =
					new DatabaseListProvider(new NodeKey(GlobalSettings.SetupServerName));
				// This makes a synchronous server request on each call.
				prov.DoSRequest(true);
				if (prov.IsLoaded)
				{
					// get database
					NodeKey dbKey = prov.ServerDbList[plant.Database] as NodeKey;
					// no database => no view !!
					if (dbKey == null)
						return false;



					// search for database ID ~ database (because only instance guid match shall be viewed)
					foreach (PlantServerSetupNode psn in prov.DatabaseList)
					{
						NodeKey sv = new NodeKey(psn.NodeKey);
						// Access is granted only when the database matches and the setup GUID
						// equals the given plant GUID.
						if (sv.Database == dbKey.Database && psn.SetupGuid == PlantGuid)
							return true;
					}
				}

				return false;
			}
			return false;
		}

		#endregion

		// Singleton class
		public static readonly SetupModel Instance = new SetupModel();

		#region GetTopNode

		/// <summary>
		/// Gets the top node key of the given database on the setup server.
		/// </summary>
		/// <param name="database"></param>
		/// <returns></returns>
		public NodeKey GetTopNode(string database)
		{
			// The top node is always item 1 of the database, for example "Srv/Plant1/1".
			return new NodeKey(GlobalSettings.SetupApplicationId, string.Format("{0}/{1}/1", GlobalSettings.SetupServerName, database));
		}

		public NodeKey GetTopNode(NodeKey nodekey)
		{
			return new NodeKey(GlobalSettings.SetupApplicationId, string.Format("{0}/{1}/1", nodekey.Server, nodekey.Database));
		}

		#endregion

		#region unmigrated setup declarations

		public void ClearServerrequest(CacheKey key)
		{
			if (serverrequests.Contains(key))
			{
				serverrequests.Remove(key);
			}
		}

		#region Handlers

		/// <summary>
		/// Handler for reading and writing files to/from the local pc
		/// </summary>
		public LocalHandler FileHandler { get; private set; }

		/// <summary>
		/// Handler for communication to Compass-Server
		/// </summary>
		public CommandTool Command { get; private set; }

		#endregion


		public CompassSetupService CompassSetupServiceInstance { get; set; }

		#endregion


		#region public

		/// <summary>
		/// Here for global setup changes towards service in tree.
		/// Initialized as null.
		/// </summary>
		public GenericTreeElement SelectedNode { get; set; }

		/// <summary>
		/// Delete plant record from local disc and/or server
		/// </summary>
		/// <param name="nodeKey">Database - /Server/Database</param>
		/// <param name="OnServer">Remove hole database on server, default false</param>
		public void DeletePlant(NodeKey nodeKey, bool OnServer)
		{
			// we check to see whether we are dealing with a plant or not before we try to manipulate files.
			if (nodeKey.IsPlantNode)
			{
				// remove files on server and locally

				SetupServer request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
				request.Url = LocalSettings.GetSetupServiceUrl(request.Url);

				// Local plant files are deleted before the server cleanup, and both the W and Org
				// headers are cleaned.
				Instance.FileHandler.DeletePlantFiles(nodeKey.Database);

				request.CleanupFiles(new WServerHeader(nodeKey.ToString()).W, nodeKey.ToString());
				request.CleanupFiles(new WServerHeader(nodeKey.ToString()).Org, nodeKey.ToString());
			}

			// Data acquisition has to be stopped before the database can be removed; if stopping
			// fails, the delete is aborted and a message is shown.
			if (OnServer && !ConnectionService.IsSafetySystem)
			{
				// if data acquisition is running, it will prevent plant to be deleted.
				// so if it is running, we need to automatically stop it.
				AcquisitionControl aqControl = new AcquisitionControl(nodeKey);
				if (aqControl.State == AcquisitionControl.AcquisitionState.Running)
				{
					// Try to stop it
					if (!aqControl.Stop())
					{
						MessageBox.Show("Failed to stop data acquisition on server... Cannot delete database !");
						return;
					}
				}

				SetupServer request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
				request.Url = GlobalSettings.GetSetupServiceUrl(nodeKey.Server, request.Url);

				request.RemoveDatabase(new WServerHeader(nodeKey.ToString()).W, nodeKey.ToString());
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		public SetupModel()
		{
			SelectedNode = null;

			Command = new CommandTool();
			FileHandler = new LocalHandler();

			WindowService = null;
			Tree = null;
			SheetService = null;
			RequestService = null;
			PreferenceService = null;
			UserService = null;
			ContextService = null;
			NodeService = null;
			StatusBarService = null;
		}

		#endregion

		#region Converters

		/// <summary>
		/// Converts generic view parameters to dynamic setup limits.
		/// </summary>
		public class Converter
		{
			public static DynamicSetupLimits ConverTMultiLimits(NodeKey key, GenParameter[] genericViewParameters)
			{
				return Instance.SetupModelService.ConvertDynamicLimits(key, genericViewParameters);
			}
		}

		#endregion

	}
}
