using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Summary description for GetAncestors.
	/// </summary>
	public class GetAncestors : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="key"></param>
        /// <param name="server"></param>
        public GetAncestors(string key, string server)
            : base(server)
		{
			this.key = key;
			request = new LogViewServer();
			request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// make server request
		/// </summary>
        protected override void DoRequest()
		{
			// Ancestors are looked up by the server for this single key.
			this.retVal = request.GetAncestors(key);
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public string[] GetResults()
		{
			// Null until DoRequest has run.
			return retVal;
		}
		#region Private Attributes
		private string key;
		private string[] retVal;
		private LogViewServer request;
		#endregion
		
		/// <summary>
		/// Exposes the requested key, so the result can be matched to the node it was asked for.
		/// </summary>
		public string Key
		{
			get{ return key; }
		}
	}
}
