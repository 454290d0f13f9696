/*
 * A server node at the top of the tree, whose state follows the connection that the connection
 * service holds for the key's server. Unless the key belongs to a safety system, the element
 * listens to the web request service's active-requests event and recomputes its state on each
 * event. Only when the state changes does it call Notify and insert itself into the data cache
 * again. Each recompute also writes GlobalSettings.StateServerNode, so that global shows whichever
 * server element updated last.
 */
using System;

using System.Windows.Forms;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    class ServerTreeElement : TreeElement, ITreeElement
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ServerTreeElement));


        /// <summary>
        /// updCurState never produces Disabled, so the first request event after construction
        /// always notifies.
        /// </summary>
        private NodeStateEnum prevState = NodeStateEnum.Disabled;
        private NodeStateEnum curState;
        private String[] databases;

        public ServerTreeElement(NodeKey key, TreeView tree, CacheKey[] children, String[] databases, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
            // Null databases or children are only logged, and construction goes on with them.
            if (databases == null || children == null)
            {
                log.Info("Creating empty Server Element");
            }

            this.nodeKind = WebServiceDef.LogViewService.NodeType.SERVER_TYPE;
            this.databases = databases;
            // Safety-system servers are fixed at Ok and never subscribe, so request events never
            // change their state.
            if (CompassData.SafetySystem(this.key))
            {
                curState = NodeStateEnum.Ok;
            }
            else
            {
                // The subscription is skipped when the web request service does not exist, and the
                // state stays as computed here.
                if (DataModelSubsystem.WebRequestService != null) DataModelSubsystem.WebRequestService.ActiveRequestsEvent += this.activeRequestsChanged;
                updCurState();
            }
        }

        public override NodeStateEnum NodeState => this.curState;

        /// <summary>
        /// Left empty, so the base load work does not run for server nodes.
        /// </summary>
        protected override void afterLoad()
        {
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.SERVER_TYPE;

        public override string NameInTree
        {
            get
            {
                string nam = this.id.Server;

                IServerConnection con = DataModelSubsystem.ConnectionService.GetConnection(nam);
                if (con == null) return nam;

                // Connection states without a case, such as CONNECTED, keep the plain server name,
                // and so does a missing connection.
                switch (con.GetState())
                {
                    case ConnectionState.DISCONNECTED:
                    case ConnectionState.FAILEDHELLO:
                    case ConnectionState.OFFLINE:
                        {
                            nam += " " + TextRepository.Instance.GetText("ServerTreeElement.ConnectionState.Disconnected.Text");
                        }
                        break;
                    case ConnectionState.VERSION_TOO_OLD:
                        {
                            nam += " " + TextRepository.Instance.GetText("ServerTreeElement.ConnectionState.OldVersion.Text");
                        }
                        break;
                    case ConnectionState.INSUFFICIENT_LICENSE:
                        {
                            nam += " " + TextRepository.Instance.GetText("ServerTreeElement.ConnectionState.NoLicense.Text");
                        }
                        break;
                }
                return nam;
            }
        }

        /// <summary>
        /// The save name changes with the connection state, because NameInTree appends the
        /// connection note.
        /// </summary>
        public override string SaveName => "__ServerNode__" + NameInTree;

        /// <summary>
        /// As an explicit interface implementation, this answers "databases" only for calls made
        /// through ITreeElement; calls through the class type reach the inherited GetExtension.
        /// </summary>
        object ITreeElement.GetExtension(string extensionKey)
        {
            if (extensionKey == "databases")
            {
                // Returns the array passed to the constructor, which may be null.
                return this.databases;
            }
            else
            {
                return base.GetExtension(extensionKey);
            }
        }

        public override string NodeStateEnumStringDataCache => NodeStateEnumString;

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing stops the request service's event from holding and calling this
            // element after disposal.
            if (DataModelSubsystem.WebRequestService != null) DataModelSubsystem.WebRequestService.ActiveRequestsEvent -= this.activeRequestsChanged;
            base.Dispose(disposing);
        }

        #region Private methods
        public void updCurState()
        {
            // A missing connection counts as Inaccessible.
            IServerConnection con = DataModelSubsystem.ConnectionService.GetConnection(this.key.Server);
            if (con==null)
            {
                this.curState = NodeStateEnum.Inaccessible;
                GlobalSettings.StateServerNode = GlobalSettings.ServerNodeState.SERVER_INACCESSIBLE;
                return;
            }
            switch (con.GetState())
            {
                // DISCONNECTED maps to System and the OPCSERVER global state together with
                // OPC_CONNECTED, while NameInTree labels it as disconnected.
                case ConnectionState.DISCONNECTED:
                case ConnectionState.OPC_CONNECTED:
                    this.curState = NodeStateEnum.System;
                    GlobalSettings.StateServerNode = GlobalSettings.ServerNodeState.OPCSERVER;
                    break;
                case ConnectionState.CONNECTED:
                    this.curState = NodeStateEnum.Ok;
                    GlobalSettings.StateServerNode = GlobalSettings.ServerNodeState.SERVER_OK;
                    break;
                case ConnectionState.FAILEDHELLO:
                case ConnectionState.VERSION_TOO_OLD:
                case ConnectionState.INSUFFICIENT_LICENSE:
                case ConnectionState.OFFLINE:
                    this.curState = NodeStateEnum.Inaccessible;
                    GlobalSettings.StateServerNode = GlobalSettings.ServerNodeState.SERVER_INACCESSIBLE;
                    break;
                default:
                    this.curState = NodeStateEnum.Inaccessible;
                    GlobalSettings.StateServerNode = GlobalSettings.ServerNodeState.SERVER_INACCESSIBLE;
                    break;
            }
            
        }
        #endregion

        #region Event handlers
        private void activeRequestsChanged(Request request)
        {
            // For example, a connection going from CONNECTED to OFFLINE turns Ok into
            // Inaccessible, so prevState is updated, Notify fires and, if there are children, the
            // element is inserted into the data cache under CacheKeyObj. Later events with the
            // same state do nothing visible.
            updCurState();
            if (this.curState != this.prevState)
            {
                prevState = this.curState;
                Notify();
                if (this.Children != null)
                {
                    DataCollector.DataCollector.DataCache.Insert(this.CacheKeyObj, this);
                }
            }
            else
            {
                prevState = this.curState;
            }
        }
        #endregion
    }
}
