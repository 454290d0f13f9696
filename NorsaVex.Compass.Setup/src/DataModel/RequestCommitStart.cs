/*
 * Starts a save on the setup service: DoRequest calls StartSave with a header for the node key. It
 * stores the StartSaveFeedback output and the first feedback entry, and GetResults reads both
 * back. The URL comes from GlobalSettings for the named server.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class RequestCommitStart : Request
    {
        private string key;
        private ServerHeader dummy;
        private StartSaveFeedback result;
        private ServerFeedBack error;
        private SetupServer request;

        public RequestCommitStart(string server, string nodeKey) : base(server)
        { 
            key = nodeKey;
            dummy = new WServerHeader(nodeKey).W;
            request = new SetupServer() { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        protected override void DoRequest()
        {
            var errorCodes = request.StartSave(dummy, out result);
            if (errorCodes != null && errorCodes.Length != 0)
                error = errorCodes[0];
        }

        /// <summary>
        /// Both values stay null until DoRequest has run.
        /// </summary>
        public ServerFeedBack GetResults(out StartSaveFeedback data)
        {
            data = result;
            return error;
        }
    }
}
