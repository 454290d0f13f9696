/*
 * Builds the tree model's data providers and the tree elements it shows. startUpdates chooses
 * between two setups: when the server is local or disconnected it starts an in-process web service
 * host once and, only for a logged-in user, creates live traffic and direct measurement servers;
 * otherwise it creates polling servers with their own intervals, initialises licensing and
 * requests the root element. Element creation maps a server node type or a setup node type onto a
 * concrete tree element class. A nested preference handler keeps the selected database list in
 * personal preferences and in savedDatabases, and the safety pusher's cache is fed from DataCache
 * notifications.
 */
using System;
using System.Configuration;
using System.IO;
using System.Collections;
using log4net;

using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.UserPreference;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.ModServer;
using NorsaVex.Compass.LogViewServer;

using GlobalEnum = NorsaVex.Compass.CommonDataModel.GlobalEnum;
using NodeType = NorsaVex.Compass.LogViewServer.NodeType;
using SetupNodeType = NorsaVex.Compass.CommonDataModel.NodeType;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Util;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.CvmLicence;

namespace NorsaVex.Compass.DataModel
{
    // A tree structure for views have been identified
    public class TreeView
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TreeView));

        /// <summary>
        /// Last database selection written to or read from preferences; it is static, so every
        /// TreeView instance compares against the same list when deciding whether personal settings
        /// changed.
        /// </summary>
        private static ArrayList savedDatabases = new ArrayList();

        // providerServers provides providers to the model. the providers are created through soap
        // communication.

        // server that provides 'MachineState' objects
        internal MachineStateServer machineStateServer;

        // server that provides 'TrafficLight' objects
        internal IUpdateServer trafficLightServer;

        // server that provides 'Measurement' objects
        internal IUpdateServer lastMeasurementServer;

        // server that provides 'Limits' objects
        internal LimitsPusher limitsPusher;

        // server that provides 'Lastspectrum' objects
        internal LastSpectrumServer lastSpectrumServer;

        //===============================
        // servers providing measurement details
        // server that provides 'Lasthour' objects
        internal LastHourServer lastHourServer;

        // server that provides 'Lastday' objects
        internal LastDayServer lastDayServer;

        /// <summary>
        /// Fetches tree element data; the alarm and note factories and UpdateElements call its
        /// Prefetch.
        /// </summary>
        internal TreeElementServer treeElementServer;

        internal PhysicalsPusher detailsPusher;

        internal SafetyObjectPusher safetyObjectPusher;

        /// <summary>
        /// Virtual path under which InternalAspServer hosts the local web services.
        /// </summary>
        private const string VirtualLocalService = "/LocalWebservices";
        /// <summary>
        /// Created at most once, on the first local or disconnected startUpdates, and kept across
        /// later refreshes because of the null check there.
        /// </summary>
        internal InternalAspServer asp = null;
        internal TrafficLightPusher trafficLightPusher;
        
        
        // created by the main windows to handle the tree
        public TreeView()
        {
            // create the providerServers
            startUpdates();
            // now the PreferenceObject can be created
            myPreferences = new PreferenceHandler();
        }


        //////////////////////////
        // PreferenceSubscriber //
        //////////////////////////
        #region IGotPreferences Members
        private PreferenceHandler myPreferences;

        /// <summary>
        /// Registers itself with the user preference service on construction and stores the
        /// selected databases as a string array under one personal-settings key.
        /// </summary>
        private class PreferenceHandler : IGotPreferences
        {
            /// <summary>
            /// Preference name shared by save and restore.
            /// </summary>
            private const string c_SelectedDatabases = "_SelectedDatabases";

            internal PreferenceHandler()
            {
                this.attach(this);
            }

            public bool AnyChangesInMyGlobalSettings
            {
                get { return false; }
            }

            public bool AnyChangesInMyPersonalSettings
            {
                get
                {
                    // Reports a change when the cached selection and savedDatabases differ in
                    // count or at any position; with nothing cached it reports no change. Example:
                    // saved [A, B] and cached [A, C] have equal counts, then index 1 differs, so
                    // the result is true.
                    SelectedDatabases selDb = DataCache.Get(SelectedDatabases.CacheKeyObj) as SelectedDatabases;

                    // no. of selected databases
                    if (selDb != null && (selDb.Databases.Count != TreeView.savedDatabases.Count))
                        return true;

                    if (selDb != null)
                    {
                        // selection changed
                        for (int i = 0; i < selDb.Databases.Count; i++)
                            if (TreeView.savedDatabases[i] != selDb.Databases[i])
                                return true;
                    }

                    return false;
                }
            }

            public bool AutoSaveMyPreferences
            {
                get { return true; }
            }

            /// <summary>
            /// The what argument is not read; saving always goes to personal settings. Any
            /// exception, including a missing cached selection, becomes false and leaves
            /// savedDatabases unchanged.
            /// </summary>
            public bool SaveMyPreferences(GlobalEnum.PreferenceSettings what)
            {
                bool ret = true;

                try
                {
                    SelectedDatabases selDb = DataCache.Get(SelectedDatabases.CacheKeyObj) as SelectedDatabases;
                    // Copies the list into a string array, the form RestoreMyPreferences casts
                    // back from.
                    string[] selDb_W = new string[selDb.Databases.Count];
                    int i = 0;

                    foreach (string s in selDb.Databases)
                    {
                        selDb_W.SetValue(s, i++);
                    }

                    this.saveToPreference(selDb_W);
                    // Updated only after saveToPreference returns without throwing, so a failed
                    // save keeps the previous baseline.
                    TreeView.savedDatabases = selDb.Databases;
                }
                catch
                {
                    ret = false;
                }

                return ret;
            }

            /// <summary>
            /// Loads the stored array, caches it as the current SelectedDatabases and makes the
            /// same list the new baseline. A stored value that is not a string array, or is null,
            /// throws in the cast or the loop and yields false.
            /// </summary>
            public bool RestoreMyPreferences()
            {
                bool ret = true;

                try
                {
                    // These empty arrays are what remains when no preference service exists,
                    // because getFromPreference then leaves both references untouched; the
                    // selection becomes empty.
                    object prf = new String[0];
                    object dfl = new String[0];

                    getFromPreference(ref prf, ref dfl);
                    string[] prf_w = (string[])prf;
                    ArrayList a = new ArrayList();
                    foreach (String s in prf_w)
                    {
                        a.Add(s);
                    }

                    // The selection goes into DataCache before savedDatabases changes; a throw in
                    // the loop above leaves both untouched.
                    DataCache.Insert(SelectedDatabases.CacheKeyObj, new SelectedDatabases(a));
                    TreeView.savedDatabases = a;
                }
                catch
                {
                    ret = false;
                }

                return ret;
            }

            public bool RestoreMyGlobalSettings()
            {
                return true;
            }

            /// <summary>
            /// Without a preference service the handler is never attached and the save and load
            /// helpers below do nothing.
            /// </summary>
            private void attach(NorsaVex.Compass.UserPreference.IGotPreferences subscriber)
            {
                if (DataModelSubsystem.UserPreferenceService != null)
                    DataModelSubsystem.UserPreferenceService.Attach(subscriber);
            }

            private void saveToPreference(object objectToSave)
            {
                if (DataModelSubsystem.UserPreferenceService != null)
                    DataModelSubsystem.UserPreferenceService.SaveObjectToPreference
                      (objectToSave, c_SelectedDatabases,
                       GlobalEnum.PreferenceSettings.SavePersonal);
            }

            private void getFromPreference(ref object objectToLoad, ref object defaultObject)
            {
                if (DataModelSubsystem.UserPreferenceService != null)
                    DataModelSubsystem.UserPreferenceService.GetObjectFromPreference
                      (out objectToLoad, c_SelectedDatabases, out defaultObject,
                       GlobalEnum.PreferenceSettings.SavePersonal);
            }
        }
        #endregion

        /////////////////////////////
        // Commands to the servers //
        /////////////////////////////
        #region Commands
        public void Closing()
        {
            // Stops the six polling servers before licensing shuts down; the pushers are not
            // stopped here.
            stopPollers();

            LicenceManager.Instance.Stop();
        }

        // Refresh the modelling to be consistent with currently selected database
        public void Refresh()
        {
            // create the providerServers
            startUpdates();
        }

        /// <summary>
        /// Only the local-mode implementations have a Cleanup; with server-mode pollers in place
        /// this does nothing.
        /// </summary>
        public void StopOpcClients()
        {
            if (trafficLightServer is LiveTrafficServer)
                (trafficLightServer as LiveTrafficServer).Cleanup();

            if (lastMeasurementServer is DirectMeasurementServer)
                (lastMeasurementServer as DirectMeasurementServer).Cleanup();
        }

        ///////////////////////
        // Tree that doesn't //
        //  holds any info   //
        ///////////////////////
        #region TreeStructure holding only NodeKeys
        /////////////////////////
        // Handling active state
        public void HandleActiveState(NodeKey key)
        {
            // Nothing is refreshed or redrawn while the plant is closing.
            if(CompassSetup.PlantIsClosing)
                return;

            // The setup view is refreshed first and the frame updated last, after the local-mode
            // servers have refreshed the same key.
            CompassSetup.Refresh(key);

            if (trafficLightServer is LiveTrafficServer)
                (trafficLightServer as LiveTrafficServer).Refresh(key);

            if (lastMeasurementServer is DirectMeasurementServer)
                (lastMeasurementServer as DirectMeasurementServer).Refresh(key);

            CompassSetup.UpdateFrame(key);
        }

        //////////////////////////
        // Create tree elements
        // after gettin an update
        internal ITreeElement getOrCreateNode(NodeKey key, NodeType nodeType)
        {
            // The cached value is cast to TreeElement, so only TreeElement-based entries count as
            // hits; a miss builds a new element without children or server data, and this method
            // does not store it in DataCache itself.
            ITreeElement treeElement = DataCache.Get(TreeElement.CreateCacheKey(key.ToString())) as TreeElement;

            if (treeElement == null)
                treeElement = createNewNode(nodeType, key, null, null, null/*server element*/);

            return treeElement;
        }

        /// <summary>
        /// Maps a server node type to an element class; childrenNames is only passed on for
        /// servers. Unknown types throw.
        /// </summary>
        internal ITreeElement createNewNode(NodeType nodeType, NodeKey key, CacheKey[] children, string[] childrenNames, PlantTreeNode serverElement)
        {
            // do create our visual treenode
            switch (nodeType)
            {
                case NodeType.Server:
                    return new ServerTreeElement(key, this, children, childrenNames, serverElement);
                case NodeType.Channel:
                    return new ChannelTreeElement(key, this, children, serverElement);
                case NodeType.Machine:
                    return new MachineTreeElement(key, this, children, serverElement);
                case NodeType.MachineGroup:
                    return new MachineGroupTreeElement(key, this, children, serverElement);
                case NodeType.MachinePart:
                    return new MachinePartTreeElement(key, this, children, serverElement);
                case NodeType.MachineState:
                    return new MachineStateMeasurementsTreeElement(key, this, children, serverElement);
                case NodeType.Plant:
                    return new PlantTreeElement(key, this, children, serverElement);
                // In a safety system a measurement becomes a resource measurement element.
                case NodeType.Measurement:
                    return CompassData.SafetySystem
                            ? (ITreeElement)new ResourceMeasurementTreeElement(key, this, children, serverElement)
                            : new MeasurementTreeElement(key, this, children, serverElement);
                // When the server does not know the node, the setup's own node type picks the
                // class; any setup type not listed, including DoNotExist, falls back to
                // ModuleTreeElement.
                case NodeType.DoNotExist:
                    SetupNodeType ntype = CompassSetup.GetNodeType(key);
                    // do database specific views
                    if (ntype == SetupNodeType.Plant)
                        return new PlantTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.ResRack)
                        return new RackTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.CMM)
                        return new CMMTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.MachineMachine)
                        return new MachineTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.ResModule)
                        return new ModuleTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.Channel)
                        return new ChannelTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.ResMeasurement)
                        return new MeasurementTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.MachineMeasurement)
                        return new MeasurementTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.MachineMachineState)
                        return new MachineMachineStateTreeElement(key, this, children, serverElement);
                    else if (ntype == SetupNodeType.OPCServer)
                        return new OPCServerTreeElement(key, this, children, serverElement);
                    else
                        return new ModuleTreeElement(key, this, children, serverElement);
                default:
                    throw new Exception("Unknown nodetype");
            }
        }

        /// <summary>
        /// Prefers the setup's node type and falls back to the server element's kind only when
        /// setup does not know the key; serverElement must then be non-null because its kind is
        /// read.
        /// </summary>
        internal ITreeElement createElementforSetup(NodeKey key, PlantTreeNode serverElement)
        {
            SetupNodeType type = CompassSetup.GetNodeType(key);

            return type == SetupNodeType.DoNotExist
                ? createNewNode(serverElement.kind, key, null, null, serverElement)
                : createElementforSetup(type, key, serverElement);
        }

        /// <summary>
        /// Builds setup-driven elements without children. Types not listed return null, so callers
        /// must allow for a null element.
        /// </summary>
        internal ITreeElement createElementforSetup(SetupNodeType type, NodeKey key, PlantTreeNode serverElement)
        {
            ITreeElement ret;

            switch (type)
            {
                // creates a databse 'server'
                case SetupNodeType.DBServer:
                    // The only case that stores into ret and breaks; the result is the same as
                    // returning directly.
                    ret = new ServerTreeElement(key, this, null /*children*/, null/*childrenNames*/, serverElement);
                    break;
                case SetupNodeType.Plant:
                    return new PlantTreeElement(key, this, null, serverElement);
                case SetupNodeType.CMM:
                    return new CMMTreeElement(key, this, null, serverElement);
                case SetupNodeType.OPCServer:
                    return new OPCServerTreeElement(key, this, null, serverElement);
                case SetupNodeType.ResGroupServer:
                    return new ResourceGroupServerTreeElement(key, this, null, serverElement);
                case SetupNodeType.VIMServer:
                    return new VimServerTreeElement(key, this, null, serverElement);
                case SetupNodeType.IMEXServer:
                    return new ImexServerTreeElement(key, this, null, serverElement);
                case SetupNodeType.ResRack:
                    return new RackTreeElement(key, this, null, serverElement);
                case SetupNodeType.ResModule:
                    return new ModuleTreeElement(key, this, null, serverElement);
                case SetupNodeType.MachineGroup:
                    return new MachineGroupTreeElement(key, this, null, serverElement);
                case SetupNodeType.MachineMachine:
                    return new MachineMachineTreeElement(key, this, null, serverElement);
                case SetupNodeType.MachineChannel:
                    return new MachineChannelTreeElement(key, this, null, serverElement);
                case SetupNodeType.ResChannel:
                    return new ResourceChannelTreeElement(key, this, null, serverElement);
                case SetupNodeType.MachineMachineState:
                    return new MachineMachineStateTreeElement(key, this, null, serverElement);
                case SetupNodeType.MachineMeasurement:
                    return new MachineMeasurementTreeElement(key, this, null, serverElement);
                case SetupNodeType.ResMeasurement:
                    return new ResourceMeasurementTreeElement(key, this, null, serverElement);
                case SetupNodeType.OnlineMeasurementRecording:
                    return new OnlineSpectrumMeasurementTreeElement(key, this, null, serverElement);
                case SetupNodeType.OrbitPlotRecording:
                    return new OnlineOrbitMeasurementTreeElement(key, this, null, serverElement);
                default:
                    return null;
            }

            return ret;
        }


        /// <summary>
        /// Builds a PlantTreeNode from the alarm with an empty name and its measurement fields, and
        /// always creates a Measurement element whatever alarm.nodeType says; ser.kind still
        /// records that type.
        /// </summary>
        internal ITreeElement CreateElementFromAlarmNode(AlarmItem alarm)
        {
            NodeKey key = new NodeKey(alarm.key, true);
            PlantTreeNode ser = new PlantTreeNode();
            ser.nodeName = "";
            ser.nodeKey = key.ToString();
            ser.kind = alarm.nodeType;
            ser.measNode = new MeasurementNode();
            ser.measNode.continuous = alarm.continuous;
            ser.measNode.measName = alarm.measName;
            ser.measNode.monExt = alarm.monExt;

            // The prefetch that follows goes through the tree held by CompassData, not necessarily
            // this instance, and uses the same key form getOrCreateNode looks up.
            ITreeElement tel = createNewNode(NodeType.Measurement, key, null, null, ser);

            // Prefetch data from server
            CompassData.GetCompassData().Tree.treeElementServer.Prefetch(TreeElement.CreateCacheKey(key.ToString()));
            return tel;
        }

        /// <summary>
        /// Unlike the alarm path, the note's own node type selects the element, so a type
        /// createNewNode does not handle throws.
        /// </summary>
        internal ITreeElement CreateElementFromNoteNode(NoteItem note)
        {
            NodeKey key = new NodeKey(note.key, true);
            PlantTreeNode ser = new PlantTreeNode();
            ser.nodeName = "";
            ser.nodeKey = key.ToString();
            ser.kind = note.nodeType;

            ITreeElement tel = createNewNode(note.nodeType, key, null, null, ser);

            // Prefetch data from server
            CompassData.GetCompassData().Tree.treeElementServer.Prefetch(TreeElement.CreateCacheKey(key.ToString()));
            return tel;
        }
        #endregion

        ////////////////////////////////////
        // Starting and recreate our      //
        // providers based on information //
        // supplyed by the server.        //
        /*********************************/
        private void startUpdates()
        {
            // In local or disconnected mode, if no user is logged in yet, the existing providers
            // are neither stopped nor replaced.
            if (GlobalSettings.ServerIsLocal || GlobalSettings.ServerIsDisconnected)
            {
                string s = ConfigurationManager.AppSettings["LocalService"];
                if (s == null || s == string.Empty)
                {
                    // A missing entry is only logged; execution continues with that null or empty
                    // value.
                    log.Error("No 'Localservice' entry found in config file");
                }

                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                if (appDir == null || appDir.Length == 0)
                {
                    appDir = string.Empty;
                    log.Error("Could not find application's home directory for web services!");
                }
                else
                {
                    // Removing the trailing separator makes GetDirectoryName return the parent
                    // folder: C:\App\bin\ becomes C:\App\bin and then C:\App. Without it the
                    // result would be C:\App\bin.
                    if (appDir.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
                        appDir = appDir.Trim(Path.DirectorySeparatorChar);
                    appDir = System.IO.Path.GetDirectoryName(appDir);
                }
                try
                {
                    if (asp == null)
                    {
                        // A relative LocalService path is resolved against that parent folder, so
                        // Web becomes C:\App\Web.
                        if (!System.IO.Path.IsPathRooted(s))
                        {
                            s = Path.Combine(appDir, s);
                        }

                        asp = new InternalAspServer(s, GlobalSettings.LocalServicePortString, VirtualLocalService);
                        // Start's return value replaces the configured port string, so later
                        // readers of LocalServicePortString see what Start returned.
                        GlobalSettings.LocalServicePortString = asp.Start();
                    }
                }
                catch
                {
                    // Any exception from creating or starting the host ends here and is logged
                    // with this message, and startup continues without the host; if the
                    // constructor threw, asp stays null and the next call tries again.
                    log.Error("The Assembly: 'AspHosting.dll' must be included in GAC");
                }

                if (DataModelSubsystem.UserManagerService.AlreadyLoggedIn)
                {
                    stopPollers();
                    // Local pollers get -1 as first argument where server mode passes a multiple
                    // of PollIntervalMSec1; the second arguments match server mode.
                    machineStateServer = new MachineStateServer(-1, GlobalSettings.PollIntervalMSec6);
                    trafficLightServer = new LiveTrafficServer();
                    lastMeasurementServer = new DirectMeasurementServer();
                    trafficLightPusher = new TrafficLightPusher();
                    limitsPusher = new LimitsPusher();
                    lastSpectrumServer = new LastSpectrumServer(-1, GlobalSettings.PollIntervalMSec300);
                    lastHourServer = new LastHourServer(-1, GlobalSettings.PollIntervalMSec60);
                    lastDayServer = new LastDayServer(-1, GlobalSettings.PollIntervalMSec720);
                    treeElementServer = new TreeElementServer();
                    detailsPusher = new PhysicalsPusher();

                    CompassSetup.RegisterServer();

                    // The safety pusher is created once and survives later refreshes in both
                    // branches.
                    if( safetyObjectPusher == null )
                        safetyObjectPusher = new SafetyObjectPusher();
                }
            }
            else // Server connection
            {
                // Earlier pollers are stopped before they are replaced.
                stopPollers();

                // Each server gets a different multiple of PollIntervalMSec1 as first argument: 1
                // machine state, 2 traffic light, 8 last measurement, 9 last spectrum, 5 last
                // hour, 7 last day; with a 1000 ms interval the traffic light gets 2000 and 5000.
                machineStateServer = new MachineStateServer(GlobalSettings.PollIntervalMSec1, GlobalSettings.PollIntervalMSec6);
                trafficLightServer = new TrafficLightServer(2 * GlobalSettings.PollIntervalMSec1, 5 * GlobalSettings.PollIntervalMSec1);
                trafficLightPusher = new TrafficLightPusher();
                lastMeasurementServer = new LastMeasurementServer(8 * GlobalSettings.PollIntervalMSec1, 5 * GlobalSettings.PollIntervalMSec1);
                limitsPusher = new LimitsPusher();
                lastSpectrumServer = new LastSpectrumServer(9 * GlobalSettings.PollIntervalMSec1, GlobalSettings.PollIntervalMSec300);
                lastHourServer = new LastHourServer(5 * GlobalSettings.PollIntervalMSec1, GlobalSettings.PollIntervalMSec60);
                lastDayServer = new LastDayServer(7 * GlobalSettings.PollIntervalMSec1, GlobalSettings.PollIntervalMSec720);
                treeElementServer = new TreeElementServer();
                detailsPusher = new PhysicalsPusher();

                // Licensing is initialised only in server mode; Closing stops it in either mode.
                LicenceManager.Instance.Init();

                // Requests the root element keyed by the server name, the same node
                // UpdateAfterSetup selects.
                TreeElementProvider.Update(TreeElement.CreateCacheKey(GlobalSettings.ServerName));

                if( safetyObjectPusher == null )
                    safetyObjectPusher = new SafetyObjectPusher();
            }
        }

        /// <summary>
        /// The null checks cover the time before the first startUpdates and local mode before
        /// login. Pushers, treeElementServer and detailsPusher have no stop call here.
        /// </summary>
        private void stopPollers()
        {
            if (machineStateServer != null)
                machineStateServer.Stop();
            if (trafficLightServer != null)
                trafficLightServer.Stop();
            if (lastSpectrumServer != null)
                lastSpectrumServer.Stop();
            if (lastMeasurementServer != null)
                lastMeasurementServer.Stop();
            if (lastHourServer != null)
                lastHourServer.Stop();
            if (lastDayServer != null)
                lastDayServer.Stop();
        }

        /// <summary>
        /// Does nothing unless CompassData.SafetySystem is set; then prefetches the plant's
        /// resource setup entry.
        /// </summary>
        public void UpdateElements()
        {
            if( CompassData.SafetySystem )
                treeElementServer.Prefetch(TreeElement.CreateResourceSetupCacheKey(CompassSetup.Plant.Key.ToString()));
        }
        #endregion

        #region Preferences
        // the tree's user preferences
        public void SaveDatabaseSelections()
        {
            // The save result is discarded.
            myPreferences.SaveMyPreferences(GlobalEnum.PreferenceSettings.SavePersonal);
        }

        public void LoadDatabaseSelections()
        {
            myPreferences.RestoreMyPreferences();
        }

        /// <summary>
        /// Selects the server root node first, then drops the setup node from DataCache, reloads
        /// the database selections through the tree held by CompassData and collapses the setup
        /// node if it is still in the tree.
        /// </summary>
        public void UpdateAfterSetup(NodeKey setupNode)
        {
            GenericTreeElement node = DataModelSubsystem.TreeService.NodeCollection.Get(new NodeKey(GlobalSettings.ServerName));
            if(node != null)
                DataModelSubsystem.TreeService.SelectedNode = node;

            DataCache.Flush(setupNode);
            CompassData.GetCompassData().Tree.LoadDatabaseSelections();
            GenericTreeElement setupElement = DataModelSubsystem.TreeService.NodeCollection.Get(setupNode);

            if (setupElement != null)
                setupElement.Collapse();
        }
        #endregion

        #region Safety pusher
        /// <summary>
        /// Copies DataCache's current value for key into the helper cache, overwriting or adding.
        /// </summary>
        void UpdateSafetyCache(CacheKey key)
        {
            if (SafetyObjectCacheHelper.Cache.Contains(key))
                SafetyObjectCacheHelper.Cache[key] = DataCache.Get(key);
            else
                SafetyObjectCacheHelper.Cache.Add(key, DataCache.Get(key));
        }

        /// <summary>
        /// Reads and swaps the safety pusher's ScaleCache; safetyObjectPusher must exist, which
        /// startUpdates ensures except in local mode before login.
        /// </summary>
        public SafetyObjectCacheHelper SafetyObjectCacheHelper
        {
            get { return safetyObjectPusher.ScaleCache; }
            set
            {
                // The handler is removed before the swap and added back after it, so
                // SafetyObjectDataV2 updates stop during the change and afterwards write into the
                // new helper.
                DataCache.Unsubscribe(typeof(SafetyObjectDataV2), UpdateSafetyCache);
                safetyObjectPusher.ScaleCache = value; 
                DataCache.Subscribe(typeof(SafetyObjectDataV2), UpdateSafetyCache);
            }
        }
        #endregion
    }
}
