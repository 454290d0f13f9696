/*
 * Fetches alarm limits for registered nodes, either scalar or spectral as chosen once in the
 * constructor, and passes them to OnServerUpdate subscribers. NodeKeys are reference counted in
 * keyList, and only keys whose database appears in DatabaseList are requested. The parameterless
 * Push tracks keys already in flight in pendingKeys, so a key is not requested again before its
 * answer arrives. Push(string) sends for all matching keys without that check. Results come back
 * through HandleScalarResult or HandleSpectrumResult rather than HandleResult.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using log4net;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
	/// <summary>
	/// Class taking care of scalar and spectral alarm limits
	/// </summary>
	public class LimitsPusher : Pusher
	{
		/// <summary>
		/// Fixed at construction. False sends RequestScalarLimits on every push, and true sends
		/// RequestSpectrumLimits.
		/// </summary>
		private readonly bool spectrum;

		readonly SortedList keyList = new SortedList();
		/// <summary>
		/// Key strings whose request has been sent but not yet answered. Push() adds entries, and
		/// either result handler removes them.
		/// </summary>
		readonly ArrayList pendingKeys = new ArrayList();

        private static readonly ILog log = LogManager.GetLogger(typeof(LimitsPusher));
		private class KeyContainer
		{
			public readonly NodeKey Key;
			public int ReferenceCount = 1;

			public KeyContainer(NodeKey key)
			{
				Key = key;
			}
		}

		/// <summary>The databases of the connection (set by CompassConnector); keys of other databases are not queried.</summary>
		public System.Collections.Generic.List<DbEntry> DatabaseList { get; set; }

		public LimitsPusher(string server, bool spectrum)
			: base(server)
		{
			this.spectrum = spectrum;
		}

		/// <summary>
		/// Raises an update carrying a fresh, empty ScalarLimits for one key without contacting the
		/// server.
		/// </summary>
		public void ForceDummyLimitsUpdate(string queryKey)
		{
			var tempLimit = new ScalarLimits();
			OnServerUpdate (typeof (ScalarLimits), queryKey, tempLimit);
		}

		public override void Push( string database)
		{
			string[] queryKeys = GetQueryKeys(database);
			if (queryKeys.Length != 0) {
				if (!spectrum) {
					RequestScalarLimits request = new RequestScalarLimits(queryKeys, Server);
					request.FinishedEvent += HandleScalarResult;
					request.RequestService = ConnectorPlugin.WebRequestService;
					request.BeginAsync();
				} else {
					RequestSpectrumLimits request = new RequestSpectrumLimits(queryKeys, Server);
					request.FinishedEvent += HandleSpectrumResult;
					request.RequestService = ConnectorPlugin.WebRequestService;
					request.BeginAsync();
				}
			}
		}

        public override void Push()
        {
			ArrayList queryKeys = GetQueryKeys();
			// Example: keys A and B are valid and A is still pending from an earlier push. A is
			// dropped here, only B is requested, and pendingKeys becomes A, B.
			foreach (string key in pendingKeys) {
				if (queryKeys.Contains(key)) {
					queryKeys.Remove(key);
				}
			}
			// Keys become pending before the request starts, so a push that arrives before the
			// answer skips them.
			foreach (string key in queryKeys) {
				pendingKeys.Add(key);
			}
			if (queryKeys.Count > 0) {
				string[] keys = (string[])queryKeys.ToArray(typeof(string));
				if (!spectrum) {
					RequestScalarLimits request = new RequestScalarLimits(keys,Server);
					request.FinishedEvent += HandleScalarResult;
					request.RequestService = ConnectorPlugin.WebRequestService;
					request.BeginAsync();
				} else {
					RequestSpectrumLimits request = new RequestSpectrumLimits(keys,Server);
					request.FinishedEvent += HandleSpectrumResult;
					request.RequestService = ConnectorPlugin.WebRequestService;
					request.BeginAsync();
				}
			}
		}

		public override void Register(NodeKey key) {
			if (keyList.ContainsKey(key)) {
				KeyContainer container = keyList[key] as KeyContainer;
				if (container != null) {
					container.ReferenceCount++;
					return;
				}
			}
			keyList[key] = new KeyContainer(key);
		}
		
		public override void Unregister(NodeKey key)
		{
			// A missing key reads as null, so the call is ignored.
			KeyContainer container = keyList[key] as KeyContainer;
			if (container != null) {
				container.ReferenceCount--;
				if (container.ReferenceCount == 0) {
					keyList.Remove(key);
				}
			}
		}

        /// <summary>
        /// Left empty because limit requests subscribe the scalar or spectrum handler instead.
        /// </summary>
        public override void HandleResult(ServerCommunication.Request request)
        {
		}


		private void HandleScalarResult(ServerCommunication.Request request) {
			RequestScalarLimits requestQuerySet = request as RequestScalarLimits;
			if (requestQuerySet != null) {
				// Keys leave pending on any result, so that Push() asks for them again after a failure.
				foreach (string key in requestQuerySet.Keys) {
					pendingKeys.Remove(key);
				}

				if (requestQuerySet.FinishedResult != ServerCommunication.Request.FinishedResults.Valid) {
					log.Warn("No linits recieved");
					return;
				}

				ScalarLimits[] results = requestQuerySet.GetResults();
				log.Info("Got " + results.Length + " Scalar Limits");

				OnServerUpdate(typeof(ScalarLimits), requestQuerySet.Keys, results);
			}
		}


		private void HandleSpectrumResult(ServerCommunication.Request request) {
			RequestSpectrumLimits requestQuerySet = request as RequestSpectrumLimits;
			if (requestQuerySet != null) {
				foreach (string key in requestQuerySet.Keys) {
					pendingKeys.Remove(key);
				}

				if (requestQuerySet.FinishedResult != ServerCommunication.Request.FinishedResults.Valid) {
					log.Warn("No linits recieved");
					return;
				}

				SpectrumLimits[] results = requestQuerySet.GetResults();
				log.Info("Got " + results.Length + " Scalar Limits");

				OnServerUpdate(typeof (SpectrumLimits), requestQuerySet.Keys, results);
			}
		}
    
		/// <summary>
		/// Selects keys by DatabaseList membership. Returns an empty array when DatabaseList is
		/// null.
		/// </summary>
		private string[] GetQueryKeys(string database)
		{
			ArrayList temp = new ArrayList();
			foreach (KeyContainer container in keyList.Values) {
				if (ValidDatabase(container.Key.Database)) {
					temp.Add(container.Key.ToString());

				}
			}
			return (string[])temp.ToArray(typeof(string));
		}
		/// <summary>
		/// Same selection as the overload above, but returned as an ArrayList so Push() can remove
		/// pending keys from it.
		/// </summary>
		private ArrayList GetQueryKeys() {
			ArrayList result =  new ArrayList();
			foreach (KeyContainer container in keyList.Values) {
				if (ValidDatabase(container.Key.Database)) {
					result.Add(container.Key.ToString());
				}
			}
			return result;
		}

		private bool ValidDatabase(string db) {
			// Names are compared exactly. While DatabaseList is unset, no key counts as valid.
			return (DatabaseList != null && DatabaseList.Any(dbEntry => dbEntry.Name == db));
		}

	}
}
