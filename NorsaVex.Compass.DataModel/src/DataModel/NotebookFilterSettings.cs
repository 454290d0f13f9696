/*
 * Holds the notebook log view's filter state: one active NotebookFilterSpec plus a
 * MultiserverNoteFilter with per-server specs and a server and database selection list. It keeps
 * that list in step with the servers and databases selected in the data cache. After construction
 * the owner calls ConnectToEvents, which hooks cache updates and the preference restore begin and
 * end events. The owner also calls ConnectToPreferenceHandler, which registers a nested handler
 * that saves and restores the multi-server filter. Cache notifications are dropped while a restore
 * runs and replayed once it ends. NotebookFilterSpec carries the SOAP filter sent to the server
 * plus time settings, and it serializes only part of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorsaVex.Compass.WebServiceDef;
using System.Windows.Forms;
using System.Runtime.Serialization;
using NorsaVex.Compass.LogView;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.UserPreference;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    public class NotebookFilterSetting
    {
        #region PreferenceHandler
        /// <summary>
        /// Registers itself with the preference service on construction; if that service is null,
        /// nothing is attached and none of these members are called by it.
        /// </summary>
        private class PreferenceHandler : IGotPreferences
        {
            private NotebookFilterSetting myFather;

            // this is the name used by PreferenceService to store the filter in the settings file
            private const string c_NotebookFilterSettings = "_NotebookFilterSettings";

            internal PreferenceHandler(NotebookFilterSetting myFather)
            {
                this.myFather = myFather;
                attach(this);
            }

            #region IGotPreferences Members
            /// <summary>
            /// Global settings are never reported as changed, personal settings always are.
            /// </summary>
            public bool AnyChangesInMyGlobalSettings { get { return false; } } 
            public bool AnyChangesInMyPersonalSettings { get { return true; }}

            public bool AutoSaveMyPreferences 
            { 
                get 
                { 
                    return true;
                } 
            }

            /// <summary>
            /// The argument is ignored and the whole MultiNoteFilterSpec is saved under the
            /// personal key. With no preference service nothing is written, yet the result is still
            /// true and the filter is marked as preferred. Any exception gives false and leaves the
            /// flag unchanged.
            /// </summary>
            public bool SaveMyPreferences(GlobalEnum.PreferenceSettings what)
            {
                bool bSaved = true;
                try
                {
                    saveToPreference(myFather.MultiNoteFilterSpec);
                    myFather.ContainsPreferredFilter = true;
                }
                catch
                {
                    bSaved = false;
                }
                return bSaved;
            }

            /// <summary>
            /// Passes the current multi-server filter and a fresh default to the service, which may
            /// replace either reference. Any exception, including a failed cast of the loaded
            /// object, gives false.
            /// </summary>
            public bool RestoreMyPreferences()
            {
                object variable = myFather.MultiNoteFilterSpec;
                object defaultValue = new MultiserverNoteFilter();

                try
                {
                    getFromPreference(ref variable, ref defaultValue);
                    // With no preference service, the variable still holds the current filter, so
                    // this reassigns the same object.
                    myFather.MultiNoteFilterSpec = (MultiserverNoteFilter)variable;
                
                    // now backtrack and use this information to update the filter spec
                    if ((myFather.MultiNoteFilterSpec.NotebookFilterSpec != null) &&
                        (myFather.MultiNoteFilterSpec.NotebookFilterSpec.Count > 0))
                    {
                        // The first per-server spec becomes the active FilterSpec as a shared
                        // reference, so later edits through this class change that entry inside
                        // MultiNoteFilterSpec. A null or empty list leaves FilterSpec unchanged.
                        myFather.FilterSpec = myFather.MultiNoteFilterSpec.NotebookFilterSpec[0];
                    }
                    
                    myFather.ContainsPreferredFilter = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            public bool RestoreMyGlobalSettings()
            {
                return true;
            }

            #endregion IGotPreferences Members

            #region helper code

            private void attach(IGotPreferences subscriber)
            {
                if (DataModelSubsystem.UserPreferenceService != null)
                {
                    DataModelSubsystem.UserPreferenceService.Attach(subscriber);
                }
            }
            private void saveToPreference(object objectToSave)
            {
                if (DataModelSubsystem.UserPreferenceService != null)
                {
                    DataModelSubsystem.UserPreferenceService.SaveObjectToPreference(objectToSave, c_NotebookFilterSettings, NorsaVex.Compass.GlobalEnum.PreferenceSettings.V_personalSetting, string.Empty);
                }
            }

            /// <summary>
            /// Returns false without touching the references when the preference service is absent.
            /// </summary>
            private bool getFromPreference(ref object objectToLoad, ref object defaultObject)
            {
                bool couldLoad = false;

                if(DataModelSubsystem.UserPreferenceService != null)
                    couldLoad = DataModelSubsystem.UserPreferenceService.GetObjectFromPreference(ref objectToLoad, c_NotebookFilterSettings, ref defaultObject, NorsaVex.Compass.GlobalEnum.PreferenceSettings.V_personalSetting, string.Empty);

                return couldLoad;
            }
            #endregion
        }
        #endregion

        private NotebookFilterSetting.PreferenceHandler myPreferences;
        /// <summary>
        /// True between the restore begin and end events; both cache handlers return early while it
        /// is set.
        /// </summary>
        private bool isrestoringPreferences;

        private SelectedServerProvider servers = new SelectedServerProvider();


        /// <summary>
        /// Starts with empty objects so every getter is non-null before any preferences or cache
        /// data arrive.
        /// </summary>
        public NotebookFilterSetting()
        {
            filterSpec = new NotebookFilterSpec();
            MultiNoteFilterSpec = new MultiserverNoteFilter();
            SelectedServers = new List<ConnectionServer>();
        }

        // need this for proper initialization since it is subscribing to events that will be triggered by it's creator
        internal void ConnectToEvents()
        {
            // Subscriptions are made by type, so a change to any key of either type triggers the
            // handler. For databases, the key identifies the server.
            DataCollector.DataCollector.DataCache.Subscribe(typeof(ConnectionData), new DelegateForCacheKey(SelectedServersChanged));
            DataCollector.DataCollector.DataCache.Subscribe(typeof(SelectedDatabases), new DelegateForCacheKey(SelectedDatabasesChanged));

            // Unlike the helper methods above, this needs the preference service to be set, or it
            // throws NullReferenceException.
            DataModelSubsystem.UserPreferenceService.RestoreBeginEvent += UserPreferenceServiceRestoreBeginEvent;
            DataModelSubsystem.UserPreferenceService.RestoreEndEvent += UserPreferenceServiceRestoreEndEvent;
        }

        /// <summary>
        /// The flag is cleared first because both handlers return early while it is set. Servers
        /// are synced before databases, so the database pass covers the servers in the list after
        /// that sync.
        /// </summary>
        void UserPreferenceServiceRestoreEndEvent(object sender, EventArgs e)
        {
            isrestoringPreferences = false;

            SelectedServersChanged(null);
            foreach(var server in ServerDatabaseList.Servers)
            {
                SelectedDatabasesChanged(new CacheKey(typeof(SelectedDatabases),server.Name));
            }
        }

        void UserPreferenceServiceRestoreBeginEvent(object sender, EventArgs e)
        {
            isrestoringPreferences = true;
        }

        // need this for proper initialization since it is refering to code accessing other modules
        internal void ConnectToPreferenceHandler()
        {
            myPreferences = new PreferenceHandler(this);
        }

        /// <summary>
        /// The key is ignored, and the end-of-restore handler passes null. If the provider is not
        /// loaded, the previous SelectedServers list is reused. Example: list {A, B} and selection
        /// {B, C} with C of type CVM: A and its per-server spec are removed, C is added as selected
        /// with a blank spec, and B keeps its databases.
        /// </summary>
        private void SelectedServersChanged(CacheKey key)
        {
            if (isrestoringPreferences)
                return;

            // Lets keep the selected state of all servers and databases.
            SelectedServerProvider serverProvider = new SelectedServerProvider();
            if(serverProvider.IsLoaded)
                SelectedServers = serverProvider.Cached.ConnectionList;

            // Remove any servers that aren't being monitored.
            foreach (var cvm in ServerDatabaseList.Servers.Where((cvm) => (SelectedServers.Find((x) => x.Name == cvm.Name)) == null).ToList())
            {
                ServerDatabaseList.Servers.Remove(cvm);
                if (MultiNoteFilterSpec.GetFilterSpec(cvm.Name) != null)
                {
                    MultiNoteFilterSpec.NotebookFilterSpec.Remove(MultiNoteFilterSpec.GetFilterSpec(cvm.Name));
                }
            }

            // Add any servers that added.
            foreach (var selectedServer in SelectedServers)
            {
                // Only CVM servers are added, but a selected non-CVM server already in the list is
                // not removed either.
                if (selectedServer.Type == ConnectorType.CVM)
                {
                    if ((ServerDatabaseList.Servers.Find((x) => x.Name == selectedServer.Name)) == null)
                    {
                        CvmServerSelect item = new CvmServerSelect()
                            {
                                DatabaseList = new List<DbEntry>(),
                                Name = selectedServer.Name,
                                Selected = true,
                            };

                        // Add the new filter to the notebook log view filter spec.
                        MultiNoteFilterSpec.NotebookFilterSpec.Add(new NotebookFilterSpec() { Server = selectedServer.Name });
                        ServerDatabaseList.Servers.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs the database list of the one server named by the provider's data; if that server
        /// is not in the list, nothing changes.
        /// </summary>
        private void SelectedDatabasesChanged(CacheKey key)
        {
            if (isrestoringPreferences)
                return;

            SelectedDatabaseProvider dbProvider = new SelectedDatabaseProvider(key);
            if (dbProvider.IsLoaded)
            {
                // Example: stored {X, Y} and provider {Y, Z}: X is removed, Y keeps its Selected
                // state and Z is added as selected. The removal loop snapshots with ToList for the
                // same reason as in the server sync.
                CvmServerSelect server = ServerDatabaseList.Servers.Find((x) => x.Name == dbProvider.List.Server);
                if (server != null)
                {
                    // Remove any databases that aren't being named anymore.
                    foreach (var dbEntry in server.DatabaseList.Where((dbEntry) => (dbProvider.List.Databases.Find((x) => x == dbEntry.Name)) == null).ToList())
                    {
                        server.DatabaseList.Remove(dbEntry);
                    }

                    // Add any databases that were added.
                    foreach (var database in dbProvider.List.Databases)
                    {
                        if ((server.DatabaseList.Find((x) => x.Name == database)) == null)
                        {
                            DbEntry newbie = new DbEntry()
                                {
                                    Name = database,
                                    Selected = true
                                };

                            server.DatabaseList.Add(newbie);
                        }
                    }
                }
            }
        }


        // this model is no singleton concerning the instances
        // it would be okay anyway, because we have only one filter model,
        // which is bound to the only filter UI.
        // Since this is not so guaranteed and the variables we hold are 
        // a local thing, not needed elsewhere, we can do it this way.

        // this variable if set to true to indicate that the other code (the UI)
        // is currently changing the UI and the model. This means that just changed properties of the filter
        // are updated from the UI and that the model shouldn't complain about that.
        private bool _bUiUpdatingFilter = false;

        public event EventHandler NotebookFilterSettingLoaded;
        private void raiseNotebookFilterSettingLoaded()
        {
            if (NotebookFilterSettingLoaded != null)
                NotebookFilterSettingLoaded(this, null);
        }

        /// <summary>
        /// The setter stores the reference as given, without copying, so the caller and this model
        /// share one spec object.
        /// </summary>
        public NotebookFilterSpec FilterSpec
        {
            get
            {
                return filterSpec;
            }
            set
            {
                filterSpec = value;
            }
        }

        public MultiserverNoteFilter MultiNoteFilterSpec { get; set; }
        public List<ConnectionServer> SelectedServers { get; private set; }

        /// <summary>
        /// Both get and set go through MultiNoteFilterSpec; setting the list also marks the filter
        /// as no longer matching the saved preference.
        /// </summary>
        public SelectionList ServerDatabaseList
        {
            get { return MultiNoteFilterSpec.ServerDatabaseList; }
            set
            {
                // uncheck the value during different state e.g Preferences file is deleted 
                ContainsPreferredFilter = false;
                MultiNoteFilterSpec.ServerDatabaseList = value;
            }
        }

        /// <summary>
        /// Writes only when the value differs. Unlike User and Note, a change here leaves
        /// ContainsPreferredFilter as it is.
        /// </summary>
        public string NodeName
        {
            get { return filterSpec.SoapFilterSpec.nodeName.unichar; }
            set
            {
                if (filterSpec.SoapFilterSpec.nodeName.unichar != value)
                {
                    filterSpec.SoapFilterSpec.nodeName.unichar = value;
                }
            }
        }

        public string User
        {
            get { return filterSpec.SoapFilterSpec.user.unichar; }
            set
            {
                if (filterSpec.SoapFilterSpec.user.unichar != value)
                {
                    filterSpec.SoapFilterSpec.user.unichar = value;
                    // uncheck the value, because we're just have modified it"
                    ContainsPreferredFilter = false;
                }
            }
        }
        public string Note
        {
            get { return filterSpec.SoapFilterSpec.note.unichar; }
            set
            {
                if (filterSpec.SoapFilterSpec.note.unichar != value)
                {
                    filterSpec.SoapFilterSpec.note.unichar = value;
                    // uncheck the value, because we're just have modified it"
                    ContainsPreferredFilter = false;
                }
            }
        }

        /// <summary>
        /// The value is always stored, but the preferred flag is cleared only when Time differs. A
        /// null value throws at the comparison, and a type other than FilterTime fails the cast.
        /// </summary>
        public IFilterTime LowerSearchTime
        {
            get { return filterSpec.LowerSearchTime; }
            set
            {
                if (filterSpec.LowerSearchTime.Time != value.Time)
                {
                    // set the variable to unchecked
                    ContainsPreferredFilter = false;
                }
                filterSpec.LowerSearchTime = (FilterTime)value;
            }
        }
        public IFilterTime UpperSearchTime
        {
            get { return filterSpec.UpperSearchTime; }
            set
            {
                if (filterSpec.UpperSearchTime.Time != value.Time)
                {
                    // set the variable to unchecked
                    ContainsPreferredFilter = false;
                }
                filterSpec.UpperSearchTime = (FilterTime)value;
            }
        }
        /// <summary>
        /// Same pattern as the search times, compared on TimeSpan and cast to FilterBackTime.
        /// </summary>
        public IFilterBackTime BackInTime
        {
            get { return filterSpec.BackInTime; }
            set
            {
                if (filterSpec.BackInTime.TimeSpan != value.TimeSpan)
                {
                    // set the variable to unchecked
                    ContainsPreferredFilter = false;
                }
                filterSpec.BackInTime = (FilterBackTime)value;
            }
        }

        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        public bool UIUpdatingFilter
        {
            get
            {
                return _bUiUpdatingFilter;
            }
            set
            {
                _bUiUpdatingFilter = value;
            }
        }


        /// <summary>
        /// Copies the current Unix time values of the three time settings into the SOAP time spec
        /// on every read. It returns the spec's own Filters object, not a copy, so a caller's
        /// changes show up in the model.
        /// </summary>
        internal Filters ServerFilter
        {
            get
            {
                filterSpec.SoapFilterSpec.timeSpec.backInTime = filterSpec.BackInTime.unixTimeSpec;
                filterSpec.SoapFilterSpec.timeSpec.upperSearchTime = filterSpec.UpperSearchTime.unixTimeSpec;
                filterSpec.SoapFilterSpec.timeSpec.lowerSearchTime = filterSpec.LowerSearchTime.unixTimeSpec;
                return filterSpec.SoapFilterSpec;
            }
        }

        // field to hold the local status is the filter is in preference or not
        private bool _bContainsPreferredFilter;
        /// <summary>
        /// Set true by a successful preference save or restore, and cleared by the setters above
        /// when a value really changes.
        /// </summary>
        public bool ContainsPreferredFilter
        {
            get
            {
                return _bContainsPreferredFilter;
            }
            set
            {
                
                _bContainsPreferredFilter = value;
            }
        }

        // the real filter spec.
        private NotebookFilterSpec filterSpec;
    }


    /// <summary>
    /// Custom serialization writes only node name, user, the three times, the selection list and
    /// the server name. Everything else comes from initialize when an instance is read back.
    /// </summary>
    [Serializable]
    public class NotebookFilterSpec : ISerializable
    {
        public NotebookFilterSpec()
        {
            initialize();
        }

        /// <summary>
        /// Fills in defaults: empty name, user, note, database, state and measurement filters,
        /// every flag false except unackOrActive, every alarm enum set to all, and new time
        /// objects.
        /// </summary>
        private void initialize()
        {
            SoapFilterSpec = new NorsaVex.Compass.WebServiceDef.LogViewService.Filters();
            SoapFilterSpec.nodeName = new unidbchar();
            SoapFilterSpec.user = new unidbchar();
            SoapFilterSpec.note = new unidbchar();

            ServerDatabaseList = new SelectionList();

            NorsaVex.Compass.WebServiceDef.LogViewService.MachineState[] theCurrentMachineState = new NorsaVex.Compass.WebServiceDef.LogViewService.MachineState[0];
            MeasName[] theCurrentMeasurementName = new MeasName[0];


            SoapFilterSpec.databaseNames = new string[0] { };
            SoapFilterSpec.nodeName.unichar = "";
            SoapFilterSpec.relayExtra = false;
            SoapFilterSpec.machineStates = theCurrentMachineState;
            SoapFilterSpec.onlineContinuous = false;
            SoapFilterSpec.onlineIntermittent = false;
            SoapFilterSpec.offline = false;
            SoapFilterSpec.computed = false;
            SoapFilterSpec.simsPrim = false;
            SoapFilterSpec.cmm = false;
            SoapFilterSpec.measNames = (theCurrentMeasurementName);
            SoapFilterSpec.unackOrActive = true;
            SoapFilterSpec.alarmKind = AlarmKind.all;
            SoapFilterSpec.alarmCode = AlarmCode.all;
            SoapFilterSpec.activeAlarm = ActiveAlarm.all;
            SoapFilterSpec.acknowledge = Acknowledge.all;

            SoapFilterSpec.user.unichar = "";
            SoapFilterSpec.timeSpec = new TimeSpec();
            SoapFilterSpec.timeSpec.lowerSearchTime = -1;
            SoapFilterSpec.timeSpec.upperSearchTime = -1;
            SoapFilterSpec.timeSpec.backInTime = -1;

            LowerSearchTime = new FilterTime();
            UpperSearchTime = new FilterTime();
            BackInTime = new FilterBackTime();

            // serialized this variable
            Server = string.Empty;
        }

        public SelectionList ServerDatabaseList { get; set; }

        /// <summary>
        /// Used the the LogViewSettings.
        /// </summary>
        public string Server { get; set; }

        public NorsaVex.Compass.WebServiceDef.LogViewService.Filters SoapFilterSpec { get; set; }
        public FilterTime LowerSearchTime { get; set; }
        public FilterTime UpperSearchTime { get; set; }
        public FilterBackTime BackInTime { get; set; }

        #region Serialisation

        /// <summary>
        /// initialize runs first so fields missing from the stream, such as note text and alarm
        /// settings, get defaults. The stored preferenceVersion is not read back.
        /// </summary>
        protected NotebookFilterSpec(SerializationInfo info, StreamingContext context)
        {
            initialize();

	        this.SoapFilterSpec.nodeName.unichar = info.GetString("nodeName");
	        this.SoapFilterSpec.user.unichar = info.GetString("user");
	        this.ServerDatabaseList = (SelectionList)info.GetValue("ServerDatabaseList", typeof(SelectionList));
	        this.LowerSearchTime = (FilterTime)info.GetValue("lowerSearchTime", typeof(FilterTime));
	        this.UpperSearchTime = (FilterTime)info.GetValue("upperSearchTime", typeof(FilterTime));
	        this.BackInTime = (FilterBackTime)info.GetValue("backInTime", typeof(FilterBackTime));
	        this.Server = info.GetString("Server");
        }

        /// <summary>
        /// The key strings must match those read in the deserialization constructor exactly, for
        /// example "lowerSearchTime", or reading throws SerializationException.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("preferenceVersion", preferenceVersion);

	        info.AddValue("nodeName", this.SoapFilterSpec.nodeName.unichar);
	        info.AddValue("user", this.SoapFilterSpec.user.unichar);
	        info.AddValue("lowerSearchTime", this.LowerSearchTime);
	        info.AddValue("upperSearchTime", this.UpperSearchTime);
	        info.AddValue("backInTime", this.BackInTime);
	        info.AddValue("ServerDatabaseList", this.ServerDatabaseList);
	        info.AddValue("Server", this.Server);

        }

        /// <summary>
        /// Whenever during serialisation the Server/Process has decided to store the data
        /// using a different version key, the code changes this version as well.
        /// </summary>
        private int preferenceVersion
        {
            // Gives 0 when no preference service is set, otherwise the service's current
            // preference version.
            get
            {
                return DataModelSubsystem.UserPreferenceService == null ? 0 : DataModelSubsystem.UserPreferenceService.CurrentPreferenceVersion;
            }
        }


        #endregion

    }
}
