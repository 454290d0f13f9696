/*
 * Keeps the log view's alarm and notebook data for each server, together with the filters that
 * shape the requests sent to those servers. Refresh and RefreshNotebook build a SOAP filter for
 * each server in the filter's server list and send a GetAlarms or GetNotes command to each
 * connected server. The answers come back through UpdateAlarmCollection and UpdateNoteCollection,
 * which store them under the server name and raise the matching changed event. ConnectToEvents
 * must run before a lost server's alarms are dropped, since it subscribes to connection list
 * changes. It also hooks up both filters, and ConnectToPreferenceHandler wires the filters to
 * preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;


namespace NorsaVex.Compass.DataModel
{
	public class LogView
	{

        public event EventHandler AlarmCollectionChanged;		
		/// <summary>
		/// Keyed by server name and locked on itself, because answers for several servers can
		/// arrive on different threads.
		/// </summary>
		public Dictionary<string, AlarmCollection> AllCollection = new Dictionary<string, AlarmCollection>();
		public event EventHandler NoteCollectionChanged;
		public Dictionary<string, NoteCollection> AllNotes = new Dictionary<string, NoteCollection>();

        public event EventHandler RefreshRequested;
        bool logViewRequestInProgress = false;
        bool notebookRequestInProgress = false;
        
        /// <summary>
        /// The collection stored last, which backs Alarms; clearAlarms empties it in place.
        /// </summary>
        private AlarmCollection alarms = new AlarmCollection();
        private NoteCollection notes = new NoteCollection();

		private LogViewFilterSetting logViewFilter = new LogViewFilterSetting();
        public LogViewFilterSetting LogViewFilter
        {
            get { return logViewFilter; }
            set { logViewFilter = value; }
        }

		private NotebookFilterSetting notebookFilter = new NotebookFilterSetting();
        public NotebookFilterSetting NotebookFilter
        {
            get { return notebookFilter; }
            set { notebookFilter = value; }
        }

		
		//the log view won't have the update mechanism
        internal LogView()
        {
        }

        internal void ConnectToEvents()
		{		
			// The filters are connected after this subscription, in the same call.
			DataModelSubsystem.ConnectionService.ConnectionListChanged += new EventHandler<NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionListChangedArgs>(OnServerConnectionListChanged);
            logViewFilter.ConnectToEvents();
            notebookFilter.ConnectToEvents();
        }

		internal void ConnectToPreferenceHandler()
		{
			logViewFilter.ConnectToPreferenceHandler();
			notebookFilter.ConnectToPreferenceHandler();
		}

        void OnServerConnectionListChanged(object sender, NorsaVex.CompassCore.DataCollectorFacade.DataModel.ConnectionListChangedArgs e)
		{
            // Only removals are handled; a newly added server gets an entry on its first
            // UpdateAlarmCollection.
            if (!e.Added)
            {
                // The event is raised outside the lock, so handlers do not run while the
                // dictionary is held.
                lock (AllCollection) AllCollection.Remove(e.Connection.Server);
                OnAlarmConnectionChanged();
            }
		}

        private void OnRefreshRequested()
		{
			if (RefreshRequested != null)
				RefreshRequested(this, EventArgs.Empty);
		}

        private void OnAlarmConnectionChanged()
		{
            if (AlarmCollectionChanged != null)
                AlarmCollectionChanged(this, EventArgs.Empty);
		}


		
       
        public void UpdateAlarmCollection(string server, AlarmCollection alarmCollection)
		{
            try
            {
                // Remove runs first so that Add never meets a duplicate key. Remove on a missing
                // key just returns false. A null server throws ArgumentNullException, which is not
                // caught. The answers of several requests come at once on their own threads, so
                // the dictionary is changed under its lock.
                lock (AllCollection)
                {
                    AllCollection.Remove(server);
                    AllCollection.Add(server, alarmCollection);
                }
                // Alarms shows the collection of the server updated last, as Notes does.
                alarms = alarmCollection;
                OnAlarmConnectionChanged();
            }
            catch (ObjectDisposedException)
            {
            }
		}
        /// <summary>
        /// Only the dictionary entry goes away; Alarms keeps returning the last collection stored,
        /// even if it came from this server. An ObjectDisposedException raised here or in a handler
        /// is swallowed.
        /// </summary>
        public void ClearAlarmCollection(string server)
        {
            try
            {
                lock (AllCollection) AllCollection.Remove(server);
                OnAlarmConnectionChanged();
            }
            catch (ObjectDisposedException)
            {
            }
        }
        public void UpdateNoteCollection(string server, NoteCollection noteCollection)
        {
            try
            {
                // Same remove-then-add pattern as UpdateAlarmCollection, so a repeated server name
                // just replaces its entry.
                lock (AllNotes) { AllNotes.Remove(server); AllNotes.Add(server, noteCollection); }
                // Notes is set to the collection just stored for this server before listeners are
                // told.
                notes = AllNotes[server]; if (NoteCollectionChanged != null) NoteCollectionChanged(this, EventArgs.Empty);
            }
            catch (ObjectDisposedException)
            {
            }
        }
		public void ClearNoteCollection(string server)
		{
            try
            {
                // As with alarms, Notes still points at the last stored collection after this
                // removal.
                lock (AllNotes) AllNotes.Remove(server);
                if (NoteCollectionChanged != null) NoteCollectionChanged(this, EventArgs.Empty);

            }
            catch (ObjectDisposedException)
            {
            }
        }


		/// <summary>
		/// The alarms of the server updated last (UpdateAlarmCollection).
		/// </summary>
		public AlarmCollection Alarms
		{
			get { return alarms; }
		}

		public NoteCollection Notes
		{
		  get { return notes; }
		}

        public void Refresh()
        {
            // Loops over the servers listed in the log view filter, not over the keys of
            // AllCollection.
            foreach (var item in logViewFilter.ServerDatabaseList.Servers)
            {
                Compass.LogView.FilterSpec logViewFilterSpec = LogViewFilter.MultiFilterSpec.GetFilterSpec(item.Name);

                // The filter's time settings are copied into the SOAP filter as unix time specs
                // just before each request, so later filter edits only take effect on the next
                // Refresh.
                logViewFilterSpec.SoapFilterSpec.timeSpec.backInTime = logViewFilterSpec.BackInTime.unixTimeSpec;
                logViewFilterSpec.SoapFilterSpec.timeSpec.upperSearchTime = logViewFilterSpec.UpperSearchTime.unixTimeSpec;
                logViewFilterSpec.SoapFilterSpec.timeSpec.lowerSearchTime = logViewFilterSpec.LowerSearchTime.unixTimeSpec;

                // Only selected databases are sent; with none selected the request carries an
                // empty name array.
                List<CommonDataModel.DbEntry> checkedlstDatabase2 =
                    item.DatabaseList.Where(database => database.Selected).ToList();
                logViewFilterSpec.SoapFilterSpec.databaseNames = checkedlstDatabase2.Select(dbentry => dbentry.Name).ToArray();

                CompassCore.DataCollectorFacade.Interfaces.IServerConnection conn = DataModelSubsystem.ConnectionService.GetConnection(item.Name);
                // Servers that are not connected are skipped without notice and get no request.
                if (conn.GetState() == CompassCore.DataCollectorFacade.DataModel.ConnectionState.Connected)
                {
                    CompassCore.DataCollectorFacade.Commands.ServerCommand command = new CompassCore.DataCollectorFacade.Commands.ServerCommand()
                    {
                        ArgList = new List<object>() { logViewFilterSpec.SoapFilterSpec, },
                        Request = CompassCore.DataCollectorFacade.DataModel.ConnectionRequestType.RequestAndUpdateNonContinuous,
                        Command = CompassCore.DataCollectorFacade.DataModel.ServerCommandType.GetAlarms
                    };
                    conn.Invoke(command);
                }
            }

            // Raised once after the loop, even when no server was connected and no request was
            // sent.
            OnRefreshRequested();
        }

        /// <summary>
        /// Mirrors Refresh for the notebook filter and sends continuous GetNotes requests. It
        /// raises no RefreshRequested event.
        /// </summary>
        public void RefreshNotebook()
        {
            foreach (var item in NotebookFilter.ServerDatabaseList.Servers)
            {
                NotebookFilterSpec notebookFilterSpec = NotebookFilter.MultiNoteFilterSpec.GetFilterSpec(item.Name);

                notebookFilterSpec.SoapFilterSpec.timeSpec.backInTime = notebookFilterSpec.BackInTime.unixTimeSpec;
                notebookFilterSpec.SoapFilterSpec.timeSpec.upperSearchTime = notebookFilterSpec.UpperSearchTime.unixTimeSpec;
                notebookFilterSpec.SoapFilterSpec.timeSpec.lowerSearchTime = notebookFilterSpec.LowerSearchTime.unixTimeSpec;

                List<CommonDataModel.DbEntry> checkedlstDatabase2 =
                    item.DatabaseList.Where(database => database.Selected).ToList();
                notebookFilterSpec.SoapFilterSpec.databaseNames = checkedlstDatabase2.Select(dbentry => dbentry.Name).ToArray();

                CompassCore.DataCollectorFacade.Interfaces.IServerConnection conn = DataModelSubsystem.ConnectionService.GetConnection(item.Name);
                if (conn.GetState() == CompassCore.DataCollectorFacade.DataModel.ConnectionState.Connected)
                {
                    CompassCore.DataCollectorFacade.Commands.ServerCommand command = new CompassCore.DataCollectorFacade.Commands.ServerCommand()
                    {
                        ArgList = new List<object>() { notebookFilterSpec.SoapFilterSpec, },
                        Request = CompassCore.DataCollectorFacade.DataModel.ConnectionRequestType.RequestAndUpdateContinuous,
                        Command = CompassCore.DataCollectorFacade.DataModel.ServerCommandType.GetNotes
                    };
                    conn.Invoke(command);
                }

            }
        }

        /// <summary>
        /// Resets the current collection in place, so holders of the Alarms reference see a count
        /// of zero and an empty list. serverError is passed on to SetList.
        /// </summary>
        private void clearAlarms(bool serverError)
        {
            AlarmItem[] newalarms = new AlarmItem[0];
            alarms.SetTotalAlarmCount(0);
            alarms.SetList(newalarms, serverError);
        }

        private void clearNotes(bool serverError)
        {
            NoteItem[] newnotes = new NoteItem[0];
            notes.SetTotalNoteCount(0);
            notes.SetList(newnotes, serverError);
        }

        /// <summary>
        /// Backed by a static field, so the value is shared by every LogView instance.
        /// </summary>
        public bool AutoUpdateDisabled
        {
            get { return autoUpdateDisabled; }
            set { autoUpdateDisabled = value; }
        }
        static bool autoUpdateDisabled = false;

        /// <summary>
        /// Empties the current alarm and note collections without flagging a server error;
        /// AllCollection and AllNotes are left as they are.
        /// </summary>
        void UserManagerService_NewUserLoggedIn()
        {
            clearAlarms(false);
            clearNotes(false);
        }
       
	}
     
}
