/*
 * Holds the node key, resource and header from construction, sends everything to the local setup
 * service when the Request base runs DoRequest, and exposes the last feedback through GetResults.
 * The server argument is passed only to the base and never changes the URL.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Saves an Imex resource to the local setup service, followed by its generic parameters and
    /// channel list.
    /// </summary>
    public class SaveImexResource : Request
    {
        private string key;
        private ImexResource imex;
        private ServerFeedBack error;
        private ServerHeader header;
        private SetupServer request;

        /// <summary>
        /// Builds the header from the node key, unlike the overload below.
        /// </summary>
        public SaveImexResource(string server, string nodeKey, ImexResource imex)
            : base(server)
        {

            key = nodeKey;
            this.imex = imex;
            header = new WServerHeader(nodeKey).W;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        public SaveImexResource(string server, ServerHeader header, string nodeKey, ImexResource imex)
            : base(server)
        {
            this.header = header;
            key = nodeKey;
            this.imex = imex;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        /// <summary>
        /// Each step runs only if the one before it succeeded, and error holds the last feedback
        /// received. An empty first reply leaves error null.
        /// </summary>
        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.SaveImexInfo(header, key, imex);
            if (res != null && res.Length > 0)
                error = res[0];

            // A null GenericParameters skips this step, yet the channel list below is still sent
            // if the earlier feedback allows it. For example, an ErrorCode of 3 from SaveImexInfo
            // skips both later calls and stays as the result.
            if ((error == null || error.ErrorCode == 0) && imex.GenericParameters != null)
            {
                res = request.SaveGenericParameters(header, imex.GenericParameters);
                if (res != null && res.Length > 0)
                    error = res[0];
            }

            if ((error == null || error.ErrorCode == 0) && imex.ChannelList != null)
            {
                res = request.SaveChannelList(header, key, imex.ChannelList);
                if (res != null && res.Length > 0)
                    error = res[0];
            }
        }

        /// <summary>
        /// Null when none of the calls returned feedback; otherwise the first entry of the latest
        /// reply that had one.
        /// </summary>
        public ServerFeedBack GetResults()
        {
            return error;
        }
    }
}
