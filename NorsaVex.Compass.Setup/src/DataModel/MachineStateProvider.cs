/*
 * Keeps one node's machine state setup in SetupCache and syncs it with the server and with
 * "OriginalStorage". After an OK, error-free request, request_FinishedEvent always caches a setup.
 * A missing one is replaced either by a second fetch or by an empty MachineStateSetup, and each
 * cached setup gets this key's node id as MachineId. When the server is connected, the result is
 * also written to "OriginalStorage" and saved back through Update.
 */
using System;
using System.Runtime.Caching;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class MachineStateProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MachineStateProvider));
		public MachineStateProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(MachineStateSetup), key);
		}

		public MachineStateSetup MachineState
		{
            get { return SetupCache.Get(cacheKey) as MachineStateSetup; }
		}

		public override bool IsLoaded
		{
			get { return MachineState != null; }
		}
        
		public override void DoSRequest(bool fromserver)
		{
			RequestMachineState request = new RequestMachineState(key.Server, nodeKey, fromserver);
		    request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}
		
		public override void Update()
		{
			SaveMachineState save = new SaveMachineState(key.Server, nodeKey, MachineState);
		    save.RequestService = SetupModel.Instance.RequestService;
			save.BeginSync();
		}

		/// <summary>
		/// Fetches with fromserver true and ignores the finished result and the feedback. A setup
		/// that came back is written to "OriginalStorage", and the flag says whether there was one.
		/// </summary>
		public override bool OrgUpdate()
		{
			MachineStateSetup state;
			RequestMachineState request = new RequestMachineState(key.Server, nodeKey, true);
		    request.RequestService = SetupModel.Instance.RequestService;
		    request.BeginSync();
			request.GetResults(out state);
			if (state != null)
				UpdateOrgFileStorage(state);
			return state != null;
		}
		
		/// <summary>
		/// A null argument removes the cache entry, and Update then saves whatever MachineState
		/// reads back.
		/// </summary>
		public void Update(MachineStateSetup ms)
		{
			if (ms != null)
                SetupCache.Insert(cacheKey, ms);
            else
                SetupCache.Remove(cacheKey);
			Update();
		}
		
		private void request_FinishedEvent(Request request)
		{
			RequestMachineState sreq = request as RequestMachineState;
			if (sreq.FinishedResult == Request.FinishedResults.OK)
			{
				MachineStateSetup state;
				ServerFeedBack feedback = sreq.GetResults(out state);
				// A non-zero error code throws, and a request that did not finish OK leaves the
				// cache untouched.
				if (feedback.ErrorCode != 0)
					throw new ApplicationException("Load MachineState returned error: " + feedback.ErrorText);
				else
				{

                    if (!SetupModel.Instance.ConnectionService.IsSafetySystem)
                    {
                        // The retry happens only when the first request returned nothing, the
                        // server is not connected and this is not a safety system. It asks again
                        // with fromserver true, throws on its own error code, falls back to an
                        // empty setup, then caches it and saves it through Update.
                        if ((state == null) &&
                            (!SetupModel.Instance.IsConnected(key.Server)))
                        {
                            RequestMachineState org = new RequestMachineState(key.Server, nodeKey, true);
                            org.RequestService = SetupModel.Instance.RequestService;
                            org.BeginSync();

                            feedback = org.GetResults(out state);
                            if (feedback.ErrorCode != 0)
                                throw new ApplicationException("Load MachineState returned error: " + feedback.ErrorText);
                            if (state == null)
                                state = new MachineStateSetup();
                            state.MachineId = key.NodeId;


                            SetupCache.Insert(cacheKey, state);
                            Update();
                        }
                    }
					// Every error-free path reaches this point, including the one after the retry
					// above. That is why the null check, the MachineId stamp and the cache insert
					// appear again here.
					if (state == null)
						state = new MachineStateSetup();
					state.MachineId = key.NodeId;
                    SetupCache.Insert(cacheKey, state);
					// update original filestorrage if connected!
					if (SetupModel.Instance.IsConnected(key.Server))
					{
						UpdateOrgFileStorage(state);
						Update();
					}
				}
			}
		}
		/// <summary>
		/// Saves through a header whose Database is "OriginalStorage". The overload without a
		/// parameter sends the cached MachineState instead.
		/// </summary>
		private void UpdateOrgFileStorage(MachineStateSetup ms)
		{
			WServerHeader item = new WServerHeader(nodeKey);
			item.W.Database = "OriginalStorage";
			SaveMachineState save = new SaveMachineState(key.Server, item.W, nodeKey,ms);
		    save.RequestService = SetupModel.Instance.RequestService;
		    save.BeginSync();
		}
        internal void UpdateOrgFileStorage()
        {
            WServerHeader item = new WServerHeader(nodeKey);
            item.W.Database = "OriginalStorage";
            SaveMachineState save = new SaveMachineState(key.Server, item.W, nodeKey, MachineState);
            save.RequestService = SetupModel.Instance.RequestService;
		    save.BeginSync();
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
