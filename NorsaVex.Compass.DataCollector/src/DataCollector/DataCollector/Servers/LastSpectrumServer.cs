/*
 * Polls for the most recent spectrum of each registered key and passes the results to
 * OnServerUpdate subscribers as Spectrum. It ignores the inherited NodeKey Register and
 * Unregister. Instead, keys are plain strings counted through RegisterUpdate and UnregisterUpdate.
 * Push asks CreateRequest for one GetLastEventsSet covering all keys, each tagged with the
 * spectrum event kind. HandleResult forwards the returned events with the request's KeysEx.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using log4net;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
	/// <summary>
	/// Class taking care of LastSpectrum
	/// </summary>
	public class LastSpectrumServer : ServerCommunication.Poller
	{
		/// <summary>
		/// Maps each key string to a KeyContainer whose count says how many RegisterUpdate calls
		/// are still unmatched.
		/// </summary>
		readonly SortedList keyList = new SortedList();
		private class KeyContainer
		{
			public readonly string Key;
			public int ReferenceCount = 1;

			public KeyContainer(string key)
			{
				Key = key;
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(LastSpectrumServer));

		public LastSpectrumServer(int firstDelay, int periodicDelay, string server)
			: base(firstDelay, periodicDelay, server)
		{

		}

        public override void Push()
        {
			ServerCommunication.Request request = CreateRequest();
			if (request != null) {
				request.FinishedEvent += HandleResult;
				request.BeginAsync();
			}
		}

		/// <summary>
		/// Does nothing, so a NodeKey registered here is never polled.
		/// </summary>
		public override void Register(NodeKey keys) {
		}
		
		public override void Unregister(NodeKey keys) {
		}

		public void RegisterUpdate(string key) {
			if (keyList.ContainsKey(key)) {
				KeyContainer container = keyList[key] as KeyContainer;
				if (container != null) {
					container.ReferenceCount++;
					return;
				}
			}
			keyList[key] = new KeyContainer(key);
		}
		
		/// <summary>
		/// A key that was never registered reads as null and is ignored. The entry leaves the list
		/// when its count reaches zero.
		/// </summary>
		public void UnregisterUpdate(string key) {
			KeyContainer container = keyList[key] as KeyContainer;
			if (container != null) {
				container.ReferenceCount--;
				if (container.ReferenceCount == 0) {
					keyList.Remove(key);
				}
			}
		}

        public override Type ResultType()
        {
            return typeof(Spectrum);
        }

        protected override ServerCommunication.Request CreateRequest()
        {
			ArrayList queryArray = new ArrayList();
			foreach (string queryKey in GetQueryKeys()) {
				// Each key is requested as a spectrum event.
				KeyAndKind keyAndKind = new KeyAndKind { kind = eventkind.spectrum, key = queryKey };
				queryArray.Add(keyAndKind);
			}

			if (queryArray.Count > 0) {
				KeyAndKind[] queries = new KeyAndKind[queryArray.Count];
				for (int i = 0; i < queries.Length; i++) {
					queries[i] = queryArray[i] as KeyAndKind;
				}
				return new GetLastEventsSet(queries, Server){RequestService = ConnectorPlugin.WebRequestService};
			}
			// A null return makes Push skip the poll when nothing is registered.
			return null;
		}

		protected override void HandleResult(ServerCommunication.Request request) {
			GetLastEventsSet requestSet = request as GetLastEventsSet;
			if (requestSet != null) {
				if (requestSet.FinishedResult != ServerCommunication.Request.FinishedResults.Valid) {
					Log.Warn("No spectra recieved");
					return;
				}

				PlotAllUnion[] results = requestSet.GetResults();
				Log.Info("Got " + results.Length + " spectra");

				OnServerUpdate(typeof(Spectrum), requestSet.KeysEx, results);
			}
		}

		private IEnumerable<string> GetQueryKeys()
		{
			var queryKeys = new string[keyList.Count];
			int i = 0;
			foreach (KeyContainer container in keyList.Values) {
				// Keys are passed to the server exactly as registered, with no conversion.
				queryKeys[i] = container.Key;
				i++;
			}
			return queryKeys;
		}
	}
}
