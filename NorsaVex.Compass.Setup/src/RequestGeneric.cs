/*
 * Loads the generic parameters stored under one node key from the setup service, at the URL
 * GlobalSettings gives for the server. The constructor builds the header and proxy, DoRequest
 * makes the call and keeps the first feedback entry, and GetResults hands back the loaded array,
 * which may be null, together with that entry.
 */
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    public class RequestGeneric : Request
    {
        private SetupServer request;

        private string key;
        private CompassSimulator.ServerHeader header;
        private GenParameter[] genResult;
        private ServerFeedBack error;

        public RequestGeneric(string server, NodeKey nodekey, bool fromserver)
            : base(server)
        {
            this.key = nodekey.ToString();
            header = new WServerHeader(this.key).W;
            request = new CompassSimulator.SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
        }


        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.LoadGenericParameters(header, key, out genResult);
            if (res != null && res.Length != 0)
                error = res[0];
        }

        public ServerFeedBack GetResults(out GenParameter[] data)
        {
            data = genResult;
            return error;
        }

    }

}
