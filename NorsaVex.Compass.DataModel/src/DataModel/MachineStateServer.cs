/*
 * Polls the log view server for the machine state of each selected database and stores every
 * returned state in DataCache under its node key. The Poller base class calls CreateRequest, which
 * builds one query key per database selected in the cache, and HandleResult, which writes the
 * results. RegisterUpdate and UnregisterUpdate keep a reference count per key, but the request
 * keys come from the database selection, not from that table.
 */
using System.Collections;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using log4net;

namespace NorsaVex.Compass.DataModel
{
	public class MachineStateServer : Poller
	{
		private class KeyContainer
		{
			public string key;
			public int	  referenceCount = 1;
		
			public KeyContainer(string keyP)
			{
				key = keyP;
			}
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(MachineStateServer));
		
		private Hashtable	keyList = new Hashtable();
		
		public MachineStateServer(int firstDelay, int periodicDelay):base(firstDelay, periodicDelay)
		{
		}

		/// <summary>
		/// A second registration of the same key only raises its count, so dropping the key takes
		/// as many UnregisterUpdate calls.
		/// </summary>
		public void RegisterUpdate(string key)
		{
			if (this.keyList.ContainsKey(key))
			{
				KeyContainer cont = keyList[key] as KeyContainer;
				cont.referenceCount++;
			}
			else
				keyList[key] = new KeyContainer(key);
		}

		/// <summary>
		/// Unknown keys are ignored, because the Hashtable indexer returns null for them.
		/// </summary>
		public void UnregisterUpdate(string key)
		{
			KeyContainer cont = keyList[key] as KeyContainer;
			if (cont != null)
			{
				cont.referenceCount--;
				if (cont.referenceCount == 0)
					keyList.Remove(key);
			}
		}

		private string[] getQueryKeys()
		{
			string[] dbs = getDatabases();
			
			string[] queryKeys = new string[dbs.Length];
			int index = 0;
			foreach (string db in dbs)
			{
				// For example, ServerName "srv" and database "plantA" give the key "srv/plantA".
				queryKeys[index] = GlobalSettings.ServerName + "/" + db; 
				index++;
			}
			return queryKeys;
		}

		protected override Request CreateRequest()
		{
			string[] queryKeys = getQueryKeys();
			// With no database selected, no request is built and null goes back to the base class.
			if (queryKeys.Length == 0)
				return null;

			return new GetMachineState(queryKeys) {RequestService = DataModelSubsystem.WebRequestService};
		}

		protected override void HandleResult(Request request)
		{
			GetMachineState result = (GetMachineState) request;

			NorsaVex.Compass.LogViewServer.CurMachineState[] machineStates = null;
			// On any result other than OK the cache is left untouched, so earlier states stay in
			// place.
			if (result.FinishedResult == Request.FinishedResults.OK)
				machineStates = result.GetResults();
			else
			{
				log.Warn("MachineStates is not OK "); 
				return;
			}
			
			log.Info("Got " + machineStates.Length + " nodes");
			int index = 0;
			foreach (NorsaVex.Compass.LogViewServer.CurMachineState state in machineStates)
			{
				log.Debug(index + ":- " + state.nodekey + ":" +	 state.machineState);

				// Inserting under the same node key replaces that node's previous state.
				DataCache.Insert(new CacheKey(typeof(MachineState), state.nodekey), state.machineState);
				index++;
			}
		}

		private string[] getDatabases()
		{
			SelectedDatabases selectedDbs = DataCache.Get(SelectedDatabases.CacheKeyObj) as SelectedDatabases;;
			// A missing selection yields an empty array, which CreateRequest treats as nothing to
			// poll.
			if (selectedDbs == null)
				return new string[0];

			return (string[])selectedDbs.Databases.ToArray(typeof(string));
		}
	}
}
