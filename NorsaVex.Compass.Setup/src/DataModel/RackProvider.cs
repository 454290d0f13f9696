/*
 * Caches a rack setup as a VC6000SetupEx, loads it from the server and saves it both to the active
 * store and to an "OriginalStorage" database. DoSRequest hands its request straight to
 * request_FinishedEvent, which restores generic settings before caching. AddOrUpdateResource lets
 * module providers replace one SMM entry and save the whole rack again.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class RackProvider : BaseProvider
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RackProvider));

        public RackProvider(NodeKey key)
            : base(key)
        {
            nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(VC6000Setup), key);
        }

        #region properties

        public VC6000SetupEx Rack
        {
            get
            {
                // Returns null when nothing is cached, or when the cached object is not a
                // VC6000SetupEx, so a plain VC6000Setup under this key reads as not loaded.
                return SetupCache.Get(cacheKey) as VC6000SetupEx;
            }
        }

        public override bool IsLoaded
        {
            get { return Rack != null; }
        }

        #endregion

        #region Specific push updated functions

        /// <summary>
        /// Copies SMMList and replaces the entry with the matching SMMNodeId, or appends the new
        /// one. The array is then set back on the cached rack object, which is reinserted and
        /// saved, so a replaced entry moves to the end of the list. An unloaded rack only logs a
        /// warning.
        /// </summary>
        internal void AddOrUpdateResource(SMMResource newResource)
        {
            if (IsLoaded)
            {
                VC6000Setup temp = Rack;
                System.Collections.ArrayList resources = new System.Collections.ArrayList(temp.SMMList);
                SMMResource old=null;
                // If several entries share the id, the last one found is the one replaced.
                foreach (SMMResource resource in Rack.SMMList)
                {
                    if (resource.SMMNodeId == newResource.SMMNodeId)
                        old = resource;
                }
                if (old == null)
                {
                    resources.Add(newResource);
                }
                else
                {
                    resources.Remove(old);
                    resources.Add(newResource);
                }
        
                temp.SMMList = (SMMResource[])resources.ToArray(typeof(SMMResource));
                SetupCache.Insert(cacheKey,temp);
                Update();
            }
            else
                log.Warn("Unable to Manage module resources for Unloaded Rack's");
        }
        
        #endregion

        #region Access funcs

        public override void DoSRequest(bool fromserver)
        {
            RequestRackSetup req = new RequestRackSetup(key.Server, nodeKey, fromserver);
            req.RequestService = SetupModel.Instance.RequestService;
            req.BeginSync();
            request_FinishedEvent(req);
        }

        /// <summary>
        /// A non-null setup is wrapped in VC6000SetupEx before it is cached, and null removes the
        /// cache entry. Update runs in both cases and saves whatever Rack then returns.
        /// </summary>
        public void Update(VC6000Setup rack)
        {
            if (rack != null)
            {
                VC6000SetupEx temp = new VC6000SetupEx(rack);
                SetupCache.Insert(cacheKey, temp);
            }
            else
                SetupCache.Remove(cacheKey);
            
            Update();
        }

        public override void Update()
        {
            SaveRackSetup req = new SaveRackSetup(key.Server, nodeKey, Rack);
            req.RequestService = SetupModel.Instance.RequestService;
            req.BeginSync();
        }
        /// <summary>
        /// Fetches with fromserver set, copies any result to original storage and returns whether a
        /// setup came back.
        /// </summary>
        public override bool OrgUpdate()
        {
            VC6000SetupEx settings;
            RequestRackSetup req = new RequestRackSetup(key.Server, nodeKey, true);
            req.RequestService = SetupModel.Instance.RequestService;
            req.BeginSync();
            req.GetResults(out settings);
			if (settings != null) UpdateOrgFileStorage(settings);
            return settings != null;
        }

        #endregion

        /// <summary>
        /// Acts only on an OK result and throws ApplicationException on a non-zero error code. A
        /// returned setup is restored against the node id when AllGeneric is set, then cached, and
        /// when connected it is written to both stores.
        /// </summary>
        void request_FinishedEvent(Request request)
        {
            RequestRackSetup req = (RequestRackSetup)request;

            if (req.FinishedResult == Request.FinishedResults.OK)
            {
                VC6000SetupEx settings;
                ServerFeedBack result = req.GetResults(out settings);

                if (result.ErrorCode != 0)
                    throw new System.ApplicationException("Load Rack resourve returned error: " + result.ErrorText);

                //Get Settings (defaultvalues) 
                if (settings != null)
                {
					if(settings.AllGeneric != null) 
						settings.Restore(Key.NodeId);

                    SetupCache.Insert(cacheKey, settings);
                    if (SetupModel.Instance.IsConnected(key.Server))
                    {
                        UpdateOrgFileStorage(settings);
                        Update();
                    }
                }
                else
                {
                    // The fallback runs only when this is not a safety system and the server is
                    // not connected. Its results are read right after BeginSync, and a setup that
                    // is found is saved to both stores.
                    if (! SetupModel.Instance.ConnectionService.IsSafetySystem)
                    {
                        if ((!SetupModel.Instance.IsConnected(key.Server)))
                        {
                            //	If rack setup is not found in Active db, read rack setup from ORG db instead
                            RequestRackSetup reqorg = new RequestRackSetup(key.Server, nodeKey, true);
                            reqorg.RequestService = SetupModel.Instance.RequestService;
                            reqorg.FinishedEvent += request1_FinishedEvent;
                            reqorg.BeginSync();
                            result = reqorg.GetResults(out settings);
                            if (result.ErrorCode != 0)
                                throw new System.ApplicationException("Load Rack resourve returned error: " + result.ErrorText);
                            if (settings != null)
                            {
                                if (settings.AllGeneric != null) settings.Restore(Key.NodeId);
                                SetupCache.Insert(cacheKey, settings);
                                UpdateOrgFileStorage(settings);
                                Update(); //Update Rack and all channels (SMM's and generics) to Active database
                            }
                        }
                    }
                }
            }
        }

	    /// <summary>
	    /// Handles a found setup the same way as request_FinishedEvent, but writes it only to
	    /// original storage and not to the active store.
	    /// </summary>
	    private void request1_FinishedEvent(Request request)
		{
			RequestRackSetup req = (RequestRackSetup)request;

			if (req.FinishedResult == Request.FinishedResults.OK)
			{
				VC6000SetupEx settings;
				ServerFeedBack result = req.GetResults(out settings);

				if (result.ErrorCode != 0)
					throw new System.ApplicationException("Load Rack resourve returned error: " + result.ErrorText);

				//Get Settings (defaultvalues) 
				if (settings != null)
				{
					if (settings.AllGeneric != null) 
						settings.Restore(Key.NodeId);
					SetupCache.Insert(cacheKey, settings);
					UpdateOrgFileStorage(settings);
				}
			}
		}
		
		/// <summary>
		/// Setting the header's database to "OriginalStorage" makes the save target that store.
		/// This overload saves the given setup and the one below saves the cached Rack.
		/// </summary>
		private void UpdateOrgFileStorage(VC6000SetupEx rack)
		{
			WServerHeader header = new WServerHeader(nodeKey);
			header.W.Database = "OriginalStorage";
			
			SaveRackSetup req = new SaveRackSetup(key.Server, header.W, nodeKey, rack);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
		}

		internal void UpdateOrgFileStorage()
		{
			WServerHeader header = new WServerHeader(nodeKey);
			header.W.Database = "OriginalStorage";
			
			SaveRackSetup req = new SaveRackSetup(key.Server, header.W, nodeKey, Rack);
			req.RequestService = SetupModel.Instance.RequestService;
			req.BeginSync();
		}

        /// <summary>
        /// Adding a handler also subscribes Updated to the rack's cache key, and removing one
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
