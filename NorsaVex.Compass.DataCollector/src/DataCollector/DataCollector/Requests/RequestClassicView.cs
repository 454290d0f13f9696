using NorsaVex.Compass.WebServiceDef.ClassicViewServer;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Summary description for RequestClassicView.
	/// </summary>
	public class RequestClassicView : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="key">Key of the classic view requested</param>
        /// <param name="server"></param>
        public RequestClassicView(string key, string server)
            : base(server)
		{
			this.key = key;

			request = new classic();
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

		/// <summary>
		/// Request to display the classic view
		/// </summary>
        protected override void DoRequest()
		{
			// The drawing and the traffic light positions come from the same server answer, so
			// they always belong to the same view.
			this.retVal = request.GetView(key, out trafficLightPositions);
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public VectorDrawing GetResults(out NorsaVex.Compass.WebServiceDef.ClassicViewServer.TrafficPosition[] trafficList)
		{
			// Both the positions and the drawing are null until DoRequest has completed.
			trafficList = trafficLightPositions;
			return retVal;
		}
		#region Private Attributes
		private readonly string key;
        private TrafficPosition[] trafficLightPositions;
		private VectorDrawing retVal;
		private readonly classic request;
		#endregion
	}
}
