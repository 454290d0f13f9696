/*
 * Keeps OPC XML subscriptions, with one GroupDef per server and tag serial, held in a ClientDef,
 * and buffers the values those groups report. Group DataChanged events write the newest ItemValue
 * for each client item handle into one locked hashtable. GetAlarmValueEx and GetMeasValueListEx
 * take entries out of that table as they read them, so a value is returned only once unless a
 * newer one arrives. AddGroup adds tags one list at a time, while UpdateSubscriptions removes
 * every server and group and then rebuilds them from a table. StopClient unsubscribes groups and
 * clears the flag that makes UpdateSubscriptions call SubscribeIfServerRunning again, and any
 * group turning Unsubscribed empties the whole buffer.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using log4net;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;

namespace NorsaVex.Compass.DataCollector.DataCollector.OPCXml
{
    public class OPCClient
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (OPCClient));

        /// <summary>
        /// Set only by SubscribeIfServerRunning and cleared only by StopClient, whether or not any
        /// server is actually connected.
        /// </summary>
        private bool connected;
        private ClientDef clientDef = new ClientDef();

        /// <summary>
        /// Maps a client item handle to the latest ItemValue received for it. Measurement handles
        /// are the tag's NodeKey, and alarm handles are NodeKey plus an extension. Every access
        /// locks on this table.
        /// </summary>
        private Hashtable data = new Hashtable();

        /// <summary>
        /// Alarm and data groups both get 1000; which one applies is chosen from the type of the
        /// first tag in a list.
        /// </summary>
        private const int AlarmInterval = 1000;
        private const int DataInterval = 1000;

        /// <summary>
        /// A null name becomes "_OPCClient", and a null clientDef becomes an empty ClientDef
        /// through the setter.
        /// </summary>
        public OPCClient(ClientDef clientDef, string name = null)
        {
            ClientDef = clientDef;
            Name = name ?? "_OPCClient";
        }

        protected string Name { get; set; }

        private ClientDef ClientDef
        {
            get
            {
                return clientDef;
            }
            set
            {
                clientDef = value ?? new ClientDef();
            }
        }

        /// <summary>
        /// Subscribes only the groups on servers that report Connected, but it marks the client as
        /// connected even if none do.
        /// </summary>
        public void SubscribeIfServerRunning()
        {
            foreach (ServerDef serverDef in this.ClientDef.GetServerDefs())
            {
                if (serverDef.Connected)
                {
                    foreach (GroupDef groupDef in serverDef.GetGroupDefs())
                        groupDef.Subscribe();
                }
            }

            connected = true;
        }

        public event EventHandler UpdateSubscription;

        /// <summary>
        /// Every tag in the list joins one group named after the first tag's Serial. The list is
        /// converted with ArrayList.ToArray(Type), which throws InvalidCastException if a later
        /// entry is not of the first entry's type. An alarm list passes the check at the start only
        /// if its first entry is also an OPCMeasTag.
        /// </summary>
        public void AddGroup(ServerDef server, ArrayList tagList)
        {
            if (tagList == null || tagList.Count == 0)
                return;
            if (!(tagList[0] is OPCMeasTag))
                return;

            var firstTag = tagList[0] as OPCMeasTag;
            string groupName = firstTag.Serial;
            //Is it a new server connection
            ServerDef serverDef = ClientDef.GetServerDef(server.Name);
            if (serverDef == null)
            {
                serverDef = server;
                ClientDef.AddServerDef(serverDef);
            }

            //Is there already a group serving the serial
            GroupDef groupDef = serverDef.GetGroupDef(groupName);
            if (groupDef == null)
            {
                groupDef = new GroupDef(serverDef);
                groupDef.Name = groupName;
                groupDef.PercentDeadband = 0;
                groupDef.UpdateRate = groupDef.ReqUpdateRate =
                    tagList[0] is OPCAlarmTag ? AlarmInterval : DataInterval;
                groupDef.DataChanged += OnDataChanged;
                groupDef.Update += OnUpdate;
                groupDef.StateChanged += group_StateChanged;
                serverDef.AddGroupDef(groupDef);
            }

            // Counts items before adding tags, so the group is resubscribed only when its item
            // count changes. For example, 3 items plus 2 new tags gives 5, which differs from 3.
            // If Items is still null afterwards, the lifted comparison of null with 0 is true, so
            // the group is resubscribed too.
            int nTags = groupDef.Items == null ? 0 : groupDef.Items.Length;
            if (firstTag is OPCAlarmTag)
                AddAlarmTags(groupDef, (OPCAlarmTag[]) tagList.ToArray(typeof (OPCAlarmTag)));
            else
                AddMeasurementTags(groupDef, (OPCMeasTag[]) tagList.ToArray(typeof (OPCMeasTag)));

            if (groupDef.Items?.Length != nTags)
            {
                groupDef.Resubscribe();
            }

            // Calls Subscribe on every group of every server, including servers that are not
            // connected.
            CheckSubscriptions();
        }

        public void UpdateGroup(GroupDef groupdef)
        {
            groupdef.Resubscribe();
        }

        /// <summary>
        /// Unsubscribing depends on the Connected flag of the server object the caller passed in.
        /// When the last group goes, the server's connection is cleared and RemoveServerDef runs
        /// CleanUp on it.
        /// </summary>
        public void RemoveGroup(ServerDef server, string group)
        {
            ServerDef serverDef = ClientDef.GetServerDef(server.Name);
            if (serverDef == null)
                return;

            GroupDef groupDef = serverDef.GetGroupDef(group);
            if (groupDef == null)
                return;

            groupDef.Dispose();
            groupDef.DataChanged -= OnDataChanged;
            groupDef.Update -= OnUpdate;
            groupDef.StateChanged -= group_StateChanged;
            if (server.Connected && groupDef.State != SubscriptionState.Unsubscribed)
                groupDef.Unsubscribe();

            serverDef.RemoveGroupDef(groupDef);
            
            if (serverDef.GetGroupDefs().Length == 0)
            {
                serverDef.ClearConnection();
                ClientDef.RemoveServerDef(serverDef);
            }
        }

        /// <summary>
        /// Each key of the list is a ServerDef, of which only Name and Port are used. Each value is
        /// a Hashtable whose values are ArrayLists of tags, one list per group; its keys are
        /// ignored. A null list leaves the client with no servers and stopped.
        /// </summary>
        public void UpdateSubscriptions(Hashtable list)
        {
            DebuggerProgress(Name, $"Updating subscriptions with {list?.Count ?? 0} new server entries");

            // Removes every existing server and group first, detaching handlers so removed groups
            // no longer write into the buffer.
            foreach (ServerDef server in ClientDef.GetServerDefs())
            {
                foreach (GroupDef group in server.GetGroupDefs())
                {
                    DebuggerProgress(Name,
                        $"Removing existing group {@group.Name} from server {server.Name}.");

                    server.RemoveGroupDef(group);

                    group.DataChanged -= OnDataChanged;
                    group.Update -= OnUpdate;
                    group.StateChanged -= group_StateChanged;
                    group.Dispose();
                    if (server.Connected && group.State != SubscriptionState.Unsubscribed)
                        group.Unsubscribe();
                }
                DebuggerProgress(Name, "Removing server " + server.Name);
                server.ClearConnection();
                ClientDef.RemoveServerDef(server);
            }
            if (list == null)
            {
                DebuggerProgress(Name, "New list is empty, stopping client.");
                StopClient();
                return;
            }

            foreach (ServerDef serverSetting in list.Keys)
            {
                Hashtable groupDict = list[serverSetting] as Hashtable;
                // A new ServerDef is built from the name and port with this client as its owner,
                // instead of storing the key object.
                ServerDef serverDef = new ServerDef(serverSetting.Name, serverSetting.Port, this);
                
                ClientDef.AddServerDef(serverDef);
                
                DebuggerProgress(Name, $"Creating new server connection to {serverDef.Name}, now {ClientDef.GetServerDefs().Length} servers.");
                
                foreach (ArrayList tagList in groupDict.Values)
                {
                    // Skips lists that are null, empty or do not start with an OPCMeasTag, but the
                    // server created above stays registered even if all of its groups are skipped.
                    if (tagList == null || tagList.Count == 0 || !(tagList[0] is OPCMeasTag))
                    {
                        DebuggerProgress(Name, "Null or empty tag list, or invalid first entry!");
                        continue;
                    }
                    
                    OPCMeasTag firstTag = tagList[0] as OPCMeasTag;
                    string groupName = firstTag?.Serial;
                    DebuggerProgress(Name, "Creating new group " + groupName + ".");
                    // Group setup matches AddGroup: named after the first tag's Serial, with
                    // deadband 0 and the interval chosen by the first tag's type.
                    GroupDef groupDef = new GroupDef(serverDef)
                    {
                        Name = groupName,
                        PercentDeadband = 0
                    };
                    groupDef.UpdateRate = groupDef.ReqUpdateRate =
                        tagList[0] is OPCAlarmTag ? AlarmInterval : DataInterval;
                    serverDef.AddGroupDef(groupDef);

                    if (firstTag is OPCAlarmTag)
                    {
                        DebuggerProgress(Name,
                            $"Adding {tagList.Count} alarm tags.");

                        AddAlarmTags(groupDef, (OPCAlarmTag[]) tagList.ToArray(typeof (OPCAlarmTag)));
                    }
                    else
                    {
                        DebuggerProgress(Name,
                            $"Adding {tagList.Count} measurement tags.");

                        AddMeasurementTags(groupDef, (OPCMeasTag[]) tagList.ToArray(typeof (OPCMeasTag)));
                    }
                    // Handlers are attached only after the tags are added.
                    groupDef.DataChanged += OnDataChanged;
                    groupDef.Update += OnUpdate;
                    groupDef.StateChanged += group_StateChanged;

                    // After StopClient, or on the first call, this subscribes groups on connected
                    // servers and sets connected before the first new group goes through.
                    if (!connected)
                    {
                        DebuggerProgress(Name, "Starting client");
                        SubscribeIfServerRunning();
                    }

                    // The first valid tag of the first group built for a server becomes that
                    // server's ConnectionMonitorTag, and later groups keep it.
                    if (serverDef.ConnectionMonitorTag == null)
                    {
                        DebuggerProgress(Name,
                            "Assigning " + firstTag.NodeKey + " as ConnectionMonitorTag to server " +
                            serverDef.Name);

                        serverDef.ConnectionMonitorTag = firstTag;
                    }

                    // A connected server gets this group subscribed right away. Otherwise
                    // RestartClient resubscribes all groups on whichever servers are connected.
                    if (serverDef.Connected)
                    {
                        DebuggerProgress(Name,
                            "Server " + serverDef.Name + " is running, subscribing groups.");

                       groupDef.Subscribe();
                    }
                    else
                    {
                        DebuggerProgress(Name, "Updating connections");
                        RestartClient(ClientDef);
                    }
                }
            }
        }

        /// <summary>
        /// Works on the client's own ClientDef and resubscribes only groups whose server reports
        /// Connected.
        /// </summary>
        public void RestartClient( ClientDef clientSetup)
        {
            foreach (ServerDef serverDef in ClientDef.GetServerDefs())
            {
                if (serverDef.Connected)
                {
                    foreach (GroupDef groupDef in serverDef.GetGroupDefs())
                        groupDef.Resubscribe();
                }
            }
        }

        internal void CheckSubscriptions()
        {
            foreach (ServerDef serverDef in ClientDef.GetServerDefs())
            {
                foreach (GroupDef groupDef in serverDef.GetGroupDefs())
                    groupDef.Subscribe();
            }
        }

        /// <summary>
        /// Keeps all server and group definitions, so SubscribeIfServerRunning or AddGroup can
        /// subscribe them again later.
        /// </summary>
        public void StopClient()
        {
            foreach (ServerDef serverDef in ClientDef.GetServerDefs())
                foreach (GroupDef groupDef in serverDef.GetGroupDefs())
                    if (serverDef.Connected && groupDef.State != SubscriptionState.Unsubscribed)
                    {
                        groupDef.Unsubscribe();
                    }
            connected = false;
        }

        /// <summary>
        /// Null tags are skipped. ClientItemHandle is set to NodeKey, so returned values are stored
        /// under the same key that LocalGetMeasValueEx looks up. Buffering is turned on for each
        /// item.
        /// </summary>
        private bool AddMeasurementTags(GroupDef group, OPCMeasTag[] measurements)
        {
            ArrayList requestItems = new ArrayList();

            foreach (OPCMeasTag tag in measurements)
            {
                if (tag != null)
                {
                    SubscribeRequestItem sri = new SubscribeRequestItem();
                    sri.ClientItemHandle = tag.NodeKey;
                    sri.EnableBuffering = true;
                    sri.EnableBufferingSpecified = true;
                    sri.ItemName = tag.OpcTag;
                    requestItems.Add(sri);

                    group.AddTagDef(sri);
                }
            }

            return true;
        }

        /// <summary>
        /// Every non-null alarm gets an item for OpcTag under NodeKey plus OKextension. Each
        /// non-null AH, AL, DH and DL tag adds another item under NodeKey plus its own extension.
        /// For example, NodeKey N1 with DH extension S gives the handle N1S, which is the key that
        /// decodeAlarmValue rebuilds when reading.
        /// </summary>
        private bool AddAlarmTags(GroupDef group, OPCAlarmTag[] alarms)
        {
            ArrayList requestItems = new ArrayList();

            foreach (OPCAlarmTag tag in alarms)
            {
                if (tag != null)
                {
                    SubscribeRequestItem sri = new SubscribeRequestItem();
                    sri.ItemName = tag.OpcTag;
                    sri.ClientItemHandle = tag.NodeKey + tag.OKextension;
                    requestItems.Add(sri);
                    group.AddTagDef(sri);

                    if (tag.AHTag != null)
                    {
                        sri = new SubscribeRequestItem();
                        sri.ItemName = tag.AHTag;
                        sri.ClientItemHandle = tag.NodeKey + tag.AHextension;
                        requestItems.Add(sri);
                        group.AddTagDef(sri);
                    }
                    if (tag.ALTag != null)
                    {
                        sri = new SubscribeRequestItem();
                        sri.ItemName = tag.ALTag;
                        sri.ClientItemHandle = tag.NodeKey + tag.ALextension;
                        requestItems.Add(sri);
                        group.AddTagDef(sri);
                    }
                    if (tag.DHTag != null)
                    {
                        sri = new SubscribeRequestItem();
                        sri.ItemName = tag.DHTag;
                        sri.ClientItemHandle = tag.NodeKey + tag.DHextension;
                        requestItems.Add(sri);
                        group.AddTagDef(sri);
                    }
                    if (tag.DLTag != null)
                    {
                        sri = new SubscribeRequestItem();
                        sri.ItemName = tag.DLTag;
                        sri.ClientItemHandle = tag.NodeKey + tag.DLextension;
                        requestItems.Add(sri);
                        group.AddTagDef(sri);
                    }
                }
            }
            return true;
        }
        
        public OPCAlarmValueEx GetAlarmValueEx(OPCAlarmTag alarm)
        {
            return LocalGetAlarmValueEx(alarm);
        }

        /// <summary>
        /// Returns one result per input tag, in the same order.
        /// </summary>
        public OPCMeasValueEx[] GetMeasValueListEx(OPCMeasTag[] meas)
        {
            ArrayList mvc = new ArrayList();

            foreach (OPCMeasTag tag in meas)
            {
                mvc.Add(LocalGetMeasValueEx(tag));
            }

            return (OPCMeasValueEx[]) mvc.ToArray(typeof (OPCMeasValueEx));
        }
        
        /// <summary>
        /// When there is no entry, Value stays -1e37 with Updated false. When there is one, it is
        /// copied, Updated becomes true and the entry is removed, so the next call gets the
        /// defaults until OnDataChanged stores a new value.
        /// </summary>
        internal OPCMeasValueEx LocalGetMeasValueEx(OPCMeasTag tag)
        {
            OPCMeasValueEx mtEx = new OPCMeasValueEx();

            mtEx.NodeKey = tag.NodeKey;
            mtEx.OpcTag = tag.OpcTag;
            mtEx.Value = -1e37f;
            mtEx.Updated = false;

            lock (data)
            {
                if (data.Contains(tag.NodeKey))
                {
                    ItemValue val = data[tag.NodeKey] as ItemValue;
                    if (val != null)
                    {
                        if (val.Value != null)
                            mtEx.Value = Convert.ToDouble(val.Value);
                        mtEx.Time = val.Timestamp;

                        if (val.Quality != null)
                            mtEx.Quality = val.Quality;
                        else
                            mtEx.Quality = new OPCQuality();

                        mtEx.ResultId = val.ResultID;
                    }
                    // Updated is set even when the stored object is not an ItemValue, and in that
                    // case the defaults stay in the other fields.
                    mtEx.Updated = true;
                    data.Remove(tag.NodeKey);
                }
            }

            return mtEx;
        }
        
        /// <summary>
        /// All five lookups run under one lock, so OnDataChanged cannot change the table between
        /// them.
        /// </summary>
        private OPCAlarmValueEx LocalGetAlarmValueEx(OPCAlarmTag tag)
        {
            OPCAlarmValueEx av = new OPCAlarmValueEx();
            av.NodeKey = tag.NodeKey;

            lock (data)
            {

                decodeAlarmValue(data, tag, tag.OpcTag, tag.OKextension, out av.Value);
                decodeAlarmValue(data, tag, tag.DHTag, tag.DHextension, out av.DHValue);
                decodeAlarmValue(data, tag, tag.AHTag, tag.AHextension, out av.AHValue);
                decodeAlarmValue(data, tag, tag.ALTag, tag.ALextension, out av.ALValue);
                decodeAlarmValue(data, tag, tag.DLTag, tag.DLextension, out av.DLValue);
            }
            
            return av;
        }

        /// <summary>
        /// The caller must hold the lock on dataTable. The key is NodeKey plus suffix, matching the
        /// handles AddAlarmTags builds, and a found entry is removed after it is read.
        /// </summary>
        private void decodeAlarmValue(Hashtable dataTable, OPCAlarmTag tag, string opcTag, string suffix,
            out OPCMeasValueEx alarmValue)
        {
            string nodeKey = tag.NodeKey + suffix;
            alarmValue = new OPCMeasValueEx();
            alarmValue.OpcTag = opcTag;
            alarmValue.Value = -1e37f;
            alarmValue.Updated = false;

            if (dataTable.Contains(nodeKey))
            {
                ItemValue val = dataTable[nodeKey] as ItemValue;
                if (val != null)
                {
                    double value;
                    // A null Value keeps -1e37. Otherwise the value's string form is parsed with
                    // the current culture, and text that does not parse gives 0; a boolean true,
                    // for example, becomes "True" and gives 0.
                    if (val.Value != null)
                    {
                        if (double.TryParse(val.Value.ToString(), out value))
                        {
                            alarmValue.Value = value;
                        }
                        else
                        {
                            alarmValue.Value = 0;
                        }
                    }
                    alarmValue.Time = val.Timestamp;

                    if (val.Quality != null)
                        alarmValue.Quality = val.Quality;
                    else
                        alarmValue.Quality = new OPCQuality();

                    alarmValue.ResultId = val.ResultID;
                }
                alarmValue.Updated = true;
                dataTable.Remove(nodeKey);
            }
        }

        /// <summary>
        /// Forwards the group's sender, but with empty event args.
        /// </summary>
        private void OnUpdate(object sender, EventArgs e)
        {
            UpdateSubscription?.Invoke(sender, EventArgs.Empty);
        }

        public void OnDataChanged(object sender, ItemValue[] values)
        {
            if (values == null || values.Length <= 0) return;

            // The group name is the part of the first item name before '/'; an item name without
            // '/' is used whole.
            string groupName = values[0].ItemName.IndexOf('/') < 0
                ? values[0].ItemName
                : values[0].ItemName.Substring(0, values[0].ItemName.IndexOf('/'));

            ItemValue value;

            // Replaces any existing entry, so only the newest value for each handle is kept.
            for (int i = 0; i < values.Length; i++)
            {
                value = values[i];

                // Each item has its own try block, so one item that fails does not stop the rest.
                // A null ClientItemHandle, for example, makes Hashtable throw
                // ArgumentNullException.
                try
                {
                    lock (data)
                    {
                        if (data.Contains(value.ClientItemHandle))
                        {
                            data.Remove(value.ClientItemHandle);
                            data.Add(value.ClientItemHandle, value);
                        }
                        else
                        {
                            data.Add(value.ClientItemHandle, value);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Swallow these, even if data is running empty and being accessed.
                    DebuggerProgress(Name, $"Swallowed exception {e}!");
                }
            }
        }
        /// <summary>
        /// Any single group becoming Unsubscribed clears the whole buffer, including values from
        /// other groups.
        /// </summary>
        private void group_StateChanged(object sender, SubscriptionState state)
        {
            if (state == SubscriptionState.Unsubscribed)
            {
                lock (data)
                {
                    data.Clear();
                }
            }
        }

        /// <summary>
        /// Same format as in ClientDef, with this client's runtime type name and the calling
        /// method's name.
        /// </summary>
        protected void DebuggerProgress(string address, string mess, [CallerMemberName] string caller="")
        {
            CompassDebugger.Debug(
                "{Online} " + address.Replace("7126 plus System Connection",
                    ""), "{0}.{1}(): {2}", GetType().Name, caller, mess);
        }
    }
}
