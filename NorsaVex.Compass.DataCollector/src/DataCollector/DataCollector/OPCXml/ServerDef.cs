using System;
using System.Collections;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using NorsaVex.Compass.WebServiceDef;

namespace NorsaVex.Compass.DataCollector.DataCollector.OPCXml
{
    /// <summary>
    /// One OPC XML-DA server (name and port) as an OPCClient uses it: the DAClient talking to it,
    /// the groups subscribed there and the server's connection state. ConnectionChanged is raised
    /// with the new ConnectionState as sender.
    /// </summary>
    public class ServerDef
    {
        public enum ConnectionState
        {
            GoingOnline,
            GoingOffline
        }

        private readonly ArrayList groupDefs = new ArrayList();
        private bool connected;
        private System.Threading.Timer monitor;

        public ServerDef(string name, int port, OPCClient client)
        {
            Name = name;
            Port = port;
            OPCClient = client;
            Client = DAClient.CreateInstance(name, port);
            Client.ConnectionChanged += OnClientConnectionChanged;
            connected = true;
        }

        public string Name { get; private set; }

        public int Port { get; private set; }

        public OPCClient OPCClient { get; private set; }

        public DAClient Client { get; private set; }

        public bool Connected
        {
            get { return connected; }
        }

        /// <summary>
        /// The tag whose server status is checked while the server is offline; setting it starts
        /// the check, so a server coming back raises GoingOnline.
        /// </summary>
        public OPCMeasTag ConnectionMonitorTag
        {
            get { return connectionMonitorTag; }
            set
            {
                connectionMonitorTag = value;
                if (value != null && monitor == null)
                    monitor = new System.Threading.Timer(s => CheckConnection(), null, MonitorInterval, MonitorInterval);
            }
        }
        private OPCMeasTag connectionMonitorTag;

        public static int MonitorInterval = 5000;

        public event EventHandler ConnectionChanged;

        public GroupDef GetGroupDef(string name)
        {
            foreach (GroupDef groupDef in GetGroupDefs())
                if (groupDef.Name == name)
                    return groupDef;
            return null;
        }

        public GroupDef[] GetGroupDefs()
        {
            lock (groupDefs)
                return (GroupDef[])groupDefs.ToArray(typeof(GroupDef));
        }

        public void AddGroupDef(GroupDef groupDef)
        {
            lock (groupDefs)
                groupDefs.Add(groupDef);
        }

        public void RemoveGroupDef(GroupDef groupDef)
        {
            lock (groupDefs)
                groupDefs.Remove(groupDef);
        }

        /// <summary>Stops watching the connection; the groups stay defined.</summary>
        public void ClearConnection()
        {
            if (monitor != null)
                monitor.Dispose();
            monitor = null;
            connectionMonitorTag = null;
        }

        /// <summary>Drops the connection and every group of this server.</summary>
        public void CleanUp()
        {
            ClearConnection();
            Client.ConnectionChanged -= OnClientConnectionChanged;
            foreach (GroupDef groupDef in GetGroupDefs())
            {
                if (connected && groupDef.State != SubscriptionState.Unsubscribed)
                    groupDef.Unsubscribe();
                RemoveGroupDef(groupDef);
            }
        }

        internal void CheckConnection()
        {
            ServerStatus status;
            bool running;
            try
            {
                running = Client.GetStatus(out status);
            }
            catch (Exception)
            {
                running = false;
            }
            SetConnected(running);
        }

        private void OnClientConnectionChanged(object sender)
        {
            // The DAClient reports a lost connection from its polling; a regained one is found by
            // the status check, since the DAClient only notices it on a new subscribe.
            if (!connected)
                return;
            SetConnected(false);
        }

        private void SetConnected(bool value)
        {
            if (connected == value)
                return;
            connected = value;
            ConnectionChanged?.Invoke(value ? ConnectionState.GoingOnline : ConnectionState.GoingOffline, EventArgs.Empty);
        }
    }

    /// <summary>
    /// One subscription group (the tags of one device serial) on a ServerDef's server, over a
    /// DAClient Subscribtion. Update is raised when the group loses its subscription.
    /// </summary>
    public class GroupDef : IDisposable
    {
        private readonly Subscribtion subscription = new Subscribtion();
        private bool disposed;

        public GroupDef(ServerDef serverDef)
        {
            ServerDef = serverDef;
            State = SubscriptionState.Unsubscribed;
            subscription.DataChanged += (s, values) => DataChanged?.Invoke(this, values);
            subscription.StateChanged += OnStateChanged;
        }

        public ServerDef ServerDef { get; private set; }

        public string Name
        {
            get { return subscription.Name; }
            set { subscription.Name = value; }
        }

        public int UpdateRate
        {
            get { return subscription.UpdateRate; }
            set { subscription.UpdateRate = value; }
        }

        public int ReqUpdateRate { get; set; }

        public float PercentDeadband { get; set; }

        public SubscribeRequestItem[] Items
        {
            get { return subscription.Items; }
        }

        public SubscriptionState State { get; private set; }

        public event Subscribtion.DataChangedEventHandler DataChanged;

        public event Subscribtion.StateChangedEventHandler StateChanged;

        public event EventHandler Update;

        public void AddTagDef(SubscribeRequestItem item)
        {
            if (PercentDeadband != 0)
            {
                item.Deadband = PercentDeadband;
                item.DeadbandSpecified = true;
            }
            subscription.AddItem(item);
        }

        public bool Subscribe()
        {
            if (State == SubscriptionState.Running)
                return true;
            return Resubscribe();
        }

        /// <summary>Subscribes again with the current items (the DAClient cancels the old handle).</summary>
        public bool Resubscribe()
        {
            if (disposed || Items == null || Items.Length == 0)
                return false;
            bool ok = ServerDef.Client.SubscribeGroup(subscription, true);
            if (!ok)
            {
                ServerDef.CheckConnection();
                OnStateChanged(this, SubscriptionState.failed);
            }
            return ok;
        }

        public void Unsubscribe()
        {
            ServerDef.Client.UnsubscribeGroup(subscription);
            OnStateChanged(this, SubscriptionState.Unsubscribed);
        }

        /// <summary>
        /// Marks the group finished: it takes no new subscription, and an unsubscribe still reaches
        /// the server.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        private void OnStateChanged(object sender, SubscriptionState state)
        {
            if (State == state)
                return;
            State = state;
            StateChanged?.Invoke(this, state);
            if (state == SubscriptionState.ConnectionBroken || state == SubscriptionState.failed)
                Update?.Invoke(this, EventArgs.Empty);
        }
    }
}
