/*
 * Sends note changes for one or more databases to the LogViewServer service in one call and keeps
 * the integer it returns. GetResults gives 0 until DoRequest has run.
 */
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Summary description for ChangeNotes.
	/// </summary>
	public class ChangeNotes : NorsaVex.Compass.ServerCommunication.Request
	{
		private readonly ChangeNotesOneDB[] notesToChange;

		public ChangeNotes(string server, ChangeNotesOneDB[] notes)
            : base(server)
		{
			notesToChange = notes;

			request = new LogViewServer();
			// The connector plugin derives the service address from the proxy's default Url and
			// the server.
			request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

        protected override void DoRequest()
		{
			retVal = request.ChangeNotes(notesToChange);
		}
		// Handles the result messages
		public int GetResults()
		{
			return retVal;
		}
		#region Private Attributes
		private int retVal;
		private LogViewServer request;
		#endregion	
	}
}
