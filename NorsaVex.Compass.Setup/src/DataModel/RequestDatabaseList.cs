/*
 * Fetches the list of databases as setup nodes. The constructor uses the local setup service when
 * the connection is to a safety system and the server's service otherwise. DoRequest, run through
 * the Request base, calls GetDatabaseListFromServer, and GetResults then hands back the nodes
 * together with the whole feedback array.
 */
using System.Web.Services.Protocols;

using NorsaVex.Compass.ServerCommunication;

using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Summary description for RequestDatabaseList.
	/// </summary>
	public class RequestDatabaseList : Request
	{
        string nodeKey;
        ServerHeader header;
        ServerSetupNode[] retVal;

        ServerFeedBack[] error;

        CompassSimulator.SetupServer request;

        /// <summary>
        /// request the database list
        /// </summary>
        /// <param name="server">the server name</param>
        /// <param name="nodeKey">the key of the requested node</param>
		public RequestDatabaseList(string server, string nodeKey) : base(server)
		{
            this.nodeKey = nodeKey;
            // The node key is only used to build this header.
            header = (new WServerHeader(nodeKey)).W;
            request = new SetupServer();
            request.SoapVersion = SoapProtocolVersion.Soap12;

            if (SetupModel.Instance.ConnectionService.IsSafetySystem)
            {
                request.Url = LocalSettings.GetSetupServiceUrl(request.Url);
            }
            else
            {
                request.Url = GlobalSettings.GetSetupServiceUrl(server, request.Url);
            }
		}

		protected override void DoRequest()
		{
            // The full feedback array is kept, not only its first entry.
            error = request.GetDatabaseListFromServer(out retVal);
		}

        /// <summary>
        /// Both outputs are null until DoRequest has run.
        /// </summary>
        public ServerFeedBack[] GetResults( out ServerSetupNode[] data)
		{
            data = retVal;
            return error;
		}
	}
}
