using NorsaVex.Compass.ServerCommunication;
using System.Web.Services.Protocols;
using NorsaVex.Compass.Setup.CompassSimulator;


namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Summary description for RequestPlantList.
    /// </summary>
    public class RequestPlantList : Request
    {
        string nodeKey;
        ServerHeader header;
        ServerSetupNode[] retVal;

        ServerFeedBack[] error;

        CompassSimulator.SetupServer request;

        /// <summary>
        /// request the node list for plant structure
        /// </summary>
        /// <param name="server">the server name</param>
        /// <param name="nodeKey">the key of the requested node</param>
        /// <param name="fromserver">true to use the server's setup service, false for the local one</param>
		public RequestPlantList(string server, string nodeKey, bool fromserver) : base(server)
        {
            // Node key is both the header source and the root of the tree requested.
            this.nodeKey = nodeKey;
            header = new WServerHeader(this.nodeKey).W;
            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;

            // fromserver picks the server's setup service, otherwise the local one.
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
            // Whole feedback array is kept; data stays null if the call throws.
            error = request.LoadPlantTree(header, nodeKey, out retVal);
        }

        /// <summary>
        /// Data and feedback are null until DoRequest has run.
        /// </summary>
        public ServerFeedBack[] GetResults(out ServerSetupNode[] data)
        {
            data = retVal;
            return error;
        }


        /// <summary>
        /// Setup service URL chosen in the constructor.
        /// </summary>
        public string ActualUrl
        {
            get
            {
                return request.Url;
            }
        }
    }
}
