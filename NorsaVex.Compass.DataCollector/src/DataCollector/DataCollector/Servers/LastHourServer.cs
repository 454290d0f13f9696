/*
 * Polls a plot server for the last hour of plot data for every registered node and hands the
 * results to OnServerUpdate subscribers, tagged as HourPoint. Registered NodeKeys are reference
 * counted in keyList. Push turns them into one asynchronous GetPlotEventsSet request with one
 * query per key. HandleResult forwards the plots with those queries, or logs a warning when the
 * request did not finish valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using log4net;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
	/// <summary>
	/// Class taking care of HourPoints, i.e. plot of last hour
	/// </summary>
	public class LastHourServer : ServerCommunication.Poller
	{
		/// <summary>
		/// Keyed by NodeKey. Each value's count tracks how many Register calls are not yet matched
		/// by an Unregister.
		/// </summary>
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

		private static readonly ILog Log = LogManager.GetLogger(typeof(LastHourServer));

		public LastHourServer(int firstDelay, int periodicDelay, string server)
			: base(firstDelay, periodicDelay, server)
		{

		}

        public override void Push()
        {
			ServerCommunication.Request request = CreateRequest();
			// CreateRequest returns null when no key is registered, so an empty poll sends
			// nothing.
			if (request != null) {
				request.FinishedEvent += HandleResult;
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
			// An absent key reads as null here, so the call is ignored.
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
            return typeof(HourPoint);
        }

        protected override ServerCommunication.Request CreateRequest() {
			ArrayList queryArray = new ArrayList();
			// Example: now = 10,000 gives a window from 6,400 to 10,000. With 60 plot steps, each
			// step is 60 units, or one minute if the clock counts seconds.
			double timeStamp = UnixTime.FromDateTime(DateTime.Now);

			foreach(string queryKey in GetQueryKeys()) {
				Query query = new Query {
					key = queryKey,
					startTicks = timeStamp - 3600.0d,
					endTicks = timeStamp,
					numberOfPlotSteps = 60,
						max = 70 };
				queryArray.Add(query);
			}

			if (queryArray.Count > 0) {
				Query[] queries = new Query[queryArray.Count];
				// Copies the untyped list into the Query[] array the request constructor takes.
				for (int i = 0; i < queries.Length; i++) {
					queries[i] = queryArray[i] as Query;
				}
				return new GetPlotEventsSet(queries, Server){RequestService = ConnectorPlugin.WebRequestService};
			}
			return null;
		}

		protected override void HandleResult(ServerCommunication.Request request) {
			GetPlotEventsSet requestSet = request as GetPlotEventsSet;
			if (requestSet != null) {
				if (requestSet.FinishedResult != ServerCommunication.Request.FinishedResults.Valid) {
					Log.Warn("No points recieved");
					return;
				}

				PlotAllUnion[] results = requestSet.GetResults();
				Log.Info("Got " + results.Length + " plots");

				OnServerUpdate(typeof(HourPoint), requestSet.queries, results);
			}
		}

        private IEnumerable<string> GetQueryKeys()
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
