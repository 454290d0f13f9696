/*
 * Keeps one node's CMM setup in the shared SetupCache and moves it between that cache and the
 * server through request objects. DoSRequest fetches the setup and passes the finished request
 * straight to request_FinishedEvent. That handler stamps the node id on the setup and caches it.
 * When the server is connected, it also writes the setup to "OriginalStorage" and saves it back
 * through Update. CMM and IsLoaded read the cache on each call, so any other writer to this cache
 * key changes what they return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CMMSetupProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CMMSetupProvider));
	    private NodeProvider node;
		private System.Collections.ArrayList MachineNodeProviders = new System.Collections.ArrayList();
		public CMMSetupProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(CMMSetup), key);
		}

		public CMMSetup CMM
		{
			get { return SetupCache.Get(cacheKey) as CMMSetup; }
		}

		public override bool IsLoaded
		{
			get { return CMM != null; }
		}
        
		public override void DoSRequest(bool fromserver)
		{
			RequestCMMSetup request = new RequestCMMSetup(key.Server, nodeKey, fromserver);
		    request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}

		/// <summary>
		/// A null argument removes the cache entry instead of storing it, and Update then sends
		/// whatever CMM reads back from the cache.
		/// </summary>
		public void Update(CMMSetup cmm)
		{
			if (cmm != null)
                SetupCache.Insert(cacheKey, cmm);
            else
                SetupCache.Remove(cacheKey);
			Update();
		}

		public override void Update()
		{
			SaveCMMSetup save = new SaveCMMSetup(key.Server, nodeKey, CMM);
		    save.RequestService = SetupModel.Instance.RequestService;
			save.BeginSync();
		}

		/// <summary>
		/// Fetches with fromserver true and ignores the finished result and the feedback. The flag
		/// only says whether a setup came back, and any setup that did is written to
		/// "OriginalStorage".
		/// </summary>
		public override bool OrgUpdate()
		{
			CMMSetup setup;
			RequestCMMSetup request = new RequestCMMSetup(key.Server, nodeKey, true);
		    request.RequestService = SetupModel.Instance.RequestService;
		    request.BeginSync();
			request.GetResults(out setup);
			if (setup != null)
				UpdateOrgFileStorage(setup);
			return setup != null;
		}
		
		/// <summary>
		/// Does nothing when the request did not finish OK. A non-zero error code throws, while a
		/// null setup is only logged and leaves the cache as it was.
		/// </summary>
		private void request_FinishedEvent(Request request)
		{
			RequestCMMSetup sreq = request as RequestCMMSetup;
			if (sreq.FinishedResult == Request.FinishedResults.OK)
			{
				CMMSetup setup;
				ServerFeedBack feedback = sreq.GetResults(out setup);
				if (feedback.ErrorCode != 0)
					throw new ApplicationException("Load Cmm Resource returned error: " + feedback.ErrorText);
				else
				{
					if (setup != null)
					{
						// The node id from this provider's key replaces whatever CMMId the server
						// sent, before the setup is cached.
						setup.CMMId = this.Key.NodeId;
						SetupCache.Insert(cacheKey, setup);

						// update original filestorrage if connected!
						if (SetupModel.Instance.IsConnected(key.Server))
						{
							UpdateOrgFileStorage(setup);
							Update();
						}
					}
					else
						log.Error("Error when requesting CMMInfo (" + key.ToString() + "): " + (feedback != null ? feedback.ErrorText : ""));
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
		/// <summary>
		/// Saves through a header whose Database is set to "OriginalStorage", unlike Update, which
		/// saves without one.
		/// </summary>
		private void UpdateOrgFileStorage(CMMSetup cmm)
		{
			WServerHeader item = new WServerHeader(nodeKey);
			item.W.Database = "OriginalStorage";
			SaveCMMSetup save = new SaveCMMSetup(key.Server, item.W, nodeKey, cmm);
		    save.RequestService = SetupModel.Instance.RequestService;
            save.BeginSync();
        }
        /// <summary>
        /// Same save as the overload above, but it sends the setup currently in the cache.
        /// </summary>
        internal void UpdateOrgFileStorage()
        {
            WServerHeader item = new WServerHeader(nodeKey);
            item.W.Database = "OriginalStorage";
            SaveCMMSetup save = new SaveCMMSetup(key.Server, item.W, nodeKey, CMM);
            save.RequestService = SetupModel.Instance.RequestService;
            save.BeginSync();
        }

	}
}
