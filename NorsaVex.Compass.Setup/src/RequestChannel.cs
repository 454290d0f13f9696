/*
 * Fetches a channel setup and its generic parameters from a SOAP setup service, then merges the
 * two. The constructor picks the service address. DoRequest fills the result fields, so GetResults
 * must run after it.
 */
using System.Collections;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// Loads a channel setup and its generic parameters in two calls, from the given server or from
    /// the local service.
    /// </summary>
    public class RequestChannel : Request
    {
        private string key;
        private ChannelSetupDataEx result;
        private GenParameter[] gResult;
        private ServerFeedBack error;
        private ServerHeader header;
        private SetupServer request;

        public RequestChannel(string server, string nodeKey, bool fromserver)
            : base(server)
        {
            key = nodeKey;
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
            ServerFeedBack[] res = request.LoadChannel(header, key, out result);
            // Only the first feedback entry is kept; any later ones are dropped.
            if (res != null && res.Length > 0)
                error = res[0];
            // Parameters are loaded even when the channel load returned feedback.
            request.LoadGenericParameters(header, key, out gResult);
        }

        /// <summary>
        /// The generic parameters loaded beside the channel are added to its AllGeneric, each once.
        /// </summary>
        public ServerFeedBack GetResults(out ChannelSetupDataEx data)
        {
            data = result;
            // If either load returned null, the channel data is passed back unchanged.
            if (data != null && gResult != null)
            {
                ArrayList missing = new ArrayList();
                foreach (GenParameter p in gResult)
                    if (data.AllGeneric == null || System.Array.IndexOf(data.AllGeneric, p) < 0)
                        missing.Add(p);
                if (missing.Count > 0)
                    data.AddToAllGenericParameters(missing);
            }
            // When no feedback arrived, a new ServerFeedBack is returned, so callers never receive
            // null.
            return error ?? new ServerFeedBack();
        }
    }
}
