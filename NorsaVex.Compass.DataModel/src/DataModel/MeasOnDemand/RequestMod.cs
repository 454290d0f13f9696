/*
 * Sends a list of node keys to the UserServer web service as one measurement-on-demand call and
 * keeps the MoDResponse for the caller; the constructor fixes the client ID and service URL,
 * DoRequest makes the call and GetResult reads its outcome.
 */
namespace NorsaVex.Compass.DataModel.MeasOnDemand
{
    using NorsaVex.Compass.ModServer;
    using NorsaVex.Compass.ServerCommunication;
    using PRIROLOR.Compass.IO;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.CvmLicence;

    using log4net;

    internal class RequestMod : Request
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(RequestMod));

        private string[] requests;
        private string clientID = string.Empty;

        private UserServer request;
        private MoDResponse retVal;

        public RequestMod(string[] requests)
        {
            this.clientID = LicenceManager.Instance.ClientID;
            request = new UserServer();
            request.Url = NorsaVex.Compass.GlobalSettings.GetServiceUrl(request.Url);
            this.requests = requests;
        }

        public MoDResponse GetResult()
        {
            // Null until DoRequest has completed.
            return retVal;
        }

        protected override void DoRequest()
        {
			LogRequestMod();
            retVal = this.request.MoDRequest(clientID, requests);
        }

		private void LogRequestMod()
		{
			// Returns early so the per-key loop costs nothing when debug logging is off.
			if (!log.IsDebugEnabled)
				return;

			log.Debug("Number of Measurements: " + requests.Length);
			foreach (string s in requests)
			{
				log.Debug("Nodekey: " + s);
			}
		}
    }
}
