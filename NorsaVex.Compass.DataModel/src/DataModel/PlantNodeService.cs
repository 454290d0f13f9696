/*
 * Exposes the data collector's tree elements to plugins through the INodeService interface.
 * GetFromObject wraps any object in a CommonTreeElement, which reads the key, names, children,
 * type and state from the underlying ITreeElement and falls back to fixed defaults when the
 * wrapped value is null. GetCashedTreeElement reads tree elements from the shared data cache and
 * requests a sync first for a plant node that is missing. IsVc6000 and GetMachineStateDefinitions
 * answer questions about node lines and machine states.
 */
using NorsaVex.Compass.CommonDataModel;
using System;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using System.Collections;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.AppModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.DataCollector;
using log4net;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;
using NodeState = NorsaVex.Compass.CommonDataModel.NodeState;

namespace NorsaVex.Compass.DataModel
{
    public class PlantNodeService : IPluginService, INodeService
    {
        /// <summary>
        /// A null node yields an empty child list, the top node key of the tag browser, empty
        /// names, NOTDEF state and NOTDEF type.
        /// </summary>
        internal class CommonTreeElement : ICommonTreeElement
        {
            private static readonly ILog Log = LogManager.GetLogger(typeof(CommonTreeElement));
            private ITreeElement node;
            public CommonTreeElement(ITreeElement node)
            {
                this.node = node;
            }
            /// <summary>
            /// Returns an empty array when the wrapper was built from null.
            /// </summary>
            public NodeKey[] Children  
            {
                get
                {
                    if (node == null) return new NodeKey[0];
                    ArrayList children = new ArrayList();
                    // Each child cache key is turned into a NodeKey by parsing its NodeKey string,
                    // and the children keep their order.
                    foreach (CacheKey el in node.Children)
                    {
                        children.Add(new NodeKey(el.NodeKey));
                    }
                    return (NodeKey[])children.ToArray(typeof(NodeKey));
                }
            }
            public NodeKey Key 
            { 
                get
                {
                    if (node == null) return TagBrowserTopNode.NodeKey;
                    // A non-null node is expected to be a TreeElement here; for another
                    // ITreeElement the as cast gives null and reading key throws.
                    return (node as TreeElement).key;
                }
            }
            public string ElementName { get {
                    if (node == null) return "";
                    return node.Id.NodeName;
                }
            }
            public string DisplayName { get {
                    if (node == null) return "";
                    return node.NameInTree;
                }
            }
            public NodeState ElementState { get {
                    NodeState ns = NodeState.NOTDEF;
                    if (node != null)
                    {
                        // Among disabled elements, only a collecting point whose server plant node
                        // exists and is not itself disabled gets a state: PASSIVE or
                        // ACTIVEINTENDED, chosen by its passive flag. Every other disabled element
                        // stays NOTDEF.
                        if (!node.EnableStatus)
                        {
                            if (node.Type == NodeType.CollectingPoint && (node as TreeElement).NodeFromServer != null &&
                                (node as TreeElement).NodeFromServer.plantNode != null && !(node as TreeElement).NodeFromServer.plantNode.disabled)
                            {
                                if ((node as TreeElement).NodeFromServer.plantNode.passive)
                                {
                                    ns = NodeState.PASSIVE;
                                }
                                else
                                {
                                    ns = NodeState.ACTIVEINTENDED;
                                }
                            }
                        }
                        else
                        {
                            // Enabled elements map each listed NodeStateEnum value to the
                            // NodeState of the same meaning, and an unlisted value gives NOTDEF.
                            switch (node.NodeState)
                            {
                                case NodeStateEnum.System:

                                    ns = NodeState.SYSTEM;
                                    break;
                                case NodeStateEnum.Alert:

                                    ns = NodeState.ALERT;
                                    break;
                                case NodeStateEnum.Danger:

                                    ns = NodeState.DANGER;
                                    break;
                                case NodeStateEnum.Ok:

                                    ns = NodeState.OK;
                                    break;
                                case NodeStateEnum.Disabled:
                                    ns = NodeState.DISABLED;
                                    break;
                                default:
                                    ns = NodeState.NOTDEF;
                                    break;
                            }
                        }
                    }
                    Log.Debug(string.Format("ElementState -> {0}", ns));
                    return ns;
                }
            }
            public NodeType ElementType { get {
                NodeType nodeType = node == null ? NodeType.NOTDEF : node.Type;
                Log.Debug(string.Format("ElementType -> {0}", nodeType));
                return nodeType;
            } }
        }
        public string Description
        {
            get { return Name; }
        }

        public string Name
        {
            // The service is named by the full name of the INodeService interface, and Description
            // and ServiceType return the same string.
            get { return typeof(INodeService).FullName; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        #region Interface INodeService
        public ICommonTreeElement GetFromObject(object NodeObject)
        {
            // An object that is not an ITreeElement becomes a null-wrapped element, which reports
            // the defaults rather than failing.
            return new CommonTreeElement(NodeObject as ITreeElement);
        }

        public object GetCashedTreeElement(NodeKey key)
        {
            // For a plant node missing from the cache, a sync is requested before the lookup.
            // Other keys are only looked up, and the result is whatever the cache then holds under
            // the key.
            if (key.IsPlantNode)
            {
                CacheKey pnKey = TreeElement.CreateCacheKey(key.ToString());
                if ((ITreeElement)DataCollector.DataCollector.DataCache.Get(pnKey) == null)
                {
                    TreeElementProvider.SyncPlantNode(pnKey);
                }
            }
            return DataCollector.DataCollector.DataCache.Get(TreeElement.CreateCacheKey(key.ToString()));

        }

        public ArrayList GetServerDatabaseList()
        {
            // Always throws, so callers cannot get a database list from this service.
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Does nothing with the element.
        /// </summary>
        public void RegisterNode(object Element)
        {
        }

        public bool IsVc6000(object NodeObject)
        {
            if (NodeObject == null) return false;
            if (!(NodeObject is TreeElement)) return false;
            // A TreeElement without NodeFromServer is not treated as a VC6000 node.
            if ((NodeObject as TreeElement).NodeFromServer == null) return false;
            // True for nodes on either the VC6000 or the MD6000 line.
            return (NodeObject as TreeElement).NodeFromServer.nodeLine == NodeLine.VC6000
                || (NodeObject as TreeElement).NodeFromServer.nodeLine == NodeLine.MD6000;
        }

        public CommonDataModel.MachineStateDefinition[] GetMachineStateDefinitions(string server)
        {
            // Delegates to the shared MachineState instance for the given server.
            return MachineState.Instance.GetGlobalMachineStateNames(server);
        }

        #endregion
    }
}
