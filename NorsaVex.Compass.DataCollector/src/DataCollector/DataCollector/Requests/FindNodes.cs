using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// returns matching nodes from search string 
	/// used to fill searchview from abc to example"abcdefg" 
	/// </summary>
	public class FindNodes : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="databases"></param>
        /// <param name="searchString"></param>
        /// <param name="server"></param>
        public FindNodes(string[] databases, string searchString, string server)
            : base(server)
		{
			this.databases = databases;
			this.searchString = searchString;

			request = new LogViewServer();
			request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// make server request
		/// </summary>
        protected override void DoRequest()
		{
			// Matching is done by the server with the search string as given. Unlike GetTree,
			// instrument nodes are not removed here.
			this.retVal = request.FindNodes(databases, searchString);
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public PlantTreeNode[] GetResults()
		{
			// Null until DoRequest has run.
			return retVal;
		}
		#region Private Attributes
		private string[] databases;
		private string searchString;
		private PlantTreeNode[] retVal;
		private LogViewServer request;
		#endregion
	}
}
