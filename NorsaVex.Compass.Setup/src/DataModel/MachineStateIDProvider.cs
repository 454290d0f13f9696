/*
 * Keeps the machine state identifiers of one node, each a numeric value with a name, in SetupCache
 * and syncs them with the server. request_FinishedEvent caches a non-empty list and saves it back.
 * When the server returns none, it builds the list from the node service's machine state
 * definitions for that server. GetName answers lookups from the cached list and starts a load when
 * there is none.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class MachineStateIDProvider : BaseProvider
	{
		public MachineStateIDProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(MachineStateIdentifier[]), key);
		}

		public MachineStateIdentifier[] MachineStates
		{
            get { return SetupCache.Get(cacheKey) as MachineStateIdentifier[]; }
		}

		public override bool IsLoaded
		{
			get { return MachineStates != null; }
		}
        /// <summary>
        /// Returns the name of the first identifier whose value matches. "Not loaded" is returned
        /// both when nothing matches and when a load had to be started, so the name only appears on
        /// a later call.
        /// </summary>
        public string GetName(int Machinestate)
        {
            if (IsLoaded)
            {
                foreach (MachineStateIdentifier item in MachineStates)
                {
                    if (item.MachineStateValue == Machinestate) return item.MachineStateName;
                }
            }
            else DoSRequest(true);
            return "Not loaded";
        }
		
		public override void DoSRequest(bool fromserver)
		{
			RequestMachineStateID request = new RequestMachineStateID(key.Server, nodeKey,fromserver);
		    request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			request_FinishedEvent(request);
		}

		/// <summary>
		/// A null argument removes the cache entry, and Update then saves whatever MachineStates
		/// reads back.
		/// </summary>
		public void Update(MachineStateIdentifier[] NewMachineStates)
		{
			if (NewMachineStates != null)
                SetupCache.Insert(cacheKey, NewMachineStates);
            else
                SetupCache.Remove(cacheKey);
			Update();
		}

		public override void Update()
		{
            SaveMachineStateID save = new SaveMachineStateID(key.Server, nodeKey, MachineStates);
		    save.RequestService = SetupModel.Instance.RequestService;
			save.BeginSync();
		}

		/// <summary>
		/// Fetches with fromserver true and only reports whether an array came back; nothing is
		/// cached or stored.
		/// </summary>
		public override bool OrgUpdate()
		{
			MachineStateIdentifier[] ids;
			RequestMachineStateID request = new RequestMachineStateID(key.Server, nodeKey, true);
            request.RequestService = SetupModel.Instance.RequestService;
            request.BeginSync();
			request.GetResults(out ids);
			return ids != null;
		}
		
		private void request_FinishedEvent(Request request)
		{
            RequestMachineStateID sreq = request as RequestMachineStateID;
			if (sreq.FinishedResult == Request.FinishedResults.OK)
			{
				MachineStateIdentifier[] ids;
				ServerFeedBack feedback = sreq.GetResults(out ids);
                // A non-zero error code throws before the result is used, and a request that did
                // not finish OK changes nothing.
                if (feedback.ErrorCode != 0) throw new ApplicationException("Load MachineState Id's returned error: " + feedback.ErrorText);


                if ((ids != null) && (ids.Length > 0))
                {
                    SetupCache.Insert(cacheKey, ids);
                    // update original filestorrage if connected!
                    Update();
                }
                else
                {
                    // Rebuilds a NodeKey from the nodeKey string only to get the server for the
                    // definitions lookup.
                    NodeKey key = new NodeKey(nodeKey);
                    MachineStateDefinition[] Mstate = SetupModel.Instance.NodeService.GetMachineStateDefinitions(key.Server);
                    // If the definitions are also missing or empty, the load throws instead of
                    // caching an empty list.
                    if ((Mstate != null) && (Mstate.Length > 0))
                    {
                        // Copies each definition one to one. For example, two definitions with ids
                        // 0 and 1 give two identifiers with MachineStateValue 0 and 1 and the same
                        // names.
                        ids = new MachineStateIdentifier[Mstate.Length];
                        for (int i = 0; i < Mstate.Length; i++)
                        {
                            ids[i] = new MachineStateIdentifier();
                            ids[i].MachineStateName = Mstate[i].MachineStateName;
                            ids[i].MachineStateValue = Mstate[i].MachineStateId;
                        }
                        SetupCache.Insert(cacheKey, ids);
                        // update original filestorrage if connected!
                        Update();
                    }
                    else
                        throw new ApplicationException("Load MachineState Id's returned empty list!");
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
