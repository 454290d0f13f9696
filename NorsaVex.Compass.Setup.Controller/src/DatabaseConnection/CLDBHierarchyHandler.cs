/*
 * Converts a plant's in-memory element tree to and from the flat list of setup nodes that the
 * plant tree provider exchanges. Saving walks the plant depth first and turns each element into a
 * typed setup node whose parent key names its parent. It then hands the whole list to the provider
 * in one Update call. Channels without a machine are filed under one shared, hidden default
 * machine node. Loading reads the node list and sorts it so that parent types come before child
 * types. It then rebuilds the elements one by one, finding each parent in the partly built tree by
 * key or id. The plant node must be loaded first, because every later lookup starts from _Element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.Controller.Helper;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.DatabaseConnection
{
    /// <summary>
    /// Save treats _Element as the plant to store. Load replaces _Element with the plant it
    /// creates, and every later parent lookup during that load searches from that plant.
    /// </summary>
    public class CLDBHierarchyHandler : CLDBDefaultHandler
    {
        #region Private Fields

        /// <summary>
        /// These two strings are the only values this handler writes as the plant node's
        /// SystemVersion. Both are protected, so derived handlers see the same values.
        /// </summary>
        protected const string CurrentSystemVersion616 = "13";
        protected const string CurrentSystemVersionv10 = "14";
        private string _PlantSystemVersion = string.Empty;
        /// <summary>
        /// Each Load creates a new instance of this provider. LoadPlant and GetHeighstNodeID read
        /// its node list. Save builds its own local provider instead and does not touch this field.
        /// </summary>
        private PlantTreeProvider _PlantTreeProvider;
        /// <summary>
        /// Placeholder OPC server, created the first time a VC6000 node is found directly under the
        /// plant. Every later VC6000 found under the plant is inserted beneath the same instance.
        /// Once set, it keeps its value for the life of this handler.
        /// </summary>
        private CLOPCServer _DefaultOPCServer;

        /// <summary>
        /// Next id to give to SMM, VIM and import-node channels that still have a negative id after
        /// loading. GetMaxNodeId sets it once per load, and it is incremented after each use. Ids
        /// handed out this way therefore never repeat within one load.
        /// </summary>
        private int _MaxNodeId;
        #endregion

        public CLDBHierarchyHandler(CLElementBase element)
            : base(element)
        {
        }

        public CLDBHierarchyHandler(NodeKey nodeKey)
            : base(nodeKey)
        {
        }

        public override void Save(CLDBHandler parentHandler)
        {
            // The hierarchy nodes are sent to the provider first. The base class Save then runs
            // with the same parent handler.
            SaveHierarchy(_Element as CLPlant);

            base.Save(parentHandler);
        }

        public override void Load(CLDBHandler parentHandler, bool fromServer)
        {
            // Each load builds a new provider for this handler's node key, so nothing from an
            // earlier load's provider is reused. IsLoaded decides whether a request is still
            // needed.
            _PlantTreeProvider = new PlantTreeProvider(_NodeKey);

            //Load plant if not loaded
            if (!_PlantTreeProvider.IsLoaded)
            {
              // The plant list is read once and shared with GetHeighstNodeID and LoadPlant; the
              // provider is released in LoadPlant.
              _PlantTreeProvider.DoSRequest(fromServer);                
            }
            try
            {
                // StartUpdate and EndUpdate wrap the whole rebuild; EndUpdate runs in finally so
                // that an exception cannot leave updates suspended.
                CLController.Instance.StartUpdate();
                LoadPlant(fromServer);

                // The base handler loads only after the tree has been rebuilt. If LoadPlant
                // throws, the base handler does not load at all.
                base.Load(parentHandler, fromServer);

            }
            catch (Exception e)
            {
                // Every exception ends here, including the ones LoadPlant logs and rethrows. It is
                // logged and shown to the user and is not passed on, so a caller cannot learn from
                // an exception that Load failed.
                _Log.Error("Error loading Hierarchy: " + e.Message);
                ErrorHandler.GetInstance().Debug("LoadPlant", e);
                
                // The error box is owned by whichever form is active at that moment. Its message
                // and title come from the text repository by key.
                MessageBox.Show(Form.ActiveForm, CLTextRepository.Instance.GetText("Message.ErrorDatabaseLoadSetup"),
                    CLTextRepository.Instance.GetText("MessageBox.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                CLController.Instance.EndUpdate();
            }
            // The modified flags are cleared even after a failed load, so a partial tree is not
            // marked unsaved.
            CLController.Instance.DataModel.ClearModified();
            CLController.Instance.DataModel.ClearDeviceModified();
        }

        /// <summary>
        /// Builds the node list with each node added right after its parent's node. The exception
        /// is unassigned channels, which go under the shared default machine node.
        /// CreateDefaultMachineServerNode adds that node just before the first such channel, so a
        /// parent still comes first in every case.
        /// </summary>
        private void SaveHierarchy(CLPlant plant)
        {
            // create the PlantTreeProvider
            PlantTreeProvider provider = new PlantTreeProvider(_Element.GetNodeKey());

            // The plant's key supplies the plant node's id and key string. It also supplies the
            // server name used as the plant's parent key below.
            NodeKey nkParent = plant.GetNodeKey();

            // The default machine node is cached per save so that only one is written however many
            // channels lack a machine; it must be reset here or a second save would reuse the node
            // without adding it to the new list.
            ssnDefaultMachine = null;

            // Collects nodes of several ServerSetupNode subtypes in save order. At the end it is
            // copied into a ServerSetupNode array for Update.
            ArrayList listOfNodes = new ArrayList();

            PlantServerSetupNode config = new PlantServerSetupNode();
            config.Enabled = true;
            config.Visible = true;
            config.NodeId = nkParent.NodeId;
            config.NodeKey = nkParent.ToString();
            config.NodeName = plant.NodeName;
            config.NodeType = SetupNodeType.SNT_PLANT;
            // Plant nodes use the server name as parent key, unlike other nodes, which use the
            // parent's full node key.
            config.ParentKey = nkParent.Server;
            // The language is always written as "en". Nothing read from the plant changes it.
            config.Language = "en";
            // TreeNodeIndex stores an element's position among its siblings. The loaders pass it
            // to Insert so that the element returns to the same place.
            config.TreeNodeIndex = plant.Index;
            // The system version written depends on the target server type; it is only logged on
            // load.
            config.SystemVersion = CLControllerPlugin.Instance.IsWindowsCVM(nkParent.Server)
                ? CurrentSystemVersionv10
                : CurrentSystemVersion616;
            // The setup guid and version are stored only on the plant node. LoadPlantNode reads
            // them back and creates a new guid when the stored one is empty.
            config.SetupGuid = plant.SetupGuid;
            config.SetupVersion = plant.SetupVersion;

            listOfNodes.Add(config);

            // Only OPC servers, resource groups, machine groups, machines and CMMs are written
            // from the plant's direct children. A child of any other type gets no node here.
            foreach (CLElementBase child in plant.ElementList)
            {
                if (child is CLOPCServer)
                {
                    SaveOPCServerHierarchy(child as CLOPCServer, nkParent, listOfNodes);
                }
                else if (child is CLResourceGroup)
                {
                    SaveResourceGroupHierarchy(child as CLResourceGroup, nkParent, listOfNodes);
                }
                else if (child is CLMachineGroup)
                {
                    SaveMachineGroupHierarchy(child as CLMachineGroup, nkParent, listOfNodes);
                }
                else if (child is CLMachine)
                {
                    SaveMachineHierarchyElement(child as CLMachine, nkParent, listOfNodes);
                }
                else if (child is CLCMM)
                {
                    // Only the CMM node itself is written, with nothing beneath it. Machines refer
                    // to a CMM through the CmmId of their own node.
                    CLCMM cmm = child as CLCMM;

                    ServerSetupNode ssnCMM = new ServerSetupNode();

                    NodeKey nkCmm = cmm.GetNodeKey();

                    ssnCMM.Enabled = true;
                    ssnCMM.Visible = true;
                    ssnCMM.NodeId = cmm.NodeId;
                    ssnCMM.NodeKey = nkCmm.ToString();
                    ssnCMM.NodeName = cmm.NodeName;
                    ssnCMM.NodeType = SetupNodeType.SNT_CMM;
                    ssnCMM.ParentKey = nkParent.ToString();
                    ssnCMM.TreeNodeIndex = cmm.Index;

                    listOfNodes.Add(ssnCMM);
                }
            }
            // Update receives the whole tree in one array, with the plant first. A plant with an
            // empty ElementList produces an array holding just the plant node.
            ServerSetupNode[] Nodes = new ServerSetupNode[listOfNodes.Count];
            listOfNodes.CopyTo(Nodes);
            provider.Update(Nodes);
        }

        // creates ServerSetupDataNode object for this monitored OPCServer...
        private void SaveOPCServerHierarchy(CLOPCServer opcServer, NodeKey nkParent, ArrayList nodesList)
        {
            // The OPC server's name goes into ServerName. LoadOpcServerNode copies it back to the
            // element's OPCServer property.
            OPCServerSetupNode node = new OPCServerSetupNode();
            node.ServerName = opcServer.OPCServer;

            NodeKey nkOPCServer = opcServer.GetNodeKey();

            node.Enabled = true;
            node.Visible = true;
            node.NodeId = opcServer.NodeId;
            node.NodeKey = nkOPCServer.ToString();
            node.NodeName = opcServer.NodeName;
            node.NodeType = SetupNodeType.SNT_OPC_SERVER;
            node.ParentKey = nkParent.ToString();
            node.TreeNodeIndex = opcServer.Index;

            nodesList.Add(node);

            // Only VC6000 children are written under an OPC server. Each VC6000's parent key is
            // the key string of the OPC node that was just built.
            foreach (CLElementBase child in opcServer.ElementList)
            {
                if (child is CLVC6000)
                {
                    CLVC6000 vc6000 = child as CLVC6000;

                    ServerSetupNode ssnVC6000 = new ServerSetupNode();

                    NodeKey nkVC6000 = vc6000.GetNodeKey();

                    ssnVC6000.Enabled = true;
                    ssnVC6000.Visible = true;
                    ssnVC6000.NodeId = vc6000.NodeId;
                    ssnVC6000.NodeKey = nkVC6000.ToString();
                    ssnVC6000.NodeName = vc6000.NodeName;
                    ssnVC6000.NodeType = SetupNodeType.SNT_VC6000;
                    ssnVC6000.ParentKey = node.NodeKey;
                    ssnVC6000.TreeNodeIndex = vc6000.Index;

                    nodesList.Add(ssnVC6000);

                    // The foreach casts every entry of a VC6000's list to CLSMM, so the list may
                    // hold only modules or nulls. Null slots are skipped.
                    if (vc6000.ElementList.Count > 0)
                    {
                        foreach (CLSMM module in vc6000.ElementList)
                        {
                            if (module != null)
                            {
                                SmmServerSetupNode ssnSmm = new SmmServerSetupNode();

                                NodeKey nkSmm = module.GetNodeKey();

                                ssnSmm.Enabled = true;
                                ssnSmm.Visible = true;
                                ssnSmm.NodeId = module.NodeId;
                                ssnSmm.NodeKey = nkSmm.ToString();
                                ssnSmm.NodeName = module.NodeName;
                                ssnSmm.NodeType = SetupNodeType.SNT_SMM;
                                ssnSmm.ParentKey = nkVC6000.ToString();
                                // Slot numbers are 1-based: module index 0 is saved as slot 1.
                                ssnSmm.SlotNumber = module.Index + 1;
                                ssnSmm.TreeNodeIndex = module.Index;
                                // The module's ApplicationId is stored as StandardModule.
                                // LoadSMMNode uses it as the layout name and asks the SMM resource
                                // provider only when it is empty.
                                ssnSmm.StandardModule = module.ApplicationId;

                                nodesList.Add(ssnSmm);

                                foreach (CLElementBase child2 in module.ElementList)
                                {
                                    // Channels assigned to a machine are saved under that machine
                                    // instead, so here only unassigned ones are filed under the
                                    // default machine.
                                    if (child2 is CLChannel
                                        && ((child2 as CLChannel).Machine == null))
                                    {
                                        CLChannel channel = child2 as CLChannel;

                                        //channels with no machine assigned, must be saved with a default machine
                                        if (!channel.ChannelFlags(EChannelFlags.ChannelTacho))
                                        {
                                            // Tacho channels without a machine get no node on this
                                            // path. Unassigned VIM and import channels are filed
                                            // without this check.
                                            SaveChannelElementToDefaultMachine(channel, nodesList);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SaveResourceGroupHierarchy(CLResourceGroup resourceGroup, NodeKey nkParent, ArrayList nodesList)
        {
            // A resource group holds VIM and import nodes. For both, only channels without a
            // machine are written here, under the default machine. Channels assigned to a machine
            // are written by SaveMachineHierarchyElement.
            ServerSetupNode node = new ServerSetupNode();

            NodeKey nkRG = resourceGroup.GetNodeKey();

            node.Enabled = true;
            node.Visible = true;
            node.NodeId = resourceGroup.NodeId;
            node.NodeKey = nkRG.ToString();
            node.NodeName = resourceGroup.NodeName;
            node.ParentKey = nkParent.ToString();
            node.TreeNodeIndex = resourceGroup.Index;
            node.NodeType = SetupNodeType.SNT_RESOURCE_GROUP;
            nodesList.Add(node);

            foreach (CLElementBase child in resourceGroup.ElementList)
            {
                if (child is CLVim)
                {
                    CLVim vim = child as CLVim;

                    ServerSetupNode ssnVim = new ServerSetupNode();

                    NodeKey nkVim = vim.GetNodeKey();

                    ssnVim.Enabled = true;
                    ssnVim.Visible = true;
                    ssnVim.NodeId = vim.NodeId;
                    ssnVim.NodeKey = nkVim.ToString();
                    ssnVim.NodeName = vim.NodeName;
                    ssnVim.NodeType = SetupNodeType.SNT_VIM;
                    ssnVim.ParentKey = nkRG.ToString();
                    ssnVim.TreeNodeIndex = vim.Index;

                    nodesList.Add(ssnVim);

                    foreach (CLElementBase child2 in vim.ElementList)
                    {
                        if (child2 is CLChannel
                              && ((child2 as CLChannel).Machine == null))
                        {
                            CLChannel channel = child2 as CLChannel;
                            SaveChannelElementToDefaultMachine(channel, nodesList);
                        }
                    }
                }
                else if (child is CLImexNode)
                {
                    // Import node channels follow the same rule as VIM channels. Only the
                    // unassigned ones are written here, and they are filed under the default
                    // machine.
                    CLImexNode importNode = child as CLImexNode;

                    ServerSetupNode ssnImport = new ServerSetupNode();

                    NodeKey nkImp = importNode.GetNodeKey();

                    ssnImport.Enabled = true;
                    ssnImport.Visible = true;
                    ssnImport.NodeId = importNode.NodeId;
                    ssnImport.NodeKey = nkImp.ToString();
                    ssnImport.NodeName = importNode.NodeName;
                    ssnImport.NodeType = SetupNodeType.SNT_IMPORT_NODE;
                    ssnImport.ParentKey = nkRG.ToString();
                    ssnImport.TreeNodeIndex = importNode.Index;

                    nodesList.Add(ssnImport);

                    foreach (CLElementBase child2 in importNode.ElementList)
                    {
                        if (child2 is CLChannel
                              && ((child2 as CLChannel).Machine == null))
                        {
                            CLChannel channel = child2 as CLChannel;
                            SaveChannelElementToDefaultMachine(channel, nodesList);
                        }
                    }
                }
            }
        }

        private void SaveMachineGroupHierarchy(CLMachineGroup mg, NodeKey nkParent, ArrayList nodesList)
        {
            // Machine groups can nest. A child group recurses with this group's key as its parent
            // key, so groups of any depth are written, each right after its parent.
            ServerSetupNode node = new ServerSetupNode();

            NodeKey nkMachGp = mg.GetNodeKey();

            node.Enabled = true;
            node.Visible = true;
            node.NodeId = mg.NodeId;
            node.NodeKey = nkMachGp.ToString();
            node.NodeName = mg.NodeName;
            node.NodeType = SetupNodeType.SNT_MACHINE_GROUP;
            node.ParentKey = nkParent.ToString();
            node.TreeNodeIndex = mg.Index;

            nodesList.Add(node);

            // Only machines and machine groups are written from a group's children. Other types
            // and null entries are passed over.
            if (mg.ElementList.Count > 0)
            {
                foreach (CLElementBase child in mg.ElementList)
                {
                    if (child != null)
                    {
                        if (child is CLMachine)
                        {
                            SaveMachineHierarchyElement(child as CLMachine, nkMachGp, nodesList);
                        }
                        else if (child is CLMachineGroup)
                        {
                            SaveMachineGroupHierarchy(child as CLMachineGroup, nkMachGp, nodesList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The shared default machine node for the current save. It stays null until the first
        /// unassigned channel or default machine asks for it. SaveHierarchy resets it at the start
        /// of every save.
        /// </summary>
        private MachineServerSetupNode ssnDefaultMachine;

        private void SaveMachineHierarchyElement(CLMachine machine, NodeKey nkParent, ArrayList nodesList)
        {
            // Writes a machine followed by the channels assigned to it. Every one of those
            // channels uses the machine node's key as its parent key.
            MachineServerSetupNode ssnMachine;

            // A default machine in the tree is merged into the shared default node, so its
            // channels end up beside the unassigned channels and the node is written once.
            if (machine.IsDefault)
            {
                CreateDefaultMachineServerNode(machine.Plant, nodesList);
                ssnMachine = ssnDefaultMachine;
            }
            else
            {
                ssnMachine = new MachineServerSetupNode();

                NodeKey nkMachine = machine.GetNodeKey();

                // Enabled follows the machine's Active flag. The plant, OPC server and group
                // nodes, by contrast, are always written enabled.
                ssnMachine.Enabled = machine.Active;
                ssnMachine.NodeId = machine.NodeId;
                ssnMachine.NodeKey = nkMachine.ToString();
                ssnMachine.NodeName = machine.NodeName;
                ssnMachine.NodeType = SetupNodeType.SNT_MACHINE;
                ssnMachine.ParentKey = nkParent.ToString();
                ssnMachine.TreeNodeIndex = machine.Index;
                // A CmmId of 0 is stored when the machine has no linked CMM.
                ssnMachine.CmmId = machine.CMM != null ? machine.CMM.NodeId : 0;
                // This branch runs only when IsDefault is false. So these two lines always store
                // DefaultMachine false and Visible true.
                ssnMachine.DefaultMachine = machine.IsDefault;
                ssnMachine.Visible = !machine.IsDefault;
                nodesList.Add(ssnMachine);
            }

            // Only channel children are written. For a default machine they go under the shared
            // node, so its own channels and the unassigned ones share one parent key.
            foreach (CLElementBase child in machine.ElementList)
            {
                if (child is CLChannel)
                {
                    SaveChannelElement(child as CLChannel, ssnMachine, nodesList);
                }
            }
        }

        /// <summary>
        /// Creates the default machine node on first use only and adds it to the list once; later
        /// calls return without doing anything.
        /// </summary>
        private void CreateDefaultMachineServerNode(CLPlant plant, ArrayList nodesList)
        {
            if (ssnDefaultMachine == null)
            {
                //CHANNEL WITHOUT MACHINE - USE DEFAULT MACHINE
                CLMachine defaultMachine = CLModuleHelper.GetDefaultMachine(plant);
                // The parent key is taken from the default machine's plant. The node is therefore
                // filed directly under the plant node, wherever the default machine sits in the
                // tree.
                NodeKey nkPlant = defaultMachine.Plant.GetNodeKey();

                ssnDefaultMachine = new MachineServerSetupNode();

                NodeKey nkMachine = defaultMachine.GetNodeKey();

                ssnDefaultMachine.Enabled = true;
                // Visible false hides the node itself. Because DefaultMachine is also true,
                // SaveChannelElement writes every channel and primary measurement under this node
                // as hidden as well.
                ssnDefaultMachine.Visible = false;
                ssnDefaultMachine.NodeId = defaultMachine.NodeId;
                ssnDefaultMachine.NodeKey = nkMachine.ToString();
                // The stored name is fixed, whatever the element is called.
                ssnDefaultMachine.NodeName = CLModuleHelper.DefaultMachineName;
                ssnDefaultMachine.NodeType = SetupNodeType.SNT_MACHINE;
                ssnDefaultMachine.ParentKey = nkPlant.ToString();
                ssnDefaultMachine.TreeNodeIndex = defaultMachine.Index;
                ssnDefaultMachine.CmmId = 0;
                ssnDefaultMachine.DefaultMachine = true;
                // The node is added only once per save. Later callers get the same node object
                // through the field without adding it again.
                nodesList.Add(ssnDefaultMachine);
            }
        }

        private void SaveChannelElementToDefaultMachine(CLChannel channel, ArrayList nodesList)
        {
            // The default node must exist before SaveChannelElement reads its NodeKey and NodeId
            // for the channel's parent key and MachineId.
            CreateDefaultMachineServerNode(channel.Plant, nodesList);

            SaveChannelElement(channel, ssnDefaultMachine /*<<-- DEFAULT MACHINE*/, nodesList);
        }

        private void SaveChannelElement(CLChannel channel, MachineServerSetupNode ssnMachine, ArrayList nodesList)
        {
            // Writes the channel, then its primary measurements, then each machine state directly
            // followed by that state's adapted measurements. Every node therefore follows its
            // parent in the list.
            ChannelServerSetupNode ssnChannel = new ChannelServerSetupNode();

            // The channel key is built for the machine-setup application id. LoadChannelNode later
            // searches the channel's module for this same key string.
            NodeKey nkChannel = channel.GetNodeKey(GlobalSettings.MachineSetupApplicationId);

            ssnChannel.Enabled = channel.Active;
            ssnChannel.Visible = channel.Visible;
            ssnChannel.NodeId = channel.NodeId;
            ssnChannel.NodeKey = nkChannel.ToString();
            ssnChannel.NodeName = channel.NodeName;
            ssnChannel.NodeType = SetupNodeType.SNT_CHANNEL;
            ssnChannel.ParentKey = ssnMachine.NodeKey;
            ssnChannel.TreeNodeIndex = channel.Index;
            // The module id is saved so that loading can find the channel through its module,
            // since the parent key names the machine.
            ssnChannel.SmmId = channel.Owner is CLModule ?
                (channel.Owner as CLModule).NodeId : 0;
            // For unassigned channels, MachineId is the default machine's id. On load,
            // LoadChannelNode sees that this machine is the default one and leaves the channel's
            // Machine null, so the channel becomes unassigned again.
            ssnChannel.MachineId = ssnMachine.NodeId;


            // Imported channels and channels under the default machine are written hidden.
            if (channel.ChannelType == EChannelType.ImportedItem)
            {
                ssnChannel.Visible = false;
            }
            else if (ssnMachine.DefaultMachine)
            {
                ssnChannel.Visible = false;
            }
            nodesList.Add(ssnChannel);

            if (channel.ElementList.Count > 0)
            {
                // The foreach casts every child to CLPrimaryMeasurement, so a channel's list may
                // hold only primary measurements or nulls.
                foreach (CLPrimaryMeasurement priMeas in channel.ElementList)
                {
                    if (priMeas != null)
                    {
                        MeasServerSetupNode ssnMeasurement = new MeasServerSetupNode();

                        NodeKey nkPriMeas = priMeas.GetNodeKey(GlobalSettings.MachineSetupApplicationId);

                        ssnMeasurement.Enabled = priMeas.Active;
                        ssnMeasurement.NodeId = priMeas.NodeId;
                        ssnMeasurement.NodeKey = nkPriMeas.ToString();
                        ssnMeasurement.NodeName = priMeas.NodeName;
                        ssnMeasurement.NodeType = SetupNodeType.SNT_PRIMARY_MEASUREMENT;
                        // The parent key is taken from the channel's NodeKey property.
                        // LoadPrimaryMeasurementNode looks the channel up by this string.
                        ssnMeasurement.ParentKey = channel.NodeKey.ToString();
                        ssnMeasurement.TreeNodeIndex = priMeas.Index;
                        // The measurement is visible only when both its hierarchy and its result
                        // visibility flags are set. Under the default machine it is always hidden.
                        ssnMeasurement.Visible = priMeas.HierVisible && priMeas.ResVisible;
                        if (ssnMachine.DefaultMachine)
                        {
                            ssnMeasurement.Visible = false;
                        }

                        // MeasurementInfo carries the measurement's database name and setup
                        // number. Example: a primary measurement at index 2 is stored with SetupNo
                        // 3. For an import channel, it is inserted back at position 2 on load.
                        MeasurementInfo measData = new MeasurementInfo();

                        MeasName measName = CLDatabaseHelper.GetMeasNameFromPrimaryMeasurementType(priMeas.MeasurementType);
                        // Measurements whose type has no database name are left out of the save
                        // entirely.
                        if (measName != MeasName.UNUSED)
                        {
                            measData.MeasName = measName;
                            // SetupNo is the 1-based position in the channel's list, which the
                            // load turns back into an index.
                            measData.SetupNo = priMeas.Index + 1;

                            ssnMeasurement.MeasurementData = measData;

                            nodesList.Add(ssnMeasurement);
                        }
                    }
                }
            }
            // The channel's machine states.
            if (channel.MachineStateList.Count > 0)
            {
                // Each machine state is followed directly by its adapted measurements. So their
                // parent key always refers to a node that is already in the list.
                foreach (CLMachineState machineState in channel.MachineStateList)
                {
                    if(machineState != null)
                    {
                        MSServerSetupNode ssnMachineState = new MSServerSetupNode();

                        NodeKey nkMachineState = machineState.GetNodeKey();

                        // A machine state is only enabled when its channel is too; adapted
                        // measurements also need their state enabled.
                        ssnMachineState.Enabled = machineState.Active && channel.Active;
                        // Machine states are always written visible, even under the default
                        // machine.
                        ssnMachineState.Visible = true;
                        ssnMachineState.NodeId = machineState.NodeId;
                        ssnMachineState.NodeKey = nkMachineState.ToString();
                        ssnMachineState.NodeName = machineState.NodeName;
                        ssnMachineState.NodeType = SetupNodeType.SNT_MACHINE_STATE;
                        // The machine state's parent key comes from the channel key built for the
                        // machine-setup application, which is what the load looks the channel up
                        // by.
                        ssnMachineState.ParentKey = nkChannel.ToString();
                        ssnMachineState.TreeNodeIndex = machineState.Index;

                        MachineStateIdentifier machStateData = new MachineStateIdentifier();
                        // The state is identified by the name and index of its MachineStateSetup
                        // entry, not by the state element's own name or index.
                        machStateData.MachineStateName = machineState.MachineStateSetup.NodeName;
                        machStateData.MachineStateValue = machineState.MachineStateSetup.Index;
                        ssnMachineState.MachineStateData = machStateData;

                        nodesList.Add(ssnMachineState);

                        //save adapted measurements
                        if (machineState.ElementList.Count > 0)
                        {
                            // The foreach casts every child to CLAdaptedMeasurement, so a machine
                            // state's list may hold only adapted measurements or nulls.
                            foreach (CLAdaptedMeasurement adMeas in machineState.ElementList)
                            {
                                if (adMeas != null)
                                {
                                    MeasServerSetupNode ssnMeasurement = new MeasServerSetupNode();

                                    NodeKey nkMeas = adMeas.GetNodeKey();

                                    // Enabled needs all three flags. An inactive channel or an
                                    // inactive machine state disables every adapted measurement
                                    // under it.
                                    ssnMeasurement.Enabled = machineState.Active && channel.Active && adMeas.Active;
                                    ssnMeasurement.NodeId = adMeas.NodeId;
                                    ssnMeasurement.NodeKey = nkMeas.ToString();
                                    ssnMeasurement.NodeName = adMeas.NodeName;
                                    ssnMeasurement.NodeType = SetupNodeType.SNT_ADAPTED_MEASUREMENT;
                                    ssnMeasurement.ParentKey = nkMachineState.ToString();
                                    ssnMeasurement.TreeNodeIndex = adMeas.Index;
                                    if (ssnMachine.DefaultMachine)
                                    {
                                        ssnMeasurement.Visible = false;
                                    }

                                    MeasurementInfo measData = new MeasurementInfo();

                                    MeasName measName = CLDatabaseHelper.GetMeasNameFromAdaptedMeasurementType(adMeas.MeasurementType);
                                    // The rule for primary measurements applies here too. An
                                    // adapted measurement whose type maps to UNUSED gets no node.
                                    if (measName != MeasName.UNUSED)
                                    {
                                        measData.MeasName = measName;
                                        measData.SetupNo = adMeas.Index + 1;

                                        ssnMeasurement.MeasurementData = measData;

                                        nodesList.Add(ssnMeasurement);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void LoadPlant(bool fromServer)
        {
            // The ArrayList constructor copies the provider's nodes, so sorting this copy leaves
            // the provider's own list in its original order. GetHeighstNodeID later reads that
            // original list.
            ArrayList listOfNodes = new ArrayList(_PlantTreeProvider.Plant);

            try
            {
                // Sorting by level makes sure parents exist before their children are inserted;
                // loading in database order would fail the parent lookups.
                listOfNodes.Sort(new NodeSorter());

                // This must run before CreatePlantHierarchy, because the SMM, VIM and import
                // loaders draw fresh ids from _MaxNodeId.
                _MaxNodeId = GetMaxNodeId(listOfNodes);

                //Create plant hierarchy from nodes
                CreatePlantHierarchy(listOfNodes, fromServer);

            }
            catch (BaseException e)
            {
                // BaseExceptions come from the loaders' own checks. They are logged with their
                // message and rethrown to Load.
                _Log.Error("Error loading Hierarchy: " + e.Message);
                ErrorHandler.GetInstance().Debug("LoadPlant", e);
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is reported through the error handler and also rethrown.
                // Load's catch therefore sees every failure from this method.
                ErrorHandler.GetInstance().Error("Error Loading plant tree", e);
                throw;
            }
            finally
            {
                // unregister the provider
                _PlantTreeProvider.Unregister();
            }
        }

        private int GetMaxNodeId(ArrayList listOfNodes)
        {
            // The scan starts at 0, so an empty list, or one with only negative ids, yields 100.
            int maxId = 0;
            foreach (ServerSetupNode node in listOfNodes)
            {
                if (node.NodeId > maxId)
                {
                    maxId = node.NodeId;
                }
            }
            // The margin of 100 above the largest stored id is where loaders start numbering
            // module and VIM channels that came without an id. Example: largest id 250 gives 350,
            // then 351, 352 and so on.
            return maxId + 100;
        }

        private void CreatePlantHierarchy(ArrayList listOfNodes, bool fromServer)
        {
            // Nodes are handled strictly in sorted order. Each loader attaches its element to a
            // parent found in the tree built so far. The first exception stops the rest of the
            // list.
            foreach (ServerSetupNode node in listOfNodes)
            {
                CLElementBase element;
                switch (node.NodeType)
                {
                    case SetupNodeType.SNT_PLANT:
                        // LocallyDB is set to true when the tree was read without the server, and
                        // to false otherwise.
                        element = LoadPlantNode(node as PlantServerSetupNode);
                        ((CLPlant)element).LocallyDB = !fromServer;
                        break;
                    case SetupNodeType.SNT_OPC_SERVER:
                        element = LoadOpcServerNode(node as OPCServerSetupNode);
                        break;
                    case SetupNodeType.SNT_VC6000:
                        element = LoadVC6000Node(node);
                        break;
                    case SetupNodeType.SNT_SMM:
                        element = LoadSMMNode(node as SmmServerSetupNode, fromServer);
                        break;
                    case SetupNodeType.SNT_RESOURCE_GROUP:
                        element = LoadResourceGroupNode(node);
                        break;
                    case SetupNodeType.SNT_VIM:
                        element = LoadVimNode(node, fromServer);
                        break;
                    case SetupNodeType.SNT_IMPORT_NODE:
                        element = LoadImexNode(node, fromServer);
                        break;
                    case SetupNodeType.SNT_CHANNEL:
                        element = LoadChannelNode(node as ChannelServerSetupNode, fromServer);
                        break;
                    case SetupNodeType.SNT_PRIMARY_MEASUREMENT:
                        element = LoadPrimaryMeasurementNode(node as MeasServerSetupNode);
                        break;
                    case SetupNodeType.SNT_MACHINE_GROUP:
                        element = LoadMachineGroupNode(node);
                        break;
                    case SetupNodeType.SNT_MACHINE:
                        element = LoadMachineNode(node as MachineServerSetupNode);
                        break;
                    case SetupNodeType.SNT_MACHINE_STATES:
                        // The machine-states container creates no element. With a null element,
                        // the id check below is skipped for it.
                        element = null; // Do Nothing
                        break;
                    case SetupNodeType.SNT_MACHINE_STATE:
                        element = LoadMachineStateNode(node as MSServerSetupNode);
                        break;
                    case SetupNodeType.SNT_ADAPTED_MEASUREMENT:
                        element = LoadAdaptedMeasurementNode(node as MeasServerSetupNode, fromServer);
                        break;
                    case SetupNodeType.SNT_CMM:
                        element = LoadCMMNode(node);
                        break;
                    default:
                        // Any type not listed here stops the load. NodeSorter places unknown types
                        // last, so every known node is already in the tree when this throws.
                        throw new BaseException("Unknown node type: " + node.NodeType);
                }

                // Later nodes find their parents by id or key, so a loaded element must keep the
                // id the database gave it. Insert must not renumber it.
                if ((element != null)
                    && (element.NodeId != node.NodeId))
                {
                        throw new BaseException("Error after add element, nodeId is changed! NodeName: " + element.FullName);
                }
            }
        }

        private CLElementBase LoadPlantNode(PlantServerSetupNode node)
        {
            // The plant is created directly instead of from a layout. VC6000Only is taken from the
            // controller's current setting.
            CLPlant plant = new CLPlant(node.NodeName, CLController.Instance.VC6000Only);
            // The plant's database name is the Database part of the stored key, not the plant's
            // node name.
            plant.DatabaseName = new NodeKey(node.NodeKey).Database;
            plant.Index = node.TreeNodeIndex;

            plant.SetupGuid = node.SetupGuid;
            if(plant.SetupGuid == Guid.Empty)
            {
                _Log.Info("No guid for this vcc file, create new one");
                plant.SetupGuid = Guid.NewGuid();
            }
            plant.SetupVersion = node.SetupVersion;

            // The plant joins the data model before any of its children exist. The later loaders
            // insert the children into it.
            CLController.Instance.DataModel.Add(plant);

            _Log.Info(string.Format("Start loading plant: {0}, SystemVersion: {1}", plant.DatabaseName, node.SystemVersion));

            // Every later node is looked up from this plant, so the plant must be the first node
            // loaded.
            _Element = plant;
            plant.IsLoaded = true;

            return plant;
        }

        private CLElementBase LoadOpcServerNode(OPCServerSetupNode node)
        {
            // The stored parent key is the plant's full key. The lookup that starts at _Element,
            // the plant, must therefore match the plant itself.
            CLPlant plant = _Element.FindNodeByKey(node.ParentKey) as CLPlant;

            if (plant == null)
            {
                throw new BaseException(string.Format("Can not find plant with this nodekey {0}", node.ParentKey));
            }

            // Like most loaders here, this one builds the element from the layout for its type. It
            // then overwrites the id, name and other stored fields with values from the node.
            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLOPCServer));
            if (layout == null)
            {
                throw new BaseException("Layoutfile for OPCServer is missing!");
            }

            CLOPCServer opcServer = CLXmlSetup.CreateElement(layout) as CLOPCServer;

            if (opcServer == null)
            {
                throw new BaseException("Error creating OPCServer element!");
            }

            opcServer.NodeId = node.NodeId;
            opcServer.NodeName = node.NodeName;
            opcServer.OPCServer = node.ServerName;

            // The saved sibling index is reused as the insert position under the plant.
            plant.Insert(node.TreeNodeIndex, opcServer);

            opcServer.IsLoaded = true;

            return opcServer;
        }

        private CLElementBase LoadVC6000Node(ServerSetupNode node)
        {
            // A VC6000 may be stored directly under the plant or under an OPC server. The branches
            // below handle both cases and throw for any other parent.
            CLElementBase parent = _Element.FindNodeByKey(node.ParentKey);

            CLOPCServer osParent;
            CLVC6000 vc6000;

            if (parent is CLPlant)
            {
                //VC6000 under plant, this is a VC-5 setup from CommDriver.mdb. Vc5 uses array and therefore have no OPC!
                //Create default OPCServer
                if ((_DefaultOPCServer == null))
                {
                    XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLOPCServer));
                    if (layout == null)
                    {
                        throw new BaseException("Layoutfile for OPCServer is missing!");
                    }

                    _DefaultOPCServer = CLXmlSetup.CreateElement(layout) as CLOPCServer;

                    if (_DefaultOPCServer == null)
                    {
                        throw new BaseException("Error creating OPCServer element!");
                    }

                    // The dummy OPC server takes an id one above every stored node, so it cannot
                    // clash with a real node. Example: highest id 250 gives 251.
                    _DefaultOPCServer.NodeId = GetHeighstNodeID() + 1; //<< DUMMY OPC SERVER!
                    // The placeholder server is inserted under the plant at the first such
                    // VC6000's tree index.
                    parent.Insert(node.TreeNodeIndex, _DefaultOPCServer);
                }
                // All VC6000 nodes found directly under the plant share this one placeholder
                // server.
                osParent = _DefaultOPCServer;
            }
            else if (parent is CLOPCServer)
            {
                osParent = parent as CLOPCServer;
            }
            else
            {
                throw new BaseException("Error loading vc6000 element");
            }

            XLSetupBase layoutVC = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLVC6000));
            if (layoutVC == null)
            {
                throw new BaseException("Layoutfile for VC6000 is missing!");
            }

            vc6000 = CLXmlSetup.CreateElement(layoutVC) as CLVC6000;

            if (vc6000 == null)
            {
                throw new BaseException("Error creating CLVC6000 node!");
            }

            vc6000.NodeId = node.NodeId;
            vc6000.NodeName = node.NodeName;

            osParent.Insert(node.TreeNodeIndex, vc6000);

            return vc6000;
        }

        /// <summary>
        /// Unlike GetMaxNodeId, this adds no margin of 100. Example: with highest id 250, the
        /// placeholder server gets 251, while fresh channel ids start at 350. The two ranges cannot
        /// meet.
        /// </summary>
        private int GetHeighstNodeID()
        {
            // Starting at -1 means an empty node list returns -1, which gives the dummy server id
            // 0.
            int id = -1;

            // Reads the provider's full node list instead of the sorted copy. The result is the
            // same, because only the maximum is needed.
            foreach (ServerSetupNode node in _PlantTreeProvider.Plant)
            {
                if (node.NodeId > id)
                {
                    id = node.NodeId;
                }
            }

            return id;
        }

        private CLElementBase LoadSMMNode(SmmServerSetupNode node, bool fromServer)
        {
            // The SMM is found under its VC6000 by the parent key written on save. If no parent is
            // found, the load stops.
            CLVC6000 parent = _Element.FindNodeByKey(node.ParentKey) as CLVC6000;

            if (parent == null)
            {
                throw new BaseException("Error loading SMM, no parent for this key: " + node.ParentKey);
            }

            string layoutName = node.StandardModule;

            // A null or empty StandardModule makes the loader ask a separate SMM resource provider
            // for the module's layout name.
            if (layoutName == null || layoutName == string.Empty)
            {
                SMMResourceProvider resourceProvider = new SMMResourceProvider(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey));

                if (!resourceProvider.IsLoaded)
                {
                    resourceProvider.DoSRequest(fromServer);
                }

                layoutName = resourceProvider.Resource.StandardModule;
            }

            // The layout name selects the module layout. The code below expects that layout to
            // hold the module's channels in display order.
            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetSMMLayout(layoutName);
            if (layout == null)
            {
                throw new BaseException(string.Format("Layoutfile for SMM '{0}' is missing!", layoutName));
            }

            CLSMM smm = CLXmlSetup.CreateElement(layout) as CLSMM;

            if (smm == null)
            {
                throw new BaseException("Error creating SMM element!");
            }

            smm.NodeId = node.NodeId;
            smm.NodeName = node.NodeName;

            // The channel list for this module maps each display position to the stored id of the
            // channel at that position.
            ChannelListProvider provider = new ChannelListProvider(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey));

            if (!provider.IsLoaded)
            {
                provider.DoSRequest(fromServer);
            }

            ChannelResource[] list = provider.ChannelList;

            if (list != null
                && list.Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    // DisplayIndex is used directly as a position in the module's list, so it must
                    // lie within that list. An entry there that is not a channel is logged and
                    // skipped.
                    ChannelResource res = list[i];

                    //find channel with display index
                    CLChannel channel = smm.ElementList[res.DisplayIndex] as CLChannel;
                    if (channel != null)
                    {
                        channel.NodeId = res.ChannelNodeId;
                    }
                    else
                    {
                        _Log.WarnFormat("Channel ID {0} with Index {1} not found in the list of SMM {2}",
                                        res.ChannelNodeId, res.DisplayIndex, node.NodeName);
                    }
                }
            }
            else
            {
                // A module without stored channels still loads. All of its channels then get fresh
                // ids in the loop below.
                _Log.Warn("SMM from database has no channels: " + smm.NodeName);
            }

            // Channels that the channel list did not number keep a negative id from the layout and
            // get a unique id above every stored id.
            foreach (CLElementBase child in smm.ElementList)
            {
                if (child != null
                    && (child.NodeId < 0))
                {
                    // Example: with _MaxNodeId at 350 and two unnumbered channels, the channels
                    // get 350 and 351, and the counter ends at 352.
                    child.NodeId = _MaxNodeId;
                    _MaxNodeId++;
                }
            }

            // Slots are 1-based in the database and the module list is 0-based, matching
            // SlotNumber = Index + 1 on save.
            parent.Insert(node.SlotNumber - 1, smm);

            //Save modbus data! we have to trigger saving ctt for it!
            smm.ModbusData.HasChanged = true;

            return smm;
        }

        private CLElementBase LoadResourceGroupNode(ServerSetupNode node)
        {
            // A resource group is looked up only as a direct child of the plant. Any other parent
            // stops the load.
            CLPlant parent = _Element.FindNodeByKey(node.ParentKey) as CLPlant;

            if (parent == null)
            {
                throw new BaseException(string.Format("Can not find plant with this nodekey {0}", node.ParentKey));
            }

            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLResourceGroup));
            if (layout == null)
            {
                throw new BaseException("Layoutfile for ResourceGroup is missing!");
            }

            CLResourceGroup resource = CLXmlSetup.CreateElement(layout) as CLResourceGroup;

            if (resource == null)
            {
                throw new BaseException("Error creating ResourceGroup element!");
            }

            resource.NodeId = node.NodeId;
            resource.NodeName = node.NodeName;

            parent.Insert(node.TreeNodeIndex, resource);

            resource.IsLoaded = true;

            return resource;
        }

        private CLElementBase LoadVimNode(ServerSetupNode node, bool fromServer)
        {
            // VIM loading follows the same steps as SMM loading, but with one fixed layout type.
            // The VIM's Index is also set from the stored tree index before Insert.
            CLResourceGroup parent = _Element.FindNodeByKey(node.ParentKey) as CLResourceGroup;

            if (parent == null)
            {
                throw new BaseException("Error loading VI-6080, no parent for this key: " + node.ParentKey);
            }

            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLVim));
            if (layout == null)
            {
                throw new BaseException(string.Format("Layoutfile for VI-6080 '{0}' is missing!", typeof(XLVim).FullName));
            }

            CLVim vim = CLXmlSetup.CreateElement(layout) as CLVim;

            if (vim == null)
            {
                throw new BaseException("Error creating VI-6080 element!");
            }

            vim.NodeId = node.NodeId;
            vim.NodeName = node.NodeName;
            vim.Index = node.TreeNodeIndex;

            ChannelListProvider provider = new ChannelListProvider(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey));

            if (!provider.IsLoaded)
            {
                provider.DoSRequest(fromServer);
            }

            ChannelResource[] list = provider.ChannelList;

            if (list != null
                && list.Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    ChannelResource res = list[i];

                    //find channel with display index
                    CLChannel channel = vim.ElementList[res.DisplayIndex] as CLChannel;
                    if (channel != null)
                    {
                        channel.NodeId = res.ChannelNodeId;
                    }
                    else
                    {
                        _Log.Warn("channel not found in the vim list, node id: " + res.ChannelNodeId);
                    }
                }
            }
            else
            {
                _Log.Warn("VI-6080 from database has no channels: " + vim.NodeName);
            }

            // The fresh-id rule from SMM channels applies here, using the same counter. Ids stay
            // unique across all modules, VIMs and import nodes in one load.
            foreach (CLElementBase child in vim.ElementList)
            {
                if (child != null
                    && (child.NodeId < 0))
                {
                    child.NodeId = _MaxNodeId;
                    _MaxNodeId++;
                }
            }

            parent.Insert(node.TreeNodeIndex, vim);

            vim.IsLoaded = true;

            return vim;
        }

        private CLElementBase LoadImexNode(ServerSetupNode node, bool fromServer)
        {
            // An import node is looked up only under a resource group, which matches how
            // SaveResourceGroupHierarchy writes it.
            CLResourceGroup parent = _Element.FindNodeByKey(node.ParentKey) as CLResourceGroup;

            if (parent == null)
            {
                throw new BaseException("Error loading Import Node, no parent for this key: " + node.ParentKey);
            }

            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLImexNode));
            if (layout == null)
            {
                throw new BaseException(string.Format("Layoutfile for Import Node '{0}' is missing!", typeof(XLImexNode).FullName));
            }

            CLImexNode importNode = CLXmlSetup.CreateElement(layout) as CLImexNode;

            if (importNode == null)
            {
                throw new BaseException("Error creating Import Node element!");
            }

            importNode.NodeId = node.NodeId;
            importNode.NodeName = node.NodeName;
            importNode.Index = node.TreeNodeIndex;

            // Starts as null, so a tolerated error leaves the import node with no channels.
            ChannelResource[] list = null;
            try
            {
                ChannelListProvider provider = new ChannelListProvider(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey));

                if (!provider.IsLoaded)
                {
                    provider.DoSRequest(fromServer);
                }

                list = provider.ChannelList;
            }
            catch (ApplicationException ex)
            {
                // Only the "DB locked" error is tolerated, and the import node is then loaded with
                // no channels; any other error still aborts the load.
                if (ex.Message != "Load ChannelList returned error: DB locked")
                {
                    throw;
                }
            }

            if (list != null
                && list.Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    // Import node channels are created from the generic channel layout and
                    // inserted at their display index. SMM and VIM channels, by contrast, already
                    // exist in their layouts and are only renumbered.
                    ChannelResource res = list[i];

                    //create channel for display index
                    CLChannel channel = CLXmlSetup.CreateElement(
                        CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLChannel))) as CLChannel;

                    if (channel != null)
                    {
                        channel.NodeId = res.ChannelNodeId;
                        importNode.Insert(res.DisplayIndex, channel);
                    }
                    else
                    {
                        _Log.Warn("Could not create channel for nodeId: " + res.ChannelNodeId);
                    }
                }
            }

            // Only entries that still have a negative id are renumbered from _MaxNodeId. Channels
            // created above keep the ids stored for them.
            foreach (CLElementBase child in importNode.ElementList)
            {
                if (child != null
                    && (child.NodeId < 0))
                {
                    child.NodeId = _MaxNodeId;
                    _MaxNodeId++;
                }
            }

            parent.Insert(node.TreeNodeIndex, importNode);

            importNode.IsLoaded = true;

            return importNode;
        }

        private CLElementBase LoadChannelNode(ChannelServerSetupNode node, bool fromServer)
        {
            // Channels are looked up through their module's id rather than their parent key,
            // because the stored parent key points at the machine.
            CLModule smm = _Element.FindNodeById(node.SmmId) as CLModule;

            if (smm == null)
            {
                throw new BaseException("Error loading Channel, Can not find SM with NodeId " + node.SmmId);
            }

            // The channel is not created here; it is found inside the module. Its stored key must
            // match the key of one of the module's existing channels, or the load stops.
            CLChannel channel =
                smm.FindNodeByKey(node.NodeKey) as CLChannel;

            if (channel == null)
            {
                throw new BaseException("Error loading Channel, Can not find Channel for NodeKey " + node.NodeKey);
            }

            // The name and active state are copied from the stored node.
            channel.NodeName = node.NodeName;
            channel.Active = node.Enabled;

            //Select correct task assignment for the TSK Clock for this DB
            if (channel.ChannelFlags(EChannelFlags.ChannelTskClock))
            {
                // For TSK clock channels, the stored channel setup is read so that a channel
                // handler can apply the database's task assignments.
                ChannelProvider provider = new ChannelProvider(new NodeKey(GlobalSettings.SetupApplicationId, node.NodeKey));

                if (!provider.IsLoaded)
                {
                    provider.DoSRequest(fromServer);
                }

                CLDBChannelHandler handler = new CLDBChannelHandler(channel);
                handler.SetDBTaskAssignments(provider.Channel);
            }

            // A machine id of 0 or less means no machine. The default machine is looked up, so it
            // must already exist, but it is not attached: on save, channels without a machine are
            // filed under it.
            if (node.MachineId > 0)
            {
                // Do not add Default machine to channel since is special machine created for channels with no machine.
                CLMachine machine = _Element.FindNodeById(node.MachineId) as CLMachine;

                // Example: MachineId 12 that names a regular machine sets channel.Machine. If 12
                // names the default machine, the channel stays unassigned. An id that finds no
                // machine stops the load.
                if (machine == null)
                {
                    throw new BaseException("Error loading Channel; Can not find Machine for ID: " + node.MachineId);
                }
                else if (!machine.IsDefault)
                {
                    channel.Machine = machine;
                }
            }

            return channel;
        }

        private CLElementBase LoadPrimaryMeasurementNode(MeasServerSetupNode node)
        {
            // The parent key is the channel's NodeKey string as written by SaveChannelElement.
            CLChannel parent = _Element.FindNodeByKey(node.ParentKey) as CLChannel;

            if (parent == null)
            {
                throw new BaseException("Error loading PrimaryMeasurement, no parent for this key: " + node.ParentKey);
            }

            // Channels of an import node have no measurements from their layout, so they are
            // created here; other channels already hold them and only need matching.
            CLPrimaryMeasurement primMeas = null;

            if (parent.IsImexChannel)
            {
                // The import layout name comes from the lookup-list entry whose database value
                // matches the stored measurement name.
                string layoutName = GetImportLayoutFromMeasName(node.MeasurementData.MeasName.ToString());

                XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetPrimMeasLayout(layoutName);
                if (layout == null)
                {
                    throw new ArgumentException("Could not find layout for Import Measurement " + layoutName);
                }

                primMeas = CLXmlSetup.CreateElement(layout) as CLPrimaryMeasurement;

                // SetupNo is 1-based (Index + 1 on save), so it is turned back into a list
                // position here.
                parent.Insert(node.MeasurementData.SetupNo - 1, primMeas);
            }
            else
            {
                primMeas = parent.FindNodeByKey(node.NodeKey) as CLPrimaryMeasurement;
                if (primMeas == null)
                {
                    throw new BaseException("Can not find PrimaryMeasurement for NodeKey: " + node.NodeKey);
                }
            }

            // Both paths then take the stored id and active state. CreatePlantHierarchy checks the
            // id after this returns.
            primMeas.NodeId = node.NodeId;
            primMeas.Active = node.Enabled;

            return primMeas;
        }

        public static string GetImportLayoutFromMeasName(string measName)
        {
            // Searches the MeasurementType lookup list in order and returns the OPCValue of the
            // first item whose DatabaseValue equals measName. The comparison is exact and
            // case-sensitive. If nothing matches, an ArgumentException is thrown.
            XLLookupBase measTypes = CLLookupListProvider.GetBaseList("MeasurementType");
            XLBaseItem foundItem = null;

            foreach (XLBaseItem item in measTypes.BaseItems)
            {
                if (item.DatabaseValue == measName)
                {
                    foundItem = item;
                    break;
                }
            }

            if (foundItem == null)
            {
                throw new ArgumentException("Could not find layout for Measurement Name " + measName);
            }

            return foundItem.OPCValue;
        }

        private CLElementBase LoadMachineGroupNode(ServerSetupNode node)
        {
            // Any parent type is accepted, so both groups under the plant and groups nested in
            // other groups load.
            CLElementBase parent = _Element.FindNodeByKey(node.ParentKey);

            if (parent == null)
            {
                throw new BaseException("Error loading MachineGroup, no parent for this key: " + node.ParentKey);
            }

            // Machine groups are created directly instead of from a layout file.
            CLMachineGroup machGroup = new CLMachineGroup();

            machGroup.NodeId = node.NodeId;
            machGroup.NodeName = node.NodeName;
            machGroup.Active = node.Enabled;

            parent.Insert(node.TreeNodeIndex, machGroup);

            machGroup.IsLoaded = true;

            return machGroup;
        }

        private CLElementBase LoadMachineNode(MachineServerSetupNode node)
        {
            // A machine may sit under the plant or under a machine group. Any element found by the
            // parent key is accepted.
            CLElementBase parent = _Element.FindNodeByKey(node.ParentKey);

            if (parent == null)
            {
                throw new BaseException("Error loading Machine, no parent for this key: " + node.ParentKey);
            }

            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachine));
            if (layout == null)
            {
                throw new BaseException("Layoutfile for Machine is missing!");
            }

            CLMachine machine = CLXmlSetup.CreateElement(layout) as CLMachine;

            if (machine == null)
            {
                throw new BaseException("Error creating Machine element!");
            }
            // IsDefault is restored from the node. LoadChannelNode later checks it to leave the
            // default machine's channels unassigned.
            machine.IsDefault = node.DefaultMachine;
            machine.NodeId = node.NodeId;
            machine.NodeName = node.NodeName;
            machine.Active = node.Enabled;

            parent.Insert(node.TreeNodeIndex, machine);

            return machine;
        }

        private CLElementBase LoadMachineStateNode(MSServerSetupNode node)
        {
            // The parent key is the channel key built for the machine-setup application when the
            // state was saved.
            CLChannel parent = _Element.FindNodeByKey(node.ParentKey) as CLChannel;

            if (parent == null)
            {
                throw new BaseException("Error loading MachineState, no parent for this key: " + node.ParentKey);
            }

            // A machine state is only valid on a channel assigned to a real machine; channels
            // under the default machine have a null Machine here.
            if (parent.Machine == null)
            {
                throw new BaseException("Error loading MachineState, no machine for this channel: " + parent.FullName);
            }

            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLMachineState));
            if (layout == null)
            {
                throw new BaseException("Layoutfile for MachineState is missing!");
            }

            CLMachineState machineState = CLXmlSetup.CreateElement(layout) as CLMachineState;

            if (machineState == null)
            {
                throw new BaseException("Error creating MachineState element!");
            }

            parent.Insert(node.TreeNodeIndex, machineState);

            // The flag and id are set after Insert; the id check in CreatePlantHierarchy relies on
            // Insert leaving them alone.
            machineState.IsLoaded = true;

            machineState.Active = node.Enabled;
            machineState.NodeId = node.NodeId;

            return machineState;
        }

        private CLElementBase LoadAdaptedMeasurementNode(MeasServerSetupNode node, bool fromServer)
        {
            // The adapted measurement's parent key is the machine state's key, so the state must
            // have been loaded at an earlier level.
            CLMachineState parentMachineSatate = _Element.FindNodeByKey(node.ParentKey) as CLMachineState;

            if (parentMachineSatate == null)
            {
                throw new BaseException("Error loading AdaptedMeasurement, no parent for this key: " + node.ParentKey);
            }

            // The adapted measurement type is derived from the stored measurement name. It selects
            // the layout below.
            EAdaptedMeasurementType adaptedMeasurementType = CLDatabaseHelper.GetAdaptedMeasurementTypeFromMeasName(node.MeasurementData.MeasName);

            // Get Channel from Parent Measurement and then channel Parameters
            CLChannel parentChannel = parentMachineSatate.Owner as CLChannel;
            if (parentChannel == null)
            {
                throw new BaseException("Error loading adapted measurement. No channel for adapted measurement with node key: " + node.NodeKey);
            }

            // The channel's stored setup is needed to decide whether this measurement belongs to a
            // virtual channel. The request key is the channel's own NodeKey.
            ChannelProvider provider = new ChannelProvider(new NodeKey(parentChannel.NodeKey));
            if (!provider.IsLoaded)
            {
                provider.DoSRequest(fromServer);
            }

            ChannelSetupDataEx channelSetup = provider.Channel;
            if (channelSetup == null)
            {
                throw new BaseException("Error loading channel of adapted measurement with node  key: " + node.NodeKey);
            }

            //check if this an adapted measurement defined for a virtual channel
            XLSetupBase layout = IsVirtual(channelSetup, node.NodeKey)
                                     ? CLController.Instance.LayoutFileProvider.GetVirtualAdaptedMeasurementLayout(adaptedMeasurementType)
                                     : CLController.Instance.LayoutFileProvider.GetAdaptedMeasurementLayout(adaptedMeasurementType);

            // A null from whichever layout lookup was used stops the load.
            if (layout == null)
            {
                throw new BaseException("Layoutfile for AdaptedMeasurement is missing!");
            }

            CLAdaptedMeasurement adaptedMeasurment = CLXmlSetup.CreateElement(layout) as CLAdaptedMeasurement;

            if (adaptedMeasurment == null)
            {
                throw new BaseException("Error creating AdaptedMeasurement element!");
            }

            adaptedMeasurment.Active = node.Enabled;
            adaptedMeasurment.NodeId = node.NodeId;

            parentMachineSatate.Insert(node.TreeNodeIndex, adaptedMeasurment);

            return adaptedMeasurment;
        }

        public static bool IsVirtual(ChannelSetupDataEx channelSetup, string nodeKey)
        {
            // A key that is not a measurement key is never treated as virtual.
            NodeKey nodeKeyObj = new NodeKey(nodeKey);
            if (!nodeKeyObj.IsMeasurementNode)
            {
                return false;
            }

            // Two keys match when id, machine state and setup number are equal, whatever other
            // parts the keys hold.
            string searchedLocationIDString = string.Format("{0}/{1}/{2}",
                                                            nodeKeyObj.NodeId,
                                                            nodeKeyObj.MachineState,
                                                            nodeKeyObj.SetupNo);
            // A null AllGeneric gives false. Example: a key with id 40, machine state 2 and setup
            // number 1 gives "40/2/1". A generic parameter whose key also gives "40/2/1" and whose
            // Name is ChannelVirtual makes the result true.
            if (channelSetup.AllGeneric != null)
            {
                foreach (GenParameter parameter in channelSetup.AllGeneric)
                {
                    if ( parameter != null)
                    {
                        NodeKey locationIDObj = new NodeKey(parameter.NodeKey);
                        if (locationIDObj.IsMeasurementNode)
                        {
                            string findLocationIDString = string.Format("{0}/{1}/{2}",
                                                                        locationIDObj.NodeId,
                                                                        locationIDObj.MachineState,
                                                                        locationIDObj.SetupNo);

                            if (findLocationIDString == searchedLocationIDString)
                            {
                                // A match only counts for the virtual-channel parameter; other
                                // parameters of the same measurement are skipped.
                                if (parameter.Name == EAdaptedMeasurementParameterNames.ChannelVirtual.ToString())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private CLElementBase LoadCMMNode(ServerSetupNode node)
        {
            // On save, CMM nodes are filed under the plant. On load, any parent found by the key
            // is accepted.
            CLElementBase parent = _Element.FindNodeByKey(node.ParentKey);

            if (parent == null)
            {
                throw new BaseException("Error loading CMM, no parent for this key: " + node.ParentKey);
            }

            XLSetupBase layout = CLController.Instance.LayoutFileProvider.GetLayoutByType(typeof(XLCMM));
            if (layout == null)
            {
                throw new BaseException(string.Format("Layoutfile for CMM is missing!"));
            }

            CLCMM cmm = CLXmlSetup.CreateElement(layout) as CLCMM;

            if (cmm == null)
            {
                throw new BaseException("Error creating CMM element!");
            }

            cmm.NodeId = node.NodeId;
            cmm.NodeName = node.NodeName;
            cmm.Active = node.Enabled;

            parent.Insert(node.TreeNodeIndex, cmm);

            return cmm;
        }

        #region Private classes

        /// <summary>
        /// The NodeSorter class sorts the nodes by hierarchy level and then by node id.
        /// </summary>
        private class NodeSorter : IComparer
        {
            /// <summary>
            /// IComparer implements compare
            /// </summary>
            /// <param name="x">ServerSetupNode</param>
            /// <param name="y">ServerSetupNode</param>
            /// <returns>negative if x is before y, 0 if equal, positive if x is after y</returns>
            public int Compare(object x, object y)
            {
                // ArrayList.Sort passes list entries here, so both arguments are expected to be
                // ServerSetupNode.
                ServerSetupNode ssnX = x as ServerSetupNode;
                ServerSetupNode ssnY = y as ServerSetupNode;

                int xLevel = GetNodeLevel(ssnX);
                int yLevel = GetNodeLevel(ssnY);

                // Within a level, lower node ids come first, so siblings are rebuilt in the order
                // they were created rather than in list order.
                if (xLevel == yLevel)
                {
                    // Ids of the same level are compared by subtraction, so two ids with opposite
                    // signs and large magnitudes could overflow int; ids here are treated as
                    // non-negative.
                    return ssnX.NodeId - ssnY.NodeId;
                }

                // Example: a channel (level 7) compared with an SMM (level 6) gives 1, so the SMM
                // sorts first. Two channels with ids 30 and 12 give 18, so id 12 sorts first.
                return xLevel - yLevel;
            }

            private int GetNodeLevel(ServerSetupNode node)
            {

                // The level decides load order: every parent type must have a smaller level than
                // its children, because each loader looks its parent up in the tree that is
                // already built. Machines share level 6 with modules, so a channel (7) finds both
                // its module and its machine; machine groups at 4 are loaded before machines at 6.
                switch (node.NodeType)
                {
                    case SetupNodeType.SNT_PLANT:
                        return 0;
                    // Level 4 is shared by machine groups, OPC servers, resource groups and CMMs.
                    // A group nested in another group is found only if its id is higher than its
                    // parent's, because both have level 4 and ties sort by id.
                    case SetupNodeType.SNT_MACHINE_GROUP: //Make machinegroup visible in tree
                        return 4;
                    case SetupNodeType.SNT_OPC_SERVER:
                        return 4;
                    case SetupNodeType.SNT_RESOURCE_GROUP:
                        return 4;
                    case SetupNodeType.SNT_VC6000:
                        return 5;
                    case SetupNodeType.SNT_CMM:
                        return 4;
                    case SetupNodeType.SNT_MACHINE:
                    case SetupNodeType.SNT_IMPORT_NODE:
                    case SetupNodeType.SNT_VIM:
                    case SetupNodeType.SNT_SMM:
                        return 6;
                    case SetupNodeType.SNT_CHANNEL:
                        return 7;
                    case SetupNodeType.SNT_PRIMARY_MEASUREMENT:
                        return 9;
                    case SetupNodeType.SNT_MACHINE_STATE:
                        return 10;
                    case SetupNodeType.SNT_ADAPTED_MEASUREMENT:
                        return 11;
                    // Unknown types sort last, where CreatePlantHierarchy then throws for them.
                    default:
                        // SNT_MACHINE_STATES also falls here and sorts last. CreatePlantHierarchy
                        // skips it without throwing.
                        return 100;
                }
            }
        }
        #endregion
    }
}
