/*
 * Keeps a plant's setup node list in SetupCache, loads it from the server and saves it both to the
 * active store and to an "OriginalStorage" database. DoSRequest hands its request straight to
 * request_FinishedEvent, which fixes parent keys and tree indexes, caches the list and, when the
 * server is connected, writes it to both stores. PlantForDB builds a filtered copy in parent-first
 * order for original storage.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class PlantTreeProvider : BaseProvider
	{
	    private static readonly ILog log = LogManager.GetLogger(typeof(PlantTreeProvider));

	    public PlantTreeProvider(NodeKey key)
			: base(key) {
			nodeKey = key.ToString();
			cacheKey = new CacheKey(typeof(ServerSetupNode[]), key);
		}
		#region properties

	    public bool NewPlant { get; set; }

	    public ServerSetupNode[] Plant 
		{
			get { return SetupCache.Get(cacheKey) as ServerSetupNode[]; }
		}

 		/// <summary>
 		/// Compares each node's string key with the key's string form and returns the first match,
 		/// or null when nothing matches or no list is cached.
 		/// </summary>
 		public ServerSetupNode GetNode(NodeKey nodekey) {
			ServerSetupNode[] list = Plant;
			if (list != null) {
				foreach (ServerSetupNode node in list) {
					if (node.NodeKey == nodekey.ToString()) {
						return node;
					}
				}
				return null;
			}
			return null;
		}

		/// <summary>
		/// Looks up the node for the key, then scans for the node whose NodeKey equals its
		/// ParentKey. A parent missing from the list gives null, which ends the ancestor walk in
		/// PlantForDB.
		/// </summary>
		private ServerSetupNode Getfather(NodeKey nodekey)
		{
			ServerSetupNode[] list = Plant;
			ServerSetupNode node = GetNode(nodekey);
			if (list != null)
			{
				foreach (ServerSetupNode father in list)
				{
					if (father.NodeKey == node.ParentKey)
					{
						return father;
					}
				}
				return null;
			}
			return null;
		}
		
		/// <summary>
		/// Drops machine-state and measurement nodes and orders the rest so ancestors come before
		/// each node, with the plant's top node in slot 0.
		/// </summary>
		public ServerSetupNode[] PlantForDB
		{
			get
			{
				if (Plant == null)
					return Plant;
			
		    	ServerSetupNode[] list = SetupCache.Get(cacheKey) as ServerSetupNode[];

				System.Collections.ArrayList nodekeylist = new System.Collections.ArrayList();
				foreach (ServerSetupNode node in list) {
					nodekeylist.Add(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey));
				}
				
				System.Collections.ArrayList keylist = new System.Collections.ArrayList();

				foreach(NodeKey key in nodekeylist)
				{
					if(key.IsMachineStateNode || key.IsMeasurementNode)  /*  Configuration / measurement nodes aren't stored in TreeNodeSetup */ 
						continue;
					keylist.Add(key);
				}

			    
			    System.Collections.ArrayList sortlist = new System.Collections.ArrayList();
				 ServerSetupNode[] sortednodelist = new ServerSetupNode[keylist.Count];

				if (nodekeylist.Count > 0)
				{
				    // The top node is found from the first cached key and fills slot 0, so k
				    // starts at 1.
				    NodeKey plantKey = SetupModel.Instance.GetTopNode(nodekeylist[0] as NodeKey);
				    sortednodelist[0] = GetNode(plantKey);
				    sortlist.Add(GetNode(plantKey));
				}
				else
					return null;
				      
				int k = 1;
				// For node C under B under plant A, the walk gives nodes = [B, A]. The reverse
				// loop adds A only if sortlist lacks it, then B, then C, each in the next free
				// slot k.
				foreach (NodeKey key in keylist)
				{
					if(key.IsPlantNode)
						continue;
					System.Collections.ArrayList nodes = new System.Collections.ArrayList();
					
					ServerSetupNode ancestor = Getfather(key);
					for (ServerSetupNode parent = ancestor; parent != null; parent = Getfather(new NodeKey(GlobalSettings.SetupApplicationId, parent.NodeKey)))
					{
						ancestor = parent;
					    nodes.Add(ancestor);
					}
					
					for(int i = nodes.Count ; i > 0 ; i--)
					{
						if(!sortlist.Contains(nodes[i-1]))
						{
							sortednodelist[k] = nodes[i-1] as ServerSetupNode;
						    sortlist.Add(nodes[i - 1]);
						    k = k + 1;
						}
					}

					// sortlist stops a node being added twice when it was already placed as
					// another node's ancestor.
					if(!sortlist.Contains(GetNode(key)))
					{
						sortlist.Add(GetNode(key));
						sortednodelist[k] = GetNode(key);
						k = k + 1;
					}
				}
				return sortednodelist;
			}
		}

	    public override bool IsLoaded
	    {
	        get { return Plant != null; }
	    }

	    #endregion

	    #region Access funcs

	    public override void DoSRequest(bool fromserver)
	    {
	        RequestPlantList req = new RequestPlantList(key.Server, nodeKey, fromserver);
	        req.RequestService = SetupModel.Instance.RequestService;
	        req.BeginSync();
	        request_FinishedEvent(req);
	    }
		/// <summary>
		/// A null list is ignored and the cache is left as it was. Otherwise the list is cached: on
		/// a safety system AllUpdate saves the passed list, and on any other system Update saves
		/// what the cache now returns.
		/// </summary>
		public void Update(ServerSetupNode[] list)
		{
			if (list != null)
			{
				SetupCache.Insert(cacheKey, list);
				if (SetupModel.Instance.ConnectionService.IsSafetySystem)
				{
					AllUpdate(list);
				}
				else
				{
					Update();
				}
			}
		}

		private void AllUpdate(ServerSetupNode[] list)
		{
			SavePlantList req = new SavePlantList(key.Server, nodeKey, list);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
		}

		public override void Update()
		{
			SavePlantList req = new SavePlantList(key.Server, nodeKey, Plant);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
		}

	    /// <summary>
	    /// Fetches with fromserver set and copies the result to original storage. Returns true only
	    /// when at least one node came back, and writes nothing otherwise.
	    /// </summary>
	    public override bool OrgUpdate()
		{
			ServerSetupNode[] nodelist;		
			RequestPlantList req = new RequestPlantList(key.Server, nodeKey, true);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
			req.GetResults(out nodelist);
			if (nodelist != null && nodelist.Length > 0)
			{
				UpdateOrgFileStorage(nodelist); 
			}
			return ((nodelist != null) && (nodelist.Length > 0));
		}

		#endregion

		#region Handling data result from server

		/// <summary>
		/// Acts only on an OK result. A non-zero error code in the first feedback entry throws
		/// ApplicationException, and an empty list is logged and leaves the cache unchanged.
		/// </summary>
		private void request_FinishedEvent( Request request )
	    {
	        RequestPlantList req = (RequestPlantList) request;
	        if (req.FinishedResult == Request.FinishedResults.OK)
	        {
	            ServerSetupNode[] nodelist;
                ServerFeedBack[] res;
				res = req.GetResults(out nodelist);
				if(res[0].ErrorCode != 0) throw new ApplicationException("Load Plant tree returned error: " + res[0].ErrorText);
				if (nodelist != null && nodelist.Length > 0)
				{
				  
					foreach (ServerSetupNode node in nodelist) 
					{
						if (node.ParentKey != null)
						{
							if (node.NodeType == SetupNodeType.PrimaryMeasurement)
							{
								// A primary measurement whose parent is a machine-state node is
								// moved up one level by dropping the last '/' segment of the
								// parent key, so "a/b/c" becomes "a/b".
								NodeKey nodekey = new NodeKey(node.ParentKey);
								if (nodekey.IsMachineStateNode)
								{
									node.ParentKey = node.ParentKey.Substring(0, node.ParentKey.LastIndexOf("/", StringComparison.Ordinal));
								}
							}
						}
						if ((node.NodeType == SetupNodeType.AdaptedMeasurement) || (node.NodeType == SetupNodeType.PrimaryMeasurement)) 
						{
							// Measurement indexes are zero-based: SetupNo 3 gives TreeNodeIndex 2.
							node.TreeNodeIndex = new NodeKey(node.NodeKey).SetupNo - 1;
						}
						if (node.NodeType == SetupNodeType.MachineState)
						{
							node.TreeNodeIndex = new NodeKey(node.NodeKey).MachineState;
						}
						if (node.NodeType == SetupNodeType.Plant)
							if (((PlantServerSetupNode) node).SystemVersion == null)
								((PlantServerSetupNode) node).SystemVersion = "0.0";
					}
					SetupCache.Insert(cacheKey, nodelist);
					// When connected, the filtered PlantForDB copy goes to original storage and
					// Update then saves the full cached list.
					if ((SetupModel.Instance.IsConnected(key.Server)))
					{
						UpdateOrgFileStorage(PlantForDB);
						Update();
					}

				}
				else
					log.Error("Error when requesting Plant Tree (" + key.Database + "): No nodes returned");
	        }
	    }

		/// <summary>
		/// Replaces the text before the first '/' with the server name, so "old/x/y" with "new"
		/// gives "new/x/y". A key without '/' becomes just the server name.
		/// </summary>
		private string ReplaceServerName(string nodekey, string server)
		{
			string retVal;
			int index = nodekey.IndexOf('/');
			if (index != -1)
				retVal = string.Format("{0}{1}", server, nodekey.Substring(index));
			else
				retVal = server;
			return retVal;
		}

		/// <summary>
		/// Uses the same save request as Update, but the header's database is set to
		/// "OriginalStorage". This overload writes the given list and the one below writes the
		/// cached Plant.
		/// </summary>
		private void UpdateOrgFileStorage(ServerSetupNode[] list)
		{
			WServerHeader header = new WServerHeader(nodeKey);
			header.W.Database = "OriginalStorage"; 
			
			SavePlantList req = new SavePlantList(key.Server, header.W, nodeKey, list);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
		}

		internal void UpdateOrgFileStorage()
		{
			WServerHeader header = new WServerHeader(nodeKey);
			header.W.Database = "OriginalStorage";
			
			SavePlantList req = new SavePlantList(key.Server, header.W, nodeKey, Plant);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
		}
        #endregion

		/// <summary>
		/// Each added handler also subscribes Updated to this cache key, and each removal
		/// unsubscribes it.
		/// </summary>
		protected override event DelegateForNodeKey Changed
		{
			add
			{
				changed += value;
				SetupCache.Subscribe(cacheKey, Updated);
			}
			remove
			{
				changed -= value;
				SetupCache.Unsubscribe(cacheKey, Updated);
			}
		}
    }
}
