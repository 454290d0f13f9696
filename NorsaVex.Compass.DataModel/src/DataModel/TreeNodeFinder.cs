/*
 * Runs a server-side node search over the selected databases and keeps the hits in DataCache.
 * Search sends an asynchronous FindNodes request. HandleResult turns each returned node into a
 * tree element, replaces the cached list and then raises Changed. Nodes reads that cached list.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.ServerCommunication.Request;
using NorsaVex.Compass.LogViewServer;
using NorsaVex.Compass.AppModel;
using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

namespace NorsaVex.Compass.DataModel
{
	public class TreeNodeFinder
	{
		/// <summary>
		/// Kept private and exposed only through the Changed add and remove accessors.
		/// </summary>
		private event EventHandler nodesChanged;

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger
			 (typeof(TreeNodeFinder));

		public void Search (string searchString)
		{
			FindNodes request = new FindNodes (getSelectedDatabases(), searchString);
			request.RequestService = DataModelSubsystem.WebRequestService;
			request.FinishedEvent += this.HandleResult;
			request.BeginAsync ();
		}

		public ArrayList Nodes
		{
			// The key is built from this type, so every instance shares one entry and the most
			// recent completed search overwrites it.
			get {return DataCache.Get (new CacheKey (typeof (TreeNodeFinder))) as ArrayList;}
		}

		public event System.EventHandler Changed
		{
			add {nodesChanged += value;}
			remove {nodesChanged -= value;}
		}

		protected void HandleResult(Request request)
		{
			// retrieve request
			FindNodes findNodeRequest = request as FindNodes;
			// On failure the cached list is left unchanged and Changed is not raised.
			if (findNodeRequest.FinishedResult !=  Request.FinishedResults.success)
			{
				log.Error ("FindNodes request failed");
				return;
			}

			PlantTreeNode[] treeNodes = findNodeRequest.GetResults ();
			log.Info("Got " + treeNodes.Length + " tree elements from server");

			ArrayList newChildren = new ArrayList ();
			foreach (PlantTreeNode e in treeNodes)
			{
				// Hits are created without child keys and with an empty names array.
				ITreeElement te = CompassData.GetCompassData().Tree.createNewNode(
					e.kind,
					new NodeKey (e.nodeKey), 
					null,
					new string[0], 
					e);
				newChildren.Add (te);
			}

			DataCache.Insert (new CacheKey (typeof (TreeNodeFinder)), newChildren);

			Notify ();
		}

		protected void Notify ()
		{
			if (nodesChanged != null)
				nodesChanged (this, EventArgs.Empty);
		}

		private string[] getSelectedDatabases ()
		{
			// The selected databases are read from DataCache each time Search is called.
			return (string[])(DataCache.Get (SelectedDatabases.CacheKeyObj) as SelectedDatabases).Databases.ToArray(typeof(string));
		}
	}
}
