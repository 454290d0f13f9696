using System.Web.Services.Protocols;

using NorsaVex.Compass.ServerCommunication;

using NorsaVex.Compass.Setup.CompassSimulator;
using System.Collections.Generic;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for RequestCMMSetup.
	/// </summary>
	public class RequestCMMSetup : Request
	{

        /// <summary>
        /// Node key sent with both load calls and used to build the SOAP header.
        /// </summary>
        string key;
        ServerHeader header;

        CMMSetup result;
        GenParameter[] gResult;

        ServerFeedBack error;
        ServerFeedBack gError;


        CompassSimulator.SetupServer request;

        /// <summary>
        /// Creates request data
        /// </summary>
        /// <param name="server">the server name</param>
        /// <param name="nodeKey">the key of the requested node</param>
        /// <param name="fromserver">true to use the server's setup service, false for the local one</param>
		public RequestCMMSetup(string server, string nodeKey, bool fromserver ) : base(server) 
		{
            key = nodeKey;
            // Header is built from the node key, so it always matches the node being loaded.
            header = (new WServerHeader(nodeKey)).W;
            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;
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
            // Only the first feedback entry is kept; an empty or null array leaves error null.
            ServerFeedBack[] retVal = request.LoadCMMInfo(header, key, out result);
            if(retVal != null && retVal.Length !=0) error = retVal[0];

            // Generic parameters are loaded even when the CMM load reported an error; their
            // feedback goes to gError, which GetResults does not return.
            retVal = request.LoadGenericParameters(header, key, out gResult);
            if(retVal != null && retVal.Length !=0) gError = retVal[0];
        }

        public ServerFeedBack GetResults( out CMMSetup data)
        {
            data = result;
            // Always gives the CMM a non-null array, empty when the service returned none. When no
            // CMM was returned, data stays null and only the feedback is passed on.
            if (data != null)
                data.GenericParameters = (gResult != null ? new List<GenParameter>(gResult).ToArray() : new List<GenParameter>().ToArray() );
            return error;
        }


        /// <summary>
        /// Setup service URL chosen in the constructor, local or server-side.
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
