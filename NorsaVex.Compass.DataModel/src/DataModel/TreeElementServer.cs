/*
 * Fetches plant tree nodes from the server with GetTree requests and turns each reply into tree
 * elements stored in DataCache. Update, SyncUpdate and the three prefetch variants choose which
 * server keys to request. The asynchronous paths skip keys already listed in pendingKeys, and the
 * prefetch paths also skip keys that are already cached. HandleResult removes the requested keys
 * from pendingKeys whether the reply failed, was empty or succeeded. HandleNodes then works out
 * which requested nodes and descendants the reply covers, builds their child keys and names,
 * inserts the elements into DataCache and pushes waiting detail events.
 */
using System.Collections;
using System;
using Dagw;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.ServerCommunication.Request;
using NorsaVex.Compass.LogViewServer;
using CompAnalysis.SetupCom;
using NorsaVex.Compass.AppModel;
using Norsavex.Compass.LicenceHandle;
using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// The root level we want as default, will result in complete database with all
	/// plants and machines
	/// </summary>
	public class TreeElementServer
	{
		/// <summary>
		/// Default depth of a GetTree request. Both a root key and a Level of -1 fall back to it.
		/// </summary>
		private const int prefetchLevels = 1;

		/// <summary>
		/// Server keys with a GetTree request in flight. Keys are added before the request starts
		/// and removed once the reply is handled, so a key is never requested twice while a
		/// reply is pending.
		/// </summary>
		private ArrayList pendingKeys = new ArrayList();
		/// <summary>
		/// Keys gathered by SerializedKeysAdd without duplicates and fetched together by
		/// SerializedKeysPrefetch.
		/// </summary>
		private ArrayList serializedKeys = new ArrayList();
		private ArrayList waitingStuff = new ArrayList();  //används inte

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger
			 (typeof(TreeElementServer));

		public TreeElementServer()
		{}

		/// <summary>
		/// Pairs the internal reply handler with an optional caller callback, so the callback runs
		/// only after the reply has been handled.
		/// </summary>
		class HandleResultClass
		{
			private GlobalDelegates.SimpleDelegate externalDelegate;
			private DelegateForRequest requestDelegate;

			public HandleResultClass(DelegateForRequest requestDelegate)
			{
				this.requestDelegate = requestDelegate;
			}

			public HandleResultClass(DelegateForRequest requestDelegate, GlobalDelegates.SimpleDelegate external)
			{
				this.requestDelegate = requestDelegate;
				this.externalDelegate = external;
			}
			public void HandleResult(Request request) 
			{
				// The request delegate runs first, so DataCache and pendingKeys are already
				// updated when the external callback runs.
				if (requestDelegate != null)
					requestDelegate(request);
				if (externalDelegate != null)
					externalDelegate();
			}
		}

		public void Update(CacheKey cacheKey)
		{
			// The server part of the cache key; this is the key sent in the GetTree request.
			NodeKey fatherKey = new NodeKey (cacheKey.ExtractServerKey ());
			int noLevels;
			if (fatherKey.IsRoot)
				noLevels = prefetchLevels;
			else
				noLevels = prefetchLevels;

			// In the safety system, non-root keys are handed to Prefetch instead. The root still
			// gets its own request below.
			if (CompassData.SafetySystem &&  (new NodeKey(cacheKey.NodeKey)).IsRoot == false)
			{    
				Prefetch(cacheKey);
				return;
			}

			// Skips the request while the same server key is pending; the key is removed
			// when the reply is handled.
			if (!pendingKeys.Contains(cacheKey.ExtractServerKey()))
			{
				pendingKeys.Add(cacheKey.ExtractServerKey());
				GetTree request = new GetTree (new string[] {fatherKey.ToString ()}, noLevels, 0);
				request.RequestService = DataModelSubsystem.WebRequestService;
				// The reply arrives in HandleResult, which clears the pending key.
				request.FinishedEvent += this.HandleResult;
				request.BeginAsync ();
			}
		}
		/// <summary>
		/// This method will update the specified key and return the tree element
		/// Should not be used from GUI, or any place in the application where the GUI is updated
		/// because an ITreeElement will simply not be fully initalized at once!
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <returns></returns>
		public ITreeElement SyncUpdate(CacheKey cacheKey)
		{
			// Blocks on BeginSync. It returns an element built from the first node of the reply,
			// or null when the request fails or returns nothing.
			NodeKey fatherKey = new NodeKey (cacheKey.ExtractServerKey ());
			ITreeElement returnElement = null;
			int noLevels;
			if (fatherKey.IsRoot)
				noLevels = prefetchLevels;
			else
				noLevels = prefetchLevels;
			if (CompassData.SafetySystem &&  (new NodeKey(cacheKey.NodeKey)).IsRoot == false)
			{    
				Prefetch(cacheKey);
				return returnElement;
			}

			// pendingKeys is not consulted here, so this request is sent even while an
			// asynchronous one for the same key is outstanding.
			GetTree request = new GetTree (new string[] {fatherKey.ToString ()}, noLevels, 0);
			request.RequestService = DataModelSubsystem.WebRequestService;
			request.BeginSync();
			if (request.FinishedResult == Request.FinishedResults.success)
			{
				TreeView tree = CompassData.GetCompassData().Tree;
				PlantTreeNode[] freshTreeData = request.GetResults();
				if (freshTreeData != null && freshTreeData.Length > 0)
				{
					// Only the first returned node becomes the return value. It is created without
					// child keys or names, and the application id depends on SafetySystem.
					returnElement = tree.createNewNode(
						freshTreeData[0].kind,
						new NodeKey(CompassData.SafetySystem ? GlobalSettings.SetupApplicationId : GlobalSettings.DefaultApplicationId,freshTreeData[0].nodeKey), 
						null, null, 
						freshTreeData[0]);
				}
			}
			// Runs the same reply processing as the asynchronous path: the cache update, detail
			// push and pendingKeys cleanup all happen here as well.
			HandleResult(request);
			
			return returnElement;
		}
		public void Prefetch(CacheKey cacheKey)
		{
			ArrayList tmp = new ArrayList();
			tmp.Add(cacheKey);
			Prefetch(tmp, -1); // -1 = use default level
		}
		public void SerializedKeysAdd(CacheKey cacheKey)
		{

			if (serializedKeys.Contains(cacheKey) == false )
				serializedKeys.Add(cacheKey);
		}
		public void SerializedKeysPrefetch()
		{
			// Clearing after the call means every collected key is tried once, including keys that
			// Prefetch drops because they are pending or already cached.
			Prefetch(serializedKeys, -1); // -1 = use default level
			serializedKeys.Clear();
		}
		public void Prefetch(System.Collections.ArrayList cacheKeys, int Level)
		{
			// Example: cache keys for A and B, with A already pending, leave the candidates [B].
			ArrayList candidateKeys = new ArrayList();
			foreach (CacheKey cacheKey in cacheKeys)
				candidateKeys.Add(cacheKey.ExtractServerKey());
			foreach (string pendingKey in pendingKeys)
				if (candidateKeys.Contains(pendingKey))
					candidateKeys.Remove(pendingKey);
			if (candidateKeys.Count == 0)
				return;
			int noLevels;
			// The depth is chosen from the first candidate only. If that key is the root, every
			// key uses prefetchLevels, whatever Level was passed.
			NodeKey fatherKey = new NodeKey (candidateKeys[0] as string);

			if (fatherKey.IsRoot)
				noLevels = prefetchLevels;
			else
				noLevels = (Level == -1 ? prefetchLevels : Level);

			int maxLevel = 0;
			ArrayList queryKeys = new ArrayList ();
			// Collects uncached keys and the uncached children of cached keys. maxLevel stays 0
			// when nothing qualifies.
			getQueryKeys(candidateKeys, noLevels, ref queryKeys, ref maxLevel);

			if (queryKeys.Count == 0)
				return;
			// Marked pending before the request starts, so overlapping calls skip these keys.
			foreach (string k in queryKeys)
				if (!pendingKeys.Contains(k))
					pendingKeys.Add(k);
			if (!CompassData.SafetySystem)
			{    
				// A single request covers every query key, at the largest depth getQueryKeys
				// reported.
				GetTree request = new GetTree (
					(string[])queryKeys.ToArray(typeof(string)),  
					maxLevel,
					0);
				request.RequestService = DataModelSubsystem.WebRequestService;
				request.FinishedEvent += this.HandleResult;
				request.BeginAsync ();
			}
		}
		/// <summary>
		/// Uses the same key selection as Prefetch, but passes externalHandler to run after the
		/// reply is handled. When there is nothing to fetch, it returns without calling the
		/// handler.
		/// </summary>
		public void PrefetchWithNotification(System.Collections.ArrayList cacheKeys, int Level, GlobalDelegates.SimpleDelegate externalHandler)
		{
			ArrayList candidateKeys = new ArrayList();
			foreach (CacheKey cacheKey in cacheKeys)
				candidateKeys.Add(cacheKey.ExtractServerKey());
			foreach (string pendingKey in pendingKeys)
				if (candidateKeys.Contains(pendingKey))
					candidateKeys.Remove(pendingKey);
			if (candidateKeys.Count == 0)
				return;
			int noLevels;
			NodeKey fatherKey = new NodeKey (candidateKeys[0] as string);

			if (fatherKey.IsRoot)
				noLevels = prefetchLevels;
			else
				noLevels = (Level == -1 ? prefetchLevels : Level);

			int maxLevel = 0;
			ArrayList queryKeys = new ArrayList ();
			getQueryKeys(candidateKeys, noLevels, ref queryKeys, ref maxLevel);

			if (queryKeys.Count == 0)
				return;
			foreach (string k in queryKeys)
				if (!pendingKeys.Contains(k))
					pendingKeys.Add(k);
			if (!CompassData.SafetySystem)
			{    
				HandleResultClass handler = new HandleResultClass(this.HandleResult, externalHandler);
				GetTree request = new GetTree (
					(string[])queryKeys.ToArray(typeof(string)),  
					maxLevel,
					0);
				request.RequestService = DataModelSubsystem.WebRequestService;
				request.FinishedEvent += handler.HandleResult;
				request.BeginAsync ();
			}
		}
		/// <summary>
		/// Unlike PrefetchWithNotification, this calls externalHandler directly when every key is
		/// pending or already cached, so the caller is not left waiting in that case.
		/// </summary>
		public void PrefetchWithForcedNotification(System.Collections.ArrayList cacheKeys, int Level, GlobalDelegates.SimpleDelegate externalHandler)
		{
			ArrayList candidateKeys = new ArrayList();
			foreach (CacheKey cacheKey in cacheKeys)
				candidateKeys.Add(cacheKey.ExtractServerKey());
			foreach (string pendingKey in pendingKeys)
				if (candidateKeys.Contains(pendingKey))
					candidateKeys.Remove(pendingKey);
			if (candidateKeys.Count == 0)
			{
				if (externalHandler != null)
					externalHandler();
				return;
			}
			int noLevels;
			NodeKey fatherKey = new NodeKey (candidateKeys[0] as string);

			if (fatherKey.IsRoot)
				noLevels = prefetchLevels;
			else
				noLevels = (Level == -1 ? prefetchLevels : Level);

			int maxLevel = 0;
			ArrayList queryKeys = new ArrayList ();
			getQueryKeys(candidateKeys, noLevels, ref queryKeys, ref maxLevel);

			if (queryKeys.Count == 0)
			{
				if (externalHandler != null)
					externalHandler();
				return;
			}
			foreach (string k in queryKeys)
				if (!pendingKeys.Contains(k))
					pendingKeys.Add(k);
			if (!CompassData.SafetySystem)
			{    
				HandleResultClass handler = new HandleResultClass(this.HandleResult, externalHandler);
				GetTree request = new GetTree (
					(string[])queryKeys.ToArray(typeof(string)),  
					maxLevel,
					0);
				request.RequestService = DataModelSubsystem.WebRequestService;
				request.FinishedEvent += handler.HandleResult;
				request.BeginAsync ();
			}
		}
		/// <summary>
		/// An uncached key is queried itself. A cached key with children is not queried; only its
		/// uncached children are. Example: cached P with children C1 (cached) and C2 (missing)
		/// gives queryKeys [C2] and maxLevel = noLevels.
		/// </summary>
		private void getQueryKeys(ArrayList candidateKeys, int noLevels, ref ArrayList queryKeys, ref int maxLevel)
		{
			if (noLevels == 0)
				return;
			foreach (string key in candidateKeys)
			{
				TreeElement te = DataCache.Get(TreeElement.CreateCacheKey(key)) as TreeElement;
				if (te == null)
				{
					queryKeys.Add(key);
					maxLevel = Math.Max(noLevels, maxLevel);
				}
				else
				{
					if (te.Children != null)
					{
						ArrayList childKeys = new ArrayList();
						foreach (CacheKey childKey in te.Children)
							childKeys.Add(childKey.ExtractServerKey());
						getQueryKeys(childKeys, ref queryKeys);
						maxLevel = Math.Max(noLevels, maxLevel);
					}
				}
			}
		}
		/// <summary>
		/// Checks one level only. Cached children are not descended into.
		/// </summary>
		private void getQueryKeys(ArrayList candidateKeys, ref ArrayList queryKeys)
		{
			foreach (string key in candidateKeys)
			{
				TreeElement te = DataCache.Get(TreeElement.CreateCacheKey(key)) as TreeElement;
				if (te == null)
				{
					queryKeys.Add(key);
				}
			}
		}
		/// <summary>
		/// Grows parents with the reply nodes whose adjusted father key is already in the list,
		/// once per remaining level. Example: level 2, requested R, reply node A with father R
		/// gives [R, A], and the recursion at 1 stops. At level 1 or below, only the requested keys
		/// are updated.
		/// </summary>
		private void findParents (
			ref ArrayList parents, 
			PlantTreeNode[] parentCandidates,
			int numberOfLevelsRemaining)
		{
			if (numberOfLevelsRemaining <= 1)
				return;
			ArrayList allParentsTmp = new ArrayList();
			foreach (NodeKey key in parents)
				foreach (PlantTreeNode parentCandidate in parentCandidates)
				{
					NodeKey fatherKey = new NodeKey (parentCandidate.fatherKey);
					//
					// if a measurement node is a machine state branch is treated as a continuous measurement node
					// to not reach back to the parent of the machine state branch, when finding parent
					//
					if (parentCandidate.nodeLine ==  NodeLine.MachineStateNode || parentCandidate.nodeLine == NodeLine.MeasurementNode || parentCandidate.nodeLine == NodeLine.Measurement)
					{
						// if the fatherkey is null the node is a machine state branch
						if (parentCandidate.fatherKey != null && fatherKey.IsMachineStateNode)
							fatherKey = new NodeKey (parentCandidate.fatherKey.Substring(0,parentCandidate.fatherKey.LastIndexOf("/")));
					}
					// Continuous measurement lines get the same adjustment only when measNode is
					// present and marked continuous.
					if (parentCandidate.nodeLine ==  NodeLine.ContMeasurementNode || parentCandidate.nodeLine == NodeLine.ContMeasurement)
					{
						// if the fatherkey is null the node is a machine state branch
						if (parentCandidate.measNode != null && parentCandidate.measNode.continuous && parentCandidate.fatherKey != null && fatherKey.IsMachineStateNode)
							fatherKey = new NodeKey (parentCandidate.fatherKey.Substring(0,parentCandidate.fatherKey.LastIndexOf("/")));
					}
					if (key.Equals(fatherKey))
					{
						allParentsTmp.Add(new NodeKey(parentCandidate.nodeKey));
					}

				}
			foreach (NodeKey key in allParentsTmp)
				parents.Add ( key );
			findParents (
				ref parents,
				parentCandidates,
				numberOfLevelsRemaining - 1);
		}
		/// <summary>
		/// Failed or empty replies also clear the requested keys from pendingKeys.
		/// </summary>
		protected void HandleResult(Request request)
		{
			// retrieve request
			GetTree treeRequest = request as GetTree;
			// The keys are read from the request itself so that they can be cleared from
			// pendingKeys on every outcome.
			string[] requestedKeys = treeRequest.Keys;
			// The depth that was requested. It bounds how far findParents descends.
			int level = treeRequest.Level;

			if (treeRequest.FinishedResult !=  Request.FinishedResults.success)
			{
				log.Error ("GetTree request failed");
				foreach (string s in requestedKeys)
					pendingKeys.Remove(s);
				return;
			}

			PlantTreeNode[] treeNodes = treeRequest.GetResults ();

			log.Info("Got " + (treeNodes == null ? 0 : treeNodes.Length) + " tree elements from server");

			if (treeNodes == null || treeNodes.Length == 0)
			{
				foreach (string s in requestedKeys)
					pendingKeys.Remove(s);
				return;
			}

			HandleNodes (treeNodes, requestedKeys, level);
		}

		private void HandleNodes (PlantTreeNode[] serverElements, string[] requestedServerKeys, int level)
		{
			// find all nodes that should be updated
			ArrayList nodesToBeUpdated = new ArrayList ();
			ArrayList newPlants = new ArrayList ();
			// Each requested key is tagged with the setup or default application id, depending on
			// SafetySystem.
			foreach (string requestedKeyString in requestedServerKeys)
			{
				string appId = CompassData.SafetySystem ? GlobalSettings.SetupApplicationId : GlobalSettings.DefaultApplicationId;
				nodesToBeUpdated.Add (new NodeKey (appId,requestedKeyString));
				// A root request also yields the plant list. Every Plant node in the reply becomes
				// an element, and that list refreshes the database cache.
				if (new NodeKey(requestedKeyString).IsRoot)
				{
					TreeView tree = CompassData.GetCompassData().Tree;
					foreach (PlantTreeNode element in serverElements)
					{
						if (element.kind == NodeType.Plant)
						{
							ITreeElement newElement = tree.createNewNode(
								element.kind,
								new NodeKey(element.nodeKey), 
								 null, new string[0], element);
							newPlants.Add(newElement);
						}
					}
					updateDataCacheWithNewDatabases (newPlants);
				}
			}
			// Adds the descendants found in the reply, up to the requested depth.
			findParents (ref nodesToBeUpdated, serverElements, level);

			// update DataCache & notify GUI & apps
			ArrayList newElements = new ArrayList ();
			foreach (NodeKey nodeKey in nodesToBeUpdated)
			{
				// Children and names come from the same reply and follow the same parent rule, so
				// the two arrays line up.
				CacheKey[] children = findChildren (nodeKey, serverElements);
				string[] childrenNames = findChildrenNames (nodeKey, serverElements);
				PlantTreeNode elementFromServer = findElementFromServer (serverElements, nodeKey);
				// Requested keys the server did not return are logged and skipped.
				if (elementFromServer == null)
				{
					log.Error("Unable to find element. Is it missing from the server?. ServerKey: " + nodeKey.ToString());
					continue;
				}
				TreeView tree = CompassData.GetCompassData().Tree;
				// Invisible nodes are neither created nor cached.
				if (elementFromServer.visible)
				{
					ITreeElement newElement;
					// Setup elements are created without the child key and name lists.
					if (CompassData.SafetySystem)
					{
						newElement = tree.createElementforSetup(
							new NodeKey(CompassData.SafetySystem ? GlobalSettings.SetupApplicationId : GlobalSettings.DefaultApplicationId,elementFromServer.nodeKey), elementFromServer);
					}
					else
						newElement = tree.createNewNode(
							elementFromServer.kind,
							new NodeKey(CompassData.SafetySystem ? GlobalSettings.SetupApplicationId : GlobalSettings.DefaultApplicationId,elementFromServer.nodeKey), 
							children,childrenNames, elementFromServer);
					newElements.Add(newElement);
				}
			}
			// Inserts the elements before clearing the pending keys, so a follow-up call finds
			// them in the cache.
			updateDataCacheWithNewElements(newElements, requestedServerKeys);

			// add this code to push events that are waiting
			CompassData.GetCompassData().Tree.detailsPusher.Push();

			writeDebugInformation(newElements, requestedServerKeys);
		}

		private void writeDebugInformation (ArrayList newElements, string[] requestedServerKeys)
		{
			// Returns early so no strings are built when debug logging is off.
			if (!log.IsDebugEnabled)
				return;
			log.Debug ("Requested the following tree elements from the server:");
			if (requestedServerKeys.Length == 0)
				log.Debug ("(none)");
			else
				foreach (string s in requestedServerKeys)
					log.Debug (s);

			log.Debug ("Recieved the following tree elements from the server:");
			if (newElements.Count == 0)
			{
				log.Debug ("(none)");
				return;
			}
			else
				foreach (TreeElement te in newElements)
				{
					string children = "";
					foreach (CacheKey childKey in te.Children)
						children += " " + childKey.ExtractServerKey();
					if (children == "")
						children = "(none)";
					log.Debug (te.NameInTree + ":  Key: " + te.key.ToString() + " Children:" +children);
				}
		}

		/// <summary>
		/// Returns the first node whose key equals searchKey, or null if there is none.
		/// </summary>
		private PlantTreeNode findElementFromServer (PlantTreeNode[] serverElements, NodeKey searchKey)
		{
			PlantTreeNode foundElement = null;
			foreach (PlantTreeNode serverElement in serverElements)
			{
				if (searchKey.Equals(new NodeKey (serverElement.nodeKey)))
				{
					foundElement = serverElement;
					break;
				}
			}
			return foundElement;
		}

		/// <summary>
		/// Returns cache keys of visible nodes whose adjusted father key equals parent, in reply
		/// order.
		/// </summary>
		private CacheKey[] findChildren (NodeKey parent, PlantTreeNode[] serverElements)
		{
			NodeKey tmpKey;
			ArrayList children = new ArrayList();
			foreach (PlantTreeNode e in serverElements)
			{
				tmpKey = new NodeKey(e.fatherKey);
				NodeKey fatherKey = new NodeKey(e.fatherKey);
				//
				// if a measurement node is a machine state branch is treated as a continuous measurement node
				//
				if (e.nodeLine ==  NodeLine.MachineStateNode || e.nodeLine == NodeLine.MeasurementNode || e.nodeLine == NodeLine.Measurement)
				{
					// if the fatherkey is null the node is a machine state branch
					if (e.fatherKey != null && fatherKey.IsMachineStateNode)
						fatherKey = new NodeKey (e.fatherKey.Substring(0,e.fatherKey.LastIndexOf("/")));
				}
				if (e.nodeLine ==  NodeLine.ContMeasurementNode || e.nodeLine == NodeLine.ContMeasurement)
				{
					// if the fatherkey is null the node is a machine state branch
					if (e.measNode != null && e.measNode.continuous && e.fatherKey != null && fatherKey.IsMachineStateNode)
						fatherKey = new NodeKey (e.fatherKey.Substring(0,e.fatherKey.LastIndexOf("/")));
				}
				if (parent.Equals(fatherKey) && e.visible)
                    children.Add(TreeElement.CreateCacheKey(e.nodeKey));
			}
			return (CacheKey[])children.ToArray(typeof(CacheKey));
		}

		/// <summary>
		/// Father key as used by findChildren: a machine state branch is skipped.
		/// </summary>
		private NodeKey adjustedFatherKey (PlantTreeNode e)
		{
			// Same rule as the inline checks in findChildren and findParents. Changing one without
			// the others makes children and names disagree.
			NodeKey fatherKey = new NodeKey(e.fatherKey);
			if ((e.nodeLine ==  NodeLine.MachineStateNode || e.nodeLine == NodeLine.MeasurementNode || e.nodeLine == NodeLine.Measurement)
				&& e.fatherKey != null && fatherKey.IsMachineStateNode)
				fatherKey = new NodeKey (e.fatherKey.Substring(0,e.fatherKey.LastIndexOf("/")));
			if ((e.nodeLine ==  NodeLine.ContMeasurementNode || e.nodeLine == NodeLine.ContMeasurement)
				&& e.measNode != null && e.measNode.continuous && e.fatherKey != null && fatherKey.IsMachineStateNode)
				fatherKey = new NodeKey (e.fatherKey.Substring(0,e.fatherKey.LastIndexOf("/")));
			return fatherKey;
		}

		/// <summary>
		/// Uses the same parent rule as findChildren and skips invisible nodes, so the names line
		/// up with the children. Plants get their database name added, e.g.
		/// "Plant1 (DB2)".
		/// </summary>
		private string[] findChildrenNames (NodeKey parent, PlantTreeNode[] serverElements)
		{
			ArrayList childrenNames = new ArrayList();
			foreach (PlantTreeNode e in serverElements)
				if (parent.Equals(adjustedFatherKey(e)) && e.visible)
				{
					// This is the child's own key; its Database part supplies the suffix.
					NodeKey fatherKey = new NodeKey(e.nodeKey);
					if (e.kind == NodeType.Plant)
						childrenNames.Add (e.nodeName + " (" + fatherKey.Database + ")");
					else
					    childrenNames.Add (e.nodeName);
				}
			return (string[])childrenNames.ToArray(typeof(string));
		}

		private void validateServerOutput (string[] requestedServerKeys, Hashtable newElements)
		{
			// Looks up each requested key in a table keyed by NodeKey and logs the ones that have
			// no entry.
			foreach (string requestedKeyString in requestedServerKeys)
				if (newElements[new NodeKey(requestedKeyString)] == null)
				log.Error ("Requested element not returned by the server: " + requestedKeyString);
		}

		private void updateDataCacheWithNewElements (ArrayList newElements, string[] requestedServerKeys)
		{
			// Each element goes in under its own CacheKeyObj, so subclasses that override it are
			// stored under their own key.
			foreach (TreeElement te in newElements)
				DataCache.Insert(te.CacheKeyObj as CacheKey, te);
			foreach (string s in requestedServerKeys)
				pendingKeys.Remove(s);
		}

		/// <summary>
		/// Checks if a database is still available on the server when it said it was available at Login
		/// </summary>
		/// <param name="allDb"></param>
		/// <param name="thisDb"></param>
		/// <returns></returns>
		private bool DatabaseStillExistOnServer(ArrayList allDb, string thisDb)
		{
			// A linear scan comparing thisDb with each element's database.
			bool ret = false;
			foreach(ITreeElement el in allDb)
			{
				if(thisDb == el.Id.Database)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}
		/// <summary>
		/// Stores the plant list as the full set of server databases, then rebuilds
		/// SelectedDatabases keeping only databases that still have a plant. Example: selected
		/// [DB1, DB3] with plants in DB1 and DB2 gives [DB1]. Nothing changes if no selection was
		/// cached.
		/// </summary>
		private void updateDataCacheWithNewDatabases (ArrayList newElements)
		{
			DataCache.Insert(Model.GetTreeAllServerDBCacheKey(), newElements);
			SelectedDatabases selDatabase = DataCache.Get(SelectedDatabases.CacheKeyObj) as SelectedDatabases;
			if (selDatabase != null)
			{
				ArrayList tmpDataBases = new ArrayList();

				//
				// check what databases are still currently visible on the server
				//
				if (selDatabase != null)
				{
					foreach (string currDb in selDatabase.Databases)
					{
						if(DatabaseStillExistOnServer(newElements, currDb) == true)
						{
							tmpDataBases.Add(currDb);
						}
					}
				}
				// The rebuilt selection replaces the cached entry even when it is empty.
				selDatabase = new SelectedDatabases(tmpDataBases);
				if (selDatabase != null)
					DataCache.Insert(SelectedDatabases.CacheKeyObj, selDatabase);
				else
					log.Error("No databases available on server !! ??");
			}
		}
	}
}
