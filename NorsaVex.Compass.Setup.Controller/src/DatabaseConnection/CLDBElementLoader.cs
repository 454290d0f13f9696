/*
 * Builds in-memory setup element trees (devices, channels, machines, machine states and
 * measurements) from setup nodes fetched through provider objects keyed by NodeKey. Callers either
 * queue a load with LoadNode, which runs on the thread pool and reports the element or exception
 * through the constructor's callback, or call LoadNodeS, which loads on the calling thread and
 * returns null on failure. Every top-level load creates a throwaway plant and data model that acts
 * as a cache: loaders look up existing elements by id or key before creating new ones, so shared
 * parents are built once per load. LoadElement dispatches on the node's type, and loaders recurse
 * into each other: a channel loads its owning module, and a measurement loads its channel, machine
 * state, referenced channels and trigger measurements. Elements are created from layout files,
 * given database values, and then filled in by a matching handler's Load or LoadParticle.
 */
#region Using directives

using System;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

#endregion

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
    /// <summary>
    /// Class to create element trees from nodes in the database.
    /// </summary>
    public class CLDBElementLoader
    {
        /// <summary>
        /// Delegate to be called when the element is loaded.
        /// </summary>
        public delegate void LoadCallback(CLElementBase elem, Exception exception);

        /// <summary>
        /// Set only by the constructor and may be null; StartLoad checks it before invoking, so a
        /// loader built without a callback still runs queued loads but discards their results.
        /// </summary>
        private LoadCallback _CallBack;

        /// <summary>
        /// Construtor.
        /// </summary>
        public CLDBElementLoader(LoadCallback callBack)
        {
            _CallBack = callBack;
        }

        /// <summary>
        /// Load a single node.
        /// </summary>
        public void LoadNode(NodeKey key)
        {
            // Returns at once; the load runs on a thread-pool thread, and the callback is invoked
            // on that same pool thread, so the caller must not assume it runs on the thread that
            // called LoadNode.
            ThreadPool.QueueUserWorkItem(new WaitCallback(StartLoad), key);
        }

        /// <summary>
        /// Load a node directly.
        /// </summary>
        public CLElementBase LoadNodeS(NodeKey key)
        {
            // Runs on the calling thread and does not take the static lock. Any exception is
            // swallowed and turned into null, and an unrecognised node type also yields null, so
            // callers cannot tell these two cases apart.
            try
            {
                return LoadElement(key);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Static, so it is shared by every loader instance: all queued background loads in the
        /// process run one after another rather than in parallel.
        /// </summary>
        private static object locker = new object();

        /*
		  * StartLoad for elements on the tree
		  */
        private void StartLoad(object state)
        {
            // The lock is held until the callback returns, so the next queued load starts only
            // after the previous callback has finished.
            lock (locker)
            {
                // If the queued state is not a NodeKey this yields null; LoadElement then fails on
                // key.Database, and that exception is delivered to the callback rather than
                // escaping the pool thread.
                NodeKey nodeKey = state as NodeKey;
                CLElementBase newElement = null;
                Exception exc = null;
                try
                {
                    newElement = LoadElement(nodeKey);
                }
                catch (Exception e)
                {
                    exc = e;
                }
                finally
                {
                    // Running the callback in finally means it fires for both success and failure;
                    // for an unrecognised node type both arguments are null.
                    if (_CallBack != null)
                    {
                        _CallBack(newElement, exc);
                    }
                }
            }
        }

        /// <summary>
        /// Load an element from an arbitrary node key.
        /// </summary>
        private CLElementBase LoadElement(NodeKey key)
        {
            // A fresh plant and data model are made for each top-level load, so the element cache
            // that later lookups rely on only spans one load. The database name comes from the
            // key's Database part, and the model's node name from its Server part.
            CLPlant dummyPlant = new CLPlant("DummyPlant", false) { DatabaseName = key.Database };
            CLDataModel owningModel = new CLDataModel(false) { IsDummy = true };
            owningModel.NodeName = key.Server;
            dummyPlant.Owner = owningModel;
            return LoadElement(key, dummyPlant);
        }

        /// <summary>
        /// Load an element from an arbitrary node key.
        /// </summary>
        /// <param name="dummyPlant">dummyplant will be used as a cache for previsously loaded elements.</param>
        private CLElementBase LoadElement(NodeKey key, CLPlant dummyPlant)
        {
            // The provider pattern used throughout: a request is issued only when the provider has
            // not already loaded its data, and the node is read afterwards.
            NodeProvider nodeProv = new NodeProvider(key);
            if (!nodeProv.IsLoaded)
                nodeProv.DoSRequest(true);
            ServerSetupNode node = nodeProv.Node;
            // Measurement, channel, machine and SMM nodes are recognised by their class, with
            // measurements split further by NodeType; VIM and Imex nodes are recognised only by
            // NodeType, and anything else falls through to null.
            if (node is MeasServerSetupNode)
            {
                if (node.NodeType == SetupNodeType.AdaptedMeasurement)
                {
                    return LoadAdaptedMeasurement(node as MeasServerSetupNode, dummyPlant);
                }
                else
                {
                    return LoadPrimaryMeasurement(node as MeasServerSetupNode, dummyPlant);
                }
            }
            else if (node is ChannelServerSetupNode)
            {
                return LoadChannelNode(node as ChannelServerSetupNode, dummyPlant);
            }
            else if (node is MachineServerSetupNode)
            {
                return LoadMachineNode(node as MachineServerSetupNode, key, dummyPlant);
            }
            else if (node is SmmServerSetupNode)
            {
                return LoadSMMNode(node as SmmServerSetupNode, key, dummyPlant);
            }
            else if (node.NodeType == SetupNodeType.Vim)
            {
                return LoadVimNode(node, key, dummyPlant);
            }
            else if (node.NodeType == SetupNodeType.ImexNode)
            {
                return LoadImexNodeNode(node, key, dummyPlant);
            }
            else if (node == null)
            {
                throw new Exception("NodeProvider found NULL element");
            }
            else
            {
                // Node types without a loader produce null instead of an exception; LoadNodeS and
                // the callback pass this null on unchanged.
                return null;
            }
        }

        /// <summary>
        /// Loads an adapted measurement together with everything it hangs under or refers to: its
        /// channel, machine state, tacho or referenced channels, formula inputs and trigger
        /// measurements. The result is cached in the dummy plant under its tree key.
        /// </summary>
        private CLAdaptedMeasurement LoadAdaptedMeasurement(MeasServerSetupNode node, CLPlant dummyPlant)
        {
            // Adapted measurements are keyed with DefaultApplicationId, while primary measurements
            // use SetupApplicationId; the cache lookup only matches elements registered under the
            // same key form.
            NodeKey treeKey = new NodeKey(GlobalSettings.DefaultApplicationId, node.NodeKey);
            CLAdaptedMeasurement adaptedMeasurement = dummyPlant.FindNodeByKey(treeKey.ToString()) as CLAdaptedMeasurement;
            if (adaptedMeasurement != null)
                return adaptedMeasurement;
            MeasurementProvider measProv = new MeasurementProvider(treeKey);
            if (!measProv.IsLoaded)
                measProv.DoSRequest(true);

            // create a dummy Channel with the ResourceId set in its settings
            CLDBChannelHandler channelHandler = new CLDBChannelHandler(new CLChannel());
            // The handler wraps a throwaway channel only so that the setup data read here can
            // later be queried by machine-state index and setup number (GetAdaptedMeasurementSetup
            // and GetAdaptedMeasurementMaxSetupNumber).
            channelHandler.SetSetupDataNative(measProv.Channel.Channel);

            // The parent chain is walked upwards: the measurement's parent is a machine-state
            // node, and its parent is the channel. The cast throws InvalidCastException if the
            // parent is not an MSServerSetupNode.
            NodeKey machineKey = new NodeKey(node.ParentKey);
            NodeProvider nodeProv = new NodeProvider(machineKey);
            if (!nodeProv.IsLoaded)
                nodeProv.DoSRequest(true);
            MSServerSetupNode msNode = (MSServerSetupNode)nodeProv.Node;
            NodeKey channelKey = new NodeKey(msNode.ParentKey);
            // An already loaded channel is reused by id; otherwise loading it also builds its
            // owning module and, where applicable, its machine.
            CLChannel channel = (CLChannel)dummyPlant.FindNodeById(channelKey.NodeId);
            if (channel == null)
            {
                NodeProvider channelServerNodeProv = new NodeProvider(channelKey);
                if (!channelServerNodeProv.IsLoaded)
                    channelServerNodeProv.DoSRequest(true);
                ChannelServerSetupNode channelServerNode = (ChannelServerSetupNode)channelServerNodeProv.Node;
                channel = LoadChannelNode(channelServerNode, dummyPlant);
            }

            #region MachineState
            // The machine state is looked up by a local key built from the machine-state node key,
            // e.g. NodeId 12 and MachineState 3 give "//12/3".
            CLMachineState machineState = (CLMachineState)dummyPlant.FindNodeByLocalKey(string.Format("//{0}/{1}", machineKey.NodeId, machineKey.MachineState));
            if (machineState == null)
            {
                // A new machine state is built from its layout with a fresh, empty setup object;
                // it only reaches the tree if the channel's slot below is still empty.
                CLMachineStateSetup machineStateSetup = new CLMachineStateSetup();
                XLSetupBase layoutFile = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachineState));
                if (layoutFile == null)
                    throw new BaseException("Layoutfile for MachineState is missing!");
                machineState = CLXmlSetup.CreateElement(layoutFile) as CLMachineState;
                if (machineState == null)
                    throw new BaseException("Error creating MachineState element!");
                machineState.MachineStateSetup = machineStateSetup;
            }
            // The machine-state node's TreeNodeIndex is the slot index in the channel's
            // machine-state list; an occupied slot is left untouched.
            if (channel.MachineStateList[msNode.TreeNodeIndex] == null)
                channel.Insert(msNode.TreeNodeIndex, machineState);
            #endregion

            #region AdaptedMeasurement
            // The layout is chosen from the measurement name, with a separate virtual layout when
            // the hierarchy handler reports this node as virtual in the loaded channel data.
            EAdaptedMeasurementType tmpType = CLDatabaseHelper.GetAdaptedMeasurementTypeFromMeasName(node.MeasurementData.MeasName);
            XLSetupBase amLayout = CLDBHierarchyHandler.IsVirtual(measProv.Channel.Channel, node.NodeKey) ? CLController.Instance.LayoutFileProvider.GetVirtualAdaptedMeasurementLayout(tmpType) : CLController.Instance.LayoutFileProvider.GetAdaptedMeasurementLayout(tmpType);
            if (amLayout == null)
                throw new BaseException("Layoutfile for AdaptedMeasurement is missing!");
            adaptedMeasurement = CLXmlSetup.CreateElement(amLayout) as CLAdaptedMeasurement;
            if (adaptedMeasurement == null)
                throw new BaseException("Error creating AdaptedMeasurement element!");
            // Only Active and NodeId are set here; all other values come from the handler's Load
            // after the referenced elements are in place.
            adaptedMeasurement.Active = node.Enabled;
            adaptedMeasurement.NodeId = node.NodeId;
            // The measurement is inserted into the tree before its references are loaded, so it is
            // already present while those nested loads run.
            if (machineState.ElementList[node.TreeNodeIndex] == null)
                machineState.Insert(node.TreeNodeIndex, adaptedMeasurement);
            #endregion

            // Setup numbers are one-based and tree indices zero-based, so TreeNodeIndex 0 asks for
            // setup number 1 within the machine state at msNode.TreeNodeIndex.
            MeasurementSetup measSetup = channelHandler.GetAdaptedMeasurementSetup(msNode.TreeNodeIndex, node.TreeNodeIndex + 1);

            // load the referenced channels/meas for special measurements
            if (measSetup is dut)
            {
                // Both the tacho channel and the Y channel are loaded by id; LoadChannelFromId
                // ignores negative ids, so an unset reference does no work.
                LoadChannelFromId(channelKey, (measSetup as dut).TachoChannelId, dummyPlant);
                LoadChannelFromId(channelKey, (measSetup as dut).YChannel, dummyPlant);
            }
            else if (measSetup is svs)
            {
                // For this type the typed property is read first and the generic parameter is used
                // only when it is empty; each non-empty key then loads its referenced measurement
                // as a trigger.
                string monitorScalar = (measSetup as svs).MonitorScalar;
                if (string.IsNullOrEmpty(monitorScalar))
                {
                    monitorScalar = GetGenericParameterValue(measSetup.GenericParameters, EAdaptedMeasurementParameterNames.MonitorScalar);
                }
                if (!string.IsNullOrEmpty(monitorScalar))
                {
                    LoadTriggerMeasurement(treeKey, channelKey, monitorScalar, dummyPlant);
                }

                string refScalar = (measSetup as svs).ReferenceScalar;
                if (string.IsNullOrEmpty(refScalar))
                {
                    refScalar = GetGenericParameterValue(measSetup.GenericParameters, EMeasurementParameterNames.ReferenceScalar);
                }
                if (!string.IsNullOrEmpty(refScalar))
                {
                    LoadTriggerMeasurement(treeKey, channelKey, refScalar, dummyPlant);
                }
            }
            else if (measSetup is gdc)
            {
                // Only the tacho channel is referenced by this setup type.
                LoadChannelFromId(channelKey, (measSetup as gdc).TachoChannelId, dummyPlant);
            }
            else if (measSetup is cs)
            {
                // The formula is tokenised with the element's own expression parameter. PATH
                // tokens resolve their targets, and INPUT tokens name a measurement whose id is
                // the token text after its first character; that measurement is loaded and
                // registered with the expression.
                CLFormulaParameter paramExpression = adaptedMeasurement.ParameterList[EAdaptedMeasurementParameterNames.Expression] as CLFormulaParameter;
                foreach (CLFormulaToken token in paramExpression.Expression.ParseString((measSetup as cs).Formula))
                {
                    if (token.TokenType == EFormulaToken.PATH)
                    {
                        token.FindTarget();
                    }
                    if (token.TokenType == EFormulaToken.INPUT)
                    {
                        string dummyMeasurementId = token.TokenString.Substring(1);
                        NodeProvider measNodeProv = new NodeProvider(CLDatabaseHelper.GetNodeKey(treeKey, dummyMeasurementId));
                        if (!measNodeProv.IsLoaded)
                            measNodeProv.DoSRequest(true);
                        MeasServerSetupNode measNode = measNodeProv.Node as MeasServerSetupNode;
                        CLElementBase measElement = null;
                        if (measNode.NodeType == SetupNodeType.PrimaryMeasurement)
                        {
                            measElement = LoadPrimaryMeasurement(measNode, dummyPlant);
                        }
                        else if (measNode.NodeType == SetupNodeType.AdaptedMeasurement)
                        {
                            measElement = LoadAdaptedMeasurement(measNode, dummyPlant);
                        }
                        // A node that is neither primary nor adapted still gets registered, but
                        // with a null element.
                        paramExpression.AddDummyMeasurement(dummyMeasurementId, measElement);
                    }
                }
            }
            else if (measSetup is autospectrum)
            {
                // The tacho channel is needed only in RPM mode; in other frequency modes no
                // channel is loaded.
                if ((measSetup as autospectrum).Mode == FrequencyMode.RPM)
                {
                    LoadChannelFromId(channelKey, (measSetup as autospectrum).TachoChannelId, dummyPlant);
                }
            }
            else if (measSetup is ScalarMeasurementSetup)
            {
                // Defaults to the current setup, so for non-phase scalar types the tacho load
                // after the branch acts on this measurement's own setup.
                MeasurementSetup tempMeasSetup = measSetup;
                // find preceding xVa measurement and load channel
                CLAdaptedMeasurement lastScalarAM = null;
                // Phase measurements depend on a preceding measurement of one of the five listed
                // types, which is searched for and added to the tree if missing.
                if (measSetup is x1ph || measSetup is x2ph || measSetup is xxph || measSetup is xyph)
                {
                    // Setup numbers are scanned from 1 up to and including the maximum, e.g. a
                    // maximum of 4 checks setups 1, 2, 3 and 4.
                    int amSetupNums = channelHandler.GetAdaptedMeasurementMaxSetupNumber(msNode.TreeNodeIndex);
                    for (int setupNum = 1; setupNum <= amSetupNums; setupNum++)
                    {
                        tempMeasSetup = channelHandler.GetAdaptedMeasurementSetup(msNode.TreeNodeIndex, setupNum);
                        if (tempMeasSetup is x1ma || tempMeasSetup is x2ma || tempMeasSetup is xxma || tempMeasSetup is xyma || tempMeasSetup is xh2ma)
                        {
                            // if Measurement in treeview is already there, then break
                            if (machineState.ElementList[setupNum - 1] != null)
                                break;
                            // otherwise add Measurement to treeview
                            EAdaptedMeasurementType layoutTypeEnum = CLDatabaseHelper.GetAdaptedMeasurementTypeFromMeasName(tempMeasSetup.Measname);
                            XLSetupBase amLayoutFile = CLController.Instance.LayoutFileProvider.GetAdaptedMeasurementLayout(layoutTypeEnum);
                            if (amLayoutFile == null)
                                throw new BaseException("Layoutfile for AdaptedMeasurement is missing!");
                            lastScalarAM = CLXmlSetup.CreateElement(amLayoutFile) as CLAdaptedMeasurement;
                            if (lastScalarAM == null)
                                throw new BaseException("Error creating AdaptedMeasurement element!");
                            // Setup number n goes into slot n - 1, e.g. setup 2 into slot 1, which
                            // matches the occupancy check above.
                            machineState.Insert(setupNum - 1, lastScalarAM);
                            // load channel with TachoChannelId
                            LoadTachoChannel(tempMeasSetup, channelKey.ToString(), dummyPlant);
                            // load trigger if preceeding scalar was found
                            CLDBAdaptedMeasurementHandler scalarHandler = new CLDBAdaptedMeasurementHandler(lastScalarAM);
                            // Only the first matching setup is handled; the loop stops here
                            // whether the element was created or already present.
                            scalarHandler.Load(tempMeasSetup);
                            break;
                        }
                    }
                }
                // After the loop this holds the found setup, or the last setup scanned if none
                // matched, or the original setup for non-phase types; LoadTachoChannel only acts
                // when it is one of its listed types.
                LoadTachoChannel(tempMeasSetup, channelKey.ToString(), dummyPlant);
            }

            // load the triggers from referenced measurements
            string triggerKey = GetGenericParameterValue(measSetup.GenericParameters, EAdaptedMeasurementParameterNames.ParentLocalKey);
            // Both the parent and trigger references are read from generic parameters; a missing
            // parameter gives null, which LoadTriggerMeasurement ignores.
            LoadTriggerMeasurement(treeKey, channelKey, triggerKey, dummyPlant);
            triggerKey = GetGenericParameterValue(measSetup.GenericParameters, EAdaptedMeasurementParameterNames.TriggerLocalKey);
            LoadTriggerMeasurement(treeKey, channelKey, triggerKey, dummyPlant);

            // The handler fills the element only after its channel, machine state and references
            // are in the tree.
            CLDBAdaptedMeasurementHandler measHandler = new CLDBAdaptedMeasurementHandler(adaptedMeasurement);
            measHandler.Load(measSetup);

            // call NodeName setter in order to update presentation
            adaptedMeasurement.NodeName = adaptedMeasurement.NodeName;

            return adaptedMeasurement;
        }

        /// <summary>
        /// Loads the channel and, if it is an adapted measurement, the measurement named by a
        /// referenced key. Null or empty keys are ignored, and any failure is logged instead of
        /// being thrown.
        /// </summary>
        private void LoadTriggerMeasurement(NodeKey measNodeKey, NodeKey channelNodeKey, string triggerNodeKey, CLPlant dummyPlant)
        {
            if (!string.IsNullOrEmpty(triggerNodeKey))
            {
                try
                {
                    // The NodeId of the referenced key is used as a channel id when nothing with
                    // that id is in the plant yet.
                    if (dummyPlant.FindNodeById(new NodeKey(triggerNodeKey).NodeId) == null)
                    {
                        LoadChannelFromId(channelNodeKey, new NodeKey(triggerNodeKey).NodeId, dummyPlant);
                    }
                    // The referenced key is resolved relative to the referring measurement's key.
                    NodeProvider measNodeProv = new NodeProvider(CLDatabaseHelper.GetNodeKey(measNodeKey, triggerNodeKey));
                    if (!measNodeProv.IsLoaded)
                        measNodeProv.DoSRequest(true);
                    MeasServerSetupNode measNode = measNodeProv.Node as MeasServerSetupNode;
                    if (measNode != null)
                    {
                        // Only adapted measurements are built here; primary measurements and other
                        // node types are ignored.
                        if (measNode.NodeType == SetupNodeType.AdaptedMeasurement)
                        {
                            LoadAdaptedMeasurement(measNode, dummyPlant);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed so that one broken reference does not
                    // abort the loading of the measurement that refers to it.
                    ErrorHandler.GetInstance().Error(string.Format("Exception occured while loading referenced measurement with node key {0}", triggerNodeKey), ex);
                }
            }
        }

        /// <summary>
        /// Returns the cached primary measurement if present; otherwise loads its channel and
        /// either creates the element (Imex channels) or finds it in the channel built from the
        /// device layout, then fills it from the database.
        /// </summary>
        private CLPrimaryMeasurement LoadPrimaryMeasurement(MeasServerSetupNode node, CLPlant dummyPlant)
        {
            NodeKey treeKey = new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey);
            CLPrimaryMeasurement primMeas = dummyPlant.FindNodeByKey(treeKey.ToString()) as CLPrimaryMeasurement;
            if (primMeas != null)
                return primMeas;

            NodeKey channelKey = new NodeKey(GlobalSettings.SetupApplicationId, node.ParentKey);
            // Loading the channel also builds its owning module, whose layout supplies the
            // channel's primary measurement slots.
            CLChannel channel = LoadChannelNode(channelKey, dummyPlant);

            if (channel.IsImexChannel)
            {
                // For Imex channels the layout name is derived from the measurement name, and the
                // element is created rather than looked up.
                string layoutFile = CLDBHierarchyHandler.GetImportLayoutFromMeasName(node.MeasurementData.MeasName.ToString());
                XLSetupBase imexMeasLayout = CLController.Instance.LayoutFileProvider.GetPrimMeasLayout(layoutFile);
                if (imexMeasLayout == null)
                    throw new System.ArgumentException("Could not find layout for Import Measurement " + layoutFile);

                primMeas = CLXmlSetup.CreateElement(imexMeasLayout) as CLPrimaryMeasurement;
                // SetupNo is one-based, so setup 1 is inserted at index 0.
                channel.Insert(node.MeasurementData.SetupNo - 1, primMeas);
            }
            else
            {
                // For other channels the primary measurement must already exist from the module
                // layout; if it cannot be found by node key, loading fails.
                primMeas = channel.FindNodeByKey(node.NodeKey) as CLPrimaryMeasurement;
                if (primMeas == null)
                    throw new BaseException("Can not find PrimaryMeasurement for NodeKey: " + node.NodeKey);
            }
            CLDBPrimaryMeasurementHandler primMeasHandler = new CLDBPrimaryMeasurementHandler(primMeas);
            // Values are loaded with the SetupApplicationId tree key built at the start.
            primMeasHandler.LoadParticle(treeKey);

            return primMeas;
        }

        /// <summary>
        /// Fetches the node for the key and passes it on; if the node is not a channel node, the
        /// overload receives null.
        /// </summary>
        private CLChannel LoadChannelNode(NodeKey nodeKey, CLPlant dummyPlant)
        {
            NodeProvider nodeProv = new NodeProvider(nodeKey);
            if (!nodeProv.IsLoaded)
                nodeProv.DoSRequest(true);

            return LoadChannelNode(nodeProv.Node as ChannelServerSetupNode, dummyPlant);
        }

        private CLChannel LoadChannelNode(ChannelServerSetupNode node, CLPlant dummyPlant)
        {
            NodeKey nodeKey = new NodeKey(node.NodeKey);
            // The owning module's key is built from the channel node's SmmId relative to the
            // channel's own key.
            NodeKey smmKey = CLDatabaseHelper.GetNodeKey(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey), node.SmmId);
            // The module is loaded through the general dispatcher, so any loader returning a
            // CLModule can supply it, and it is reused from the plant if already built.
            CLModule smm = LoadElement(smmKey, dummyPlant) as CLModule;
            if (smm == null)
                throw new BaseException("No Device found for this smm id: " + node.SmmId.ToString());
            // The channel is found by NodeId in the module, relying on the module loader having
            // copied the database ids onto its channel slots.
            CLChannel channel = smm.FindNodeById(node.NodeId) as CLChannel;
            // A negative MachineId skips machine handling and leaves channel.Machine as it is.
            if (node.MachineId >= 0)
            {
                NodeProvider machineProv = new NodeProvider(CLDatabaseHelper.GetNodeKey(nodeKey, node.MachineId));
                if (!machineProv.IsLoaded)
                    machineProv.DoSRequest(true);
                MachineServerSetupNode machineNode = machineProv.Node as MachineServerSetupNode;
                // Only non-default machines are attached to the channel; a default machine leaves
                // the channel without one.
                if (!machineNode.DefaultMachine)
                {
                    CLMachine machine = dummyPlant.FindNodeById(machineNode.NodeId) as CLMachine;
                    if (machine == null)
                    {
                        XLSetupBase layoutFile = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachine));
                        if (layoutFile == null)
                            throw new BaseException("Layoutfile for Machine is missing!");
                        machine = CLXmlSetup.CreateElement(layoutFile) as CLMachine;
                        if (machine == null)
                            throw new BaseException("Error creating Machine element!");
                        // Inside this branch DefaultMachine is false, so IsDefault is always set
                        // to false here.
                        machine.IsDefault = machineNode.DefaultMachine;
                        machine.NodeId = machineNode.NodeId;
                        machine.NodeName = machineNode.NodeName;
                        machine.Active = false;
                        // Added at plant level so that later channels using the same machine find
                        // it by id instead of creating another.
                        dummyPlant.Add(machine);
                    }
                    channel.Machine = machine;
                }
            }
            return channel;
        }

        /// <summary>
        /// Negative ids are treated as no reference and return null without any request; other ids
        /// are resolved relative to tempKey.
        /// </summary>
        private CLChannel LoadChannelFromId(NodeKey tempKey, int id, CLPlant dummyPlant)
        {
            if (id < 0)
                return null;
            return LoadChannelNode(CLDatabaseHelper.GetNodeKey(tempKey, id), dummyPlant);
        }

        /// <summary>
        /// Only the six listed setup types carry a tacho channel here; any other setup type does
        /// nothing.
        /// </summary>
        private void LoadTachoChannel(MeasurementSetup maSetup, string channelNodeKey, CLPlant dummyPlant)
        {
            if (maSetup is x1ma)
            {
                LoadChannelFromId(new NodeKey(channelNodeKey), (maSetup as x1ma).TachoChannelId, dummyPlant);
            }
            else if (maSetup is x2ma)
            {
                LoadChannelFromId(new NodeKey(channelNodeKey), (maSetup as x2ma).TachoChannelId, dummyPlant);
            }
            else if (maSetup is xh2ma)
            {
                LoadChannelFromId(new NodeKey(channelNodeKey), (maSetup as xh2ma).TachoChannelId, dummyPlant);
            }
            else if (maSetup is xxma)
            {
                LoadChannelFromId(new NodeKey(channelNodeKey), (maSetup as xxma).TachoChannelId, dummyPlant);
            }
            else if (maSetup is xyma)
            {
                LoadChannelFromId(new NodeKey(channelNodeKey), (maSetup as xyma).TachoChannelId, dummyPlant);
            }
            else if (maSetup is res)
            {
                LoadChannelFromId(new NodeKey(channelNodeKey), (maSetup as res).TachoChannelId, dummyPlant);
            }
        }

        // Loads SMM and channels.
        private CLSMM LoadSMMNode(SmmServerSetupNode node, NodeKey nodeKey, CLPlant dummyPlant)
        {
            return LoadSMM(nodeKey, dummyPlant);
        }

        // Loads SMM and channels from the given nodekey.
        private CLSMM LoadSMM(NodeKey nodeKey, CLPlant dummyPlant)
        {
            NodeProvider nodeProv = new NodeProvider(nodeKey);
            if (!nodeProv.IsLoaded)
                nodeProv.DoSRequest(true);
            SmmServerSetupNode smm = nodeProv.Node as SmmServerSetupNode;

            // An SMM already in the plant is returned as is, without reloading its channels.
            CLSMM smmObject = dummyPlant.FindNodeById(smm.NodeId) as CLSMM;
            if (smmObject != null)
                return smmObject;
            #region SMM
            string smmType = smm.StandardModule;
            // The layout is chosen by the node's StandardModule string, and that layout defines
            // the SMM's channel slots.
            XLSetupBase layoutFile = CLController.Instance.LayoutFileProvider.GetSMMLayout(smmType);
            if (layoutFile == null)
                throw new BaseException(string.Format("Layoutfile for SMM '{0}' is missing!", smmType));
            smmObject = CLXmlSetup.CreateElement(layoutFile) as CLSMM;
            if (smmObject == null)
                throw new BaseException("Error creating SMM element!");
            smmObject.NodeName = smm.NodeName;
            smmObject.NodeId = smm.NodeId;
            #endregion
            // Two levels are walked up: the SMM's parent node, then that node's parent key, whose
            // NodeId is used for the OPC server element.
            NodeProvider cmmNodeProv = new NodeProvider(new NodeKey(smm.ParentKey));
            if (!cmmNodeProv.IsLoaded)
                cmmNodeProv.DoSRequest(true);
            ServerSetupNode cmmNode = cmmNodeProv.Node;
            NodeKey machineNodeKey = new NodeKey(cmmNode.ParentKey);

            #region OPCServer
            // The containment built here is plant, OPC server, VC6000, SMM, with each level
            // created only once per dummy plant.
            CLOPCServer opcServer = dummyPlant.FindNodeById(machineNodeKey.NodeId) as CLOPCServer;
            if (opcServer == null)
            {
                opcServer = new CLOPCServer();
                opcServer.NodeId = machineNodeKey.NodeId;
                dummyPlant.Add(opcServer);
            }
            #endregion
            #region VC6000
            CLVC6000 vc6000 = dummyPlant.FindNodeById(cmmNode.NodeId) as CLVC6000;
            if (vc6000 == null)
            {
                vc6000 = new CLVC6000();
                vc6000.NodeId = cmmNode.NodeId;
                opcServer.Add(vc6000);
            }
            #endregion

            ChannelListProvider channelListProv = new ChannelListProvider(nodeKey);
            if (!channelListProv.IsLoaded)
                channelListProv.DoSRequest(true);
            ChannelResource[] dataChannels = channelListProv.ChannelList;
            if (dataChannels != null && dataChannels.Length > 0)
            {
                #region LoadChannels
                for (int i = 0; i < dataChannels.Length; i++)
                {
                    ChannelResource dataChannel = dataChannels[i];
                    CLChannel channel = null;
                    // DisplayIndex selects the slot in the layout's element list; slots that hold
                    // no CLChannel are skipped without error.
                    channel = smmObject.ElementList[dataChannel.DisplayIndex] as CLChannel;
                    if (channel != null)
                    {
                        channel.NodeId = dataChannel.ChannelNodeId;
                        NodeProvider channelProv = new NodeProvider(CLDatabaseHelper.GetNodeKey(nodeKey, channel.NodeId));
                        if (!channelProv.IsLoaded)
                            channelProv.DoSRequest(true);
                        // Each channel's name and Active flag come from its own node rather than
                        // from the channel list entry.
                        channel.NodeName = channelProv.Node.NodeName;
                        channel.Active = channelProv.Node.Enabled;
                    }
                }
                #endregion
            }
            else
                throw new BaseException("SMM has no channels: " + smmObject.NodeName);

            // for the new hardware there are still NodeIds < 0 at thitis point and we aret setting new ids in order to make the LoadChannel work
            int tempNodeId = 1000000 + smm.NodeId;
            // Elements still lacking a database id receive consecutive ids offset by the SMM's id,
            // e.g. SMM id 42 with two such elements gives 1000042 and 1000043.
            foreach (CLElementBase element in smmObject.ElementList)
            {
                if (element != null && element.NodeId < 0)
                {
                    element.NodeId = tempNodeId;
                    tempNodeId++;
                }
            }
            vc6000.Add(smmObject);
            // loop must run after adding smm to dummyplant
            foreach (object element in smmObject.ElementList)
            {
                CLChannel channel = element as CLChannel;
                // Task assignments are loaded only for channels flagged as setup channels, from
                // their full channel data.
                if (channel != null && channel.ChannelFlags(XmlTransmitter.EChannelFlags.SetupChannel))
                {
                    ChannelProvider channelProv = new ChannelProvider(CLDatabaseHelper.GetNodeKey(nodeKey, channel.NodeId));
                    if (!channelProv.IsLoaded)
                        channelProv.DoSRequest(true);
                    CLDBChannelHandler handler = new CLDBChannelHandler(channel);
                    handler.SetDBTaskAssignments(channelProv.Channel);
                }
            }

            CLDBSMMHandler smmHandler = new CLDBSMMHandler(smmObject);
            // The SMM's own settings are loaded last, after its channels and ids are in place.
            smmHandler.LoadParticle(nodeKey);

            return smmObject;
        }

        // Loads VIM and channels.
        private CLVim LoadVimNode(ServerSetupNode node, NodeKey nodeKey, CLPlant dummyPlant)
        {
            return LoadVim(nodeKey, dummyPlant);
        }

        // Loads Vim and channels from the given nodekey.
        private CLVim LoadVim(NodeKey nodeKey, CLPlant dummyPlant)
        {
            NodeProvider nodeProv = new NodeProvider(nodeKey);
            if (!nodeProv.IsLoaded)
                nodeProv.DoSRequest(true);

            ServerSetupNode node = nodeProv.Node;

            // A VIM already in the plant is returned as is.
            CLVim vimObject = dummyPlant.FindNodeById(node.NodeId) as CLVim;
            if (vimObject != null)
                return vimObject;
            #region VIM
            XLSetupBase layoutFile = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLVim));
            if (layoutFile == null)
                throw new BaseException(string.Format("Layoutfile for VI-6080 is missing!"));
            vimObject = CLXmlSetup.CreateElement(layoutFile) as CLVim;
            if (vimObject == null)
                throw new BaseException("Error creating VI-6080 element!");
            vimObject.NodeName = node.NodeName;
            vimObject.NodeId = node.NodeId;
            #endregion

            // The VIM's parent key identifies its resource group, which sits directly under the
            // plant.
            NodeKey resourceGroupKey = new NodeKey(node.ParentKey);

            #region ResourceGroup
            CLResourceGroup resourceGroup = dummyPlant.FindNodeById(resourceGroupKey.NodeId) as CLResourceGroup;
            if (resourceGroup == null)
            {
                resourceGroup = new CLResourceGroup();
                resourceGroup.NodeId = resourceGroupKey.NodeId;
                dummyPlant.Add(resourceGroup);
            }
            #endregion

            ChannelListProvider channelListProv = new ChannelListProvider(nodeKey);
            if (!channelListProv.IsLoaded)
                channelListProv.DoSRequest(true);
            ChannelResource[] dataChannels = channelListProv.ChannelList;
            if (dataChannels != null && dataChannels.Length > 0)
            {
                #region LoadChannels
                for (int i = 0; i < dataChannels.Length; i++)
                {
                    ChannelResource dataChannel = dataChannels[i];
                    // Unlike the SMM loader, a list entry whose slot holds no channel makes the
                    // whole load fail.
                    CLChannel channel = vimObject.ElementList[dataChannel.DisplayIndex] as CLChannel;
                    if (channel == null)
                        throw new BaseException("Channel not found in the VI-6080 list, node id: " + dataChannel.ChannelNodeId);

                    channel.NodeId = dataChannel.ChannelNodeId;
                    NodeProvider channelProv = new NodeProvider(CLDatabaseHelper.GetNodeKey(nodeKey, channel.NodeId));
                    if (!channelProv.IsLoaded)
                        channelProv.DoSRequest(true);
                    channel.NodeName = channelProv.Node.NodeName;
                    channel.Active = channelProv.Node.Enabled;
                }
                #endregion
            }
            else
                throw new BaseException("VI-6080 has no channels: " + vimObject.NodeName);

            // Here the VIM joins its group before the temporary ids are assigned, the reverse of
            // the SMM order.
            resourceGroup.Add(vimObject);
            // for the new hardware there are still NodeIds < 0 at thitis point and we aret setting new ids in order to make the LoadChannel work
            int tempNodeId = 1000000;
            // Temporary ids start at 1000000 for every VIM, not offset by its id, e.g. three
            // elements without ids get 1000000, 1000001 and 1000002.
            foreach (CLElementBase element in vimObject.ElementList)
            {
                if (element != null && element.NodeId < 0)
                {
                    element.NodeId = tempNodeId;
                    tempNodeId++;
                }
            }

            // The VIM's own settings are loaded after its channels are named and numbered.
            CLDBVimHandler vimHandler = new CLDBVimHandler(vimObject);
            vimHandler.LoadParticle(nodeKey);
            return vimObject;
        }

        // Loads ImexNode and channels.
        private CLImexNode LoadImexNodeNode(ServerSetupNode node, NodeKey nodeKey, CLPlant dummyPlant)
        {
            return LoadImexNode(nodeKey, dummyPlant);
        }

        // Loads ImexNode and channels from the given nodekey.
        private CLImexNode LoadImexNode(NodeKey nodeKey, CLPlant dummyPlant)
        {
            NodeProvider nodeProv = new NodeProvider(nodeKey);
            if (!nodeProv.IsLoaded)
                nodeProv.DoSRequest(true);

            ServerSetupNode node = nodeProv.Node;

            // An Imex node already in the plant is returned as is.
            CLImexNode imexObject = dummyPlant.FindNodeById(node.NodeId) as CLImexNode;
            if (imexObject != null)
                return imexObject;
            #region IMEX
            XLSetupBase layoutFile = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLImexNode));
            if (layoutFile == null)
                throw new BaseException(string.Format("Layoutfile for ImexNode is missing!"));
            imexObject = CLXmlSetup.CreateElement(layoutFile) as CLImexNode;
            if (imexObject == null)
                throw new BaseException("Error creating ImexNode element!");
            imexObject.NodeName = node.NodeName;
            imexObject.NodeId = node.NodeId;
            #endregion

            NodeKey resourceGroupKey = new NodeKey(node.ParentKey);

            #region ResourceGroup
            CLResourceGroup resourceGroup = dummyPlant.FindNodeById(resourceGroupKey.NodeId) as CLResourceGroup;
            if (resourceGroup == null)
            {
                resourceGroup = new CLResourceGroup();
                resourceGroup.NodeId = resourceGroupKey.NodeId;
                dummyPlant.Add(resourceGroup);
            }
            #endregion

            ChannelListProvider channelListProv = new ChannelListProvider(nodeKey);
            if (!channelListProv.IsLoaded)
                channelListProv.DoSRequest(true);
            ChannelResource[] dataChannels = channelListProv.ChannelList;
            if (dataChannels != null && dataChannels.Length > 0)
            {
                #region LoadChannels
                for (int i = 0; i < dataChannels.Length; i++)
                {
                    ChannelResource dataChannel = dataChannels[i];
                    // Unlike SMM and VIM, whose channels come from the module layout, every
                    // channel here is created from the generic channel layout and inserted at its
                    // DisplayIndex.
                    CLChannel channel = CLXmlSetup.CreateElement(CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLChannel))) as CLChannel;
                    channel.NodeId = dataChannel.ChannelNodeId;
                    imexObject.Insert(dataChannel.DisplayIndex, channel);
                }
                #endregion
            }
            else
                throw new BaseException("ImexNode has no channels: " + imexObject.NodeName);

            // The node joins its resource group only after all channels are inserted, then its own
            // settings are loaded.
            resourceGroup.Add(imexObject);
            CLDBImexNodeHandler imexHandler = new CLDBImexNodeHandler(imexObject);
            imexHandler.LoadParticle(nodeKey);
            return imexObject;
        }

        // load machine
        private CLMachine LoadMachineNode(MachineServerSetupNode node, NodeKey nodeKey, CLPlant dummyPlant)
        {
            // No plant lookup happens first, so each call creates and adds a new machine element.
            XLSetupBase layoutFile = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachine));
            if (layoutFile == null)
                throw new BaseException("Layoutfile for Machine is missing!");
            CLMachine machine = CLXmlSetup.CreateElement(layoutFile) as CLMachine;
            if (machine == null)
                throw new BaseException("Error creating Machine element!");
            machine.IsDefault = node.DefaultMachine;
            machine.NodeId = node.NodeId;
            machine.NodeName = node.NodeName;
            machine.Active = false;
            dummyPlant.Add(machine);

            // The machine request is issued without checking IsLoaded, unlike the other providers.
            MachineProvider machineProv = new MachineProvider(nodeKey);
            machineProv.DoSRequest(true);
            // A CMM element is built from the machine's CMM id and name, added to the plant and
            // linked to the machine.
            CLCMM cmm = new CLCMM(machineProv.Machine.CMMId, machineProv.Machine.CMMName);
            dummyPlant.Add(cmm);
            machine.CMM = cmm;

            // seems that we need to load all SMMs of the machine lbracke otherwise order of SMMs in the treeview could be wrong
            int smmId = -1;
            if (machineProv.Machine.MachineState != null)
            {
                // TryParse sets smmId to 0 when the value is null or not a number, replacing the
                // -1, so a missing parameter loads no SMM; "12" gives 12.
                int.TryParse(GetGenericParameterValue(machineProv.Machine.MachineState.GenericParameters, EOtherParameterNames.SMMId), out smmId);
            }
            if (smmId > 0)
            {
                // The SMM key is built from the machine key's server and database, e.g. server
                // "A", database "B" and id 12 give "A/B/12".
                NodeKey key = new NodeKey(string.Format("{0}/{1}/{2}", nodeKey.Server, nodeKey.Database, smmId));
                LoadSMM(key, dummyPlant);
            }

            CLDBMachineHandler machineHandler = new CLDBMachineHandler(machine);
            // The machine's own settings are loaded after its CMM and any SMM are in the plant.
            machineHandler.LoadParticle(nodeKey);
            return machine;
        }

        /// <summary>
        /// Returns the value of the first parameter whose name matches exactly (case-sensitive), or
        /// null when the array is null or has no match.
        /// </summary>
        private string GetGenericParameterValue(GenParameter[] generics, string parameterName)
        {
            if (generics != null)
            {
                foreach (GenParameter param in generics)
                {
                    if (param.Name == parameterName)
                        return param.Value;
                }
            }
            return null;
        }

        private string GetGenericParameterValue(GenParameter[] generics, Enum parameterName)
        {
            // Matches by the enum member's name, e.g. EOtherParameterNames.SMMId is looked up as
            // "SMMId".
            return GetGenericParameterValue(generics, parameterName.ToString());
        }
    }
}
