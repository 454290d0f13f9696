/*
 * Fetches the channel list of one node from the setup SOAP service. DoRequest calls
 * GetSMMChannelList when a parent key was given and GetMachineChannelList otherwise. It keeps the
 * returned channels and the first feedback entry for GetResults. The constructor's fromserver flag
 * picks the service URL from GlobalSettings for the named server or from LocalSettings.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class RequestChannelList : Request
    {
        private string key;
        private string parentKey = string.Empty;
        private ServerHeader header;
        private ServerFeedBack error;
        private ChannelResource[] result;
        private SetupServer request;

        /// <summary>
        /// Without a parent key, DoRequest asks for the machine channel list.
        /// </summary>
        public RequestChannelList(string server, string nodeKey, bool fromserver) : base (server)
        { 
            key = nodeKey;
            header = new WServerHeader(nodeKey).W;
            request = new SetupServer() { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            if (fromserver)
            {
                request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
            }
            else
            {
                request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            }
        }


        public RequestChannelList(string server, string nodeKey, string parentKey, bool fromserver)
            : base(server)
        {
            key = nodeKey;
            header = new WServerHeader(nodeKey).W;
            this.parentKey = parentKey;
            request = new SetupServer() { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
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
            ServerFeedBack[] errorCodes = null;
            // parentKey starts as "", so the SMM call is made only when the four-argument
            // constructor supplied a different value.
            if (parentKey != string.Empty)
                errorCodes = request.GetSMMChannelList(header, key, parentKey, out result);
            else
                errorCodes = request.GetMachineChannelList(header, key, out result);

            // Only the first feedback entry is kept; a null or empty array leaves error null.
            if (errorCodes != null && errorCodes.Length != 0)
                error = errorCodes[0];
        }

        /// <summary>
        /// Both values are set by DoRequest and stay null until it has run.
        /// </summary>
        public ServerFeedBack GetResults(out ChannelResource[] data)
        {
            data = result;
            return error;
        }

        /// <summary>
        /// The URL chosen in the constructor, as the proxy holds it.
        /// </summary>
        public string ActualUrl
        {
            get { return request.Url; }
        }
    }
}
