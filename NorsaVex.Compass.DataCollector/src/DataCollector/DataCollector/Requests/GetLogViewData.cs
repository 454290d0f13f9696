using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.Requests
{
	/// <summary>
	/// Get Logs, Setups and Notes
	/// </summary>
	public class GetLogViewData : NorsaVex.Compass.ServerCommunication.Request
	{
		/// <summary>
		/// Initializaltion
		/// </summary>
		/// <param name="oldHandle">Handle if having requested before</param>
		/// <param name="getAlarms">request alarm history</param>
		/// <param name="getSetupLogs">request configuration logs</param>
		/// <param name="getNotes">request notes</param>
		/// <param name="filters">filter for the log views</param>
		/// <param name="server">monitoring server</param>
        public GetLogViewData(string oldHandle, bool getAlarms, bool getSetupLogs, bool getNotes, NorsaVex.Compass.WebServiceDef.LogViewService.Filters filters, string server) : base(server)
		{
			// Handle of an earlier request, sent back unchanged with each call.
			this.oldHandle = oldHandle;
            this.getAlarms = getAlarms;
            this.getSetupLogs = getSetupLogs;
            this.getNotes = getNotes;
			this.filters = filters;

			request = new LogViewServer();
            request.Url = ConnectorPlugin.Instance.GetServiceURL(request.Url, server);
		}

		/// <summary>
		/// Request the Status.
		/// </summary>
        protected override void DoRequest()
		{
			// One call fills the time of answer, all three item arrays and their totals. The
			// totals come from the server and are not computed here from the array lengths.
			retVal = request.GetLogViewData(oldHandle, getAlarms, getSetupLogs, getNotes, filters,out timeOfAnswer, out alarmItems, out totalNoOfAlarms, out setupLogItems, out totalNoOfSetupLogs, out noteItems, out totalNoOfNotes);
		}
		/// <summary>
		/// Handles the results 
		/// </summary>
		public bool GetResults(out double timeOfAnswer, out AlarmItem[] alarmItems,
			out int totalNoOfAlarms, out SetupLogItem[] setupLogItems, out int totalNoOfSetupLogs,
			out NoteItem[] noteItems, out int totalNoOfNotes)
		{
			// Before DoRequest has run, the arrays are null, the counts and time are 0, and the
			// return value is false.
			timeOfAnswer = this.timeOfAnswer;
			alarmItems = this.alarmItems; 
			totalNoOfAlarms = this.totalNoOfAlarms;
			setupLogItems = this.setupLogItems;
			totalNoOfSetupLogs = this.totalNoOfSetupLogs;
			noteItems = this.noteItems;
			totalNoOfNotes = this.totalNoOfNotes;

			return retVal;
		}
		#region Private Attributes
		private string oldHandle;
		private bool getAlarms, getSetupLogs, getNotes;
		private Filters filters;
		private double timeOfAnswer; 
		private AlarmItem[] alarmItems;
		private int totalNoOfAlarms; 
		private SetupLogItem[] setupLogItems;
		private int totalNoOfSetupLogs;
		private NoteItem[] noteItems;
		private int totalNoOfNotes;
		private bool retVal; 
		private LogViewServer request;
		#endregion 

	}
}
