/*
 * Maps server node descriptions to concrete tree element classes. createNewNode switches on the
 * server's node kind. For NodeKeyContainer nodes, it sends a synchronous Query_Node_Type query to
 * the node's server and picks the class from the answered type. CreateElementforSetup asks the
 * server for the type first and uses a separate setup mapping, except for server nodes, which go
 * back to createNewNode. Alarm and note items are wrapped in a minimal PlantTreeNode, turned into
 * an element, and a prefetch command for that single key is then sent to the element's server.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.CacheHandlers;
using MeasurementTreeElement = NorsaVex.Compass.DataModel.MeasurementTreeElement;
using PlantTreeElement = NorsaVex.Compass.DataModel.PlantTreeElement;
using CMMTreeElement = NorsaVex.Compass.DataModel.CMMTreeElement;
using ModuleTreeElement = NorsaVex.Compass.DataModel.ModuleTreeElement;
using ChannelTreeElement = NorsaVex.Compass.DataModel.ChannelTreeElement;
using RackTreeElement = NorsaVex.Compass.DataModel.RackTreeElement;
using OPCServerTreeElement = NorsaVex.Compass.DataModel.OPCServerTreeElement;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;
using ServerNodeType = NorsaVex.Compass.WebServiceDef.LogViewService.NodeType;


namespace NorsaVex.Compass.TreeInternals
{
    public class ElementCreator
    {
        /// <summary>
        /// Read once in the constructor and passed to every element this creator builds.
        /// </summary>
        private TreeView mView;

        /// <summary>
        /// The cached entry is read through "as TreeElement", so an entry of another type counts as
        /// missing. A newly created element has no children, names or server node, and it is
        /// returned without being put into the cache.
        /// </summary>
        internal ITreeElement getOrCreateNode(NodeKey key, ServerNodeType nodeType)
        {
            ITreeElement te = DataCollector.DataCollector.DataCache.Get(TreeElement.CreateCacheKey(key.ToString())) as TreeElement;
            if (te == null)
            {
                te = createNewNode(nodeType, key, null, null, null);
            }
            return te;
        }

        /// <summary>
        /// Only the Server case uses childrenNames; every other case ignores it. Kinds without a
        /// case throw.
        /// </summary>
        internal ITreeElement createNewNode(ServerNodeType nodeType, NodeKey key, CacheKey[] children, string[] childrenNames, PlantTreeNode serverElement)
        {
            switch (nodeType)
            {
                case ServerNodeType.Server: return new ServerTreeElement(key, mView, children, childrenNames, serverElement);
                case ServerNodeType.Channel: return new ChannelTreeElement(key, mView, children, serverElement);
                case ServerNodeType.Machine: return new MachineTreeElement(key, mView, children, serverElement);
                case ServerNodeType.MachineGroup: return new MachineGroupTreeElement(key, mView, children, serverElement);
                case ServerNodeType.MachinePart: return new MachinePartTreeElement(key, mView, children, serverElement);
                case ServerNodeType.MachineStateMeasurements: return new MachineStateMeasurementsTreeElement(key, mView, children, serverElement);
                case ServerNodeType.Plant: return new PlantTreeElement(key, mView, children, serverElement);
                case ServerNodeType.Measurement: return new MeasurementTreeElement(key, mView, children, serverElement);
                case ServerNodeType.NodeKeyContainer:
                    {
                        // Costs one round trip to the node's server on every call; the class is
                        // chosen from the type the server answers, not from the kind passed in.
                        DataCollector.DataCollector.SpecialQuerry.NodeKeyContainerQuery nodeTypeQuery = new DataCollector.DataCollector.SpecialQuerry.NodeKeyContainerQuery(key, ConnectionQueryType.Query_Node_Type, ServerQueryAction.NONE);
                        var answer = DataModelSubsystem.ConnectionService.SendQuery<EnumContainer<NodeType>>(key.Server, nodeTypeQuery);
                        NodeType ctype = answer.Enum;

                        if (ctype == NodeType.Plant) return new PlantTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.Abstract) return new RackTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.CMM) return new CMMTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.Machine) return new MachineTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.Module) return new ModuleTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.Channel) return new ChannelTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.ResourceMeasurement) return new DataModel.MeasurementTreeElement(key, mView, children, serverElement);
                        // ResourceMeasurement and MachineMeasurement both map to the same
                        // MeasurementTreeElement class here, unlike the setup mapping, which has a
                        // class for each.
                        if (ctype == NodeType.MachineMeasurement) return new DataModel.MeasurementTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.MachineState) return new MachineMachineStateTreeElement(key, mView, children, serverElement);
                        if (ctype == NodeType.OPCServer) return new OPCServerTreeElement(key, mView, children, serverElement);
                        // Any type not matched above, including an unknown one, falls back to a
                        // module element instead of throwing.
                        return new ModuleTreeElement(key, mView, children, serverElement);
                    }
                default: throw new Exception("Unknown nodetype");
            }
        }

        // Creates a Element for the Setup by querying the Server for the type of the Node
        internal ITreeElement CreateElementforSetup(NodeKey key, PlantTreeNode serverElement)
        {
            // Asks the server for the node's type before choosing between the two mappings.
            DataCollector.DataCollector.SpecialQuerry.NodeKeyContainerQuery nodeTypeQuery = new DataCollector.DataCollector.SpecialQuerry.NodeKeyContainerQuery(key, ConnectionQueryType.Query_Node_Type, ServerQueryAction.NONE);
            var answer = DataModelSubsystem.ConnectionService.SendQuery<EnumContainer<NodeType>>(key.Server, nodeTypeQuery);


           if(answer.Enum == NodeType.Server)
            {
                // serverElement.kind is read here, so serverElement must not be null when the
                // server answers Server.
                return createNewNode(serverElement.kind, key, null,null,serverElement);
            }
           else
           {
               // Any type other than Server goes to the setup mapping, which returns null for
               // types it does not list.
               return CreateElementforSetup(answer.Enum, key, serverElement);
           }


        }

        // Creates the element for the Setuptree by node type
        internal ITreeElement CreateElementforSetup(NodeType type, NodeKey key, PlantTreeNode serverElement)
        {
            // All setup elements are created without children. Machine maps to
            // MachineMachineTreeElement here, whereas createNewNode uses MachineTreeElement.
            switch (type)
            {
                case NodeType.Server: return new ServerTreeElement(key, mView, null, null, serverElement);
                case NodeType.Plant: return new PlantTreeElement(key, mView, null, serverElement);   
                case NodeType.CMM: return new CMMTreeElement(key, mView, null, serverElement);
                case NodeType.GroupMeasurementUnit: return new ResourceGroupTreeElement(key, mView, null, serverElement); 
                case NodeType.VirtualMachine: return new VimTreeElement(key, mView, null, serverElement);  
                case NodeType.ImexServer: return new ImexServerTreeElement(key, mView, null, serverElement); 
                case NodeType.OPCServer: return new OPCServerTreeElement(key, mView, null, serverElement);
                case NodeType.Abstract: return new RackTreeElement(key, mView, null, serverElement);
                case NodeType.Module: return new ModuleTreeElement(key, mView, null, serverElement);
                case NodeType.MachineGroup: return new MachineGroupTreeElement(key, mView, null, serverElement);
                case NodeType.Machine: return new MachineMachineTreeElement(key, mView, null, serverElement); 
                case NodeType.MachineChannel: return new MachineChannelTreeElement(key, mView, null, serverElement); 
                case NodeType.ResourceChannel: return new ResourceChannelTreeElement(key, mView, null, serverElement); 
                case NodeType.MachineState: return new MachineMachineStateTreeElement(key, mView, null, serverElement); 
                case NodeType.MachineMeasurement: return new MachineMeasurementTreeElement(key, mView, null, serverElement); 
                case NodeType.ResourceMeasurement: return new ResourceMeasurementTreeElement(key, mView, null, serverElement);
                case NodeType.OnlineSpectrumMeasurement: return new OnlineSpectrumMeasurementTreeElement(key, mView, null, serverElement); 
                case NodeType.OnlineOrbitMeasurement: return new OnlineOrbitMeasurementTreeElement(key, mView, null, serverElement); 
                // Callers must handle null for types without a case.
                default: return null;
            }
        }

        internal ITreeElement CreateElementFromAlarmNode(AlarmItem alarm)
        {
            // The key is passed through NodeKey.ReplacePseudo before it is stored in the node and
            // used for the element and the prefetch.
            NodeKey key = new NodeKey(alarm.key);
            key = NodeKey.ReplacePseudo(key);
            var node = new PlantTreeNode
            {
                nodeName = "",
                nodeKey = key.ToString(),
                kind = alarm.nodeType,
                measNode = new MeasurementNode
                {
                    continuous = alarm.continuous,
                    measName = alarm.measName,
                    monExt = alarm.monExt
                }
            };

           // Always built as a measurement element, whatever alarm.nodeType holds; the node's kind
           // still carries alarm.nodeType.
           ITreeElement te = createNewNode(ServerNodeType.Measurement, key, null, null, node);

            var preload = new List<NodeKey>{key};
            // The prefetch covers only this key and goes to the server named by the element's
            // PlotKey, which is why it is sent after the element exists.
            PrefetchPlantNode pPN = new PrefetchPlantNode(new List<Object> { preload ,1});
            DataModelSubsystem.ConnectionService.SendCommand(te.PlotKey.Server, pPN);

            return te;
        }

        /// <summary>
        /// Unlike the alarm case, the element class follows note.nodeType, so a type without a case
        /// in createNewNode throws, and the node carries no measurement data.
        /// </summary>
        internal ITreeElement CreateElementFromNoteNode(NoteItem note)
        {
            NodeKey key = new NodeKey(note.key);
            key = NodeKey.ReplacePseudo(key);
            var node = new PlantTreeNode
            {
                nodeName = "",
                nodeKey = key.ToString(),
                kind = note.nodeType
            };


            ITreeElement te = createNewNode(note.nodeType, key, null, null, node);

            var preload = new List<NodeKey> { key };
            PrefetchPlantNode pPN = new PrefetchPlantNode(new List<Object> { preload, 1 });
            DataModelSubsystem.ConnectionService.SendCommand(te.PlotKey.Server, pPN);

            return te;
        }

        public ElementCreator()
        {
            // Every element this creator builds later shares the tree taken here.
            mView = CompassData.GetCompassData().Tree;
        }
    }
}
