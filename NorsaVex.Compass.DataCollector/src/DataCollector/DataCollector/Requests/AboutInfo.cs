/*
 * Asks a server's AboutServer web service for its build id, licence and server time, and keeps
 * them until GetResults copies them out. Before DoRequest has run, GetResults yields nulls and
 * zero.
 */
using NorsaVex.Compass.WebServiceDef.AboutServer;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Gets the server info
	/// </summary>
	public class AboutInfo : NorsaVex.Compass.ServerCommunication.Request
	{
        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="server"></param>
        public AboutInfo(string server)
            : base(server)
		{
			request = new AboutServer();
            // The proxy's default Url is passed to GlobalSettings.GetServiceUrl together with the
            // server, which gives the address that is actually called.
            request.Url = GlobalSettings.GetServiceUrl(server, request.Url);
		}

		/// <summary>
		/// Request the state of the server
		/// </summary> 
        protected override void DoRequest()
		{
			// The timeout is set on each run, just before the info call.
			request.Timeout = 5000;

            string buildId;
            string licence;
            double time;
            // Only buildId, licence and time are kept. The five status out values and the user
            // count are thrown away.
            string retVal = request.info(out buildId, out licence, out time, out var statusDT, out var statusPR, out var statusEM, out var statusRM, out var statusDI, out var numberOfUsers);
			xplBuildId = buildId;
            licenceXpl = licence;
			serverTime = time;
			this.retVal = retVal;
		}
		/// <summary>
		/// Handles the result messages
		/// </summary>
		public string GetResults(out string buildId, out string licence, out double time)
		{
			buildId = xplBuildId;
			licence = licenceXpl;
			time = serverTime;
			return retVal;
		}
		#region Private Attributes
        private string xplBuildId;
        private string licenceXpl;
		private double serverTime;
		private string retVal;
        private readonly AboutServer request;
		#endregion 
	}
}
