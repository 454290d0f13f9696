/*
 * Saves a given VC6000 rack setup for a node key through the local setup service URL. Callers
 * either pass a header or have one built from the node key. DoRequest keeps the first feedback
 * entry for GetResults.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass;
namespace NorsaVex.Compass.Setup.DataModel
{
    public class SaveRackSetup : Request
    {
        private string key;
        private VC6000SetupEx rack;
        private ServerFeedBack error;
        private ServerHeader header;
        private SetupServer request;

        /// <summary>
        /// Builds its header from the node key; the overload below uses the caller's header
        /// instead.
        /// </summary>
        public SaveRackSetup(string server, string nodeKey, VC6000SetupEx Rack)
            : base(server)
        {

            key = nodeKey;
            header = new WServerHeader(nodeKey).W;
            rack = Rack;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            // Both constructors always use the local settings URL; neither switches to the server
            // URL.
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        public SaveRackSetup(string server, ServerHeader header, string nodeKey, VC6000SetupEx Rack)
            : base(server)
        {

            this.header = header;
            key = nodeKey;
            rack = Rack;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.SaveRackInfo(header, key, rack);
            if (res != null && res.Length > 0)
                error = res[0];
        }

        /// <summary>
        /// Null until DoRequest has run, or when the save returned no feedback.
        /// </summary>
        public ServerFeedBack GetResults()
        {
            return error;
        }
    }
}
