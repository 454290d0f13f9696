using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Summary description for AcknowledgeAlarms.
	/// </summary>
	public class AcknowledgeAlarms : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="server"></param>
        /// <param name="ackn"></param>
        public AcknowledgeAlarms(string server, AcknFromOneDB[] ackn) : base(server)
		{

			alarmsToAckn = ackn;
			
			request = new NorsaVex.Compass.WebServiceDef.LogViewService.LogViewServer();
			request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// make server request
		/// </summary>
        protected override void DoRequest()
		{
			// Acknowledgements for all databases go out in one call. The integer result is passed
			// through without being interpreted.
			this.retVal = request.AcknowledgeAlarms (alarmsToAckn);
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public int GetResult()
		{
			// 0 until DoRequest has run.
			return retVal;
		}
		#region Private Attributes
		private AcknFromOneDB[] alarmsToAckn;
		private int retVal;
		private readonly LogViewServer request;
		#endregion 

	}
}
