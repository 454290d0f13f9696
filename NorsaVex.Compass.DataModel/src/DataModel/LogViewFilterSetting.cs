/*
 * Holds the log view's filter state: one FilterSpec whose SOAP fields are exposed as typed
 * properties, and a multi-server filter whose server and database list is kept in step with the
 * data cache. Each typed setter writes through to SoapFilterSpec and clears
 * ContainsPreferredFilter only when the stored value actually changes. ConnectToEvents subscribes
 * to cache changes for selected servers and databases, and to the begin and end of a preference
 * restore. While a restore is running, both cache handlers return at once, and the end handler
 * replays them. ConnectToPreferenceHandler must run before SaveFilterPreference or
 * RestoreFilterPreference, because both use the handler it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.LogView;
using NorsaVex.Compass.WebServiceDef.LogViewService;

using NorsaVex.Compass.Plugin;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

using log4net;


namespace NorsaVex.Compass.DataModel
{
    public class LogViewFilterSetting
    {
        // ReSharper disable InconsistentNaming

        private   PreferenceHandler myPreferences;

        /// <summary>
        /// The single-server filter that every typed property below reads and writes through its
        /// SoapFilterSpec. It can be replaced as a whole through the FilterSpec property.
        /// </summary>
        private   FilterSpec filterSpec;

          private   readonly SelectedServerProvider servers = new SelectedServerProvider();

        /// <summary>
        /// Set to true by RestoreBeginEvent and back to false by RestoreEndEvent. While it is true,
        /// both cache handlers ignore notifications, so half-restored preferences are not merged
        /// with cache data.
        /// </summary>
        private   bool isrestoringPreferences = false;

        #region public events

        public event EventHandler LogViewFilterSettingLoaded;

        private void raiseLogViewFilterSettingLoaded()
        {
            if (LogViewFilterSettingLoaded != null)
            {
                LogViewFilterSettingLoaded(this, null);
            }
        }
        #endregion       
        
        /// <summary>
        /// Creates the filter spec, the multi-server filter and an empty server list up front, so
        /// handlers and properties can dereference them before any cache data arrives.
        /// </summary>
        public LogViewFilterSetting()
        {
            filterSpec = new FilterSpec();
            MultiFilterSpec = new MultiserverFilter();

            SelectedServers = new List<ConnectionServer>();
        }

        /// <summary>
        /// Each call adds one more subscription to every event, so calling it twice makes every
        /// handler run twice per notification.
        /// </summary>
        internal void ConnectToEvents()
        {
            DataCollector.DataCollector.DataCache.Subscribe(typeof(ConnectionData), SelectedServersChanged);

            DataCollector.DataCollector.DataCache.Subscribe(typeof(SelectedDatabases), SelectedDatabasesChanged);
          
            DataModelSubsystem.UserPreferenceService.RestoreBeginEvent += UserPreferenceServiceRestoreBeginEvent;
            DataModelSubsystem.UserPreferenceService.RestoreEndEvent += UserPreferenceServiceRestoreEndEvent;
        }

        /// <summary>
        /// Clears the flag before replaying, or both handlers would still return early. The server
        /// pass runs first because it adds and removes the entries that the database loop then
        /// walks.
        /// </summary>
        private void UserPreferenceServiceRestoreEndEvent(object sender, EventArgs e)
        {
            isrestoringPreferences = false;
            // Passing null is harmless because SelectedServersChanged never reads its key.
            SelectedServersChanged(null);
            foreach (var cvmServerSelect in ServerDatabaseList.Servers)
            {
                // Builds a key from the server name so that SelectedDatabaseProvider loads the
                // cached database selection for that server.
                SelectedDatabasesChanged(new CacheKey(typeof(SelectedDatabases), cvmServerSelect.Name));
            }
        }

        void UserPreferenceServiceRestoreBeginEvent(object sender, EventArgs e)
        {
            isrestoringPreferences = true;
        }

        /// <summary>
        /// Reconciles MultiFilterSpec with the cached connection list. Servers no longer selected
        /// are removed together with their FilterSpec, and each LocalHost server not yet listed
        /// gets a new entry. Example: cache holds A (LocalHost) and B (another type), list holds A
        /// and C; C is removed, A stays, and B is not added because it is not LocalHost.
        /// </summary>
        private void SelectedServersChanged(CacheKey key)
        {
            if (isrestoringPreferences) return;
            // A fresh provider reads the current cache contents. If nothing is loaded,
            // SelectedServers keeps its previous list, and the reconciliation below runs against
            // that list.
            var newservers = new SelectedServerProvider();
            if (newservers.IsLoaded)
                SelectedServers = newservers.Cached.ConnectionList;
            
            // ToList snapshots the servers to remove, so the Servers list can be changed inside
            // the loop without breaking the enumeration.
            foreach (var cvm in MultiFilterSpec.ServerDatabaseList.Servers.Where(cvm => SelectedServers.Find(x => x.Name == cvm.Name) == null).ToList())
            {
                MultiFilterSpec.ServerDatabaseList.Servers.Remove(cvm);
                // Drops the per-server FilterSpec along with the server, which keeps FilterSpecs
                // and Servers paired by name.
                if (MultiFilterSpec.GetFilterSpec(cvm.Name) != null)
                    MultiFilterSpec.FilterSpecs.Remove(MultiFilterSpec.GetFilterSpec(cvm.Name));
            }

            foreach (var selectedServer in SelectedServers)
            {

                // Only LocalHost connections are added here. The name lookup keeps repeated
                // notifications from creating duplicate entries.
                if (selectedServer.Type == ConnectorType.LocalHost && MultiFilterSpec.ServerDatabaseList.Servers.Find(x => x.Name == selectedServer.Name) == null)
                {
                    

                    // A new server starts selected with an empty database list.
                    // SelectedDatabasesChanged fills that list later.
                    CvmServerSelect serversDb = new CvmServerSelect
                    {
                        DatabaseList = new List<DbEntry>(),
                        Name = selectedServer.Name,
                        Selected = true
                    };
                    // Adds the FilterSpec and the list entry together, so every listed server has
                    // a matching spec under the same name.
                    MultiFilterSpec.FilterSpecs.Add(new FilterSpec() { Server = selectedServer.Name });
                    MultiFilterSpec.ServerDatabaseList.Servers.Add(serversDb);
                }
            }
            
        }

        /// <summary>
        /// Mirrors one server's cached database selection onto its list entry. Databases missing
        /// from the cache are removed, and new ones are added as selected, while existing entries
        /// keep their Selected flag. Example: entry has x (unselected) and y, cache lists y and z;
        /// x is removed, y is unchanged, and z is added selected.
        /// </summary>
        private void SelectedDatabasesChanged(CacheKey key)
        {
            if (isrestoringPreferences) return;
            var dbProvider = new SelectedDatabaseProvider(key);
            if (dbProvider.IsLoaded)
            {

                var serverDb = MultiFilterSpec.ServerDatabaseList.Servers.Find(x => x.Name == dbProvider.List.Server);
               
                // A server with no entry in the list, such as a non-LocalHost connection, is
                // skipped silently.
                if (serverDb != null)
                {
                    // ToList again snapshots the entries to remove before the list is modified.
                    // Names are matched by ordinary string equality.
                    foreach (var dbEntry in serverDb.DatabaseList.Where(dbEntry => dbProvider.List.Databases.Find(x => x == dbEntry.Name) == null).ToList())
                    {
                        serverDb.DatabaseList.Remove(dbEntry);
                    }

                    foreach(var database in dbProvider.List.Databases)
                    {
                        if(serverDb.DatabaseList.Find(x => x.Name == database) == null)
                        {
                            DbEntry dbEntry = new DbEntry();
                            dbEntry.Name = database;
                            dbEntry.Selected = true;

                            serverDb.DatabaseList.Add(dbEntry);
                        }
                    }

                    
                }
            }
        }

        

        /// <summary>
        /// Binds a new handler to this instance. Save and restore dereference myPreferences, so
        /// this call must come first.
        /// </summary>
        internal void ConnectToPreferenceHandler()
        {
            myPreferences = new PreferenceHandler(this);
        }


        #region public properties

        /// <summary>
        /// Unlike the typed properties, this setter replaces the spec without clearing
        /// ContainsPreferredFilter.
        /// </summary>
        public FilterSpec FilterSpec
        {
            get { return filterSpec; }
            set { filterSpec = value; }
        }

        public MultiserverFilter MultiFilterSpec { get; set; }

        

        /// <summary>
        /// Replaced only by SelectedServersChanged, and only when the cached connection list is
        /// loaded.
        /// </summary>
        public List<ConnectionServer> SelectedServers { get; private set; }

        /// <summary>
        /// The setter clears ContainsPreferredFilter unconditionally, even when the same list is
        /// assigned again.
        /// </summary>
        public SelectionList ServerDatabaseList
        {
            get
            {
                return MultiFilterSpec.ServerDatabaseList;
            }
            set
            {
                ContainsPreferredFilter = false;
                MultiFilterSpec.ServerDatabaseList = value;
            }

        }


        /// <summary>
        /// Every property from here down follows one pattern: it writes through to SoapFilterSpec
        /// and clears ContainsPreferredFilter only when the new value differs. This getter and
        /// setter dereference nodeName, so that object must exist.
        /// </summary>
        public string NodeName
        {
            get { return filterSpec.SoapFilterSpec.nodeName.unichar; }
            set { if (filterSpec.SoapFilterSpec.nodeName.unichar != value)
            {
                filterSpec.SoapFilterSpec.nodeName.unichar = value;
                ContainsPreferredFilter = false;
            }
            }
        }
        public bool RelayExtra
        {
            get { return filterSpec.SoapFilterSpec.relayExtra; }
            set { if (filterSpec.SoapFilterSpec.relayExtra != value)
            {
                filterSpec.SoapFilterSpec.relayExtra = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        public bool NewAlarmSound
        {
            get { return filterSpec.SoapFilterSpec.sound; }
            set { if (filterSpec.SoapFilterSpec.sound !=value)
            {
                filterSpec.SoapFilterSpec.sound = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        public bool Locked
        {
            get { return filterSpec.SoapFilterSpec.@lock; }
            set { if (filterSpec.SoapFilterSpec.@lock != value)
            {
                filterSpec.SoapFilterSpec.@lock = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        public bool UnackOrActive
        {
            get { return filterSpec.SoapFilterSpec.unackOrActive; }
            set { if (filterSpec.SoapFilterSpec.unackOrActive != value)
            {
                filterSpec.SoapFilterSpec.unackOrActive = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        /// <summary>
        /// Compares the arrays by length, then element by element. Example: stored [A, B] and new
        /// [A, C] differ at index 1, so the new array is stored. A new array with identical
        /// contents is not stored, and the old instance is kept.
        /// </summary>
        public WebServiceDef.LogViewService.MachineState[] FilterMachineStates
        {
            get { return filterSpec.SoapFilterSpec.machineStates; }
            set
            {
                bool valueIsDifferent = false;
                if (value.Length != filterSpec.SoapFilterSpec.machineStates.Length)
                {
                    valueIsDifferent = true;
                }
                else
                {
                    for (var i = 0; i < filterSpec.SoapFilterSpec.machineStates.Length; i++)
                    {
                        valueIsDifferent = valueIsDifferent || (value[i] != filterSpec.SoapFilterSpec.machineStates[i]);
                    }
                }
                if (valueIsDifferent)
                {
                    filterSpec.SoapFilterSpec.machineStates = value;
                    ContainsPreferredFilter = false;
                }
                
            }
        }

        public bool OnlineContinuous
        {
            get { return filterSpec.SoapFilterSpec.onlineContinuous; }
            set
            {
                if (filterSpec.SoapFilterSpec.onlineContinuous != value)
                {
                    filterSpec.SoapFilterSpec.onlineContinuous = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

        public bool OnlineIntermittent
        {
            get { return filterSpec.SoapFilterSpec.onlineIntermittent; }
            set
            {
                if (filterSpec.SoapFilterSpec.onlineIntermittent != value)
                {
                    filterSpec.SoapFilterSpec.onlineIntermittent = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

        public bool Offline
        {
            get { return filterSpec.SoapFilterSpec.offline; }
            set
            {
                if (filterSpec.SoapFilterSpec.offline != value)
                {
                    filterSpec.SoapFilterSpec.offline = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

        public bool Computed
        {
            get { return filterSpec.SoapFilterSpec.computed; }
            set
            {
                if (filterSpec.SoapFilterSpec.computed != value)
                {
                    filterSpec.SoapFilterSpec.computed = value;
                    ContainsPreferredFilter = false;
                }
            }
        }
        public bool SimsPrim
        {
            get { return filterSpec.SoapFilterSpec.simsPrim; }
            set
            {
                if (filterSpec.SoapFilterSpec.simsPrim != value)
                {
                    filterSpec.SoapFilterSpec.simsPrim = value;
                    ContainsPreferredFilter = false;
                }
            }
        }
        public bool Prim
        {
            get { return filterSpec.SoapFilterSpec.primary; }
            set
            {
                if (filterSpec.SoapFilterSpec.primary != value)
                {
                    filterSpec.SoapFilterSpec.primary = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

        public bool Cmm
        {
            get { return filterSpec.SoapFilterSpec.cmm; }
            set
            {
                if (filterSpec.SoapFilterSpec.cmm != value)
                {
                    filterSpec.SoapFilterSpec.cmm = value;
                    ContainsPreferredFilter = false;
                }
            }
        }
        public bool VimPrim
        {
            get { return filterSpec.SoapFilterSpec.vimPrim; }
            set
            {
                if (filterSpec.SoapFilterSpec.vimPrim != value)
                {
                    filterSpec.SoapFilterSpec.vimPrim = value;
                    ContainsPreferredFilter = false;
                }
            }
        }
        public bool VimCmm
        {
            get { return filterSpec.SoapFilterSpec.vimCmm; }
            set
            {
                if (filterSpec.SoapFilterSpec.vimCmm != value)
                {
                    filterSpec.SoapFilterSpec.vimCmm = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

       
        public bool MeasUndefined
        {
            get { return filterSpec.SoapFilterSpec.undefined; }
            set
            {
                if (filterSpec.SoapFilterSpec.undefined != value)
                {
                    filterSpec.SoapFilterSpec.undefined = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

        /// <summary>
        /// Uses the same length-then-element comparison as FilterMachineStates. Equal contents
        /// leave the stored array in place and the flag untouched.
        /// </summary>
        public WebServiceDef.LogViewService.MeasName[] FilterMeasNames
        {
            get { return filterSpec.SoapFilterSpec.measNames; }
            set
            {
                bool valueIsDifferent = false;
                if (value.Length != filterSpec.SoapFilterSpec.measNames.Length)
                {
                    valueIsDifferent = true;
                }
                else
                {
                    for (var i = 0; i < filterSpec.SoapFilterSpec.measNames.Length; i++)
                    {
                        valueIsDifferent = valueIsDifferent || (value[i] != filterSpec.SoapFilterSpec.measNames[i]);
                    }
                }
                if (valueIsDifferent)
                {
                    filterSpec.SoapFilterSpec.measNames = value;
                    ContainsPreferredFilter = false;
                }
            }
        }

        /// <summary>
        /// The getter maps WholeAlarm to AllAlarm, System to SystemAlarm, and any other stored kind
        /// to PlantAlarm. So Measurement round-trips as PlantAlarm.
        /// </summary>
        public UIAlarmKind FilterAlarmKind
        {
            get
            {
                if (filterSpec.SoapFilterSpec.alarmKind == AlarmKind.WholeAlarm)
                {
                    return  UIAlarmKind.AllAlarm;
                }
                if (filterSpec.SoapFilterSpec.alarmKind == AlarmKind.System)
                {
                    return UIAlarmKind.SystemAlarm;
                }
                
                return UIAlarmKind.PlantAlarm;
            }

            set
            {
                switch(value)
                {
                    case UIAlarmKind.AllAlarm:
                        if (filterSpec.SoapFilterSpec.alarmKind != AlarmKind.WholeAlarm)
                        {
                            filterSpec.SoapFilterSpec.alarmKind = AlarmKind.WholeAlarm;
                            ContainsPreferredFilter = false;
                        }
                        break;
                    case UIAlarmKind.SystemAlarm:
                        if (filterSpec.SoapFilterSpec.alarmKind != AlarmKind.System)
                        {
                            filterSpec.SoapFilterSpec.alarmKind = AlarmKind.System;
                            ContainsPreferredFilter = false;
                        }
                        break;
                    // Covers PlantAlarm and any other UIAlarmKind value, all of which are stored
                    // as Measurement.
                    default:
                        if (filterSpec.SoapFilterSpec.alarmKind != AlarmKind.Measurement)
                        {
                            filterSpec.SoapFilterSpec.alarmKind = AlarmKind.Measurement;
                            ContainsPreferredFilter = false;
                        }
                        break;
                }
            }

        }

        public WebServiceDef.LogViewService.AlarmCode FilterAlarmCode
        {
            get { return filterSpec.SoapFilterSpec.alarmCode; }
            set { if (filterSpec.SoapFilterSpec.alarmCode != value)
            {
                filterSpec.SoapFilterSpec.alarmCode = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        public ActiveAlarm FilterActiveAlarm
        {
            get { return filterSpec.SoapFilterSpec.activeAlarm; }
            set { if (filterSpec.SoapFilterSpec.activeAlarm != value)
            {
                filterSpec.SoapFilterSpec.activeAlarm = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        public Acknowledge FilterAcknowledge
        {
            get { return filterSpec.SoapFilterSpec.acknowledge; }
            set { if (filterSpec.SoapFilterSpec.acknowledge != value)
            {
                filterSpec.SoapFilterSpec.acknowledge = value;
                ContainsPreferredFilter = false;
            }
            }
        }
        
        public string User
        {
            get { return filterSpec.SoapFilterSpec.user.unichar; }
            set { if (filterSpec.SoapFilterSpec.user.unichar != value)
            {
                filterSpec.SoapFilterSpec.user.unichar = value;
                ContainsPreferredFilter = false;
            }
            }
        }

        /// <summary>
        /// Changes are detected by comparing Time. The value is cast to FilterTime, so any other
        /// IFilterTime implementation throws InvalidCastException. The object is always replaced,
        /// even when the times are equal.
        /// </summary>
        public IFilterTime LowerSearchTime
        {
            get { return filterSpec.LowerSearchTime; }
            set { if (filterSpec.LowerSearchTime.Time!= ((FilterTime)value).Time)
            {
                ContainsPreferredFilter = false;
            }
            filterSpec.LowerSearchTime = (FilterTime) value;
            }
        }

        /// <summary>
        /// Works the same as LowerSearchTime: compares Time, casts to FilterTime, and always stores
        /// the new object.
        /// </summary>
        public IFilterTime UpperSearchTime
        {
            get { return filterSpec.UpperSearchTime; }
            set { if (filterSpec.UpperSearchTime.Time != ((FilterTime)value).Time)
            {
                ContainsPreferredFilter = false;
            }
            filterSpec.UpperSearchTime = (FilterTime) value;
            }
        }


        /// <summary>
        /// Changes are detected by comparing TimeSpan. The value must be a FilterBackTime, and it
        /// is stored whether or not it differs.
        /// </summary>
        public IFilterBackTime BackInTime
        {
            get { return filterSpec.BackInTime; }
            set { if (filterSpec.BackInTime.TimeSpan != ((FilterBackTime)value).TimeSpan)
            {
                ContainsPreferredFilter = false;
            }
            filterSpec.BackInTime = (FilterBackTime) value;
            }
        }

        /// <summary>
        /// Recomputed on each read. Example: Acknowledge set to Blank yields true regardless of
        /// UnackOrActive.
        /// </summary>
        public bool AutoUpdate
        {
            get
            {
                return (FilterAcknowledge == Acknowledge.Blank) ||
                       (FilterActiveAlarm == ActiveAlarm.Blank) || UnackOrActive;
            }
        }

        /// <summary>
        /// Nothing in this class sets it to true. Any effective filter change clears it.
        /// </summary>
        public bool ContainsPreferredFilter { get; set; }

        
        private bool _bUiUpdatingFilter;

        public bool UIUpdatingFilter
        {
            get { return _bUiUpdatingFilter; }
            set { _bUiUpdatingFilter = value; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Saves through the preference handler under the UserPreferences setting.
        /// ConnectToPreferenceHandler must have run first.
        /// </summary>
        public void SaveFilterPreference()
        {
            myPreferences.SaveMyPreferences(GlobalEnum.PreferenceSettings.UserPreferences);
        }

        public void RestoreFilterPreference()
        {
            myPreferences.RestoreMyPreferences();
        }

        #endregion

        #region private member

        // ReSharper restore InconsistentNaming

        #endregion
    }
}
