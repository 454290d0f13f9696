using System;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using NorsaVex.Compass.DataModel.MeasOnDemand;
using NorsaVex.Compass.Extensions;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;
using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// This class represents the PlantTreeNode element. It contains a 'node' object which is of type PlantTreeNode
    /// of the Web Server. Additionally this class contains some paths which are necessary because of serialization the tree. 
    /// </summary>
    /// 
    /// <remarks>
    /// One of the paths is 'key'. Every node can explicitly be identified with this key.
    /// </remarks>

    internal abstract class TreeElement : ITreeElement, IModel, IDisposable, ISerializable
    {
        #region Fields (6)
        /// <summary>
        /// The SaveName-Divider
        /// </summary>
        protected const string div = "__";

        /// <summary>
        /// Extension for MoD
        /// </summary>
        private MoDExtension moDExtension;

        /// <summary>
        /// needs unbind
        /// </summary>
        internal bool NeedUnbind;

        /// <summary>
        /// The tree
        /// </summary>
        protected TreeView tree;

        /// <summary>
        /// The traffic provider
        /// </summary>
        private TrafficLightProvider trafficProvider;

        /// <summary>
        /// Identifier for this TreeElement
        /// </summary>
        protected TreeElementId id;

        /// <summary>
        /// Node key internal
        /// </summary>
        protected internal NodeKey key;

        /// <summary>
        /// Child elements
        /// </summary>
        private readonly CacheKey[] children;

        /// <summary>
        /// Light info
        /// </summary>
        private TrafficLightInfo lightInfo;

        /// <summary>
        /// Node kind
        /// </summary>
        internal NodeType nodeKind;

        /// <summary>
        /// Node from server
        /// </summary>
        internal PlantTreeNode nodeFromServer;

        /// <summary>
        /// State of this node
        /// </summary>
        private NodeStateEnum state;
        private static readonly ILog Log = LogManager.GetLogger(typeof(TreeElement));
        private string tab = "  ";
        private readonly object lockObject = new object();


        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeElement" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="children">The children.</param>
        /// <param name="nodeFromServer">The node from server.</param>
        /// <exception cref="ApplicationException">bad coding</exception>
        public TreeElement(
            NodeKey key,
            TreeView tree,
            CacheKey[] children,
            PlantTreeNode nodeFromServer)
        {
            // A resource channel may not carry the machine-setup application id and a machine
            // channel may not carry the setup application id. The check runs before any field is
            // set. The `is` test sees the derived runtime type even though it runs in the base
            // constructor.
            if (this is ResourceChannelTreeElement && key.ApplicationId == GlobalSettings.MachineSetupApplicationId
                || this is MachineChannelTreeElement && key.ApplicationId == GlobalSettings.SetupApplicationId)
            {
                throw new ApplicationException("bad coding");
            }

            this.key = key;
            this.tree = tree;
            this.children = children;
            // The state stays Disabled until the first light-info change computes a real one.
            state = NodeStateEnum.Disabled;
            // The key and id must both exist before the NodeFromServer setter below runs afterLoad
            // and raises Changed.
            id = new TreeElementId(this);

            // The setter runs inside the base constructor, so afterLoad overrides run before the
            // derived constructor body, and nodeKind still has its default value there. Passing
            // null skips afterLoad and Notify, and the element stays unloaded.
            if (nodeFromServer != null)
            {
                NodeFromServer = nodeFromServer;
            }
        }

        #endregion Constructors

        #region Events (1)

        /// <summary>
        /// Handles changes of the node
        /// </summary>
        public event EventHandler Changed;

        #endregion Events

        #region Properties (16)

        /// <summary>
        /// Gets the type.
        /// </summary>
        public abstract CommonDataModel.NodeType Type
        {
            get;
        }

        /// <summary>
        /// The setter unregisters the current provider before replacing it, so reassigning never
        /// leaves a stale registration behind.
        /// </summary>
        protected TrafficLightProvider TrafficProvider
        {
            get
            {
                return trafficProvider;
            }

            set
            {
                DisposeOldTrafficLightProvider();
                trafficProvider = value;
            }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public ITreeElementId Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Returns whether this element is correctly bound to a measurement.
        /// </summary>
        public virtual bool IdValid
        {
            get
            {
                // This stays false until a node of kind machineState or one with a measNode has
                // been loaded.
                return id.Measurement != null;
            }
        }

        /// <summary>
        /// Gets NodeIdString
        /// </summary>
        public virtual string NodeIdString
        {
            get
            {
                return Id.NodeName;
            }
        }

        /// <summary>
        /// Gets just the name
        /// </summary>
        public virtual string NameInTree
        {
            get
            {
                return id.NodeName;
            }
        }

        /// <summary>
        /// Gets the string which shall be used as the TreeNode's .Text
        /// </summary>
        public virtual string HeaderString
        {
            get
            {
                return NameInTree;
            }
        }

        /// <summary>
        /// Gets the key fragment for this node (essentially the same as the NodeKey)
        /// </summary>
        public virtual NodeKey PlotKey
        {
            get
            {
                return key;
            }
        }

        /// <summary>
        /// Gets the cachekey for this node.
        /// </summary>
        public virtual CacheKey CacheKeyObj
        {
            get
            {
                // The entry is keyed under the ITreeElement type. The resource-setup subclasses
                // override this, so the same key string lands in a different cache entry for them.
                return CreateCacheKey(key.ToString());
            }
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        public CacheKey[] Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// Is the node loaded?
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                // A server node whose nodeName is empty still counts as not loaded.
                return nodeFromServer != null && nodeFromServer.nodeName != "";
            }
        }

        // ReSharper disable InconsistentNaming
        /// <summary>
        /// Is the status enabled?
        /// </summary>
        public bool EnableStatus
        {
            get
            {
                // This is false when there is no provider, the provider is not loaded, or the
                // light info is not enabled.
                return TrafficProvider != null
                    && TrafficProvider.IsLoaded
                    && TrafficProvider.LightInfo.Enable;
            }
        }

        /// <summary>
        /// Gets the node state.
        /// </summary>
        public virtual NodeStateEnum NodeState
        {
            get
            {
               return state;
            }
        }
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Gets the traffic light info
        /// </summary>
        public virtual TrafficLightInfo TrafficLight
        {
            get
            {
                // Without a provider this falls back to the field set in
                // trafficProvider_LightInfoChanged, which is null if no change has arrived yet.
                return TrafficProvider == null ?
                    lightInfo : TrafficProvider.LightInfo;
            }
        }

        /// <summary>
        /// Gets the parent of the TreeElement 
        /// </summary>
        public virtual ITreeElement Parent
        {
            get
            {
                ITreeElement parent = null;
                // The parent is looked up in the cache on every call, always under the
                // ITreeElement key type. The result is null when the node is unloaded, has no
                // fatherKey, or the cached object is not an ITreeElement.
                string parentKey = NodeFromServer?.fatherKey;
                if (parentKey != null)
                {
                    parent = DataCollector.DataCollector.DataCache.Get(CreateCacheKey(parentKey)) as ITreeElement;
                }

                return parent;
            }
        }

        /// <summary>
        /// Gets or sets the save name
        /// </summary>
        public virtual string SaveName
        {
            get
            {
                // Example: with the default application id, database DB, NodeId 42, MachineState 3
                // and SetupNo -1, the result is "__DB__42__3". A non-default application id is
                // prefixed as "__<appId>", and negative MachineState or SetupNo values are left
                // out.
                var sb = new StringBuilder();
                if (key.ApplicationId != GlobalSettings.DefaultApplicationId)
                {
                    sb.Append(div).Append(key.ApplicationId);
                }

                sb.Append(div).Append(id.Database);
                sb.Append(div).Append(key.NodeId);
                if (key.MachineState > -1)
                {
                    sb.Append(div).Append(key.MachineState);
                }

                if (key.SetupNo > -1)
                {
                    sb.Append(div).Append(key.SetupNo);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the node from server.
        /// </summary>
        internal PlantTreeNode NodeFromServer
        {
            get
            {
                return nodeFromServer;
            }

            set
            {
                // The field is assigned first because afterLoad checks IsLoaded. afterLoad is
                // skipped while NeedUnbind is set, so a second provider is never registered.
                // Changed is raised on every assignment, even of the same value.
                nodeFromServer = value;
                if (!NeedUnbind)
                {
                    afterLoad();
                }

                Notify();
            }
        }

        /// <summary>
        /// Helper to get a react code for a state
        /// </summary>
        public string NodeStateEnumString 
        { 
            get
            {
                // Example: RESOURCEGROUP with state Ok gives "RESOURCEGROUPOk".
                return Type.ToString() + NodeState;
            }         
        }

        /// <summary>
        /// State in Datacache (without webservice calls)
        /// </summary>
        public virtual string NodeStateEnumStringDataCache
        {
            // This reads the cached light info only and leaves the state field untouched.
            // PlantTreeElement reports Inaccessible when unloaded or uncached; every other type
            // reports Disabled.
            get
            {
                NodeStateEnum state;
                if (this is PlantTreeElement)
                {
                    if (nodeFromServer == null)
                    {
                        state = NodeStateEnum.Inaccessible;
                    }
                    else
                    {
                        var stateFromCache = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(TrafficLightInfo), nodeFromServer.nodeKey));
                        if ((stateFromCache as TrafficLightInfo)?.serverState == null)
                        {
                            state = NodeStateEnum.Inaccessible;
                        }
                        else
                        {
                            TrafficLightInfo info = stateFromCache as TrafficLightInfo;
                            state = ComputeState(info.serverState);
                        }
                    }
                }
                else
                {
                    if (nodeFromServer == null)
                    {
                        state = NodeStateEnum.Disabled;
                    }
                    else
                    {
                        var stateFromCache = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(TrafficLightInfo), nodeFromServer.nodeKey));
                        if ((stateFromCache as TrafficLightInfo)?.serverState == null)
                        {
                            state = NodeStateEnum.Disabled;
                        }
                        else
                        {
                            TrafficLightInfo info = stateFromCache as TrafficLightInfo;
                            state = ComputeState(info.serverState);
                        }
                    }
                }

                return Type.ToString() + state;
            }
        }
        #endregion Properties

        #region Methods (17)

        #region Public Methods (5)

        /// <summary>
        /// Implements GetObjectData of ISerializable for serializing a TreeElement.
        /// </summary>
        /// <remarks>
        /// Not all elements of the node can be serialized (e.g. Controls). Exp: 'PlantNode' 
        /// will not be serialized (much more the string paths callSign and mSt and Id which
        /// can be calculated from the PlantTreeNode). 
        /// </remarks>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Context to be streamed.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The formatter writes a TreeElementSerializationHelper instead of this object. The
            // names "key", "nodeKind" and "appId" must match that helper's field names, or the
            // fields stay at their defaults on deserialization.
            info.SetType(typeof(TreeElementSerializationHelper)); // This object will NOT be serialized

            // The server and database names are stripped for elements from the current database.
            // GetRealObject puts the server name back.
            info.AddValue("key", key.RemoveServerNameAndDatabaseNameIfElementIsFromCurrentDatabase().ToString());
            info.AddValue("nodeKind", nodeKind);
            // This is taken from PlotKey, which subclasses may override. It decides the cache-key
            // type chosen on deserialization.
            info.AddValue("appId", PlotKey.ApplicationId);
        }

        /// <summary>
        /// The base implementation always returns null, whatever extension is asked for.
        /// </summary>
        public virtual object GetExtension(string extension)
        {
            CompassData.SafetySystem(key);

            return null;
        }

        /// <summary>
        /// Part of the teardown.
        /// </summary>
        public virtual void Unbind()
        {
            // Only an element that afterLoad registered has anything to unregister, so repeated
            // calls do nothing. Clearing the flag lets the next NodeFromServer assignment run
            // afterLoad again.
            if (!NeedUnbind)
            {
                return;
            }

            TrafficProvider?.Unregister();
            NeedUnbind = false;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) here only unregisters the traffic provider.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Use the hashcode of the key
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hash and Equals both depend on the key alone, so change them together. Instances of
            // different subclasses with equal keys compare equal.
            return key.GetHashCode();
        }

        /// <summary>
        /// Implements Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is TreeElement))
            {
                return false;
            }

            return key.Equals((obj as TreeElement).key);
        }

        /// <summary>
        /// Overrides ToString()
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return NameInTree;
        }
        #endregion Public Methods

        #region Internal Methods (3)

        /// <summary>
        /// Create a cachekey for a general element.
        /// </summary>
        /// <param name="keyFromServer"></param>
        /// <returns></returns>
        internal static CacheKey CreateCacheKey(string keyFromServer)
        {
            // These three factories differ only in the type. The same key string under a different
            // type is a separate cache entry.
            return new CacheKey(typeof(ITreeElement), keyFromServer);
        }

        /// <summary>
        /// Create a cachekey for a machine.
        /// </summary>
        /// <param name="keyFromServer"></param>
        /// <returns></returns>
        internal static CacheKey CreateMachineSetupCacheKey(string keyFromServer)
        {
            return new CacheKey(typeof(IMachineSetupTreeElement), keyFromServer);
        }

        /// <summary>
        /// Create a cachekey for a reource.
        /// </summary>
        /// <param name="keyFromServer"></param>
        /// <returns></returns>
        internal static CacheKey CreateResourceSetupCacheKey(string keyFromServer)
        {
            return new CacheKey(typeof(IResourceSetupTreeElement), keyFromServer);
        }
        #endregion Internal Methods

        #region Private Methods (3)

        ///<summary>
        /// Calculates the state of the element from the traffic light info.
        ///</summary>
        ///<param name="serverState"> The server state.</param>
        ///<returns> The <see cref="NodeStateEnum "/></returns>
        private NodeStateEnum ComputeState(NodeState serverState)
        {
            // Precedence: a disabled plantNode gives Inaccessible, then a disabled server state
            // gives Disabled, then danger, alert and system in that order. nodeFromServer must be
            // non-null.
            if (nodeFromServer.plantNode != null && nodeFromServer.plantNode.disabled)
            {
                return NodeStateEnum.Inaccessible;
            }

            if (!serverState.enable)
            {
                return NodeStateEnum.Disabled;
            }

            if (serverState.dangerAlarm != NodeAlarmState.none)
            {
                return NodeStateEnum.Danger;
            }

            if (serverState.alertAlarm != NodeAlarmState.none)
            {
                return NodeStateEnum.Alert;
            }

            if (serverState.systemAlarm != NodeAlarmState.none)
            {
                return NodeStateEnum.System;
            }

            return NodeStateEnum.Ok;
        }

        /// <summary>
        /// Disposes the old/current TrafficLightProvider.
        /// </summary>
        private void DisposeOldTrafficLightProvider()
        {
            // The field is not cleared here, so after Dispose the property still returns the
            // unregistered provider.
            TrafficProvider?.Unregister();
        }
        #endregion Private Methods

        #region Protected Methods (3)

        /// <summary>
        /// Called after loading node from server. SpectrumGroup needs this
        /// to establish links between the traffic light element and children.
        /// </summary>
        protected virtual void afterLoad()
        {
            // Only loaded nodes get a provider.
            if (!IsLoaded)
            {
                return;
            }

            // Setup-application elements get no provider unless the server name equals this exact
            // string. Without one, EnableStatus is false and TrafficLight falls back to the cached
            // field.
            if (PlotKey.ApplicationId == GlobalSettings.SetupApplicationId && !PlotKey.Server.Equals("7126 plus System Connection"))
            {
                return;
            }
            
            // Assigning through the property unregisters any earlier provider first.
            TrafficProvider = new TrafficLightProvider(this);
            TrafficProvider.Register(trafficProvider_LightInfoChanged);
            // This flag marks the registration, blocks re-entry from the NodeFromServer setter and
            // lets Unbind undo it.
            NeedUnbind = true;
        }
        
        /// <summary>
        /// Helper to generate indents for hierarchical Node id's
        /// </summary>
        /// <param name="level">level = number of indents.</param>
        /// <returns>indent as string.</returns>
        protected string getIndent(int level)
        {
            // The indent is two spaces per level, so level 3 gives six spaces. A level of zero or
            // less gives an empty string.
            string indent = "";
            for (int i = 0; i < level; i++)
            {
                indent += tab;
            }

            return indent;
        }

        /// <summary>
        /// Gets the MoD extension.
        /// </summary>
        /// <returns> The <see cref="MoDExtension"/> of the <see cref="TreeElement"/></returns>
        protected MoDExtension GetMoDExtension()
        {
            // The extension is created on first call and reused afterwards.
            return moDExtension ?? (moDExtension = new MoDExtension());
        }

        /// <summary>
        /// Notifies the listeners
        /// </summary>
        protected void Notify()
        {
            // The null-conditional reads the delegate once, so a handler removed concurrently does
            // not cause a null call.
            Changed?.Invoke(this, new EventArgs());
        }
         protected virtual void Dispose(bool disposing)
        {
            DisposeOldTrafficLightProvider();
        }
        #endregion Protected Methods

        #region Private Methods (1)

        /// <summary>
        /// If the light info has changed, the elements need to be updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void trafficProvider_LightInfoChanged(object sender, EventArgs e)
        {
            // The lock keeps lightInfo and state consistent with each other. Notify runs after the
            // lock is released, so handlers never run while holding it.
            lock (lockObject)
            {
                lightInfo = TrafficProvider.LightInfo;

                // The state stays unchanged and no Changed event is raised in this case.
                if (lightInfo?.serverState == null)
                {
                    string message = $"Cancel state update. Light info argument is NULL.";
                    Log.Debug(message);
                    return;
                }

                state = ComputeState(lightInfo.serverState);
            }
            Notify();
        }
        #endregion Private Methods

        #endregion Methods
    }


    /// <summary>
    /// This class is used to serialize TreeElements. It is a helper which is serialized instead of
    /// TreeElement. TreeElement is of abstract type.
    /// </summary>
    [Serializable]
    internal class TreeElementSerializationHelper : IObjectReference
    {
        #region Fields (2)

        /// <summary>
        /// The node kind
        /// </summary>
        private NodeType nodeKind;
        /// <summary>
        /// The key
        /// </summary>
        private string key = string.Empty;

        /// <summary>
        /// The appId 
        /// </summary>
        private readonly string appId = GlobalSettings.DefaultApplicationId;
        #endregion Fields
        #region Methods
        #region Public Methods (1)

        /// <summary>
        /// The formatter calls this after filling the fields. It returns the cached element if one
        /// exists, otherwise it creates and registers a new one.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            var nodeCreater = new ElementCreator();
            // The corrected key is written back, so the cache lookup and any element creation use
            // it.
            var newKey = new NodeKey(key).ReplaceServerNameWithCorrectOne();
            key = newKey.ToString();
            CacheKey cacheKey = new CacheKey(typeof(ITreeElement), key);

            // The application id picks the cache-key type. Any other id stays with ITreeElement.
            if (appId == GlobalSettings.MachineSetupApplicationId)
            {
                cacheKey = new CacheKey(typeof(IMachineSetupTreeElement), key);
            }
            else if (appId == GlobalSettings.SetupApplicationId)
            {
                cacheKey = new CacheKey(typeof(IResourceSetupTreeElement), key);
            }
            // In this case the cachekey is not of importance. This is just for this function.
            TreeElement node = DataCollector.DataCollector.DataCache.Get(cacheKey) as TreeElement;
            if (node == null)
            {
                // The new element is registered without a subscription.
                node = nodeCreater.getOrCreateNode(new NodeKey(key), nodeKind) as TreeElement;
                TreeElementProvider.RegisterElementWithoutSubscription(node);
            }
            else if (node.nodeFromServer != null)
            {
                // Reassigning the same node reruns the setter: afterLoad runs if NeedUnbind is
                // clear, and Changed is raised.
                node.NodeFromServer = node.nodeFromServer;
            }
            return node;
        }

        #endregion Public Methods
        #endregion Methods
    }

    /// <summary>
    /// Represents an ID that allows for all non-display/serialization related properties of a TreeElement to be removed. TreeElement still has many properties that fall in this category, which should be migrated to this class.
    /// </summary>
    internal class TreeElementId : ITreeElementId
    {
        #region Fields (2)
        private static readonly ILog log = LogManager.GetLogger(typeof(TreeElementId));
        /// <summary>
        /// Backing reference to TreeElement. Currently null for TreeElements that are serialized (ie when using ResourceChannel.createChild)
        /// </summary>
        private TreeElement treeElement;
        #endregion Fields
        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeElementId"/> class.
        /// </summary>
        /// <param name="treeElement">The tree Element.</param>
        public TreeElementId(TreeElement treeElement)
        {
            // Every property reads the element live, so later changes to its key or server node
            // show up here.
            this.treeElement = treeElement;
        }
        #endregion Constructors
        #region Properties (5)

        /// <summary>
        /// Gets the server name.
        /// </summary>
        public string Server
        {
            get
            {
                return treeElement.key.Server;
            }
        }

        /// <summary>
        /// Gets the database name.
        /// </summary>
        public string Database
        {
            get
            {
                return treeElement.key.Database;
            }
        }

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        /// <remarks>
        /// Channels are named after their measurement (ie AxialVibration) while machines use their actual name (ie 600M12).
        /// </remarks>
        public string NodeName
        {
            get
            {
                // 'PlantNode' could not be serialized so this can be null in serialized mode
                return treeElement.NodeFromServer == null ? "" : treeElement.NodeFromServer.nodeName;
            }
        }

        /// <summary>
        /// Gets the name of the machine state. Returns empty string if the element isn't machine state dependent. 
        /// </summary>
        /// <remarks>
        /// Primarily used for channels. For those that don't have machine state context, they are either not machine state dependent - in which case an empty string is returned - or they are not bound to a measurement (id.Measurement == null) in which case, *this channel is currently inactive* and the current machine state will be used to display the relevant symbol.
        /// </remarks>
        public string MachineStateName
        {
            get
            {
                // An unbound channel and a machine-state-dependent one give the same result; only
                // HasMachineState false returns an empty string.
                if (Measurement == null)
                {
                    return MachineState.Instance.AsString(treeElement.key.MachineState, Server);
                }

                if (!Measurement.Type.HasMachineState)
                {
                    return string.Empty;
                }

                return MachineState.Instance.AsString(treeElement.key.MachineState, Server);
            }
        }

        /// <summary>
        /// Determines whether this instance is a 6000 node (server has line of 6xxx)
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is a 6000 node; otherwise, <c>false</c>.
        /// </returns>
        public bool Is6000Node
        {
            get
            {
                if (treeElement.NodeFromServer == null)
                {
                    return true; // assume 'deserialized from online datacollection' is a 6000 node
                }

                // Nodes on the NGS line also count as 6000 nodes.
                return treeElement.nodeFromServer.nodeLine == NodeLine.line6000 || treeElement.nodeFromServer.nodeLine == NodeLine.lineNGS;
            }
        }

        /// <summary>
        /// Gets the measurement. Returns null if the element isn't bound to a measurement.
        /// </summary>
        /// <remarks>
        /// Channels aren't bound to a measurement until they are loaded with webserver data.
        /// </remarks>
        public MeasurementId Measurement
        {
            get
            {
                if (treeElement.NodeFromServer == null)
                {
                    return null;
                }

                // Machine-state nodes get a fixed measurement with setup 0, mug, mux and
                // continuous set, whatever the key's SetupNo is.
                if (treeElement.nodeFromServer.kind == NodeType.machineState)
                {
                    return new MeasurementId(0, MachineState.Instance.AsEnum(treeElement.key.MachineState), MeasName.mug, MonExt.mux, true, treeElement.NodeFromServer.nodeLine);
                }

                if (treeElement.NodeFromServer.measNode != null)
                {
                    return new MeasurementId(
                                    treeElement.key.SetupNo,
                                    MachineState.Instance.AsEnum(treeElement.key.MachineState),
                                    treeElement.NodeFromServer.measNode.measName,
                                    treeElement.NodeFromServer.measNode.monExt,
                                    treeElement.NodeFromServer.measNode.continuous, treeElement.NodeFromServer.nodeLine);
                }

                // Null here also makes IdValid false, for example for group nodes.
                return null;
            }
        }
        #endregion Properties
    }

    /// <summary>
    /// Resource Group
    /// </summary>
    [Serializable()]
    internal class ResourceGroupTreeElement : TreeElement
    {
        #region Constructors (1)
        private static readonly ILog log = LogManager.GetLogger(typeof(ResourceGroupTreeElement));

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceGroupTreeElement" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="children">The children.</param>
        /// <param name="nodeFromServer">The node from server.</param>
        public ResourceGroupTreeElement(
            NodeKey key,
            TreeView tree,
            CacheKey[] children,
            PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            // This is set only after the base constructor has finished, so afterLoad still sees
            // the default nodeKind. GetObjectData serializes this value.
            nodeKind = NodeType.group;
        }
        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// Gets NodeIDString
        /// </summary>
        public override string NodeIdString
        {
            get
            {
                // This requires a loaded node because it reads upNodeNames. Example: server S,
                // upNodeNames [Plant, Area], database DB and name M1 give "S\n  Plant (DB)\n
                // Area\n      M1". An empty upNodeNames gives "S\n  M1" with no database.
                string ret = Id.Server;
                int level = 1;
                for (int n = 0; n < nodeFromServer.upNodeNames.Length; n++)
                {
                    ret += "\n" + getIndent(level++) + nodeFromServer.upNodeNames[n];
                    if (n == 0)
                    {
                        ret += " (" + Id.Database + ")";
                    }
                }

                ret += "\n" + getIndent(level) + Id.NodeName;
                return ret;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override CommonDataModel.NodeType Type
        {
            get
            {
                return CommonDataModel.NodeType.RESOURCEGROUP;
            }
        }

        /// <summary>
        /// Gets the Cachekey for the node
        /// </summary>
        public override CacheKey CacheKeyObj
        {
            get
            {
                // The element is cached under the resource-setup type, so CreateCacheKey and
                // Parent lookups with the same key string do not find it.
                return CreateResourceSetupCacheKey(key.ToString());
            }
        }

        #endregion Properties
    }
           /// <summary>
    /// Imex Server
    /// </summary>
    [Serializable()]
    internal class ImexServerTreeElement : TreeElement
    {
        #region Constructors (1)
        private static readonly ILog log = LogManager.GetLogger(typeof(ImexServerTreeElement));
        /// <summary>
        /// Initializes a new instance of the <see cref="ImexServerTreeElement" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="children">The children.</param>
        /// <param name="nodeFromServer">The node from server.</param>
        public ImexServerTreeElement(
            NodeKey key,
            TreeView tree,
            CacheKey[] children,
            PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            // This is set after the base constructor, as in ResourceGroupTreeElement.
            nodeKind = NodeType.group;
        }
        #endregion Constructors
        #region Properties (2)

        /// <summary>
        /// Gets NodeIDString
        /// </summary>
        public override string NodeIdString
        {
            get
            {
                // The layout is the same as ResourceGroupTreeElement.NodeIdString and also
                // requires a loaded node.
                string ret = Id.Server;
                int level = 1;
                for (int n = 0; n < nodeFromServer.upNodeNames.Length; n++)
                {
                    ret += "\n" + getIndent(level++) + nodeFromServer.upNodeNames[n];
                    if (n == 0)
                    {
                        ret += " (" + Id.Database + ")";
                    }
                }

                ret += "\n" + getIndent(level) + Id.NodeName;
                return ret;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override CommonDataModel.NodeType Type
        {
            get
            {
                return CommonDataModel.NodeType.IMEXSERVER;
            }
        }

        /// <summary>
        /// Gets the Cachekey for the node
        /// </summary>
        public override CacheKey CacheKeyObj
        {
            get
            {
                // The element is cached under the resource-setup type, as for resource groups.
                return CreateResourceSetupCacheKey(key.ToString());
            }
        }

        #endregion Properties
    }
     /// <summary>
    /// VIM Server
    /// </summary>
    [Serializable()]
    internal class VimTreeElement : TreeElement
    {
        #region Constructors (1)
        private static readonly ILog log = LogManager.GetLogger(typeof(VimTreeElement));
        /// <summary>
        /// Initializes a new instance of the <see cref="VimTreeElement" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="tree">The tree.</param>
        /// <param name="children">The children.</param>
        /// <param name="nodeFromServer">The node from server.</param>
        public VimTreeElement(
            NodeKey key,
            TreeView tree,
            CacheKey[] children,
            PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            // This is set after the base constructor, as in ResourceGroupTreeElement.
            nodeKind = NodeType.group;
        }
        #endregion Constructors
        #region Properties (2)

        /// <summary>
        /// Gets NodeIDString
        /// </summary>
        public override string NodeIdString
        {
            get
            {
                // The layout is the same as ResourceGroupTreeElement.NodeIdString and also
                // requires a loaded node.
                string ret = Id.Server;
                int level = 1;
                for (int n = 0; n < nodeFromServer.upNodeNames.Length; n++)
                {
                    ret += "\n" + getIndent(level++) + nodeFromServer.upNodeNames[n];
                    if (n == 0)
                    {
                        ret += " (" + Id.Database + ")";
                    }
                }

                ret += "\n" + getIndent(level) + Id.NodeName;
                return ret;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public override CommonDataModel.NodeType Type
        {
            get
            {
                return CommonDataModel.NodeType.VIMSERVER;
            }
        }

        /// <summary>
        /// Gets the Cachekey for the node
        /// </summary>
        public override CacheKey CacheKeyObj
        {
            get
            {
                // The element is cached under the resource-setup type, as for resource groups.
                return CreateResourceSetupCacheKey(key.ToString());
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Provider for TreeElements.
    /// </summary>
    public class ViewObjectTreeElementProvider : DataCollector.DataCollector.ProviderBase
    {
        #region Fields (1)
        /// <summary>
        /// This records that element_Changed is attached, so Updated attaches it at most once.
        /// </summary>
        private bool bindToChanges;
        #endregion Fields
        #region Constructors (3)

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewObjectTreeElementProvider"/> class.
        /// </summary>
        /// <param name="treeElement">
        /// The tree element.
        /// </param>
        public ViewObjectTreeElementProvider(ITreeElement treeElement)
        {
            // The cast throws InvalidCastException for any ITreeElement that is not a TreeElement.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = treeElement.CacheKeyObj;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewObjectTreeElementProvider"/> class.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        public ViewObjectTreeElementProvider(string key)
        {
            nodeKey = key;
            cacheKey = TreeElement.CreateCacheKey(key);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewObjectTreeElementProvider"/> class.
        /// </summary>
        /// <param name="cachekey">
        /// The cachekey.
        /// </param>
        public ViewObjectTreeElementProvider(CacheKey cachekey)
        {
            nodeKey = cachekey.NodeKey;
            cacheKey = cachekey;
        }
        #endregion Constructors
        #region Events (1)

        /// <summary>
        /// Changed event.
        /// </summary>
        protected override event EventHandler Changed
        {
            // Every added handler adds its own cache subscription and every removal drops one, so
            // adds and removes must pair up.
            add
            {
                base.changed += value;
                DataCollector.DataCollector.DataCache.Subscribe(cacheKey, Updated);
            }

            remove
            {
                base.changed -= value;
                DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, Updated);
            }
        }
        #endregion Events
        #region Properties (2)

        /// <summary>
        /// Gets the element.
        /// </summary>
        public ITreeElement element
        {
            get
            {
                // The element is looked up on every access. It is null while uncached or not an
                // ITreeElement.
                return DataCollector.DataCollector.DataCache.Get(cacheKey) as ITreeElement;
            }
        }

        /// <summary>
        /// return true if this provider is loaded.
        /// </summary>
        public override bool IsLoaded
        {
            get
            {
                // With a dependency set, this is loaded only when both the element and the
                // dependency are.
                if (Dependency != null)
                {
                    return elementIsLoaded && Dependency.IsLoaded;
                }
                return elementIsLoaded;
            }
        }
        #endregion Properties
        #region Methods (4)

        #region Protected Methods (2)

        /// <summary>
        /// Extension for handling the updated monitoring.
        /// </summary>
        /// <param name="cKey">
        /// The c key.
        /// </param>
        protected override void Updated(CacheKey cKey)
        {
            // The element's Changed event is attached the first time the cache reports it loaded.
            if (!bindToChanges && elementIsLoaded)
            {
                bindToChanges = true;
                element.Changed += element_Changed;
            }

            if (Dependency != null)
            {
                if (Dependency.IsLoaded)
                {
                    Notify();
                }
                else
                {
                    // While the dependency is still loading, the notification is deferred by
                    // registering as a waiting event.
                    Dependency.RegisterWaitingEvent(this);
                }
            }
            else
            {
                Notify();
            }
        }

        /// <summary>
        /// Cleanup this Provider.
        /// </summary>
        protected override void Cleanup()
        {
            // Besides detaching this provider's handler, this unbinds the cached element itself
            // and so unregisters its traffic provider.
            base.Cleanup();
            if (bindToChanges && elementIsLoaded)
            {
                element.Unbind();
                element.Changed -= element_Changed;
            }
        }
        #endregion Protected Methods

        #region Public Methods (1)

        /// <summary>
        /// New register function to handle the LoadMore-Action
        /// </summary>
        /// <param name="handler">The classes event handler.</param>
        public override void Register(EventHandler handler)
        {
            base.Register(handler);

            // This covers an element that is already loaded at registration time; Updated attaches
            // only on a later cache update.
            if (elementIsLoaded)
            {
                bindToChanges = true;
                element.Changed += element_Changed;
            }
        }

        #endregion Public Methods

        #region Private Methods (1)

        /// <summary>
        /// The element_ changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void element_Changed(object sender, EventArgs e)
        {
            // The original sender is forwarded, not this provider.
            Notify(sender);
        }
        #endregion Private Methods

        #region Private Properties (1)

        /// <summary>
        /// Gets a value indicating whether the element is loaded.
        /// </summary>
        private bool elementIsLoaded
        {
            get
            {
                return element != null && element.IsLoaded;
            }
        }
        #endregion Private Properties
        #endregion Methods
    }
}
