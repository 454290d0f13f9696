using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Retrieve the state of the monitored nodes
	/// </summary>
	public class GetTraffic : NorsaVex.Compass.ServerCommunication.Request
	{
		/// <summary>
		/// Initializaltion
		/// </summary>
		/// <param name="keys">Keys of the requested nodes</param>
		/// <param name="level">Depth of the child nodes</param>
		/// <param name="since">Answer only states newer than this time</param>
		/// <param name="server">Server hosting the monitoring plant</param>
        public GetTraffic(string[] keys, int level, double since, string server)
            : base(server)
		{
			this.keys = keys;
			this.level = level;
			this.since = since;
            request = new LogViewServer();
            request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// Request the states of nodes 
		/// </summary>
        protected override void DoRequest()
		{
			// keys, level and since are sent unchanged, and the server does the filtering by depth
			// and time.
			retVal = request.GetTraffic(keys, level, since);
		}
		/// <summary>
		/// Get the states of the requestes nodes
		/// </summary>
		public NodeState[] GetResults()
		{
			// Null until DoRequest has run.
			return retVal;
		}
		#region Private Attributes
		private string[] keys;
		private int level;
		private double since;
		private NodeState[] retVal;
		private LogViewServer request;
		#endregion
	}

    /// <summary>
    /// Retrieve the state of database
    /// </summary>
    public class PlantInfo : NorsaVex.Compass.ServerCommunication.Request
    {
        /// <summary>
        /// Initializaltion
        /// </summary>
        /// <param name="plantkey"></param>
        /// <param name="server"></param>
        public PlantInfo(string plantkey, string server) : base(server)
        {
            // The plant key is requested as the only key of a GetTraffic call.
            db = plantkey;

            request = new LogViewServer();
            request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
        }

        /// <summary>
        /// Request the state of database
        /// </summary>
        public NodeState PlantState
        {
            get
            {
                // Every read of PlantState makes a new blocking server call with level 0 and since
                // 0. The value is not cached.
                NodeState[] results = request.GetTraffic(new string[] { db }, 0, 0);
                // A null or empty answer gives null, so callers must check for it. Only the first
                // state is used.
                if (results == null || results.Length == 0)
                    return (null);
                else
                    return (results[0]);
            }
            
        }
        /// <summary>
        /// not implemented
        /// </summary>
        protected override void DoRequest()
        {

        }
        #region Private Attributes
        private LogViewServer request;
        private string db = string.Empty;
        #endregion
    }
}
