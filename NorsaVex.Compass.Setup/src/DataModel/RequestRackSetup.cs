/*
 * Loads the VC6000 rack setup for a node key from the setup service, through the server URL or the
 * local URL as the caller chooses. DoRequest stores the loaded rack and the first feedback entry,
 * and GetResults hands both back.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class RequestRackSetup : Request
    {
        private string key;
        private VC6000SetupEx result;
        private ServerFeedBack error;
        private ServerHeader header;
        private SetupServer request;

        public RequestRackSetup(string server, string nodeKey, bool fromserver)
            : base(server)
        {

            key = nodeKey;
            header = new WServerHeader(nodeKey).W;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            if (fromserver)
            {
                request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
            }
            else
            {
                request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            }
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.LoadRackInfo(header, key, out result);
            if (res != null && res.Length > 0)
                error = res[0];
        }

        /// <summary>
        /// Both values remain null until DoRequest has run, and the feedback also stays null when
        /// the service returns no entries.
        /// </summary>
        public ServerFeedBack GetResults(out VC6000SetupEx data)
        {
            data = result;
            return error;
        }

        public string ActualUrl
        {
            get { return request.Url; }
        }

    }
}
