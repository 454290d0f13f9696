/*
 * Ends a save on the setup service: DoRequest sends EndSave with a header for the node key and
 * keeps the first returned feedback entry as the error read by GetResults. The URL always comes
 * from GlobalSettings for the named server.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class RequestCommitEnd : Request
    {
        private string key;
        private ServerHeader dummy;
        private ServerHeader result;
        private ServerFeedBack error;
        private SetupServer request;

        public RequestCommitEnd(string server, string nodeKey)
            : base(server)
        {
            key = nodeKey;
            dummy = new WServerHeader(nodeKey).W;
            request = new SetupServer() { SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12 };
            request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }

        protected override void DoRequest()
        {
            var errorCodes = request.EndSave(dummy);
            if (errorCodes != null && errorCodes.Length != 0)
                error = errorCodes[0];
        }

        public ServerFeedBack GetResults()
        {
            return error;
        }

        /// <summary>
        /// Lets a caller replace the header before DoRequest runs; EndSave sends whatever header is
        /// set here at that time.
        /// </summary>
        public ServerHeader Header
        {
            get { return dummy; }
            set { dummy = value; }
        }
    }
}
