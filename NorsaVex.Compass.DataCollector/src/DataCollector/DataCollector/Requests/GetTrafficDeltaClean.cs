using System;
using System.Collections;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Request hierachical status (traffic light state) of the monitoring tree
	/// </summary>
	public class GetTrafficDeltaClean : NorsaVex.Compass.ServerCommunication.Request
	{
		#region private/protected fields
		private readonly DeltaStatus[] deltaStatusArray;
		private readonly ArrayList disabledDatabases = new ArrayList();
		private readonly ArrayList needUpdateDatabases = new ArrayList();
		private TrafficDelta[] trafficResults;
		private LogViewServer request;
		#endregion 
		/// <summary>
		/// Initializaltion
		/// </summary>
		/// <param name="deltaStatusArray">Array with timestamps and delta flags</param>
		/// <param name="server">Server hosting the monitoring trees</param>
        public GetTrafficDeltaClean(DeltaStatus[] deltaStatusArray,
           string server)
            : base(server)
		{
			this.deltaStatusArray = deltaStatusArray;
            request = new LogViewServer();
            request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// Request the hierachic status (traffic light  state)
		/// </summary>
        protected override void DoRequest()
		{
			// The whole delta array goes out in a single call. The array is held by reference, so
			// changes the caller makes before DoRequest runs are sent too.
			trafficResults = request.GetTrafficDelta(deltaStatusArray);
		}
		/// <summary>
		/// Get the hierachic status
		/// </summary>
		public TrafficDelta[] GetResults()
		{
			// Null until DoRequest has run.
			return trafficResults;
		}
	}
}
