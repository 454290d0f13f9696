/*
 * Looks up the last measurement time stamps for one key-and-kind on demand, either asynchronously
 * through Push or blocking through Sync, and raises ServerUpdate with a TimeStamps object. It
 * keeps no registered keys and does not poll. Every call sends its own request for the first
 * argument only.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
	/// <summary>
	/// Class taking care of PopupTimeStamps
	/// </summary>
	public class LastTimeServer
	{
		private readonly string server;

		public LastTimeServer(string server) {
			this.server = server;
		}

        public void Push(List<object> args)
        {
			// args must hold a KeyAndKind at index 0. An empty list, or another type at that
			// index, throws before any request is made.
			var keyAndKind = (KeyAndKind)args[0];
			GetLastMeasTimeSet request = new GetLastMeasTimeSet(new[] { keyAndKind }, server){RequestService = ConnectorPlugin.WebRequestService};
			request.FinishedEvent += HandleResult;
			request.BeginAsync();
		}

        public void Sync(List<object> args)
        {
			var keyAndKind = (KeyAndKind)args[0];
            GetLastMeasTimeSet request = new GetLastMeasTimeSet(new[] { keyAndKind }, server){RequestService = ConnectorPlugin.WebRequestService};
			request.FinishedEvent += HandleResult;
			// The handler is attached before the request starts, so a blocking call still reports
			// through ServerUpdate.
			request.BeginSync();
		}

		private void HandleResult(ServerCommunication.Request request) {
			GetLastMeasTimeSet requestSet = request as GetLastMeasTimeSet;
			if (requestSet != null) {
				if (requestSet.FinishedResult != ServerCommunication.Request.FinishedResults.Valid) {
					Log.Warn("No time stamps recieved");
					return;
				}

				// The raw tick array is wrapped in TimeStamps, so subscribers receive a single
				// object whose type matches the first event argument.
				TimeStamps timestamps = new TimeStamps{ Ticks = requestSet.GetResults() };
				Log.Info("Got " + timestamps.Ticks.Length + " time stamps");

				OnServerUpdate(typeof(TimeStamps), requestSet.KeysEx, timestamps);
			}
		}


        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;


		/// <summary>
		/// 'Raise' the ServerUpdate event, i.e. send notification that update was
		/// sucessful by calling all delegates in the subscription list of the
		/// ServerUpdate event.
		/// </summary>
		protected virtual void OnServerUpdate(Type type, object requests, object e)
		{
			if (ServerUpdate != null)
			{
				ServerUpdate(type, requests, e);
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(LastTimeServer));
	}
}
