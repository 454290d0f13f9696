/*
 * Holds the list of databases on one server, cached in SetupCache, and exposes it both as an array
 * and as a table keyed by database. DoSRequest fetches the list and hands it to
 * request_FinishedEvent, which stores it, clears it or logs the server's error. The list is only
 * read here, so Update does nothing.
 */
using System;
using System.Collections;
using System.Runtime.Caching;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class DatabaseListProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseListProvider));

		public DatabaseListProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(PlantServerSetupNode[]), key);
		}

	    /// <summary>
	    /// Builds a new Hashtable on every read, and returns it empty when the list is not loaded.
	    /// Each entry maps the Database part of a node's key to a NodeKey under the setup
	    /// application id. Hashtable.Add throws on a repeated key, so two nodes with the same
	    /// database make this getter throw.
	    /// </summary>
	    public Hashtable ServerDbList
	    {
	        get
	        {
                Hashtable db = new Hashtable();
                if (IsLoaded)
                {
                    foreach (ServerSetupNode item in DatabaseList)
                    {
                        NodeKey k = new NodeKey(GlobalSettings.SetupApplicationId, item.NodeKey);
                        db.Add(k.Database, new NodeKey(GlobalSettings.SetupApplicationId, item.NodeKey));                    
                    }
                }
                return db;
	        }
	    }
		public ServerSetupNode[] DatabaseList
		{
            get { return SetupCache.Get(cacheKey) as ServerSetupNode[]; }
		}

		public override bool IsLoaded
		{
			get { return DatabaseList != null; }
		}
        
		public override void DoSRequest(bool fromserver)
		{
			RequestDatabaseList request = new RequestDatabaseList(key.Server, nodeKey);
		    request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}

		public override void Update()
		{
		}

		
		private void request_FinishedEvent(Request request)
		{
			RequestDatabaseList sreq = request as RequestDatabaseList;
			if (sreq.FinishedResult == Request.FinishedResults.OK)
			{
				ServerSetupNode[] dbs;
				ServerFeedBack[] feedback = sreq.GetResults(out dbs);
				// Only the first feedback entry is checked. An error is logged rather than thrown
				// and the cached list stays as it was, while a null list with no error removes the
				// entry.
				if (feedback[0].ErrorCode == 0)
				{
					if (dbs != null)
						SetupCache.Insert(cacheKey, dbs);
					else
						SetupCache.Remove(cacheKey);
				}
				else
				{
					log.Error("Error when requesting database list from Server (" + key.Server + "): " + feedback[0].ErrorText);
				}
			}
		}

		
		protected override event DelegateForNodeKey Changed
		{
			add
			{
				changed += value;
                SetupCache.Subscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
			remove
			{
				changed -= value;
                SetupCache.Unsubscribe(cacheKey, new DelegateForCacheKey(Updated));
			}
		}
	}
}
