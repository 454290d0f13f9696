/*
 * Polls for the latest measurement point of each registered node and hands the points to
 * OnServerUpdate subscribers as Point results. Registered NodeKeys are reference counted. Push and
 * CreateRequest both build one GetLastMeasurementSet from all current keys. ForceUpdate asks for a
 * single key at once, whether or not it is registered. Every request reports back through
 * HandleResult, which forwards the points together with the requested keys.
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
	/// Class taking care of Last trend point
	/// </summary>
	public class LastMeasurementServer : ServerCommunication.Poller
	{
		readonly SortedList keyList = new SortedList();
		private class KeyContainer
		{
			public readonly NodeKey Key;
			public int ReferenceCount = 1;

			public KeyContainer(NodeKey key)
			{
				Key = key;
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(LastMeasurementServer));

		public LastMeasurementServer(int firstDelay, int periodicDelay, string server)
			: base(firstDelay, periodicDelay, server)
		{

		}

		/// <summary>
		/// The request is sent immediately and asynchronously, and its result arrives through the
		/// same HandleResult as polled results.
		/// </summary>
		public override void ForceUpdate(string queryKey)
		{
			GetLastMeasurementSet request = new GetLastMeasurementSet(new[] {queryKey}, Server);
			request.FinishedEvent += HandleResult;
			request.RequestService = ConnectorPlugin.WebRequestService;
			request.BeginAsync();
		}

		public override void Push()
		{
			string[] queryKeys = GetQueryKeys();
			// No request goes out while nothing is registered.
			if (queryKeys.Length != 0) {
				var request = new GetLastMeasurementSet(queryKeys, Server);
				request.FinishedEvent += HandleResult;
				request.RequestService = ConnectorPlugin.WebRequestService;
				request.BeginAsync();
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
			// Unknown keys read as null and leave the list unchanged. When the count reaches zero,
			// the entry is dropped.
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
            return typeof(Point);
        }
        protected override ServerCommunication.Request CreateRequest()
        {
			string[] queryKeys = GetQueryKeys();
			if (queryKeys.Length != 0) {
				return new GetLastMeasurementSet(queryKeys, Server){RequestService = ConnectorPlugin.WebRequestService};
			}
			return null;
		}

		protected override void HandleResult(ServerCommunication.Request request) {
			GetLastMeasurementSet requestSet = request as GetLastMeasurementSet;
			if (requestSet != null) {
				// The handler detaches before the validity check, so it is removed after both
				// failed and valid results.
				requestSet.FinishedEvent -= HandleResult;
				if (requestSet.FinishedResult != ServerCommunication.Request.FinishedResults.Valid) {
					Log.Warn("No last measurements recieved");
					return;
				}

				Point[] results = requestSet.GetResults();
				Log.Info("Got " + results.Length + " measurements");

				// requestSet.Keys is passed as the request argument, so each point stays paired
				// with the key strings that were asked for.
				OnServerUpdate(typeof(Point), requestSet.Keys, results);
			}
		}

		private string[] GetQueryKeys()
		{
			var queryKeys = new string[keyList.Count];
			int i = 0;
			foreach (KeyContainer container in keyList.Values) {
				queryKeys[i] = container.Key.ToString();
				i++;
			}
			return queryKeys;
		}
	}
}
