/*
 * Keeps client-side tables of the current plant's setup nodes, keyed by NodeKey: one for all nodes
 * and separate ones for OPC servers, racks, modules, machines and primary SMM measurements.
 * SetupChanged updates these tables for Add, Delete, Modify and ShowServerLog changes. Each add or
 * delete also sends an AddRegistration command to the node's own server through OnServerUpdate,
 * carrying the element, or null to remove it. Racks and modules also get pseudo nodes, one per
 * resource measurement, keyed by the owner key plus an extension. Modify drops cached plot, limit
 * and traffic-light data, rebuilds renamed tree nodes through UpdateNode, which converts elements
 * with GetServerNode and recurses over children fetched from the server, and raises Changed.
 * ChangeDatabaseName re-keys everything by deleting from the leaves up to the plant and re-adding
 * from the plant down, while the machine-state callbacks cache the state with its definitions and
 * push limits again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.CacheHandlers;
using NodeType = NorsaVex.Compass.WebServiceDef.LogViewService.NodeType;
using MeasurementNode = NorsaVex.Compass.WebServiceDef.LogViewService.MeasurementNode;

namespace NorsaVex.Compass.GridDataConverters
{
    /// <summary>
    /// Serves both as the setup-change handler and as a plugin service. All plant data sits in the
    /// instance tables below, so it lives exactly as long as the instance that received the
    /// changes.
    /// </summary>
    public class SetupChangedHandler : ISetupChangedHandler, IPluginService
    {
        private readonly ILog log = LogManager.GetLogger(typeof(SetupChangedHandler));

        //- storage for data of the current plant
        private Hashtable allstuff = new Hashtable();
        /// <summary>
        /// Type-specific subsets of AllStuff, each keyed by the element's NodeKey with the
        /// ICommonTreeElement as value. SetupChanged adds an entry only when its key is not yet
        /// present, so a repeated add keeps the first element, and it removes entries on Delete.
        /// </summary>
        private Hashtable racks = new Hashtable();
        private Hashtable opcservers = new Hashtable();
        private Hashtable modules = new Hashtable();
        private Hashtable machines = new Hashtable();
        private Hashtable primarymeasurements = new Hashtable();

        /// <summary>
        /// Backing field for Plant, holding a SetupData copy of the plant element made in
        /// SetupChanged. The Delete branch clears this field directly, so that path never runs the
        /// setter or its connector call.
        /// </summary>
        private SetupData plant = null;
        /// <summary>
        /// While true, the Plant getter reports null even though the field still holds a setup.
        /// Adding a plant element resets it to false.
        /// </summary>
        private bool plantisclosing = false;

        /// <summary>
        /// Raised by Modify handling and UpdateFrame with a NodeKey as the sender argument instead
        /// of this handler, and with an empty EventArgs.
        /// </summary>
        public event EventHandler Changed;

        //- access to the data of the current plant and all of its server nodes
        public SetupData Plant
        {
            get 
            {
                // Closing hides the plant without discarding it, so clearing PlantIsClosing makes
                // the same setup visible again.
                return PlantIsClosing ? null : plant;
            }
            private set
            {
                plant = value;

                // Tells the connector whether a plant is now available. It reads the Plant getter,
                // not the field, so PlantIsClosing also affects the result: while the flag is
                // true, even a non-null value sends false. SetupChanged clears the flag just
                // before assigning, so a plant add sends true.
                ConnectorPlugin.Instance.SetupServerConnection(Plant != null);
            }
        }
        //all important objects
        public Hashtable AllStuff { get { return allstuff; } }
        /// <summary>
        /// These properties hand out the live tables, so anything a caller adds or removes changes
        /// the handler's own state.
        /// </summary>
        public Hashtable Racks { get { return racks; } }
        public Hashtable OpcServers { get { return opcservers; } }
        public Hashtable Modules { get { return modules; } }
        public Hashtable PrimaryMeasurements { get { return primarymeasurements; } }
        public Hashtable Machines { get { return machines; } }
        /// <summary>
        /// A plain flag with no side effect. Setting it does not notify the connector; that happens
        /// only when Plant is assigned.
        /// </summary>
        public bool PlantIsClosing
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
        //- IPluginService
        public string Name { get { return typeof(ISetupChangedHandler).FullName; } }
        public string Description { get { return Name; } }
        //- ISetupChangedHandler
        public string ServiceType { get { return Name; } }
        //-
        //- Renames the database of given setup
        public List<NodeKey> ChangeDatabaseName(string olddb, string newdb)
        {
            // Re-keys every stored element to the database newdb by deleting all of them and
            // adding copies with new keys through SetupChanged. Registrations, pseudo nodes and
            // the type tables are therefore rebuilt exactly as for server-sent changes. Both loops
            // only read AllStuff into local lists, and the SetupChanged calls that modify the
            // table run only after both enumerations end.
            ArrayList others = new ArrayList();
            ArrayList oldracks = new ArrayList();
            ArrayList oldopcservers = new ArrayList();
            ArrayList oldmodules = new ArrayList();
            ICommonTreeElement oldplant = null;

            ArrayList newothers = new ArrayList();
            ArrayList newracks = new ArrayList();
            ArrayList newopcservers = new ArrayList();
            ArrayList newmodules = new ArrayList();
            ICommonTreeElement newPlant = null;
            //- seperate old node types
            foreach (NodeKey k in AllStuff.Keys)
            {

                // Old elements are wrapped with the key under which AllStuff stores them. If the
                // table holds more than one plant element, only the last one enumerated is kept
                // for the delete.
                ICommonTreeElement e = new SetupData(AllStuff[k] as ICommonTreeElement, k);
                if (e.ElementType == Compass.CommonDataModel.NodeType.Plant) oldplant = e;
                else if (e.ElementType == Compass.CommonDataModel.NodeType.TAMOpcServer) oldopcservers.Add(e);
                else if (e.ElementType == Compass.CommonDataModel.NodeType.Rack) oldracks.Add(e);
                else if (e.ElementType == Compass.CommonDataModel.NodeType.Module) oldmodules.Add(e);
                else others.Add(e);
            }
            //- seperate new node types
            foreach (ICommonTreeElement e in AllStuff.Values)
            {
                NodeKey k;
                // The new key keeps every part of the old one except the database, which becomes
                // newdb. For example, a plain node with Server srvA and NodeId 17 becomes
                // srvA/newdb/17 under the same application id. A machine-state node adds its
                // machine state as a fourth segment, and a measurement node adds machine state and
                // setup number as the fourth and fifth.
                if (e.Key.IsMeasurementNode) k = new NodeKey(e.Key.ApplicationId, string.Format("{0}/{1}/{2}/{3}/{4}", e.Key.Server, newdb, e.Key.NodeId, e.Key.MachineState, e.Key.SetupNo));
                else if (e.Key.IsMachineStateNode) k = new NodeKey(e.Key.ApplicationId, string.Format("{0}/{1}/{2}/{3}", e.Key.Server, newdb, e.Key.NodeId, e.Key.MachineState));
                else k = new NodeKey(e.Key.ApplicationId, string.Format("{0}/{1}/{2}", e.Key.Server,  newdb, e.Key.NodeId));

                // The new plant is a SetupData copy carrying the rebuilt key, just like every
                // other new element.
                if (e.ElementType == Compass.CommonDataModel.NodeType.Plant) newPlant = new SetupData(e, k);
                else if (e.ElementType == Compass.CommonDataModel.NodeType.TAMOpcServer) newopcservers.Add(new SetupData(e, k));
                else if (e.ElementType == Compass.CommonDataModel.NodeType.Rack) newracks.Add(new SetupData(e, k));
                else if (e.ElementType == Compass.CommonDataModel.NodeType.Module) newmodules.Add(new SetupData(e, k));
                else newothers.Add(new SetupData(e, k));
            }
            //remove old stuff in the right order
            SetupChanged((ICommonTreeElement[])others.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Delete);
            // Together with the call above, deletes run from the leaves upward: other nodes, then
            // modules, racks, OPC servers and finally the plant, each as its own SetupChanged
            // call.
            SetupChanged((ICommonTreeElement[])oldmodules.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Delete);
            SetupChanged((ICommonTreeElement[])oldracks.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Delete);
            SetupChanged((ICommonTreeElement[])oldopcservers.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Delete);
            SetupChanged(new ICommonTreeElement[] { oldplant }, GlobalEnum.SetupChangeType.Delete);
            //new stuff also in a special order
            SetupChanged(new ICommonTreeElement[] { newPlant }, GlobalEnum.SetupChangeType.Add); //plant first
            // Adds run in the opposite direction. The plant comes first, so Plant and the
            // connector state are set before any child registers, then OPC servers, racks, modules
            // and the rest.
            SetupChanged((ICommonTreeElement[])newopcservers.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Add);
            SetupChanged((ICommonTreeElement[])newracks.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Add);
            SetupChanged((ICommonTreeElement[])newmodules.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Add);
            SetupChanged((ICommonTreeElement[])newothers.ToArray(typeof(ICommonTreeElement)), GlobalEnum.SetupChangeType.Add);


            // The modules table now holds the re-added elements, so the returned list contains the
            // new keys. It is empty when no module was stored.
            return Modules.Values.OfType<ICommonTreeElement>().Select(item => item.Key).ToList(); ; //return all modules for the setup check
        }
        //-
        //- check setup for Version changes
        public void OnSetupVersionChanged(NodeKey smmkey, int version)
        {
            try
            {
                // CheckDevice runs only while the setup server is online. Any exception it throws
                // is written only to the debug log, so a failed check leaves no other trace.
                if (SetupLoaded()) DataModelSubsystem.SetupModelService.CheckDevice(smmkey);
            }
            catch (Exception ex) { ErrorHandler.GetInstance().Debug("CheckDevice()", ex); }
        }
        //-
        //- change the state of an SMM node
        public void OnMachineStateChanged(NodeKey smmkey, int machineState, DateTime time)
        {
            try
            {
                // The notification supplies only the index. The definitions and the timestamp are
                // filled in below, before the object is cached.
                SmmMachineState v = new SmmMachineState() { MachinesStateIndex = machineState };
                
                NodeKeyContainerQuery cmd = new NodeKeyContainerQuery(smmkey, ConnectionQueryType.SetupBaseDetails, ServerQueryAction.none);
                
                // Fetches the SMM's base details from its own server to get the current machine
                // state definitions. A null reply makes the next line throw a
                // NullReferenceException, which the catch below logs, and nothing is cached.
                var setupSMMDetails = DataModelSubsystem.ConnectionService.SendQuery<SetupSMMDetails>(smmkey.Server, cmd);
                
                v.MachineStates = setupSMMDetails.MachineStateDefinitions;
                v.TimeStamp = time;
                
                // Cached under the SMM key plus the machine-state tag. OnMachineStateNameChanged
                // reads this same key back to replay the state.
                DataCache.Insert(new CacheKey(typeof(SmmMachineState), smmkey + ResourceItem.MachineStateTag), v);

                // Once the new state is cached, ILimits entries are cleaned from the cache and a
                // PushScalarLimit command with a null argument is sent to localhost, not to the
                // SMM's server.
                DataCache.Cleanup(typeof(ILimits));

                PushScalarLimit cmdPush = new PushScalarLimit(null);
                DataModelSubsystem.ConnectionService.SendCommand("localhost", cmdPush);

                // The name comes from the SmmMachineState built above, after its definitions were
                // set. The id is the raw index from the notification.
                var newMachineStateDefinition = new MachineStateDefinition { MachineStateName = v.MachineStateName, MachineStateId = v.MachinesStateIndex };

                // The setup model hears of the new state only while the setup server is online.
                // The cache update above happens either way.
                if (SetupLoaded()) DataModelSubsystem.SetupModelService.UpdateMachineState(smmkey, newMachineStateDefinition);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("Machinestate Handling problems: ", ex);
            }
        }
        //-
        //- change the name if machine state or unbalance info arrive, too
        public void OnMachineStateNameChanged(NodeKey smmkey)
        {
            //get from cache
            SmmMachineState v = (SmmMachineState)DataCache.Get(new CacheKey(typeof(SmmMachineState), smmkey + ResourceItem.MachineStateTag));
            //cache has changed by OnMachineStateChanged
            if (v != null) OnMachineStateChanged(smmkey, v.MachinesStateIndex, v.TimeStamp);
        }
        //-
        //- handler for setup changes
        public void SetupChanged(ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType)
        {
            // Every change type is logged. A type that matches none of the branches below does
            // nothing further.
            log.Info("Changing... " + cType.ToString());
            //-
            if (cType == GlobalEnum.SetupChangeType.Add)
            {
                // Elements are processed in list order. A caller that needs parents registered
                // before children must order the list itself, as ChangeDatabaseName does.
                foreach (var ele in list)
                {
                    // An element whose key is already stored is not replaced; the first element
                    // added for a key stays in AllStuff.
                    if (!AllStuff.Contains(ele.Key))
                    {
                        AllStuff.Add(ele.Key, ele);
                    }

                    if (ele.ElementType == Compass.CommonDataModel.NodeType.Plant)
                    {
                        // A plant is handled on every add, even when its key was already present:
                        // the closing flag is cleared, Plant is replaced by a new SetupData copy,
                        // and the element is registered again.
                        PlantIsClosing = false;
                        Plant = new SetupData(ele);
                        RegisterElement(ele);

                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.TAMOpcServer)
                    {
                        // OPC servers, racks, modules, machines and SMM measurements are
                        // registered only the first time their key appears, so a repeated add
                        // sends no second registration.
                        if (!OpcServers.Contains(ele.Key))
                        {
                            OpcServers.Add(ele.Key, ele);
                            RegisterElement(ele);
                        }
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.Rack)
                    {
                        if (!Racks.Contains(ele.Key))
                        {
                            Racks.Add(ele.Key, ele);
                            RegisterElement(ele);

                            // Racks get two pseudo nodes, for application id and serial number,
                            // each registered under the rack key plus the resource's extension.
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationID);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                        }
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.Module)
                    {
                        if (!Modules.Contains(ele.Key))
                        {
                            Modules.Add(ele.Key, ele);
                            // Modules get ten pseudo nodes, registered before the module element
                            // itself. The Delete and Modify branches handle the same ten
                            // resources.
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationID);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Temperature);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Channel_Speed);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Trigger_Speed);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.RelativePhase);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Run_Idle);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Trigger_Limit);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.SetupVersion);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.MachineState);
                           
                            RegisterElement(ele);
                        }
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.Machine)
                    {
                        if (!Machines.Contains(ele.Key))
                        {
                            Machines.Add(ele.Key, ele);
                            RegisterElement(ele);
                        }
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.SMMMeasurement)
                    {
                        if (!PrimaryMeasurements.Contains(ele.Key))
                        {
                            PrimaryMeasurements.Add(ele.Key, ele);
                            RegisterElement(ele);
                        }
                    }
                    else
                    {
                        // All other element types have no table of their own and are registered on
                        // every add, with no duplicate check.
                        RegisterElement(ele);
                    }
                }
            }
            //-
            //- remove elements from setup data
            else if (cType == GlobalEnum.SetupChangeType.Delete)
            {
                foreach (var ele in list)
                {
                    //IF CURRENT SELECTED NODE IS DELETED -> SELECT PLANT NODE
                    if (DataModelSubsystem.TreeService.SelectedNode != null && DataModelSubsystem.TreeService.SelectedNode.Key == ele.Key)
                    {
                        // If the tree selection points at the element being deleted, the selection
                        // moves to the node whose key holds only that element's server name, which
                        // this code treats as the plant node.
                        var plant = DataModelSubsystem.TreeService.NodeCollection.Get(new NodeKey(ele.Key.Server));
                        DataModelSubsystem.TreeService.SelectedNode = plant;
                    }

                    if (AllStuff.Contains(ele.Key))
                    {
                        AllStuff.Remove(ele.Key);
                    }

                    if (ele.ElementType == Compass.CommonDataModel.NodeType.Plant)
                    {
                        // Only the backing field is cleared. PlantIsClosing and the connector
                        // state are left as they were.
                        plant = null;
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.TAMOpcServer)
                    {
                        if (OpcServers.Contains(ele.Key)) OpcServers.Remove(ele.Key);
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.Rack)
                    {
                        // Rack pseudo nodes are unregistered even when the rack was not in the
                        // Racks table.
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationID);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);

                        if (Racks.Contains(ele.Key)) Racks.Remove(ele.Key);
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.Module)
                    {
                        // Module removal mirrors the add: the same ten pseudo nodes are
                        // unregistered.
                        if (Modules.Contains(ele.Key)) Modules.Remove(ele.Key);

                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationID);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.Temperature);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.Channel_Speed);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.Trigger_Speed);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.RelativePhase);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.Run_Idle);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.Trigger_Limit);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.SetupVersion);
                        UnRegisterPseudoElement(ele.Key, ResourceMeasurement.MachineState);
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.Machine)
                    {
                        if (Machines.Contains(ele.Key)) Machines.Remove(ele.Key);
                    }
                    else if (ele.ElementType == Compass.CommonDataModel.NodeType.SMMMeasurement)
                    {
                        if (PrimaryMeasurements.Contains(ele.Key))
                        {
                            PrimaryMeasurements.Remove(ele.Key);
                        }
                    }

                    // Every deleted element is unregistered at the end by sending its key with a
                    // null value, whatever its type and whether or not it was stored.
                    UnregisterElement(ele);
                }
            }
            //-
            //- change information about some know elements
            else if (cType == GlobalEnum.SetupChangeType.Modify)
            {
                // These two carry state across the loop, so that at most one extra Changed event
                // is raised after all elements are processed.
                bool doNotifyMachineChange = false;
                ICommonTreeElement changedSMMElement = null;

                foreach (var ele in list)
                {
                    // Null entries are skipped with a warning instead of stopping the batch.
                    if (ele == null)
                    {
                        log.Warn("Got a null element in SetupChanged List");
                        continue;
                    }

                    // The cached physicals, limits and traffic-light info for the element are
                    // dropped by key string, so none of the old entries remain for later reads.
                    DataCache.Remove(new CacheKey(typeof(NorsaVex.Compass.DataModel.Plot.MeasurementPhysicalsEx), ele.Key.ToString()));
                    DataCache.Remove(new CacheKey(typeof(ILimits), ele.Key.ToString()));
                    DataCache.Remove(new CacheKey(typeof(TrafficLightInfo), ele.Key.ToString()));

                    // get the old element that is stored in the client
                    var element = ViewInfoHelper.GetElementfromKey(ele.Key);

                    // Tree rebuild, resubscription and scale updates happen only for elements the
                    // client already knows. The parent query and the Changed event below run for
                    // every non-null element.
                    if (element != null)
                    {
                        // A rename is detected by comparing the name shown in the tree with the
                        // new element name. UpdateNode then rebuilds the cached node and its whole
                        // subtree.
                        if (element.NameInTree != ele.ElementName) UpdateNode(ele);

                        if (ele.ElementType == Compass.CommonDataModel.NodeType.Rack)
                        {
                            //IF IT'S THE SAME ELEMENT, SO JUST NAME CHANGED
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.ApplicationID)));
                            // For racks, the message subscriptions of both pseudo nodes are
                            // dropped and the same pseudo keys are registered again.
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.SerialNumber)));
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationID);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                        }

                        if (ele.ElementType == Compass.CommonDataModel.NodeType.Module)
                        {
                            // Modules repeat this for all ten pseudo nodes. Then, if the module
                            // has a machine state, OnMachineStateNameChanged replays the cached
                            // state so its name is read again.
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.ApplicationID)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.SerialNumber)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.Temperature)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.Channel_Speed)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.Trigger_Speed)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.RelativePhase)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.Run_Idle)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.Trigger_Limit)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.SetupVersion)));
                            DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Subscribe_Messages, new NodeKey(GlobalSettings.SetupApplicationId, ele.Key + ResourceItem.GetExtension(ResourceMeasurement.MachineState)));
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.ApplicationID);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.SerialNumber);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Temperature);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Channel_Speed);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Trigger_Speed);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.RelativePhase);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Run_Idle);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.Trigger_Limit);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.SetupVersion);
                            RegisterPseudoElement(ele.Key, ResourceMeasurement.MachineState);
                            

                            if (ViewInfoHelper.HasMachineState(ele.Key)) OnMachineStateNameChanged(ele.Key); //reread machinestate name
                        }
                        else if (ele.ElementType == Compass.CommonDataModel.NodeType.MachineChannel)
                        {
                            //this is a channel, so refresh its continuous FFT measurements
                            foreach (NodeKey nk in ele.Children)
                            {
                                // Each child of a machine channel is queried for its measurement
                                // details. Only children whose measurement name is ContinuousFFT
                                // are passed to Refresh, and a null reply skips the child.
                                NodeKeyContainerQuery q = new NodeKeyContainerQuery(nk, ConnectionQueryType.SetupBaseDetails, ServerQueryAction.none);
                                var measDetails = DataModelSubsystem.ConnectionService.SendQuery<SetupMeasurementDetails>(nk.Server, q);
                                if (measDetails != null)
                                {
                                    if (measDetails.MeasName == MeasName.ContinuousFFT.ToString())
                                    {
                                        Refresh(nk);
                                    }
                                }
                            }
                        }
                        else if (ele.ElementType == Compass.CommonDataModel.NodeType.SMMMeasurement)
                        {
                            //get new scale
                            NodeKeyContainerQuery q = new NodeKeyContainerQuery(ele.Key, ConnectionQueryType.SetupBaseDetails, ServerQueryAction.none);
                            // For an SMM measurement, the server's current ScaleLow and ScaleHigh
                            // are applied through a SafetyObjectProvider built for the client-side
                            // element. Nothing changes when the query returns null.
                            SetupMeasurementDetails s = DataModelSubsystem.ConnectionService.SendQuery<SetupMeasurementDetails>(ele.Key.Server, q);

                            if (s != null)
                            {
                                SafetyObjectProvider provider = new SafetyObjectProvider(ViewInfoHelper.GetElementfromKey(ele.Key));
                                provider.Update(new ScaleSizeF(s.ScaleLow, s.ScaleHigh));
                            }
                        }
                    }

                    NodeKeyContainerQuery q1 = new NodeKeyContainerQuery(ele.Key, ConnectionQueryType.DataConverterParentTreeElement, ServerQueryAction.none);
                    // The reply is the element's parent, so Changed is raised with the parent's
                    // key, not the key of the modified element.
                    var newEle = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(ele.Key.Server, q1);

                    if (newEle != null)
                    {
                        //trigger the change event
                        if (Changed != null) Changed(newEle.Key, new EventArgs());

                        // check if this node is an SMMElement - if yes we must notify the client that also the service element will change
                        q1 = new NodeKeyContainerQuery(ele.Key, ConnectionQueryType.DataConverterParentTreeElement, ServerQueryAction.none);
                        // The parent is queried once more. Any non-null reply sets the flag, and
                        // the element stored here is the one used for the single event after the
                        // loop.
                        changedSMMElement = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(ele.Key.Server, q1);

                        // change of a value of the machinestate element in the plant view - this affects
                        // also the corresponding machine state element in the bearings tree view, we must send change event, too.
                        if (changedSMMElement != null)
                        {
                            doNotifyMachineChange = true;
                        }
                    }
                }

                // Registrations are refreshed once for the whole batch, after every element has
                // been processed.
                ViewInfoHelper.RefreshRegistrations();

                if (doNotifyMachineChange && Changed != null)
                {
                    // This second event fires at most once per call, after the registration
                    // refresh.
                    Changed(changedSMMElement.Key, new EventArgs());
                }
            }
            //-
            //- Show Server Logging
            else if (cType == GlobalEnum.SetupChangeType.ShowServerLog)
            {
                if (list[0] != null)
                {
                    // Only the first entry is used. Its key is sent as the single argument of a
                    // server-message command to that node's own server; any further entries are
                    // ignored.
                    NodeKey plantNodeKey = list[0].Key;

                    ServerCommand cmd = new ServerCommand
                    {
                        Request = ConnectionRequestType.Messaging,
                        Command = ServerCommandType.CmdSendServerMessage,
                        ArgList = new List<object> { plantNodeKey }
                    };

                    DataModelSubsystem.ConnectionService.SendCommand(plantNodeKey.Server, cmd);
                }
            }
        }
        //-
        //- update the treeelement in the datacache
        public void UpdateNode(ICommonTreeElement ele)
        {
            //get the new information
            PlantTreeNode node = GetServerNode(ele);

            //get the old node
            
            Type type = typeof(ITreeElement);
            // The cache type follows the application id. Machine setup keys use
            // IMachineSetupTreeElement, resource setup keys use IResourceSetupTreeElement, and any
            // other id uses the plain ITreeElement.
            if (ele.Key.ApplicationId == GlobalSettings.MachineSetupApplicationId) type = typeof(IMachineSetupTreeElement);
            else if (ele.Key.ApplicationId == GlobalSettings.SetupApplicationId) type = typeof(IResourceSetupTreeElement);

            CacheKey key = new CacheKey(type, ele.Key.ToString());
            NorsaVex.Compass.TreeInternals.ElementCreator creator = new NorsaVex.Compass.TreeInternals.ElementCreator();

            TreeElement oldEleFromCache = DataCache.Get(key) as TreeElement;
            if (oldEleFromCache == null)
            {
                // When nothing is cached under that key, a new element is created from the server
                // node's kind and key, so UpdateNode also inserts nodes the cache never held.
                oldEleFromCache = creator.createNewNode(node.kind, new NodeKey(node.nodeKey), null, new string[0], null) as TreeElement;
            }

            oldEleFromCache.NodeFromServer = node;
            // The server node replaces the old data wholesale. Its up-node names are then
            // recomputed from the parent chain, overriding the single empty entry that
            // GetServerNode sets.
            oldEleFromCache.NodeFromServer.upNodeNames = GetUpNodeNames(ele);

            //update (and insert new) element into cache
            DataCache.Insert(oldEleFromCache.CacheKeyObj, oldEleFromCache);

            NodeKeyContainerQuery q = new NodeKeyContainerQuery(ele.Key, ConnectionQueryType.ChildTreeElements, ServerQueryAction.none);
            // Children come from the server, not from the cache, and each one is handled by a
            // recursive call, so every descendant gets its own server queries.
            var array = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(ele.Key.Server, q);

            //update all children recursively
            foreach (var element in array)
            {
                UpdateNode(element);
            }

            if (!CompassData.SafetySystem(ele.Key) && ele.ElementType == Compass.CommonDataModel.NodeType.MachineChannel)
            {
                // Outside the safety system, machine channels also refresh their background
                // measurement children through updateMachineChannel, which works on the
                // IMachineSetupTreeElement cache entry.
                updateMachineChannel(ele);
            }
        }
        //-
        //- satisfy interface
        public void Refresh(NodeKey key) 
        {
        }
        //-

        //- inform client = view about VersionChanges
        public void UpdateFrame(NodeKey key)
        {
            // Only nodes in the safety system raise a Changed event; for any other key the call
            // does nothing.
            if (CompassData.SafetySystem(key))
            {
                if (Changed != null) Changed(key, new EventArgs());
            }
        }
        
        //-
        //- check if a given node is already cached or a pseudo-node
        public bool IsClean(string key)
        {
            // The string becomes a key under the setup application id before lookup, so a key
            // stored under another application id is not found. The method returns true only for a
            // stored key that IsPseudo does not classify as a pseudo node.
            NodeKey k = new NodeKey(GlobalSettings.SetupApplicationId, key);
            //is there really that treeelement in the cache
            if (AllStuff.ContainsKey(k))
            {
                //is it a pseudonode?
                if (!IsPseudo(key)) return true;
            }

            return false;
        }
        //- check for pseudo nodes
        public bool IsPseudo(string key)
        {
            // A key counts as pseudo when it has measurement form and its first three segments
            // name a module, rack or SMM on the server. A null server reply is treated as Unknown,
            // which gives false.
            NodeKey k = GetSmmKeyFromPseudo(key);
            if (k != null)
            {
                NodeKeyContainerQuery q = new NodeKeyContainerQuery(k, ConnectionQueryType.DataConverterTreeElementNodeType, ServerQueryAction.none);
                Compass.CommonDataModel.NodeType type = DataModelSubsystem.ConnectionService.SendQuery<EnumContainer<Compass.CommonDataModel.NodeType>>(k.Server, q)?.Enum ?? Compass.CommonDataModel.NodeType.Unknown;

                return (type == Compass.CommonDataModel.NodeType.Module || type == Compass.CommonDataModel.NodeType.Rack || type == Compass.CommonDataModel.NodeType.Smm);
            }
            
            return false;
        }

        //-

        public NodeKey GetSmmKeyFromPseudo(string key)
        {
            // Keys that are not measurement keys have no SMM part and yield null. For a
            // measurement key, the first three slash-separated segments are kept, so a/b/c/d/e
            // becomes a/b/c under the setup application id.
            if (new NodeKey(key).IsMeasurementNode)
            {
                string[] s = key.ToString().Split('/');
                return new NodeKey(GlobalSettings.SetupApplicationId, string.Format("{0}/{1}/{2}", s[0], s[1], s[2]));
            }
            else
            {
                return null;
            }
        }

        //- inform the cache about elements
        private void RegisterElement(ICommonTreeElement element)
        {
            // Registration and removal use the same AddRegistration command; they differ only in
            // the value sent, the element itself or null.
            OnServerUpdate(typeof(ICommonTreeElement), element.Key, element);
        }
        //-
        //- remove element from the cache
        private void UnregisterElement(ICommonTreeElement element)
        {
            OnServerUpdate(typeof(ICommonTreeElement), element.Key, null);
        }
        //-
        //-
        private void RegisterPseudoElement(NodeKey key, ResourceMeasurement resource)
        {
            // Pseudo keys are the owner key followed by the resource's extension, always under the
            // setup application id. The value sent is the resource enum, and
            // UnRegisterPseudoElement sends null for the same key.
            NodeKey k = new NodeKey(GlobalSettings.SetupApplicationId, key + ResourceItem.GetExtension(resource));
            OnServerUpdate(typeof(ResourceNodeElement), k, resource);
        }
        private void UnRegisterPseudoElement(NodeKey key, ResourceMeasurement resource)
        {
            NodeKey k = new NodeKey(GlobalSettings.SetupApplicationId, key + ResourceItem.GetExtension(resource));
            OnServerUpdate(typeof(ResourceNodeElement), k, null);
        }
        //-
        //- call the server on delete or create information
        private void OnServerUpdate(Type type, NodeKey nodeKey, object newValue)
        {
            // The argument list is type, key and value, in that order. The command goes to the
            // server named in the key, so each node is registered on its own server.
            ServerCommand cmd = new ServerCommand
            {
                Command = ServerCommandType.AddRegistration,
                Request = ConnectionRequestType.Messaging,
                ArgList = new List<object> { type, nodeKey, newValue }
            };

            DataModelSubsystem.ConnectionService.SendCommand(nodeKey.Server, cmd);
        }
        //-
        private bool SetupLoaded()
        {
            // Setup counts as loaded when the configured setup server reports online; no local
            // state is checked.
            return DataModelSubsystem.ConnectionService.IsServerOnline(GlobalSettings.SetupOnlineServer);
        }

        private void updateMachineChannel(ICommonTreeElement ele)
        {
            PlantTreeNode node = GetServerNode(ele);
            
            // The server node is built first, but nothing is written unless the channel is already
            // cached as an IMachineSetupTreeElement.
            TreeElement element = DataCache.Get(new CacheKey(typeof(IMachineSetupTreeElement), ele.Key.ToString())) as TreeElement;
            
            if (element == null) return;
            
            element.NodeFromServer = node;
            element.NodeFromServer.upNodeNames = GetUpNodeNames(ele);

            //update (and insert new) element into cache
            DataCache.Insert(element.CacheKeyObj, element);

            // The child query uses the key of the cached element, not the key of the element
            // passed in.
            NodeKeyContainerQuery q = new NodeKeyContainerQuery(element.key, ConnectionQueryType.ChildTreeElements, ServerQueryAction.none);
            var array = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(element.key.Server, q);

            //update all children recursively
            foreach (var el in array)
            {
                // Only background measurements and background channel folders are updated. For a
                // folder, its measurement children are fetched and updated as well; other child
                // types are left alone.
                if (el.ElementType == Compass.CommonDataModel.NodeType.HintergrundMeasurement)
                {
                    UpdateNode(el);
                }
                else if (el.ElementType == Compass.CommonDataModel.NodeType.HintergrundChannelFolder)
                {
                    UpdateNode(el);
                    
                    q = new NodeKeyContainerQuery(el.Key, ConnectionQueryType.ChildTreeElements, ServerQueryAction.none);
                    var arr = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(el.Key.Server, q);
                    
                    foreach (var e in arr)
                    {
                        //update all children recursively
                        if (e.ElementType == Compass.CommonDataModel.NodeType.HintergrundMeasurement)
                        {
                            UpdateNode(e);
                        }
                    }
                }
            }
        }
        //-
        //- calculate the list of updnodes
        private static string[] GetUpNodeNames(ICommonTreeElement element)
        {
            //get the parent object
            ArrayList list = new ArrayList();

            ICommonTreeElement pE = null;
            //get the parent object of the measurementnode and get the full name of the machinechannel

            if (element.ElementType == Compass.CommonDataModel.NodeType.SMMMeasurement || element.ElementType == Compass.CommonDataModel.NodeType.HintergrundMeasurement)
            {
                // For SMM and background measurements the walk starts at the parent, so neither
                // the measurement's name nor its parent's name is collected. Any other element
                // starts from itself, and its own name is not collected.
                NodeKeyContainerQuery q1 = new NodeKeyContainerQuery(element.Key, ConnectionQueryType.DataConverterParentTreeElement, ServerQueryAction.none);
                pE = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(element.Key.Server, q1);
            }
            else
            {
                pE = element;
            }
            //iterate to the machinechannel
            while (!pE.Key.IsPlantNode)
            {
                NodeKeyContainerQuery q = new NodeKeyContainerQuery(pE.Key, ConnectionQueryType.DataConverterParentTreeElement, ServerQueryAction.none);
                // Each step asks the original element's server for the parent of the current node
                // and records that parent's display name. The walk stops once that parent is the
                // plant, so the plant's name is collected last. Starting from a plant node yields
                // an empty array.
                pE = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(element.Key.Server, q);

                list.Add(pE.DisplayName);
            }
            //reverse up nodes
            ArrayList newlist = new ArrayList();
            while (list.Count > 0)
            {
                // Reverses the names so the array runs from the plant downward. For example, a
                // channel under machine M under plant P collects M then P and returns P, M.
                newlist.Add(list[list.Count - 1]);
                list.RemoveAt(list.Count - 1);
            }

            return (string[])newlist.ToArray(typeof(string));
        }
        //-
        //converter function
        private static PlantTreeNode GetServerNode(ICommonTreeElement ele)
        {
            // Defaults that the type branches below may override: line4, visible, a single empty
            // up-node name, and the element's own name.
            var node = new PlantTreeNode();
            node.nodeKey = ele.Key.ToString();
            node.nodeLine = NodeLine.line4;
            node.nodeName = ele.ElementName;
            node.visible = true;
            node.upNodeNames = new string[]{string.Empty};

            NodeKeyContainerQuery q = new NodeKeyContainerQuery(ele.Key, ConnectionQueryType.DataConverterParentTreeElement, ServerQueryAction.none);
            // The parent's key becomes fatherKey, or stays empty when the server returns no
            // parent. A background channel folder as parent leads one more level up, to the
            // channel element used below to name non-primary background measurements.
            var parentEle = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(ele.Key.Server, q);

            ICommonTreeElement chEle = null;
            string pKey = string.Empty;
            if (parentEle != null)
            {
                pKey = parentEle.Key.ToString();

                if (parentEle.ElementType == Compass.CommonDataModel.NodeType.HintergrundChannelFolder)
                {
                    q = new NodeKeyContainerQuery(parentEle.Key, ConnectionQueryType.DataConverterParentTreeElement, ServerQueryAction.none);
                    chEle = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(parentEle.Key.Server, q);
                }
            }

            node.fatherKey = pKey;

            if (ele.ElementType == Compass.CommonDataModel.NodeType.Plant)
            {
                // The plant hangs below the configured setup server name and is marked passive and
                // disabled.
                node.fatherKey = GlobalSettings.SetupServerName;
                node.kind = NodeType.Root;
                node.plantNode = new PlantNode();
                node.plantNode.passive = true;
                node.plantNode.disabled = true;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.SMMMeasurement)
            {
                var v = new SetupNodeDetailsSource(ele.Key);

                node.kind = NodeType.MeasurmentNode;
                node.measNode = new MeasurementNode();
                node.measNode.continuous = true;
                // SMM measurements are shown under their parent's display name, or ? when there is
                // no parent. The measurement name is copied only when the details source has
                // details.
                node.nodeName = parentEle != null ? parentEle.DisplayName : "?";
                if (v.Details != null) node.measNode.measName = ((NodeDetailsEx2)v.Details).measName;
                node.measNode.monExt = MonExt.ShowMonitoring;
                node.measNode.nodeLine = NodeLine.line4;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.HintergrundMeasurement)
            {
                var v = new SetupNodeDetailsSource(ele.Key);

                node.kind = NodeType.MeasurmentNode;
                node.measNode = new MeasurementNode();

                // Background measurements of the primary machine state take the parent's name and
                // are continuous. All others take the name of the channel above the folder and are
                // not continuous.
                if (ele.Key.MachineState == DataModel.MachineState.PrimaryMachineState)
                {
                    node.nodeName = parentEle != null ? parentEle.DisplayName : "?";
                    node.measNode.continuous = true;
                }
                else
                {
                    node.nodeName = chEle != null ? chEle.DisplayName : "?";
                    node.measNode.continuous = false;
                }

                if (v.Details != null) node.measNode.measName = ((NodeDetailsEx2)v.Details).measName;
                node.measNode.monExt = MonExt.ShowMonitoring;
                node.measNode.nodeLine = NodeLine.line4;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.HintergrundChannelFolder)
            {
                node.kind = NodeType.MeasurmentFld;
                node.nodeName = parentEle != null ? parentEle.DisplayName : "?";
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.MachineStateMeasurementFolderFolder)
            {
                node.kind = NodeType.MeasurmentFld;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.TAMOpcServer)
            {
                // OPC servers, nodes, OPC nodes, racks, modules and channels all map to Server. A
                // type not listed here keeps the kind's default value.
                node.kind = NodeType.Server;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.Node)
            {
                node.kind = NodeType.Server;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.OpcNode)
            {
                node.kind = NodeType.Server;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.Rack)
            {
                node.kind = NodeType.Server;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.Module)
            {
                node.kind = NodeType.Server;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.Channel)
            {
                node.kind = NodeType.Server;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.Machine)
            {
                node.kind = NodeType.Machine;
            }
            else if (ele.ElementType == Compass.CommonDataModel.NodeType.MachineChannel)
            {
                node.kind = NodeType.MachineChannel;
            }

            // This last rule shows any node whose key is not in the safety system as Server,
            // whatever kind the branches above chose, plant and measurement nodes included.
            if (!CompassData.SafetySystem(new NodeKey(node.nodeKey)))
            {
                node.kind = NodeType.Server;
            }

            return node;
        }

        private static PlantTreeNode CreatePseudoNode(string key, ResourceMeasurement kind)
        {
            // Builds a tree node for one pseudo resource of a rack or SMM. Its key is the owner
            // key plus the resource extension, and its parent is the owner key.
            NodeKey k = new NodeKey(key);

            NodeKeyContainerQuery q = new NodeKeyContainerQuery(k, ConnectionQueryType.SetupBaseDetails, ServerQueryAction.none);
            // The owner's base details decide the label. A null reply leaves the enum name as the
            // label and a single empty up-node name.
            SetupBaseDetails b = DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(k.Server, q);
            
            PlantTreeNode node = new PlantTreeNode();
            node.nodeKey = key + ResourceItem.GetExtension(kind);
            node.nodeLine = NodeLine.line4;
            
            
            // The label defaults to the resource's enum name. SMM details supply the application
            // id, serial number or setup version, and MachineState gets a fixed text. Rack details
            // supply only application id and serial number, and every other resource keeps the
            // enum name.
            string displayName = kind.ToString();

            if (b is SetupSMMDetails)
            {
                if (kind == ResourceMeasurement.ApplicationID && b != null) displayName = (b as SetupSMMDetails).ApplicationID;
                else if (kind == ResourceMeasurement.SerialNumber && b != null) displayName = (b as SetupSMMDetails).SerialNumber;
                else if (kind == ResourceMeasurement.SetupVersion && b != null) displayName = (b as SetupSMMDetails).SetupVersion.ToString();
                else if (kind == ResourceMeasurement.MachineState && b != null) displayName = "MachineState";
            }
            else if (b is SetupRackDetails)
            {
                if (kind == ResourceMeasurement.ApplicationID && b != null) displayName = (b as SetupRackDetails).ApplicationID;
                else if (kind == ResourceMeasurement.SerialNumber && b != null) displayName = (b as SetupRackDetails).SerialNumber;
            }

            node.nodeName = displayName;

            if (b != null)
            {
                // The owner's node name becomes the only up-node name.
                node.upNodeNames = new string[] { b.NodeName };
            }
            else
            {
                node.upNodeNames = new string[] { string.Empty };
            }

            node.fatherKey = key;
            // Every pseudo node is a continuous, visible measurement node with LastProcessInfo as
            // its measurement name.
            node.kind = NodeType.MeasurmentNode;
            node.measNode = new MeasurementNode();
            node.measNode.continuous = true;
            node.measNode.measName = MeasName.LastProcessInfo;
            node.measNode.monExt = MonExt.ShowMonitoring;
            node.measNode.nodeLine = NodeLine.line4;
            node.visible = true;

            return node;
        }
    }
}
