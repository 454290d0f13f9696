/*
 * Keeps a process-wide, static mirror of the loaded plant setup and answers setup queries by
 * passing them to the setup model service while a plant is loaded and not closing. SetupChanged is
 * the single entry for ADD, DELETE, UPDATE and UPDATEMSTATE batches: it fills or empties the typed
 * element tables, creates, refreshes or removes the matching tree elements in DataCache, and
 * raises Changed with a NodeKey as sender so views can redraw. In the safety system each SMM and
 * SEM card also gets synthetic measurement nodes under its key. ChangeDatabaseName reuses this
 * path by deleting every element and adding it back under keys carrying the new database name,
 * with IsRenaming raised in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using log4net;
using NorsaVex.Compass.LogViewServer;
using System.Runtime.InteropServices;
using NorsaVex.Compass.Properties;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;


namespace NorsaVex.Compass.GridDataConverters
{
    /// <summary>
    /// All members are static, so the tables, the plant and both flags are shared by every caller
    /// in the process.
    /// </summary>
    public class CompassSetup
    {
        #region Member variables

        /// <summary>
        /// Set when SetupChanged adds a PLANT element and cleared when it deletes one; readers go
        /// through Plant, which hides it while the plant is closing.
        /// </summary>
        private static SetupData plant    = null;
        /// <summary>
        /// Raised from outside through PlantIsClosing and lowered again when a new PLANT is added;
        /// while raised, Plant returns null and SetupLoaded is false.
        /// </summary>
        private static bool plantisclosing = false;
        /// <summary>
        /// True only while ChangeDatabaseName runs; UnregisterElement reads it through IsRenaming
        /// to hold back per-module HandleActiveState calls.
        /// </summary>
        private static bool busyRenaming = false;
        /// <summary>
        /// RESOURCE_CARD_SEM elements keyed by NodeKey, filled and emptied only by SetupChanged.
        /// </summary>
        private static Hashtable racks = new Hashtable();
        /// <summary>
        /// Every element added through SetupChanged, keyed by NodeKey; IsClean, GetOpcServer and
        /// ChangeDatabaseName read it, and a key seen twice keeps its first element.
        /// </summary>
        private static Hashtable allstuff = new Hashtable();
        /// <summary>
        /// OPC_SERVER elements keyed by NodeKey.
        /// </summary>
        private static Hashtable opcservers = new Hashtable();
        /// <summary>
        /// RESOURCE_CARD_SMM elements keyed by NodeKey; UnregisterElement checks its count while a
        /// plant closes, and ChangeDatabaseName walks it after a rename.
        /// </summary>
        private static Hashtable modules = new Hashtable();
        /// <summary>
        /// RESOURCE_MODULE elements keyed by NodeKey.
        /// </summary>
        private static Hashtable machines = new Hashtable();
        /// <summary>
        /// RESOURCE_MEASUREMENT elements keyed by NodeKey.
        /// </summary>
        private static Hashtable primarymeasurements = new Hashtable();

        private static readonly ILog log = LogManager.GetLogger(typeof(CompassSetup));

        #endregion

        /// <summary>
        /// Most queries below check this first and give back null, false or DoNotExist instead of
        /// calling the service before a plant is added, after it is deleted, or once PlantIsClosing
        /// is set.
        /// </summary>
        public static bool SetupLoaded{
            get
            {
                return DataModel.DataModelSubsystem.SetupModelService != null && Plant != null && !PlantIsClosing;
            }
        }

        /// <summary>
        /// Returns true when the key is known to the setup service or is an online measurement. The
        /// details come from GetDetails, which turns exceptions into null, so a true result can
        /// still come with null details.
        /// </summary>
        public static bool TryGetDetails(NodeKey key, out CommonDataModel.SetupBaseDetails details)
        {
            details = null;
            if (SetupLoaded)
            {
                if (DataModelSubsystem.SetupModelService.ElementExists(key) || OnlineNodeKeyAdministrator.IsOnlineMeasurement(key))
                {
                    details = GetDetails(key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes details from one of two sources: normal keys go to the setup model service, online
        /// measurements are built by OnlineMeasurementSetup from the type of the tree element
        /// cached for that key. Any exception is logged at debug level and becomes null, so callers
        /// must check for null.
        /// </summary>
        public static CommonDataModel.SetupBaseDetails GetDetails(NodeKey key)
        {

            try
            {
                if (SetupLoaded)
                {
                    if (!OnlineNodeKeyAdministrator.IsOnlineMeasurement(key))
                    {
                        return DataModelSubsystem.SetupModelService.GetDetails(key);
                    }
                    else
                    {
                        // The cache key pairs the resource setup tree element type with
                        // key.ToString(), the same shape RegisterElement and RegisterPseudoElement
                        // use when they insert elements.
                        ITreeElement ele = DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), key.ToString())) as ITreeElement;
                        return OnlineMeasurementSetup.GetOnlineMeasurementDetails(key, ele.Type);
                    }
                }
                else
                {
                    return null;
                }

            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("GetDetails()", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns null both when no setup is loaded and when the service throws, so null does not
        /// mean the node has no children.
        /// </summary>
        public static CommonDataModel.ICommonTreeElement[] GetChilds(NodeKey key)
        {
            try
            {
                if (SetupLoaded)
                {
                    return DataModelSubsystem.SetupModelService.GetChilds(key);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("GetChilds()", ex);
                return null;
            }
        }

        /// <summary>
        /// Wraps each child in a new SetupData; returns null instead of an empty list when no setup
        /// is loaded.
        /// </summary>
        public static ArrayList GetChildSetupNodes(NodeKey key)
        {
            if (SetupLoaded)
            {
                ArrayList childsetupnodes = new ArrayList();

                CommonDataModel.ICommonTreeElement[] childs = GetChilds(key);

                foreach (CommonDataModel.ICommonTreeElement ele in childs)
                {
                    childsetupnodes.Add(new SetupData(ele));
                }

                return childsetupnodes;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A null result also ends the upward walks in GetOpcServer, GetServerNode and
        /// UnregisterElement, and it is what any query returns while no setup is loaded or when the
        /// service throws.
        /// </summary>
        public static CommonDataModel.ICommonTreeElement GetParent(NodeKey key)
        {
            try
            {
                if (SetupLoaded)
                {
                    return DataModelSubsystem.SetupModelService.GetParent(key);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("GetParent()", ex);
                return null;
            }
        }

        /// <summary>
        /// True means only that the key exists in the setup service; element can still be null when
        /// GetParent finds no parent or fails.
        /// </summary>
        public static bool TryGetParent(CommonDataModel.NodeKey key, out CommonDataModel.ICommonTreeElement element)
        {
            element = null;
            if (SetupLoaded)
            {
                if (DataModelSubsystem.SetupModelService.ElementExists(key))
                {
                    element = GetParent(key);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unknown keys, an unloaded setup and service exceptions all come back as DoNotExist, and
        /// IsPseudo treats that value like a card type.
        /// </summary>
        public static CommonDataModel.NodeType GetNodeType(NodeKey key)
        {
            try
            {
                if (SetupLoaded && DataModelSubsystem.SetupModelService.ElementExists(key))
                {
                    return DataModelSubsystem.SetupModelService.GetType(key);
                }
                else
                {
                    return NodeType.DoNotExist;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("GetNodeType()", ex);
                return NodeType.DoNotExist;
            }
        }

        /// <summary>
        /// Goes straight to the setup model service without the SetupLoaded check the other queries
        /// make.
        /// </summary>
        public static string GetConnectedTacho(NodeKey key)
        {
            return DataModelSubsystem.SetupModelService.GetConnectedTacho(key);
        }

        /// <summary>
        /// The traffic state is dropped without notice when no setup is loaded.
        /// </summary>
        public static void UpdateTrafficState(NodeKey key, CommonDataModel.NodeState info)
        {
            if (SetupLoaded)
            {
                DataModelSubsystem.SetupModelService.UpdateTraficState(key, info);
            }
        }

        /// <summary>
        /// Raised with a NodeKey as sender and EventArgs.Empty as arguments, so subscribers read
        /// the affected node from the sender.
        /// </summary>
        public static event EventHandler Changed;

        /// <summary>
        /// Returns the shared table itself, so anything a caller adds or removes changes the state
        /// the rest of this class reads.
        /// </summary>
        public static Hashtable AllStuff
        {
            get
            {
                return allstuff;
            }
        }

        public static Hashtable Racks
        {
            get
            {
                return racks;
            }
        }

        public static Hashtable OpcServers
        {
            get
            {
                return opcservers;
            }
        }

        public static Hashtable Modules
        {
            get
            {
                return modules;
            }
        }

        public static Hashtable PrimaryMeasurements
        {
            get
            {
                return primarymeasurements;
            }
        }

        public static Hashtable Machines
        {
            get
            {
                return machines;
            }
        }

        /// <summary>
        /// Returns null while PlantIsClosing is set, even when a plant element is still stored.
        /// </summary>
        public static SetupData Plant
        {
            get
            {
                if (PlantIsClosing)
                {
                    return null;
                }
                else
                {
                    return plant;
                }
            }
        }

        /// <summary>
        /// Setting this to true makes SetupLoaded false at once; only adding a new PLANT through
        /// SetupChanged sets it back to false.
        /// </summary>
        public static bool PlantIsClosing
        {
            get
            {
                return plantisclosing;
            }
            set
            {
                plantisclosing = value;
            }
        }

        public static bool IsRenaming
        {
            get
            {
                return busyRenaming;
            }
        }

        #region In cache validation

        /// <summary>
        /// The key is a string without application id; it is paired with the setup application id,
        /// so it must be stored in AllStuff under that id and must not be a pseudo key to count as
        /// clean.
        /// </summary>
        public static bool IsClean(string key)
        {
            NodeKey nk = new NodeKey(GlobalSettings.SetupApplicationId, key);
            if (!AllStuff.ContainsKey(nk))
            {
                return false;
            }

            return !IsPseudo(key);
        }

        /// <summary>
        /// Online measurements are never pseudo. For a measurement key, the first three segments
        /// name the owning node; the key is pseudo when that node is an SMM card, an SEM card or
        /// unknown. Keys that are not measurement keys are never pseudo.
        /// </summary>
        public static bool IsPseudo(string key)
        {
            if (OnlineNodeKeyAdministrator.IsOnlineMeasurement(new NodeKey(key)))
                return false;
            // Example: the measurement key "srv/db/17/8/1" (server/database/node/machine
            // state/setup number, as ChangeDatabaseName builds them) gives the card key
            // "srv/db/17".
            NodeKey nk = GetSmmKeyFromPseudo(key);
            if (nk != null)
            {
                NodeType t = GetNodeType(nk);
                return (t == NodeType.RESOURCE_CARD_SMM || t == NodeType.RESOURCE_CARD_SEM ||
                    t == NodeType.DoNotExist);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for keys that are not measurement nodes; for measurement nodes it assumes
        /// at least three slash-separated segments and keeps the first three, tagged with the setup
        /// application id.
        /// </summary>
        internal static NodeKey GetSmmKeyFromPseudo(string key)
        {
            NodeKey nk = new NodeKey(key);
            if (nk.IsMeasurementNode)
            {
                String[] key_array = key.ToString().Split('/');
                return new NodeKey(GlobalSettings.SetupApplicationId, string.Format("{0}/{1}/{2}", key_array[0], key_array[1], key_array[2]));

            }
            else
            {
                return null;
            }
        }

        #endregion

        #region General setup info accessors


        /// <summary>
        /// Finds the nearest OPC_SERVER above the element and returns its ServerName. The result is
        /// an empty string when the element is not in AllStuff, when no OPC server lies below the
        /// plant, or when that server's details are not OPC server details.
        /// </summary>
        public static string GetOpcServer(string key)
        {
            string retVal = string.Empty;

            NodeKey nk = new NodeKey(GlobalSettings.SetupApplicationId, key);
            // Pseudo keys are not stored in AllStuff under their own key, so the walk starts from
            // the owning card instead.
            if (IsPseudo(key))
            {
                nk = GetSmmKeyFromPseudo(key);
            }

            ICommonTreeElement thisElement = AllStuff[nk] as ICommonTreeElement;
            ICommonTreeElement opcServer = null;

            if (thisElement != null)
            {
                // The walk tests only ancestors, never the starting element, and it stops at the
                // plant node or when GetParent returns null.
                while (thisElement != null && !thisElement.Key.IsPlantNode)
                {
                    thisElement = GetParent(thisElement.Key);
                    if (thisElement != null && thisElement.ElementType == NodeType.OPC_SERVER)
                    {
                        opcServer = thisElement;
                        break;
                    }
                }
            }

            if (opcServer != null)
            {
                SetupOpcServerDetails ds = GetDetails(opcServer.Key) as SetupOpcServerDetails;
                if (ds != null)
                {
                    retVal = ds.ServerName;
                }
            }


            return retVal;
        }
        #endregion

        #region Fill mem

        /// <summary>
        /// Builds the synthetic measurement node for one ResourceMeasurement kind under a card,
        /// keyed as the card key plus that kind's extension. An element already cached under that
        /// key keeps its identity and only gets the new server node, so adding and later updating
        /// the same card reuses the same element.
        /// </summary>
        public static void RegisterPseudoElement(NodeKey key, ResourceMeasurement resource)
        {
            PlantTreeNode node = CreatePseudoNode(key.ToString(), resource);
            ITreeElement ele = DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), node.nodeKey)) as TreeElement;
            
            if(ele == null)
            {
                 // Created as a RESOURCE_MEASUREMENT under the setup application id, the same id
                 // UnregisterElement uses when it removes these pseudo nodes.
                 ele = DataModel.CompassData.GetCompassData().Tree.createElementforSetup(NodeType.RESOURCE_MEASUREMENT, new NodeKey(GlobalSettings.SetupApplicationId, node.nodeKey), node);           
            }
             else
            {
                (ele as TreeElement).NodeFromServer = node;
            }

            // Runs on both branches, so a reused element is stored again with its new server node.
            DataCache.Insert(ele.CacheKeyObj,ele);
        }

        /// <summary>
        /// Creates or refreshes the top-level server node keyed by GlobalSettings.ServerName;
        /// GetServerNode sets that same name as fatherKey of the plant, which hangs the plant under
        /// this node.
        /// </summary>
        public static void RegisterServer()
        {
            PlantTreeNode node = new PlantTreeNode();
            node.kind = LogViewServer.NodeType.Server;
            node.nodeKey = GlobalSettings.ServerName;
            node.nodeLine = NodeLine.XPCMM;
            node.nodeName = GlobalSettings.ServerName;
            node.plantNode = new PlantNode();
            node.plantNode.disabled = false;
            node.plantNode.passive = false;

            // Looked up with the plain ITreeElement type rather than the resource setup type used
            // for setup elements.
            ITreeElement ele = DataCache.Get(new CacheKey(typeof(ITreeElement), node.nodeKey)) as TreeElement;
            if (ele == null)
            {
                ele = DataModel.CompassData.GetCompassData().Tree.createElementforSetup(NodeType.DoNotExist, new NodeKey(GlobalSettings.ServerName), node);
            }
            else
            {
                (ele as TreeElement).NodeFromServer = node;
            }

            DataCache.Insert(ele.CacheKeyObj, ele);

        }

        /// <summary>
        /// Asks the setup service to re-check the device behind the SMM key; exceptions are logged
        /// at debug level and swallowed.
        /// </summary>
        public static void OnSetupVersionChanged(NodeKey smmkey,int version)
        {
            try
            {
                if (SetupLoaded)
                {
                    DataModelSubsystem.SetupModelService.CheckDevice(smmkey);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("CheckDevice()", ex);
            }
        }
        /// <summary>
        /// Builds the current machine state of an SMM from the state index and the SMM's own state
        /// definitions, caches it under the SMM key plus the machine-state tag, drops all cached
        /// limits, pushes limits for the key's database and finally reports the state to the setup
        /// service. Any failure, including a key whose details are not SMM details, ends the
        /// handler at that step with only a debug log.
        /// </summary>
        public static void OnMachineStateChanged(NodeKey smmkey,int machineState,DateTime time)
        {
            try
            {
                SmmMachineState ms = new SmmMachineState();
                ms.MachinesStateIndex = machineState;
                SetupSMMDetails details = GetDetails(smmkey) as SetupSMMDetails;
                ms.MachineStates = details.MachineStateDefinitions;
                ms.TimeStamp = time;
                DataCache.Insert(new CacheKey(typeof(SmmMachineState), smmkey + ResourceItem.MachineStateTag), ms);
                // Cached limits are cleared before the push, so no limits stored under the old
                // state are left in the cache once it runs.
                DataCache.Cleanup(typeof(ILimits));
                CompassData.GetCompassData().Tree.limitsPusher.Push(smmkey.Database);
                MachineStateDefinition definition = new MachineStateDefinition { MachineStateName = ms.MachineStateName, MachineStateId = ms.MachinesStateIndex };
                // Cache and limits are updated even with no setup loaded; only the report to the
                // setup service needs one.
                if (SetupLoaded)
                {
                    DataModelSubsystem.SetupModelService.UpdateMachineState(smmkey, definition);
                }
            }
            catch(Exception ex)
            {
                ErrorHandler.GetInstance().Debug("Machinestate Handling problems: ", ex);
            }
        }

        /// <summary>
        /// Replays the cached state with its index and original time, so the state is rebuilt from
        /// the current SMM definitions and gets the new names; nothing happens when no state is
        /// cached for the SMM.
        /// </summary>
        public static void OnMachineStateNameChanged(CommonDataModel.NodeKey smmkey)
        {
            SmmMachineState ms = (SmmMachineState)DataCache.Get(new CacheKey(typeof(SmmMachineState), smmkey + ResourceItem.MachineStateTag));
            if (ms != null)
            {
                OnMachineStateChanged(smmkey, ms.MachinesStateIndex, ms.TimeStamp);
            }
        }

        /// <summary>
        /// Moves every known element to the database newdb by deleting all elements and adding
        /// copies under rebuilt keys. olddb takes no part; the old keys come from AllStuff.
        /// </summary>
        public static void ChangeDatabaseName(string olddb, string newdb)
        {
            // Lets UnregisterElement skip HandleActiveState for each module while the old modules
            // are deleted; it is set back to false at the end, after the modules have been handled
            // once.
            busyRenaming = true;

            ArrayList AddList = new ArrayList();
            ArrayList AddMgList = new ArrayList();
            ArrayList AddOpcList = new ArrayList();
            ArrayList AddModList = new ArrayList();
            ArrayList AddNewOpcList = new ArrayList();
            ArrayList AddNewModList = new ArrayList();
            ArrayList AddRacList = new ArrayList();
            ArrayList AddSemList = new ArrayList();

            CommonDataModel.ICommonTreeElement oldplant = null;
            CommonDataModel.ICommonTreeElement newplant = null;

            // Both loops finish before SetupChanged runs, because SetupChanged edits AllStuff and
            // a Hashtable cannot be changed while it is being enumerated. This first loop copies
            // each element under its current key into delete lists by type.
            foreach (NodeKey key in AllStuff.Keys)
            {
                CommonDataModel.ICommonTreeElement ele = new SetupData(allstuff[key] as CommonDataModel.ICommonTreeElement, key);
                if (ele.ElementType == NodeType.PLANT)
                {
                    oldplant = ele;
                }
                else if (ele.ElementType == NodeType.OPC_SERVER)
                {
                    AddOpcList.Add(ele);
                }
                else if (ele.ElementType == NodeType.RESOURCE_CARD_SMM)
                {
                    AddModList.Add(ele);
                }
                else if (ele.ElementType == NodeType.RESOURCE_CARD_SEM)
                {
                    AddSemList.Add(ele);
                }
                else
                {
                    AddMgList.Add(ele);
                }
            }
            // Second pass: each element is copied under a key with the database segment replaced
            // and sorted into the add lists by type.
            foreach (CommonDataModel.ICommonTreeElement ele in AllStuff.Values)
            {
                NodeKey newKey;
                // Example: "srv/old/17/8/1" becomes "srv/new/17/8/1"; a machine-state key keeps
                // four segments and any other key three, such as "srv/old/17" to "srv/new/17".
                if (ele.Key.IsMeasurementNode)
                {
                    newKey = new NodeKey(ele.Key.ApplicationId, string.Format("{0}/{1}/{2}/{3}/{4}",
                        ele.Key.Server, newdb, ele.Key.NodeId, ele.Key.MachineState, ele.Key.SetupNo));
                }
                else if (ele.Key.IsMachineStateNode)
                {
                    newKey = new NodeKey(ele.Key.ApplicationId, string.Format("{0}/{1}/{2}/{3}",
                        ele.Key.Server, newdb, ele.Key.NodeId, ele.Key.MachineState));
                }
                else
                {
                    newKey = new NodeKey(ele.Key.ApplicationId, string.Format("{0}/{1}/{2}",
                        ele.Key.Server, newdb, ele.Key.NodeId));
                }

                if (ele.ElementType == NodeType.PLANT)
                {
                    newplant = new SetupData(ele, newKey);
                }
                else if (ele.ElementType == NodeType.OPC_SERVER)
                {
                    AddNewOpcList.Add(new SetupData(ele, newKey));
                }
                else if (ele.ElementType == NodeType.RESOURCE_CARD_SMM)
                {
                    AddNewModList.Add(new SetupData(ele, newKey));
                }
                else if (ele.ElementType == NodeType.RESOURCE_CARD_SEM)
                {
                    AddRacList.Add(new SetupData(ele, newKey));
                }
                else
                {
                    AddList.Add(new SetupData(ele, newKey));
                }
            }


            // Deletes go from the other elements through SMM cards, SEM cards and OPC servers to
            // the plant, and adds run in the reverse order. The plant is deleted last, so every
            // earlier unregistration still sees SetupLoaded as true, and it is added first, so
            // SetupLoaded is true again before the rest are registered.
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddMgList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.DELETE);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddModList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.DELETE);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddSemList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.DELETE);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddOpcList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.DELETE);
            SetupChanged(new CommonDataModel.ICommonTreeElement[] { oldplant }, GlobalEnum.SetupChangeType.DELETE);
            SetupChanged(new CommonDataModel.ICommonTreeElement[] { newplant }, GlobalEnum.SetupChangeType.ADD);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddNewOpcList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.ADD);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddRacList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.ADD);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddNewModList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.ADD);
            SetupChanged((CommonDataModel.ICommonTreeElement[])AddList.ToArray(typeof(CommonDataModel.ICommonTreeElement)), GlobalEnum.SetupChangeType.ADD);

            // Modules now holds only the new keys, so each renamed module gets the
            // HandleActiveState call held back while busyRenaming was set.
            foreach (NodeKey macKey in Modules.Keys)
            {
                CompassData.GetCompassData().Tree.HandleActiveState(macKey);
            }

            busyRenaming = false;
        }

        /// <summary>
        /// Applies one batch of setup changes to the tables and the tree cache. ADD and DELETE
        /// handle the whole list and return; UPDATE refreshes cached data and names; UPDATEMSTATE
        /// refreshes live subscriptions; any other change type does nothing beyond the log line.
        /// </summary>
        public static void SetupChanged(CommonDataModel.ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType)
        {
            log.Info("Changing... " + cType.ToString());

            if (cType == GlobalEnum.SetupChangeType.ADD)
            {
                foreach (CommonDataModel.ICommonTreeElement ele in list)
                {
                    // A key already present keeps its first element; the switch below still runs
                    // for it.
                    if (!AllStuff.Contains(ele.Key))
                    {
                        AllStuff.Add(ele.Key, ele);
                    }
                    switch (ele.ElementType)
                    {
                        // Adding a plant also ends a closing state, so SetupLoaded becomes true
                        // again if the setup service exists.
                        case NodeType.PLANT: 
                            plant = new SetupData(ele);
                            plantisclosing = false;
                            RegisterElement(ele);
                            break;
                        case NodeType.OPC_SERVER:
                            // Inside the foreach, continue skips to the next element, so an OPC
                            // server already in its table is not registered again; the card,
                            // module and measurement cases below guard against duplicates the same
                            // way.
                            if (opcservers.Contains(ele.Key)) continue;
                            opcservers.Add(ele.Key, ele);
                            RegisterElement(ele);                            
                            break;
                        case NodeType.RESOURCE_CARD_SMM:
                            if (modules.Contains(ele.Key)) continue;                            
                            modules.Add(ele.Key, ele);

                            // In the safety system an SMM card gets ten pseudo measurement nodes,
                            // registered before the card itself; an SEM card gets two, registered
                            // after it.
                            if (CompassData.SafetySystem)
                            {
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationId);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.Alert);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.Danger);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.Latching);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.OK);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.TM);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.TO);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.SetupVersion);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.MachineState);        
                            }
                            RegisterElement(ele);
                     
                            break;
                        case NodeType.RESOURCE_CARD_SEM:
                            if (Racks.Contains(ele.Key)) continue;
                            Racks.Add(ele.Key, ele);
                            RegisterElement(ele);
                            if (CompassData.SafetySystem)
                            {
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationId);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);                                
                            }
                            break;
                        case NodeType.RESOURCE_MODULE:
                            if (machines.Contains(ele.Key)) continue;
                            machines.Add(ele.Key, ele);
                            RegisterElement(ele);
                            break;
                        case NodeType.RESOURCE_MEASUREMENT:
                            if (primarymeasurements.Contains(ele.Key)) continue;
                            primarymeasurements.Add(ele.Key, ele);
                            RegisterElement(ele);                            
                            // Ends the measurement case by moving to the next element; it is the
                            // last step of the case, so it acts like break.
                            continue;
                        default:
                            RegisterElement(ele);                            
                            break;
                    }
                }
                return;
            }
            else if (cType == GlobalEnum.SetupChangeType.DELETE)
            {
                foreach (CommonDataModel.ICommonTreeElement ele in list)
                {
                    // When the selected tree node is being deleted, the selection moves to the
                    // node keyed by the element's server, so it never points at a removed element.
                    if ((DataModelSubsystem.TreeService.SelectedNode != null)
                        && (DataModelSubsystem.TreeService.SelectedNode.Key == ele.Key))
                    {
                        DataModelSubsystem.TreeService.SelectedNode = DataModelSubsystem.TreeService.NodeCollection.Get(new NodeKey(ele.Key.Server));
                    }
                    if (AllStuff.Contains(ele.Key))
                    {
                        AllStuff.Remove(ele.Key);
                    }

                    if (ele.ElementType == NodeType.PLANT)
                    {
                        // With the plant cleared, SetupLoaded is false for every element handled
                        // after this one in the same batch.
                        plant = null;
                    }
                    else if (ele.ElementType == NodeType.OPC_SERVER)
                    {
                        if (opcservers.Contains(ele.Key)) opcservers.Remove(ele.Key);
                    }
                    else if (ele.ElementType == NodeType.RESOURCE_CARD_SEM)
                    {
                        if (racks.Contains(ele.Key)) racks.Remove(ele.Key);
                    }
                    else if (ele.ElementType == NodeType.RESOURCE_CARD_SMM)
                    {
                        if (modules.Contains(ele.Key)) modules.Remove(ele.Key);
                    }
                    else if (ele.ElementType == NodeType.RESOURCE_MODULE)
                    {
                        if (machines.Contains(ele.Key)) machines.Remove(ele.Key);
                    }
                    else if (ele.ElementType == NodeType.RESOURCE_MEASUREMENT)
                    {
                        if (primarymeasurements.Contains(ele.Key)) primarymeasurements.Remove(ele.Key);
                    }
                    // Runs for every deleted element, also for those held in none of the typed
                    // tables; for SMM cards the removal from modules above comes first, which the
                    // closing check in UnregisterElement relies on.
                    UnregisterElement(ele);
                }
                return;
            }
            if (cType == GlobalEnum.SetupChangeType.UPDATE)
            {
                // root holds the grandparent of the last element that had one, and it gets a
                // single Changed event after all elements and RefreshRegistrations; each parent
                // gets its own event at once. Example: measurement M under channel C under module
                // X raises Changed for C in the loop and for X at the end.
                bool notifyroot = false;
                CommonDataModel.ICommonTreeElement root = null;
                foreach (CommonDataModel.ICommonTreeElement ele in list)
                {
                    if (ele == null)
                    {
                        log.Warn("Got a null element in SetupChanged List");
                        continue;
                    }
                    // Physicals, limits and traffic-light data cached for the element are dropped,
                    // so the next read fetches them again under the updated setup.
                    DataCache.Remove(new CacheKey(typeof(MeasurementPhysicalsEx), ele.Key.ToString()));
                    DataCache.Remove(new CacheKey(typeof(ILimits), ele.Key.ToString()));
                    DataCache.Remove(new CacheKey(typeof(TrafficLightInfo), ele.Key.ToString()));
                    ITreeElement element = ViewInfoHelper.GetElementfromKey(ele.Key);

                    if (element != null)
                    {
                        // UpdateNode rebuilds the whole subtree, so one renamed node also
                        // refreshes the ancestor names stored in all its descendants.
                        if (element.NameInTree != ele.ElementName)
                        {
                            UpdateNode(ele);
                        }

                        if (CompassData.SafetySystem)
                        {
                            if (ele.ElementType == NodeType.RESOURCE_CARD_SEM)
                            {
                                // Updates are unregistered from the details pusher before the
                                // pseudo nodes are registered again, and CreatePseudoNode re-reads
                                // the card details so names such as a new serial number are taken
                                // over.
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.ApplicationId));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.SerialNumber));
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationId);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                            }

                            if (ele.ElementType == NodeType.RESOURCE_CARD_SMM)
                            {
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.ApplicationId));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.SerialNumber));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.Alert));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.Danger));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.Latching));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.OK));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.TM));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.TO));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.SetupVersion));
                                CompassData.GetCompassData().Tree.detailsPusher.UnregisterUpdate(ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.MachineState));                                
                                
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationId);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.Alert);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.Danger);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.Latching);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.OK);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.TM);
                                RegisterPseudoElement(ele.Key, ResourceMeasurement.TO);
                                RegisterPseudoElement(ele.Key,ResourceMeasurement.SetupVersion);
                                RegisterPseudoElement(ele.Key,ResourceMeasurement.MachineState);
                                // The cached machine state is replayed so its name comes from the
                                // SMM's updated definitions.
                                if (ViewInfoHelper.HasMachineState(ele.Key))
                                {
                                    OnMachineStateNameChanged(ele.Key);
                                }
                            }

                            if (ele.ElementType == NodeType.RESOURCE_CHANNEL)
                            {
                                // Only child measurements whose details name the XPDC measurement
                                // are refreshed; GetDetails is called twice for each child.
                                foreach (NodeKey childkey in ele.Children.Where<NodeKey>(e => GetDetails(e) is SetupMeasurementDetails && (GetDetails(e) as SetupMeasurementDetails).MeasName == MeasName.XPDC.ToString()))
                                {
                                    Refresh(childkey);                                    
                                }
                            }

                            if (ele.ElementType == NodeType.RESOURCE_MEASUREMENT)
                            {
                                SetupMeasurementDetails details = GetDetails(ele.Key) as SetupMeasurementDetails;
                                if (details != null)
                                {
                                    // The measurement's scale range from its setup details goes to
                                    // the safety object, the same way RegisterElement does it when
                                    // the element is first registered.
                                    SafetyObjectProvider safetyObject = new SafetyObjectProvider(ViewInfoHelper.GetElementfromKey(ele.Key));
                                    safetyObject.Update(new ScaleSizeF(details.ScaleLow, details.ScaleHigh));
                                }
                            }
                        }
                    }

                    CommonDataModel.ICommonTreeElement parent = GetParent(ele.Key);
                    if (parent != null)
                    {
                        if (Changed != null)
                        {
                            Changed(parent.Key, EventArgs.Empty);
                        }

                        CommonDataModel.ICommonTreeElement grandparent = GetParent(parent.Key);

                        if (grandparent != null)
                        {
                            root = grandparent;
                            notifyroot = true;
                        }
                    }
                }

                // Registrations are refreshed before the root event, so listeners of that event
                // see the refreshed state.
                ViewInfoHelper.RefreshRegistrations();
                
                if (notifyroot && Changed != null)
                {
                    Changed(root.Key, EventArgs.Empty);
                }

                return;
            }

            if (cType == GlobalEnum.SetupChangeType.UPDATEMSTATE)
            {
                // Only in the safety system: the traffic-light and last-measurement servers are
                // cast to their live types and re-subscribe for the listed elements.
                if (CompassData.SafetySystem)
                {
                    ((CompassData.GetCompassData().Tree.trafficLightServer as LiveTrafficServer)).RefreshSubscriptions(list);
                    ((CompassData.GetCompassData().Tree.lastMeasurementServer as DirectMeasurementServer)).RefreshSubscriptions(list);
                }
            }
        }

        #endregion


        #region Node handling

        /// <summary>
        /// Rebuilds the server node of an element and stores it on the cached tree element,
        /// creating one when none is cached, then does the same for every child. The cache type
        /// follows the key's application id: machine setup, resource setup, or plain ITreeElement
        /// for any other id. Outside the safety system a RESOURCE_CHANNEL also refreshes its
        /// machine-setup copy.
        /// </summary>
        public static void UpdateNode(CommonDataModel.ICommonTreeElement ele)
        {
            PlantTreeNode servernode = GetServerNode(ele);

            Type type = typeof(ITreeElement);
            if (ele.Key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
            {
                type = typeof(IMachineSetupTreeElement);
            }
            else if (ele.Key.ApplicationId == GlobalSettings.SetupApplicationId)
            {
                type = typeof(IResourceSetupTreeElement);
            }
            CacheKey cKey = new CacheKey(type, ele.Key.ToString());

            DataModel.TreeView tree = CompassData.GetCompassData().Tree;

            TreeElement dataElement = DataCache.Get(cKey) as TreeElement;
            if (dataElement != null)
            {
                dataElement.NodeFromServer = servernode;
            }
            else
            {
                // Created from the kind and key of the fresh server node, with no further details.
                dataElement = tree.createNewNode(servernode.kind, new NodeKey(servernode.nodeKey), null , new string[]{}    , null  ) as TreeElement;
            }

            // Replaces the single empty name GetServerNode puts in, using the ancestor path built
            // by GetUpNodeNames.
            dataElement.NodeFromServer.upNodeNames = GetUpNodeNames(ele);

            DataCache.Insert(dataElement.CacheKeyObj, dataElement);

            foreach (CommonDataModel.ICommonTreeElement child in GetChilds(ele.Key))
            {
                UpdateNode(child);
            }

            if (!CompassData.SafetySystem)
            {
                if (ele.ElementType == NodeType.RESOURCE_CHANNEL)
                {
                    updateMachineChannel(ele);

                }
            }
        }

        /// <summary>
        /// Refreshes only a machine-setup copy that is already cached and returns when none exists.
        /// Its CHANNEL children are updated, and for MACHINESTATE children both the state and the
        /// channels below it.
        /// </summary>
        private static void updateMachineChannel(CommonDataModel.ICommonTreeElement ele)
        {
            PlantTreeNode servernode = GetServerNode(ele);

            TreeElement dataElement = DataCache.Get(new CacheKey(typeof(IMachineSetupTreeElement), ele.Key.ToString()))
                as TreeElement;
            if (dataElement == null)
            {
                return;
            }
            else
            {
                dataElement.NodeFromServer = servernode;
            }

            dataElement.NodeFromServer.upNodeNames = GetUpNodeNames(ele);
            DataCache.Insert(dataElement.CacheKeyObj, dataElement);

            // Children are looked up by the cached element's key, not by the incoming element's
            // key.
            foreach (CommonDataModel.ICommonTreeElement child in GetChilds(dataElement.key))
            {
                if (child.ElementType == NodeType.CHANNEL)
                {
                    UpdateNode(child);
                }
                else if (child.ElementType == NodeType.MACHINESTATE)
                {
                    UpdateNode(child);
                    foreach (CommonDataModel.ICommonTreeElement childmeas in GetChilds(child.Key))
                    {
                        if (childmeas.ElementType == NodeType.CHANNEL)
                        {
                            UpdateNode(childmeas);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used only in the safety system: cached physicals and limits are cleaned up by type, with
        /// no key, and both the details and limits pushers then push the key's database.
        /// </summary>
        public static void Refresh(NodeKey key)
        {
            if (CompassData.SafetySystem)
            {
                log.Debug("Refreshing " + key.ToString());
                DataCache.Cleanup(typeof(MeasurementPhysicalsEx));
                DataCache.Cleanup(typeof(ILimits));
                CompassData.GetCompassData().Tree.detailsPusher.Push(key.Database);
                CompassData.GetCompassData().Tree.limitsPusher.Push(key.Database);
            }
        }

        /// <summary>
        /// Raises Changed for the key only in the safety system and only when someone listens.
        /// </summary>
        public static void UpdateFrame(NodeKey key)
        {
            if (CompassData.SafetySystem && Changed != null)
            {
                Changed(key, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maps a setup element to the PlantTreeNode the tree needs. fatherKey is the parent's key,
        /// or empty without a parent, except for the plant, which hangs under the server name and
        /// is marked passive and disabled. Measurements and channels take their display name from
        /// an ancestor, "?" when it is missing. Types that are not listed keep the default kind of
        /// a new PlantTreeNode.
        /// </summary>
        public static PlantTreeNode GetServerNode(CommonDataModel.ICommonTreeElement ele)
        {
            PlantTreeNode servernode = new PlantTreeNode();

            servernode.nodeKey = ele.Key.ToString();
            servernode.nodeLine = NodeLine.XPCMM;
            servernode.nodeName = ele.ElementName;
            servernode.visible = true;
            servernode.upNodeNames = new string[] { string.Empty };
            CommonDataModel.ICommonTreeElement parent = GetParent(ele.Key);
            CommonDataModel.ICommonTreeElement root = null;

            string fk = string.Empty;
            if (parent != null)
            {
                fk = parent.Key.ToString();
                // The grandparent is only looked up when the parent is a machine-state node;
                // otherwise root stays null.
                if (parent.ElementType == NodeType.MACHINESTATE)
                {
                    root = GetParent(parent.Key);
                }
            }

            servernode.fatherKey = fk;

            if (ele.ElementType == NodeType.PLANT)
            {
                servernode.fatherKey = GlobalSettings.ServerName;
                servernode.kind = LogViewServer.NodeType.Plant;
                servernode.plantNode = new PlantNode();
                servernode.plantNode.passive = true;
                servernode.plantNode.disabled = true;
            }
            else if (ele.ElementType == NodeType.RESOURCE_MEASUREMENT)
            {
                SetupNodeDetailsSource source = new SetupNodeDetailsSource(ele.Key);

                servernode.kind = LogViewServer.NodeType.Measurement;
                servernode.measNode = new MeasurementNode();
                servernode.measNode.continuous = true;
               
                servernode.nodeName = parent != null ? parent.DisplayName : "?";
                if (source.Details != null)
                {
                    servernode.measNode.measName = source.Details.measName;
                }
                servernode.measNode.monExt = MonExt.AllMonExt;
                servernode.measNode.nodeLine = NodeLine.XPCMM;
            }
            else if (ele.ElementType == NodeType.CHANNEL)
            {
                SetupNodeDetailsSource source = new SetupNodeDetailsSource(ele.Key);

                servernode.kind = LogViewServer.NodeType.Measurement;
                servernode.measNode = new MeasurementNode();
                // Example: a channel key with machine state 8 is continuous and takes its parent's
                // name; with any other machine state it is not continuous and takes the
                // grandparent's name, which becomes "?" when the parent is not a machine-state
                // node.
                if (ele.Key.MachineState == 8)
                {
                    servernode.nodeName = parent != null ? parent.DisplayName : "?";
                    servernode.measNode.continuous = true;
                }
                else
                {
                    servernode.nodeName = root != null ? root.DisplayName : "?";
                    servernode.measNode.continuous = false;
                }
                if (source.Details != null)
                {
                    servernode.measNode.measName = source.Details.measName;
                }
                servernode.measNode.monExt = MonExt.AllMonExt;
                servernode.measNode.nodeLine = NodeLine.XPCMM;                
            }
            else if (ele.ElementType == NodeType.MACHINESTATE)
            {
                servernode.kind = LogViewServer.NodeType.MachineState;
                servernode.nodeName = parent != null ? parent.DisplayName : "?";
            }
            else if (ele.ElementType == NodeType.RESOURCE_PSEUDONODE)
            {
                servernode.kind = LogViewServer.NodeType.MachineState;
            }
            else if (ele.ElementType == NodeType.OPC_SERVER)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;
            }
            else if (ele.ElementType == NodeType.RESOURCE_CARD_SEM)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;
            }
            else if (ele.ElementType == NodeType.RESOURCE_CARD_DIO)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;
            }
            else if (ele.ElementType == NodeType.PATH_EXP)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;
            }
            else if (ele.ElementType == NodeType.MODULE_RACK_32CH || ele.ElementType == NodeType.MODULE_RACK_8CH)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;
            }
            else if (ele.ElementType == NodeType.RESOURCE_CARD_SMM)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;
            }
            else if (ele.ElementType == NodeType.RESOURCE_MODULE)
            {
                servernode.kind = LogViewServer.NodeType.Machine;
            }
            else if (ele.ElementType == NodeType.RESOURCE_CHANNEL)
            {
                servernode.kind = LogViewServer.NodeType.Channel;
            }

            // Outside the safety system this overrides every kind chosen above, so all nodes are
            // created as DoNotExist.
            if (!CompassData.SafetySystem)
            {
                servernode.kind = LogViewServer.NodeType.DoNotExist;                
            }

            return servernode;
        }

        /// <summary>
        /// Builds the server node for one pseudo measurement of a card. key is the card key, which
        /// becomes fatherKey and, with the kind's extension, the node key. The display name is the
        /// matching SMM or rack detail (application id, serial number, setup version text, or
        /// "MachineState"), and the kind's enum name in any other case, for example "Alert". The
        /// card's NodeName becomes the single ancestor name, or an empty string when the card has
        /// no details.
        /// </summary>
        private static PlantTreeNode CreatePseudoNode(string key, ResourceMeasurement kind)
        {
            CommonDataModel.SetupBaseDetails details = GetDetails(new NodeKey(key));
           
            PlantTreeNode servernode = new PlantTreeNode();
            
            servernode.nodeKey = key + ResourceItem.GetExtension(kind);
            servernode.nodeLine = NodeLine.XPCMM;
            string upnodename = kind.ToString();
            if (details is SetupSMMDetails)
            {
                if (kind == ResourceMeasurement.ApplicationId && details != null)
                {
                    upnodename = (details as SetupSMMDetails).ApplicationID;
                }
                else if (kind == ResourceMeasurement.SerialNumber && details != null)
                {
                    upnodename = (details as SetupSMMDetails).SerialNumber;
                }
                else if (kind == ResourceMeasurement.SetupVersion && details != null)
                {
                    upnodename = (details as SetupSMMDetails).SetupVersion.ToString();
                }
                else if (kind == ResourceMeasurement.MachineState && details != null)
                {
                    upnodename = "MachineState";
                }
            }
            else if (details is SetupRackDetails)
            {
                if (kind == ResourceMeasurement.ApplicationId && details != null)
                {
                    upnodename = (details as SetupRackDetails).ApplicationID;
                }
                else if (kind == ResourceMeasurement.SerialNumber && details != null)
                {
                    upnodename = (details as SetupRackDetails).SerialNumber;
                }
            }
            
            servernode.nodeName = upnodename;
            if(details != null)
            {
                servernode.upNodeNames = new string[] { details.NodeName };
            }
            else
            {
                servernode.upNodeNames = new string[] { string.Empty };
            }
            servernode.fatherKey = key;
            servernode.kind = LogViewServer.NodeType.Measurement;
           
            servernode.measNode = new MeasurementNode();
            servernode.measNode.continuous = true;
            servernode.measNode.measName = MeasName.AllMeasName;
            servernode.measNode.monExt = MonExt.AllMonExt;
            servernode.measNode.nodeLine = NodeLine.XPCMM;
            servernode.visible = true;

            return servernode;
        }

        /// <summary>
        /// Returns the display names of the ancestors from the top down, ending at the plant.
        /// Measurements and channels start from their parent, so their direct parent is left out.
        /// Example: measurement M under channel C under module X under plant P yields ["P", "X"]; X
        /// alone yields ["P"]; the plant yields an empty array.
        /// </summary>
        private static string[] GetUpNodeNames(CommonDataModel.ICommonTreeElement element)
        {
            ArrayList returnArray = new ArrayList();
            CommonDataModel.ICommonTreeElement parentElement = null;
            if (element.ElementType == NodeType.RESOURCE_MEASUREMENT
                || element.ElementType == NodeType.CHANNEL)
            {
                parentElement = GetParent(element.Key);
            }
            else
            {
                parentElement = element;
            }
            while (!parentElement.Key.IsPlantNode)
            {
                parentElement = GetParent(parentElement.Key);
                returnArray.Add(parentElement.DisplayName);
            }

            ArrayList returnArray1 = new ArrayList();
            // The walk collects names bottom-up, so this loop reverses them.
            for (int i = returnArray.Count; i > 0;i--)
            {
                returnArray1.Add(returnArray[i - 1]);
            }
            return (string[])returnArray1.ToArray(typeof(string));
        }

        #endregion

        #region view info utils

        /// <summary>
        /// Creates the tree element only when none is cached under the type chosen by the
        /// application id; an element already cached is left as it is, unlike in UpdateNode. Cards
        /// and OPC servers then raise Changed for their parent, while a measurement passes its
        /// scale range to the safety object and raises Changed for itself.
        /// </summary>
        public static void RegisterElement(CommonDataModel.ICommonTreeElement element)
        {
            Type type = typeof(ITreeElement);
            if (element.Key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
            {
                type = typeof(IMachineSetupTreeElement);
            }
            else if (element.Key.ApplicationId == GlobalSettings.SetupApplicationId)
            {
                type = typeof(IResourceSetupTreeElement);
            }

            // A cached entry that is not a TreeElement counts as missing and gets a new element.
            ITreeElement dataElement = DataCache.Get(new CacheKey(type, element.Key.ToString())) as TreeElement;
            if (dataElement == null)
            {
                PlantTreeNode servernode = GetServerNode(element);
                servernode.upNodeNames = GetUpNodeNames(element);

                dataElement = DataModel.CompassData.GetCompassData().Tree.createElementforSetup(element.ElementType, element.Key, servernode);
                DataCache.Insert(dataElement.CacheKeyObj, dataElement);
            }
            if ((element.ElementType == NodeType.RESOURCE_CARD_SEM) || (element.ElementType == NodeType.OPC_SERVER) || (element.ElementType == NodeType.RESOURCE_CARD_SMM))
            {
                if (element.ElementType == NodeType.RESOURCE_CARD_SMM)
                {
                    log.Debug("register module " + element.Key.ToString());
                }
                CommonDataModel.ICommonTreeElement pElement = GetParent(element.Key);
                NodeKey pKey = pElement != null ? pElement.Key : null;
                if (pKey != null)
                {
                    if (Changed != null)
                    {
                        Changed(pKey, EventArgs.Empty);
                    }
                }
            }

            if (element.ElementType == NodeType.RESOURCE_MEASUREMENT)
            {
                SetupMeasurementDetails details = GetDetails(element.Key) as SetupMeasurementDetails;
                if (details != null)
                {
                    SafetyObjectProvider safetyObject = new SafetyObjectProvider(dataElement);
                    safetyObject.Update(new ScaleSizeF(details.ScaleLow, details.ScaleHigh));
                }
                if (Changed != null)
                {
                    Changed(element.Key, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Undoes RegisterElement for one element. The parent key is read first, because the events
        /// below need it. Nothing happens unless a tree element is cached for the key; outside the
        /// safety system only that element is removed, and in it some types first have side
        /// effects. Types with an empty case, and types not listed, go straight to the removal at
        /// the end.
        /// </summary>
        public static void UnregisterElement(CommonDataModel.ICommonTreeElement ele)
        {
            CommonDataModel.ICommonTreeElement parent = GetParent(ele.Key);
            NodeKey nKey = null;
            if (parent != null)
            {
                 nKey = GetParent(ele.Key).Key;
            }


            Type type = typeof(ITreeElement);
            if (ele.Key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
            {
                type = typeof(IMachineSetupTreeElement);
            }
            else if (ele.Key.ApplicationId == GlobalSettings.SetupApplicationId)
            {
                type = typeof(IResourceSetupTreeElement);
            }

            ITreeElement dataElement = DataCache.Get(new CacheKey(type, ele.Key.ToString())) as ITreeElement;

            if (dataElement != null)
            {
                if (CompassData.SafetySystem)
                {
                    switch (dataElement.Type)
                    {
                        case NodeType.CHANNEL:
                            break;

                        case NodeType.MACHINESTATE:
                            break;

                        case NodeType.MODULE_RACK_32CH:
                            break;

                        case NodeType.MODULE_RACK_8CH:
                            break;

                        case NodeType.DoNotExist:
                            break;

                        case NodeType.PATH_EXP:
                            break;

                        // Closing the plant stops the OPC clients, refreshes the tree and flushes
                        // the data cached under the plant's plot key.
                        case NodeType.PLANT:
                            CompassData.GetCompassData().Tree.StopOpcClients();
                            CompassData.GetCompassData().Tree.Refresh();
                            DataCache.Flush(dataElement.PlotKey);
                            break;

                        case NodeType.RESOURCE_CARD_SMM:
                            log.Debug("unreg module " + dataElement.PlotKey);
                            // Removes the ten pseudo nodes SetupChanged registers for an SMM card,
                            // using the same extensions.
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.ApplicationId)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.SerialNumber)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.Alert)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.Danger)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.Latching)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.OK)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.TM)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.TO)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.SetupVersion)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.MachineState)));                            
                            // While a plant closes, HandleActiveState runs only once the modules
                            // table is empty; SetupChanged removes the module before calling here,
                            // so the last module deleted triggers it. During a rename it is
                            // skipped, and ChangeDatabaseName calls it for each new module;
                            // otherwise it runs for every module removed.
                            if (plantisclosing)
                            {
                                if (Modules.Count == 0)
                                {
                                    CompassData.GetCompassData().Tree.HandleActiveState(ele.Key);
                                }
                            }
                            else if (!IsRenaming)
                            {
                                CompassData.GetCompassData().Tree.HandleActiveState(ele.Key);
                            }

                            if (nKey != null)
                            {
                                if (Changed != null)
                                {
                                    Changed(nKey, EventArgs.Empty);
                                }
                            }
                            break;

                        case NodeType.RESOURCE_CARD_SEM:
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.ApplicationId)));
                            ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, ele.Key.ToString() + ResourceItem.GetExtension(ResourceMeasurement.SerialNumber)));

                            if (nKey != null)
                            {
                                if (Changed != null)
                                {
                                    Changed(nKey, EventArgs.Empty);
                                }
                            }

                            break;

                        case NodeType.OPC_SERVER:
                            if (nKey != null)
                            {
                                if (Changed != null)
                                {
                                    Changed(nKey, EventArgs.Empty);
                                }
                            }
                            break;

                        // Measurements raise Changed for themselves and then for their parent.
                        case NodeType.MEASUREMENT:
                        case NodeType.RESOURCE_MEASUREMENT:
                            {
                                if (Changed != null)
                                {
                                    Changed(ele.Key, EventArgs.Empty);
                                }
                                if (nKey != null)
                                {
                                    if (Changed != null)
                                    {
                                        Changed(nKey, EventArgs.Empty);
                                    }
                                }
                            }

                            break;
                    }                    
                }

                // Runs after any case, so every cached element is removed from the view
                // registrations, in the safety system or not.
                ViewInfoHelper.RemoveElement(ele.Key);
            }
        }
        #endregion
    }
}
