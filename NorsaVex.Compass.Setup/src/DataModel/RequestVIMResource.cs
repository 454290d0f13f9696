/*
 * Loads one VIM resource and its generic parameters from the setup service. The constructor builds
 * the header and service from the node key, using the node's server when fromserver is true and
 * the local service otherwise. DoRequest runs both loads, and GetResults joins their outcomes.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for RequestVIMResource.
	/// </summary>
	public class RequestVIMResource : Request
	{
		private string key;
		private ServerHeader header;

        // result
        private VIMResourceProvider parentProvider;
        private VIMResource result;
        private GenParameter[] gResult;
		private ServerFeedBack error;
		private ServerFeedBack gError;

		private SetupServer request;
		
		#region properties
		#endregion

		public RequestVIMResource(string server, string nodeKey, bool fromserver)
			: base(server)
		{
            

			key = nodeKey;



            parentProvider = new VIMResourceProvider(new NodeKey(nodeKey));
			header = new WServerHeader(nodeKey).W;

			request = new SetupServer { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
			if (fromserver)
				request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
			else
				request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
		}

		#region Request Members

		protected override void DoRequest()
		{
            ServerFeedBack[] feedBack = request.LoadVIMInfo(header, key, out result);
            if (feedBack != null && feedBack.Length != 0)
                error = feedBack[0];

            // This runs even if the resource load failed; its feedback goes to gError, which
            // GetResults does not report.
            ServerFeedBack[] gfeedBack = request.LoadGenericParameters(header, key, out gResult);
            if (gfeedBack != null && gfeedBack.Length != 0)
                gError = gfeedBack[0];
		}

		public ServerFeedBack GetResults(out VIMResource data)
		{
			data = result;
			// The parameters become a copied array, or an empty one when none loaded, so a
			// returned resource never has null GenericParameters.
			if (data != null)
				data.GenericParameters = gResult != null
				 ? new System.Collections.Generic.List<GenParameter>(gResult).ToArray()
				 : new System.Collections.Generic.List<GenParameter>().ToArray();
				

			return error;
		}

		#endregion

        /// <summary>
        /// Exposes the URL chosen in the constructor.
        /// </summary>
        public string ActualUrl { get { return request.Url; } }

	}
}
