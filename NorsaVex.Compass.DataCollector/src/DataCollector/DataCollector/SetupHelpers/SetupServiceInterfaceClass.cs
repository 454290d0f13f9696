/*
 * Routes setup lookups to the setup model service, falling back to null, Undefined or no action
 * when no service instance was passed in. Keys that the online node key admin reports as online
 * measurements get their details from the online measurement handler, typed through the data
 * cache, instead of from the setup model. The lookup methods catch exceptions, log them at debug
 * level and return their fallback value. Callers register one cache delegate and one live-update
 * delegate, which are kept in fields; OnServerUpdate forwards to the cache delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
	/// <summary>
	/// Wraps the setup model services. Most calls return null or Undefined when no setup is loaded,
	/// or when the service throws.
	/// </summary>
	public class SetupServiceInterfaceClass
	{
		private readonly NorsaVex.Compass.Setup.ISetupModelService setupModelService;
		private readonly NorsaVex.Compass.Setup.ISetupModelDbService setupModelDbService;
		private GlobalDelegates.CacheObjectDelegate serverDelegate;
		private GlobalDelegates.DelegateForNodeKey updateDelegateForNodeKey;
		private static SetupData plant;

		public SetupServiceInterfaceClass(NorsaVex.Compass.Setup.ISetupModelService setupModelService, NorsaVex.Compass.Setup.ISetupModelDbService setupModelDbService)
		{
			this.setupModelService = setupModelService;
			this.setupModelDbService = setupModelDbService;
			// The db service is dereferenced here to subscribe, so it must not be null or
			// construction throws.
			this.setupModelDbService.RequestClosingPlant += new GlobalDelegates.DelegateForNodeKey(setupModelDbService_RequestClosingPlant);
		}

		void setupModelDbService_RequestClosingPlant(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
		}

		/// <summary>
		/// Each registration replaces the previous delegate; only one cache delegate is held at a
		/// time.
		/// </summary>
		public void RegisterCacheDelegate(GlobalDelegates.CacheObjectDelegate cacheDelegate)
		{
			this.serverDelegate = cacheDelegate;
		}

		public void RegisterLiveUpdateDelegate(GlobalDelegates.DelegateForNodeKey update)
		{
			this.updateDelegateForNodeKey = update;
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SetupServiceInterfaceClass));

		public bool SetupLoaded
		{
			get
			{
				// Counts as loaded as soon as a service instance was passed in.
				return setupModelService != null;
			}
		}

		public int OpcServicePort
		{
			get
			{
				// Fixed value that does not depend on whether a setup is loaded.
				return 8080;
			}
		}

		public bool TryGetDetails(NorsaVex.Compass.CommonDataModel.NodeKey key, out NorsaVex.Compass.CommonDataModel.SetupBaseDetails details)
		{
			details = null;
			// Returns true when the key exists in the setup model or is an online measurement.
			// Details can still be null on a true result, because GetDetails swallows exceptions
			// and returns null.
			if (SetupLoaded)
				if (setupModelService.ElementExists(key) || ConnectorPlugin.Instance.OnlineNodeKeyAdmin.IsOnlineMeasurement(key))
				{
					details = GetDetails(key);
					return true;
				}
			return false;
		}

		public NorsaVex.Compass.CommonDataModel.SetupBaseDetails GetDetails(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
			try
			{
				if (SetupLoaded)
					if (!ConnectorPlugin.Instance.OnlineNodeKeyAdmin.IsOnlineMeasurement(key))
						return setupModelService.GetDetails(key);
					else
					{
						// Online measurements are not answered by the setup model; their node type
						// comes from the data cache and is passed to the online handler.
						var nodeType = ConnectorPlugin.Instance.DataCacheWrapper.GetTypeOfTreeElement(key);
						return ConnectorPlugin.Instance.OnlineMeasurementSetupHandler.GetOnlineMeasurementDetails(key, nodeType);
					}
			}
			catch (Exception ex)
			{
				// The exception is only logged at debug level, and the method falls through to
				// return null.
				ErrorHandler.GetInstance().Debug("GetDetails()", ex);
			}
			return null;
		}

		public NorsaVex.Compass.CommonDataModel.ICommonTreeElement[] GetChilds(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
			try
			{
				if (SetupLoaded)
					return setupModelService.GetChilds(key);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("GetChilds()", ex);
			}
			return null;
		}

		public ArrayList GetChildSetupNodes(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
			// Returns null when no setup is loaded but an empty list when one is loaded and the
			// child lookup fails, so callers can tell the two cases apart. Each child is wrapped
			// in its own SetupData.
			if (SetupLoaded)
			{
				var retVal = new ArrayList();
				// GetChilds can return null after an error, and then the list stays empty.
				var childs = GetChilds(key);
				if (childs != null)
				foreach (var child in childs)
					retVal.Add(new SetupData(child));
				return retVal;
			}
			return null;
		}

		public NorsaVex.Compass.CommonDataModel.ICommonTreeElement GetParent(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
			try
			{
				if (SetupLoaded)
					return setupModelService.GetParent(key);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("GetParent()", ex);
			}
			return null;
		}

		public bool TryGetParent(NorsaVex.Compass.CommonDataModel.NodeKey key, out NorsaVex.Compass.CommonDataModel.ICommonTreeElement element)
		{
			element = null;
			// Unlike TryGetDetails, this checks only the setup model and not online measurements.
			// A true result can still carry a null element when GetParent fails or the node has no
			// parent.
			if (SetupLoaded)
				if (setupModelService.ElementExists(key))
				{
					element = GetParent(key);
					return true;
				}
			return false;
		}

		public NorsaVex.Compass.CommonDataModel.NodeType GetNodeType(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
			try
			{
				if (SetupLoaded)
					return setupModelService.GetType(key);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("GetNodeType()", ex);
			}
			// Undefined covers both the no-setup case and a thrown exception.
			return NorsaVex.Compass.CommonDataModel.NodeType.Undefined;
		}

		public string GetConnectedTacho(NorsaVex.Compass.CommonDataModel.NodeKey key)
		{
			// Calls the service without the SetupLoaded check.
			return setupModelService.GetConnectedTacho(key);
		}

		public void UpdateTrafficState(NorsaVex.Compass.CommonDataModel.NodeKey key, NorsaVex.Compass.CommonDataModel.NodeState info)
		{
			// Silently does nothing when no setup is loaded.
			if (SetupLoaded)
				setupModelService.UpdateTraficState(key, info);
		}

		#region cache

		public event GlobalDelegates.ObjectDelegate ServerConnection;

		protected virtual void OnServerUpdate(Type type, object requests, object e)
		{
			// Copies the delegate first so it does not change between the null check and the call.
			var cacheDelegate = serverDelegate;
			// When no cache delegate has been registered, the update is dropped.
			if (cacheDelegate != null)
				cacheDelegate(type, requests, e);
		}

		#endregion
		#region Setuplive

		/// <summary>
		/// Nodes in the Undefined state are left out. A node without a parent gets a null
		/// fatherKey.
		/// </summary>
		public IEnumerable<NorsaVex.Compass.WebServiceDef.LogViewService.PlantTreeNode> FindNode(String searchString)
		{
		    // For example, a search matching three nodes, one of them Undefined, yields two
		    // PlantTreeNodes.
		    var allElements = setupModelService.SearchNodesByName(searchString).Where(e=>e.ElementState != Compass.CommonDataModel.NodeState.Undefined);
		    var list = new List<NorsaVex.Compass.WebServiceDef.LogViewService.PlantTreeNode>();
		    foreach (var element in allElements)
		    {
		        // Each match costs one separate parent lookup; any exception is caught inside
		        // GetParent, which then gives a null fatherKey.
		        var parent = GetParent(element.Key);
		        var node = new NorsaVex.Compass.WebServiceDef.LogViewService.PlantTreeNode
		        {
		            nodeName = element.ElementName,
		            nodeKey = element.Key.ToString(),
		            fatherKey = parent != null ? parent.Key.ToString() : null,
		            kind = WebServiceDef.LogViewService.NodeType.Singelnode
		        };
		        list.Add(node);
		    }

		    return list;
		}

		#endregion

	}
}
