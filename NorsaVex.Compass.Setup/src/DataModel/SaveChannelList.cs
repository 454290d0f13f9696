/*
 * Sends one node's channel list to the setup service's SaveChannelList call and keeps the first
 * returned feedback entry as the error read by GetResults. The URL comes from LocalSettings, with
 * no lookup by server name.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class SaveChannelList : Request
    {
        private string key;
        private ServerHeader header;
        private ChannelResource[] channelList;
        private ServerFeedBack error;
        private SetupServer request;

        public SaveChannelList(string server, string nodeKey, ChannelResource[] channelList) : base(server)
        { 
            key = nodeKey;
            // The array is stored by reference, so whatever it holds when DoRequest runs is what
            // gets sent.
            this.channelList = channelList;
            header = new WServerHeader(nodeKey).W;
            request = new SetupServer() { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        protected override void DoRequest()
        {
            var errorCodes = request.SaveChannelList(header, key, channelList);
            if (errorCodes != null && errorCodes.Length != 0)
                error = errorCodes[0];
        }

        public ServerFeedBack GetResults()
        {
            return error;
        }
    }
}
