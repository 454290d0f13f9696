/*
 * Keeps a cache of OPC alarm tags keyed by node key plus server name, mirrors it into subscription
 * groups on the OPC client, and publishes current alarm values through ServerUpdate. GetonStuff
 * and GetoffStuff compare SetupTrafficSource's tag lists with the cache and with server connection
 * state, and return the tags to add or drop as a map of server def to serial to tags.
 * DoClientUpdate applies that map to both the cache and the client groups. Each blinker tick
 * resyncs when the cache size differs from the last recorded online count, then emits a value for
 * every cached tag. Connection and subscription events from the client are marshalled through the
 * thread-transfer channel when invoke is required, then handled by HandleConnectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.OPCXml;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    public class LiveTrafficServer
    {
        /// <summary>
        /// Cache of subscribed tags, keyed by the tag's NodeKey concatenated with its server name,
        /// so the same node under two servers gives two entries.
        /// </summary>
        private readonly Hashtable data = new Hashtable();
        private readonly OPCClient trafficClient;
        /// <summary>
        /// Scratch reference to whichever source list is being walked; several methods reassign it,
        /// so its content depends on the last caller.
        /// </summary>
        private ArrayList list;
        /// <summary>
        /// Alarm-tag count recorded by Refresh; the blink tick compares the cache size against it
        /// to decide whether to resync.
        /// </summary>
        private int onlineTags;

        private readonly ClientDef clientdef;
        private readonly Blinker opctraffic = new Blinker(5000);
        private readonly SetupTrafficSource source = new SetupTrafficSource();
        /// <summary>
        /// Registered node keys by their string form, with reference counts; Push only reads the
        /// key strings.
        /// </summary>
        private SortedList<string, KeyContainer> keyList = new SortedList<string, KeyContainer>();

        /// <summary>
        /// Wires the client's subscription updates and the blinker ticks; Cleanup detaches exactly
        /// these two handlers, so they must stay paired.
        /// </summary>
        public LiveTrafficServer()
        {
            clientdef = new ClientDef();
            trafficClient = new OPCClient(clientdef, @"TrafficClient");
            trafficClient.UpdateSubscription += trafficClient_UpdateSubscription;
            opctraffic.Blink += opctraffic_Blink;
        }

        /// <summary>
        /// Resyncs only when the source's alarm-tag count differs from the cache size: 12 tags
        /// against 10 cached triggers a resync, while 10 against 10 does nothing, even if
        /// membership differs.
        /// </summary>
        public void ForceUpdate(ArrayList queryKeys)
        {
            list = source.AlarmTags;
            if (list.Count != data.Count)
            {
                ForceUpdate(string.Empty);
            }
        }

        /// <summary>
        /// Removal runs before addition, so a tag that moved to another server leaves its old key
        /// and group before it is cached and grouped under the new one.
        /// </summary>
        public void ForceUpdate(string queryKey)
        {
            DoClientUpdate(GetoffStuff(false), Todo.removeOffline);
            DoClientUpdate(GetonStuff(false), Todo.addOnline);
        }

        /// <summary>
        /// Walks four levels up the setup tree (channel, smm, rack, node) to find the OPC server
        /// name. It then recomputes the cached tag's Alarm code from the transducer and re-pushes
        /// that tag's group. Nothing changes if the tag isn't cached, its details aren't online, or
        /// the server has no def or group.
        /// </summary>
        public void RefreshSubscriptions(NodeKey key)
        {
            var channel = ConnectorPlugin.Instance.Setup.GetParent(key);
            var smm = ConnectorPlugin.Instance.Setup.GetParent(channel.Key);
            var rack = ConnectorPlugin.Instance.Setup.GetParent(smm.Key);
            var node = ConnectorPlugin.Instance.Setup.GetParent(rack.Key);
            // The node's details must be SetupOpcServerDetails; otherwise the as-cast gives null
            // and reading ServerName throws.
            var servername = (ConnectorPlugin.Instance.Setup.GetDetails(node.Key) as SetupOpcServerDetails).ServerName;
            if (data.Contains(key + servername))
            {
                var tag = data[key + servername] as OPCAlarmTag;
                var request = new SetupNodeDetailsSource(key);
                if (request.Details == null || !request.Details.Online) return; // tag not online yet
                // DE_QP transducers get "DR"; every other transducer gets "AR".
                tag.Alarm = ((NodeDetailsEx2) request.Details).transducer == Transducer.DE_QP ? @"DR" : @"AR";
                var sd = clientdef.GetServerDef(servername);
                if (sd == null) return;
                var gd = sd.GetGroupDef(tag.Serial);
                if (gd != null)
                {
                    trafficClient.UpdateGroup(gd);
                }
            }
        }

        /// <summary>
        /// Resyncs only while at least one key is registered.
        /// </summary>
        public void Push()
        {
            var qkeys = GetNewQueryKeysOnly();
            if (qkeys.Count > 0)
            {
                ForceUpdate(qkeys);
            }
        }

        /// <summary>
        /// The first registration creates a container with count 1; each later one increments it.
        /// </summary>
        public void Register(NodeKey key)
        {
            if (keyList.ContainsKey(key.ToString()))
            {
                keyList[key.ToString()].ReferenceCount++;
            }
            else
            {
                keyList[key.ToString()] = new KeyContainer(key.ToString());
            }
        }

        /// <summary>
        /// The entry is removed once the count reaches zero; keys that were never registered are
        /// ignored.
        /// </summary>
        public void Unregister(NodeKey key)
        {
            if (keyList.ContainsKey(key.ToString()))
            {
                var cont = keyList[key.ToString()];
                cont.ReferenceCount -= 1;
                if (cont.ReferenceCount == 0)
                {
                    keyList.Remove(key.ToString());
                }
            }
        }

        /// <summary>
        /// Event handlers stay attached here; Cleanup detaches them before calling this.
        /// </summary>
        public void Stop()
        {
            trafficClient.StopClient();
            data.Clear();
            keyList.Clear();
        }

        public void Cleanup()
        {
            trafficClient.UpdateSubscription -= trafficClient_UpdateSubscription;
            opctraffic.Blink -= opctraffic_Blink;
            Stop();
        }

        /// <summary>
        /// After a count-based resync, records the current alarm-tag count for the blink check. It
        /// then emits one ServerUpdate per tag in OfflineTags and OtherOfflineTags, with a null
        /// payload, unlike blink updates, which carry a value dictionary.
        /// </summary>
        public void Refresh()
        {
            ForceUpdate(new ArrayList());
            onlineTags = source.AlarmTags.Count;
            list = source.OfflineTags;
            foreach (OPCAlarmTag tag in list)
            {
                OnServerUpdate(typeof(OPCAlarmTag), new[] { tag }, null);
            }
            list = source.OtherOfflineTags;
            foreach (OPCAlarmTag tag in list)
            {
                OnServerUpdate(typeof(OPCAlarmTag), new[] { tag }, null);
            }
        }

        /// <summary>
        /// Delegate used to marshal HandleConnectionChanged onto the thread-transfer channel.
        /// </summary>
        delegate void Starter(ServerDef.ConnectionState state);
        /// <summary>
        /// On GoingOffline, drops cached tags that are listed offline or belong to disconnected
        /// servers. It then emits a null update for each tag in AlarmTags and OtherAlarmTags whose
        /// server has no def or is not connected. Any other state re-adds the tags that lack a
        /// client group.
        /// </summary>
        public void HandleConnectionChanged(ServerDef.ConnectionState state)
        {
            if (state == ServerDef.ConnectionState.GoingOffline)
            {
                list = source.AlarmTags; // could be changes
                DoClientUpdate(GetoffStuff(true), Todo.removeOffline);
                foreach (OPCAlarmTag otag in list)
                {
                    var sd = clientdef.GetServerDef(otag.Servername);
                    if (sd == null || !sd.Connected)
                    {
                        OnServerUpdate(typeof(OPCAlarmTag), new[] {otag}, null);                        
                    }
                }
                list = source.OtherAlarmTags;
                foreach (OPCAlarmTag otag in list)
                {
                    var sd = clientdef.GetServerDef(otag.Servername);
                    if (sd == null || !sd.Connected)
                    {
                        OnServerUpdate(typeof(OPCAlarmTag), new[] { otag }, null);
                    }
                }
            }
            else
            {
                DoClientUpdate(GetonStuff(true), Todo.addOnline);
            }
        }

        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;

        /// <summary>
        /// Requesters is either a tag array or a server name; e is null or a payload.
        /// </summary>
        protected virtual void OnServerUpdate(Type type, object requesters, object e)
        {
            if (ServerUpdate != null) ServerUpdate(type, requesters, e);
        }

        /// <summary>
        /// With switching, selects tags whose server def or group is missing on the client;
        /// otherwise, it selects tags not yet cached. A server def is created and registered on
        /// demand, and the first tag that creates a def becomes its connection-monitor tag.
        /// </summary>
        private Hashtable GetonStuff(bool switching)
        {
            var clientQuery = new Hashtable();
            var alarmTags = source.AlarmTags;

            var discardList = new ArrayList();
            if (switching)
            {
                foreach (OPCAlarmTag tag1 in alarmTags)
                {
                    var sd = clientdef.GetServerDef(tag1.Servername);
                    var gd = sd == null ? null : sd.GetGroupDef(tag1.Serial);
                    if (gd == null)
                    {
                        discardList.Add(tag1);
                    }
                }
            }
            else
            {
                foreach (OPCAlarmTag tag1 in alarmTags)
                {
                    if (!data.Contains(tag1.NodeKey + tag1.Servername))
                    {
                        discardList.Add(tag1);
                    }
                }
            }

            foreach (OPCAlarmTag tag1 in discardList)
            {
                var sd = clientdef.GetServerDef(tag1.Servername);
                if (sd != null)
                {
                    // GetServerDef returned a def whose Name differs from the tag's server name,
                    // so a def is made for the exact name.
                    if (sd.Name != tag1.Servername)
                    {
                        sd = new ServerDef(tag1.Servername, ConnectorPlugin.Instance.Setup.OpcServicePort, trafficClient);
                        sd.ConnectionChanged += trafficClient_ConnectionChanged;
                        clientdef.AddServerDef(sd);
                        sd.ConnectionMonitorTag = tag1;
                    }
                }
                else
                {
                    sd = new ServerDef(tag1.Servername, ConnectorPlugin.Instance.Setup.OpcServicePort, trafficClient);
                    sd.ConnectionChanged += trafficClient_ConnectionChanged;
                    clientdef.AddServerDef(sd);
                    sd.ConnectionMonitorTag = tag1;
                }
                {
                    // Tags are bucketed by Serial, which DoClientUpdate uses as the OPC group
                    // number.
                    if (!clientQuery.Contains(sd))
                    {
                        clientQuery.Add(sd, new Hashtable());
                    }
                    if (!(clientQuery[sd] as Hashtable).Contains(tag1.Serial))
                    {
                        (clientQuery[sd] as Hashtable).Add(tag1.Serial, new ArrayList());
                    }
                    ((clientQuery[sd] as Hashtable)[tag1.Serial] as ArrayList).Add(tag1);
                }
            }
            return clientQuery;
        }

        /// <summary>
        /// Collects cached entries to drop: those listed in OfflineTags, plus either
        /// disconnected-server entries (with switching) or entries no longer in AlarmTags under the
        /// same server (without switching). One tag can land in the list twice, which then produces
        /// two null updates for it.
        /// </summary>
        private Hashtable GetoffStuff(bool switching)
        {
            var clientquery = new Hashtable();
            var offlist = source.OfflineTags;
            var alarmTags = source.AlarmTags;
            var discardList = new ArrayList();
            foreach (OPCAlarmTag tag1 in offlist)
            {
                if (data.Contains(tag1.NodeKey+tag1.Servername))
                {
                    // Adds the cached instance, not the offline-list object, so the removal key
                    // comes from the cached NodeKey and Servername.
                    discardList.Add(data[tag1.NodeKey + tag1.Servername]);
                }
            }
            if (switching)
            {
                foreach (OPCAlarmTag cachedTag in data.Values.Cast<OPCAlarmTag>().ToList())
                {
                    var sd = clientdef.GetServerDef(cachedTag.Servername);
                    // A server with no def is not treated as disconnected here, unlike in
                    // HandleConnectionChanged.
                    if (sd != null && !sd.Connected)
                    {
                        discardList.Add(cachedTag);
                    }
                }
            }
            else
            {
                foreach (OPCAlarmTag cachedTag in data.Values.Cast<OPCAlarmTag>().ToList())
                {
                    bool found = false;
                    foreach (object alarmTag in alarmTags)
                    {
                        // Matches on NodeKey and server name, so a cached entry is kept only while
                        // the point is still listed under that server.
                        if (((OPCAlarmTag) alarmTag).NodeKey == cachedTag.NodeKey && ((OPCAlarmTag) alarmTag).Servername == cachedTag.Servername)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        discardList.Add(cachedTag);
                    }
                }
            }
            foreach (OPCAlarmTag tag1 in discardList)
            {
                ServerDef sd = clientdef.GetServerDef(tag1.Servername);
                if (sd != null)
                {
                    if (sd.Name != tag1.Servername)
                    {
                        sd = new ServerDef(tag1.Servername, ConnectorPlugin.Instance.Setup.OpcServicePort, trafficClient);
                        sd.ConnectionChanged += trafficClient_ConnectionChanged;
                        clientdef.AddServerDef(sd);
                    }
                }
                else
                {
                    // Unlike GetonStuff, defs created here get no connection-monitor tag.
                    sd = new ServerDef(tag1.Servername, ConnectorPlugin.Instance.Setup.OpcServicePort, trafficClient);
                    sd.ConnectionChanged += trafficClient_ConnectionChanged;
                    clientdef.AddServerDef(sd);
                }
                {
                    if (!clientquery.Contains(sd))
                    {
                        clientquery.Add(sd, new Hashtable());
                    }
                    if (!(clientquery[sd] as Hashtable).Contains(tag1.Serial))
                    {
                        (clientquery[sd] as Hashtable).Add(tag1.Serial, new ArrayList());
                    }
                    ((clientquery[sd] as Hashtable)[tag1.Serial] as ArrayList).Add(tag1);
                }
            }
            return clientquery;
        }

        /// <summary>
        /// Returns the registered key strings; the list is empty when nothing is registered.
        /// </summary>
        private ArrayList GetNewQueryKeysOnly()
        {
            var qkeys = new ArrayList();
            foreach (var qkinfo in keyList.Values)
            {
                qkeys.Add(qkinfo.Key);
            }
            return qkeys;
        }

        private void trafficClient_ConnectionChanged(object sender, EventArgs args)
        {
            // The sender carries the ConnectionState value itself, not the server def.
            var state = (ServerDef.ConnectionState)sender;
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new Starter(HandleConnectionChanged), state);
                return;
            }
            HandleConnectionChanged(state);
        }

        /// <summary>
        /// Any subscription update from the client is handled as a GoingOffline transition, which
        /// drops and reports offline and disconnected tags.
        /// </summary>
        private void trafficClient_UpdateSubscription(object sender, EventArgs args)
        {
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new Starter(HandleConnectionChanged), ServerDef.ConnectionState.GoingOffline);
                return;
            }
            HandleConnectionChanged(ServerDef.ConnectionState.GoingOffline);
        }
        protected void DebuggerProgress(string address, string mess, [System.Runtime.CompilerServices.CallerMemberName] string caller =@"")
        {
            // Strips a fixed suffix from the address before tagging the debug line with the type
            // and calling member name.
            CompassDebugger.Debug("{Online} " + address.Replace("7126 plus System Connection", ""), @"{0}.{1}(): {2}", this.GetType().Name, caller, mess);
        }
        static readonly ILog log = LogManager.GetLogger(typeof (LiveTrafficServer));
        /// <summary>
        /// Unhooks itself while running and rehooks in finally, so the handler returns even if the
        /// work throws. For example, with onlineTags 8 and 6 cached entries, ForceUpdate runs
        /// before any values are read.
        /// </summary>
        private void opctraffic_Blink(int blinkIndex)
        {
            opctraffic.Blink -= opctraffic_Blink;

            try
            {
                //
                // start update
                //
                if (data.Count != onlineTags)
                {
                    ForceUpdate(string.Empty);
                }

                OPCAlarmTag[] result = new OPCAlarmTag[data.Values.Count];
                data.Values.CopyTo(result, 0);
                // Maps each cached tag to the value read from the client; this dictionary is the
                // payload listeners receive.
                var d = result.ToDictionary(opcAlarmTag => opcAlarmTag, opcAlarmTag => trafficClient.GetAlarmValueEx(opcAlarmTag));
                OnServerUpdate(typeof(OPCAlarmTag), result, d);
            }
            finally
            {
                opctraffic.Blink += opctraffic_Blink;
            }
        }
        /// <summary>
        /// Count starts at 1 because creating a container is itself the first registration.
        /// </summary>
        class KeyContainer
        {
            public readonly string Key;
            public int ReferenceCount = 1;

            public KeyContainer(string key)
            {
                Key = key;
            }
        }

        /// <summary>
        /// In DoClientUpdate, removeDeleted takes the same path as removeOffline.
        /// </summary>
        enum Todo
        {
            addOnline,
            removeOffline,
            removeDeleted
        }

        /// <summary>
        /// For removals, deletes each tag from the cache and emits a null update, then drops the
        /// whole client group and re-adds it with any still-cached tags of the same server and
        /// serial. For example, removing B from group "3" holding A, B and C recreates the group
        /// with A and C. For additions, newly seen tags are cached and the group is added.
        /// </summary>
        private void DoClientUpdate(Hashtable newList, Todo work)
        {
            if (work == Todo.removeOffline || work == Todo.removeDeleted)
            {
                foreach (ServerDef serv in newList.Keys)
                {
                    Hashtable groups = newList[serv] as Hashtable;
                    foreach (string groupnumber in groups.Keys)
                    {
                        foreach (OPCAlarmTag tag1 in groups[groupnumber] as ArrayList)
                        {
                            data.Remove(tag1.NodeKey + tag1.Servername);
                            OnServerUpdate(typeof(OPCAlarmTag), new[] { tag1 }, null);
                        }
                        trafficClient.RemoveGroup(serv, groupnumber);
                        var remaining = new ArrayList();
                        foreach (OPCAlarmTag cachedTag in data.Values)
                        {
                            if (cachedTag.Servername == serv.Name && Equals(cachedTag.Serial, groupnumber))
                            {
                                remaining.Add(cachedTag);
                            }
                        }
                        if (remaining.Count > 0)
                        {
                            trafficClient.AddGroup(serv, remaining);
                        }
                    }
                }
            }
            else
            {
                foreach (ServerDef serv in newList.Keys)
                {
                    Hashtable groups = newList[serv] as Hashtable;
                    foreach (string groupnumber in groups.Keys)
                    {
                        foreach (OPCAlarmTag tag1 in groups[groupnumber] as ArrayList)
                        {
                            if (!data.Contains(tag1.NodeKey + tag1.Servername))
                            {
                                data.Add(tag1.NodeKey + tag1.Servername, tag1);
                            }
                        }
                        // AddGroup receives every tag in the map's group, including tags that were
                        // already cached.
                        trafficClient.AddGroup(serv, groups[groupnumber] as ArrayList);
                    }
                }
            }
        }
    }
}
