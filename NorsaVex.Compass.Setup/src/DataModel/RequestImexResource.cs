/*
 * Loads one IMEX resource and its generic parameters from the setup service for a node key, using
 * either the server URL or the local URL. DoRequest makes both load calls and keeps the first
 * feedback entry of each. GetResults then joins the parameters onto the resource it returns.
 */
using System.Collections.Generic;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class RequestImexResource : Request
    {
        private string key;
        private ImexResource result;
        private GenParameter[] gResult;
        private ServerFeedBack error;
        private ServerFeedBack gError;
        private ServerHeader header;
        private SetupServer request;
        private ImexResourceProvider parentProvider;

        public RequestImexResource(string server, string nodeKey, bool fromserver)
            : base(server)
        {

            key = nodeKey;
            parentProvider = new ImexResourceProvider(new NodeKey(key));
            // The header is built from the node key, not passed in by the caller.
            header = new WServerHeader(nodeKey).W;
            request = new SetupServer();
            request.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            if (fromserver)
                request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
            else
                request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
        }

        protected override void DoRequest()
        {
            ServerFeedBack[] res = request.LoadImexInfo(header, key, out result);
            if (res != null && res.Length > 0)
                error = res[0];
            ServerFeedBack[] genericFeedback = request.LoadGenericParameters(header, key, out gResult);
            if (genericFeedback != null && genericFeedback.Length > 0)
                gError = genericFeedback[0];
        }

        /// <summary>
        /// The returned feedback comes only from the IMEX load. The data gets an empty parameter
        /// array when no parameters were loaded, and stays null if no resource came back.
        /// </summary>
        public ServerFeedBack GetResults(out ImexResource data)
        {
            data = result;
            if (data != null)
                data.GenericParameters = (gResult == null ? new List<GenParameter>() : new List<GenParameter>(gResult)).ToArray();
            return error;
        }

        /// <summary>
        /// Shows which URL the constructor chose.
        /// </summary>
        public string ActualUrl
        {
            get { return request.Url; }
        }

    }
}
