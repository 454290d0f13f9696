/*
 * Keeps a set of OPC alarm tags subscribed on one traffic client and turns their values into
 * TrafficLightInfo entries in DataCache. Tags come from SetupTrafficSource. GetonStuff and
 * GetoffStuff group the tags to add or drop by ServerDef and serial, and DoClientUpdate applies
 * those groups both to the data table and to the client's subscription groups. A Blinker built
 * with 5000 drives opctraffic_Blink, which reads each subscribed tag, picks a converter by the
 * tag's alarm text, and caches the resulting light or a blue error state. Connection and
 * subscription events are moved onto GlobalSettings.ThreadTransferChannel before tags are dropped,
 * turned blue or re-added, and OnlineTags, set only by Refresh, decides whether each blink
 * resynchronises.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.LogViewServer;
using System.Runtime.Caching;
using NorsaVex.Compass.OPC.XMLServer;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;

namespace NorsaVex.Compass.DataModel
{
    public class LiveTrafficServer : IUpdateServer
    {
        #region data items

        private static readonly ILog log = LogManager.GetLogger(typeof(LiveTrafficServer));

        /// <summary>
        /// Reference count for one registered query key; it starts at 1 for the registration that
        /// creates it.
        /// </summary>
        private class KeyContainer
        {
            public string key;
            public int referenceCount = 1;

            public KeyContainer(string key)
            {
                this.key = key;
            }
        }

        /// <summary>
        /// Every ServerDef created below is built with this client, so all groups are added and
        /// removed through it.
        /// </summary>
        private OPCClient trafficClient;
        /// <summary>
        /// Scratch field reused by ForceUpdate, Refresh and HandleConnectionChanged for whichever
        /// tag list they are walking; no method relies on its value from an earlier call.
        /// </summary>
        private ArrayList list;
        /// <summary>
        /// Query keys from RegisterUpdate, each mapped to a KeyContainer; Push checks these keys
        /// against the cache.
        /// </summary>
        private SortedList keyList = new SortedList();
        private Hashtable allList = new Hashtable();

        /// <summary>
        /// DoClientUpdate sends removeOffline and removeDeleted down the same removal branch, and
        /// any other value down the add branch.
        /// </summary>
        private enum Todo
        {
            addOnline,
            removeOffline,
            removeDeleted,
        }

        /// <summary>
        /// opctraffic_Blink parses tag.Alarm against these names with a case-sensitive Enum.Parse,
        /// so tag text must match a name exactly; RefreshSubscriptions writes AR or DR back into
        /// tag.Alarm.
        /// </summary>
        private enum alarmtype
        {
            AH,
            DH,
            AL,
            DL,
            AR,
            DR,
            OK,
            LP,
            LN,
            OKLight,
            TMLight,
            TOLight,
            AlertLight,
            DangerLight,
            LatchingLight,
            SetupVersion,
            MachineState,
        }

        /// <summary>
        /// Subscribed tags keyed by NodeKey followed by Servername, so one node on two servers
        /// gives two entries, while cache keys use NodeKey alone; node "p/q" on server "S1" is
        /// stored under "p/qS1".
        /// </summary>
        private Hashtable data = new Hashtable();
        private Blinker opctraffic = new Blinker(5000);
        private SetupTrafficSource source = new SetupTrafficSource();
        /// <summary>
        /// Counts captured by Refresh; OnlineTags is compared with data.Count on every blink, and
        /// any difference triggers ForceUpdate.
        /// </summary>
        private int OfflineTags = 0;
        private int OnlineTags = 0;
        private ArrayList offline = new ArrayList();

        // Top Level server definition, client uses the same XML file as the other clients for this server.
        private ClientSetupDef clientdef;
        
        #endregion

        #region Client data updates

        public  LiveTrafficServer()
        {
            // clientdef must exist before the OPCClient because the client is built from it and
            // later ServerDefs are added to it.
            clientdef = new ClientSetupDef();
            trafficClient = new OPCClient(clientdef);
            trafficClient.UpdateSubscription += new EventHandler(trafficClient_UpdateSubscription);
            opctraffic.Blink += new Blinker.BlinkDelegate(opctraffic_Blink);
        }

        /// <summary>
        /// Called when server becomes online again, forces makes all tags as expected
        /// </summary>
        public void ForceUpdate(ArrayList queryKeys)
        {
            // queryKeys is not read. A resync happens only when the source's alarm-tag count
            // differs from the subscribed count, so replacing tags while the count stays equal
            // does not trigger one here.
            list = source.AlarmTags;
            log.Info(string.Format("AlarmTags : {0} (New : {1})", list.Count, (list.Count != data.Count).ToString()));
            if (list.Count != data.Count)
            ForceUpdate(string.Empty);
        }

        /// <summary>
        /// This is a bit hacky. We connect to the opc server, remove all data for the measurement points 
        /// that is expected to be online, and then the the subscription event (for that server)
        /// is fired again and new traffics lights are inserted. All this is done on the Safety Server.
        /// </summary>
        /// <param name="queryKey">ignored</param>
        public void ForceUpdate(string queryKey)
        {
            // Removal runs first, and GetonStuff is evaluated only afterwards, so a tag dropped
            // from data that is still listed in AlarmTags is found missing and added again in the
            // second step.
            DoClientUpdate(GetoffStuff(false), Todo.removeOffline);
            DoClientUpdate(GetonStuff(false), Todo.addOnline);
        }

        public void RefreshSubscriptions(ICommonTreeElement[] measlist)
        {
            foreach (ICommonTreeElement node in measlist)
            {
                if (node.ElementType == NodeType.Transducer)
                {
                    // Climbs four parents from the transducer and reads that ancestor's details as
                    // SetupOpcServerDetails, so the setup tree must place the OPC server node
                    // exactly four levels above each transducer.
                    NodeKey mpnod = CompassSetup.GetParent(CompassSetup.GetParent(CompassSetup.GetParent(CompassSetup.GetParent(node.Key).Key).Key).Key).Key;
                    string servername = (CompassSetup.GetDetails(mpnod) as SetupOpcServerDetails).ServerName;
                    // The lookup key is built the same way as the keys in data: node key followed
                    // by server name.
                    if (data.Contains(node.Key + servername))
                    {
                        OPCAlarmTag tag = data[node.Key + servername] as OPCAlarmTag;
                        // This local source is a SetupNodeDetailsSource and hides the
                        // SetupTrafficSource field of the same name inside this block.
                        SetupNodeDetailsSource source = new SetupNodeDetailsSource(node.Key);
                        if (source.Details != null && source.Details.Online)
                        {
                            // XPTRIPRELAY transducers become DR and all others become AR, so the
                            // next blink reads them with the danger-relay or alert-relay
                            // converter.
                            tag.Alarm = (source.Details.transducer == Transducer.XPTRIPRELAY ? alarmtype.DR : alarmtype.AR).ToString();

                            ServerDef server = clientdef.GetServer(servername);
                            if (server != null)
                            {
                                GroupDef group = server.GetGroup(tag.Serial);
                                if (group != null)
                                {
                                    // The group is pushed again so the changed alarm type reaches
                                    // the client; this happens only when both the server and a
                                    // group for the tag's serial exist.
                                    trafficClient.UpdateGroup(group);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Push()
        {
            // Only registered keys that have no cached TrafficLightInfo count as missing; if none
            // are missing, nothing is resynchronised.
            ArrayList missing = getNewQueryKeysOnly();
            if (missing.Count > 0)
            {
                ForceUpdate(missing);
            }
        }

        public void RegisterUpdate(string key)
        {
            // A repeated registration of the same key only raises its count. A null key makes
            // SortedList throw ArgumentNullException.
            if (keyList.ContainsKey(key))
            {
                (keyList[key] as KeyContainer).referenceCount += 1;
            }
            else
            {
                KeyContainer container = new KeyContainer(key);
                keyList[key] = container;
            }
        }

        public void UnregisterUpdate(string key)
        {
            // The non-generic SortedList indexer returns null for an absent key, so unregistering
            // an unknown key does nothing; the entry is removed when its count reaches zero.
            KeyContainer container = keyList[key] as KeyContainer;
            if (container != null)
            {
                container.referenceCount -= 1;
                if (container.referenceCount == 0)
                {
                    keyList.Remove(key);
                }
            }
        }

        public void Stop()
        {
            log.Debug("Traffic Stop");
            // Stops the client, empties data and drops every cached TrafficLightInfo; keyList and
            // the ServerDefs held in clientdef are left in place.
            trafficClient.StopClient();
            data.Clear();
            DataCache.Cleanup(typeof(TrafficLightInfo));
        }

        public void Cleanup()
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method; the handlers are detached before Stop, so events raised during
            // Stop do not reach them.
            trafficClient.UpdateSubscription -= new EventHandler(trafficClient_UpdateSubscription);
            opctraffic.Blink -= new Blinker.BlinkDelegate(opctraffic_Blink);
            Stop();
        }
        
        /// <summary>
        /// Create traffic light data for newly connected tags
        /// Make lights grey for newly disconnected tags
        /// </summary>
        private Hashtable GetonStuff(bool switching)
        {
            // The result maps ServerDef to a Hashtable of serial to ArrayList of tags. With
            // switching true, a tag counts as new when its server is unknown or has no group for
            // its serial; with false, when it is absent from data.
            Hashtable newList = new Hashtable();

            ArrayList alarmTags = source.AlarmTags;
            ArrayList news = new ArrayList();
            if (switching)
            {
                foreach (OPCAlarmTag tag in alarmTags)
                {
                    ServerDef server = clientdef.GetServer(tag.Servername);
                    if (server == null || server.GetGroup(tag.Serial) == null)
                    news.Add(tag);
                }
            }
            else
            {
                foreach (OPCAlarmTag tag in alarmTags)
                {
                    if (!data.Contains(tag.NodeKey + tag.Servername))
                        news.Add(tag);
                }
            }

            ServerDef def;
            foreach (OPCAlarmTag tag in news)
            {
                def = clientdef.GetServer(tag.Servername);
                // A server is created and registered when clientdef has none by that name or when
                // the one found has another PCName; only newly created defs get the tag as
                // ConnectTag.
                if (def == null)
                {
                    def = new ServerDef(tag.Servername, CompassData.OpcServicePort, trafficClient);
                    def.ConnectionChanged += new EventHandler(trafficClient_ConnectionChanged);
                    clientdef.AddServerDef(def);
                    def.ConnectTag = tag;
                }
                else if (def.PCName != tag.Servername)
                {
                    // value from xml version of the tag, not necessarily of the connected client.
                    def = new ServerDef(tag.Servername, CompassData.OpcServicePort, trafficClient);
                    def.ConnectionChanged += new EventHandler(trafficClient_ConnectionChanged);
                    clientdef.AddServerDef(def);
                    def.ConnectTag = tag;
                }

                // Groups tags per server and serial. For example, tags t1 and t2 with serial A and
                // t3 with serial B on server S give newList[S] = {A: [t1, t2], B: [t3]}, which
                // leads to one AddGroup call per serial.
                if (newList.Contains(def))
                {
                    if ((newList[def] as Hashtable).Contains(tag.Serial))
                    {
                        (((newList[def] as Hashtable)[tag.Serial]) as ArrayList).Add(tag);
                    }
                    else
                    {
                        (newList[def] as Hashtable).Add(tag.Serial, new ArrayList());
                        (((newList[def] as Hashtable)[tag.Serial]) as ArrayList).Add(tag);
                    }
                }
                else
                {
                    newList.Add(def, new Hashtable());
                    (newList[def] as Hashtable).Add(tag.Serial, new ArrayList());
                    (((newList[def] as Hashtable)[tag.Serial]) as ArrayList).Add(tag);
                }
            }

            return newList;
        }
        /// <summary>
        /// Collects subscribed tags to drop, grouped the same way as in GetonStuff, without setting
        /// ConnectTag on new servers.
        /// </summary>
        private Hashtable GetoffStuff(bool switching)
        {
            Hashtable newList = new Hashtable();
            ArrayList offlineTags = source.OfflineTags;
            ArrayList online = source.AlarmTags;
            ArrayList news = new ArrayList();

            // check for online tags that have been removed
            foreach (OPCAlarmTag tag in offlineTags)
            {
                if (data.Contains(tag.NodeKey + tag.Servername))
                {
                    // The instance stored in data is collected, not the source's object, so the
                    // removal works on the tag that was subscribed.
                    news.Add(data[tag.NodeKey + tag.Servername]);
                }
            }

            // With switching true, tags on known servers that are not Running are also dropped;
            // with false, tags whose NodeKey is absent from AlarmTags are dropped.
            if (switching)
            {
                // check for offline tags on an offline server
                foreach (OPCAlarmTag tag in data.Values)
                {
                    ServerDef server = clientdef.GetServer(tag.Servername);
                    if (server != null && !server.Running)
                    {
                        news.Add(tag);
                    }
                }
            }
            else
            {
                // check for offline tags on an offline server
                foreach (OPCAlarmTag tag in data.Values)
                {
                    bool isonline = false;
                    // Matching is on NodeKey only, so a subscribed tag counts as online if any
                    // server lists that node; the nested scan costs data count times online count
                    // comparisons.
                    foreach (OPCAlarmTag onlinetag in online)
                    {
                        if (onlinetag.NodeKey == tag.NodeKey)
                        {
                            isonline = true;
                        }
                    }
                    if (!isonline)
                        news.Add(tag);
                }
            }

            ServerDef def;
            foreach (OPCAlarmTag tag in news)
            {
                def = clientdef.GetServer(tag.Servername);
                if (def == null)
                {
                    def = new ServerDef(tag.Servername, CompassData.OpcServicePort, trafficClient);
                    def.ConnectionChanged += new EventHandler(trafficClient_ConnectionChanged);
                    clientdef.AddServerDef(def);
                }
                else if (def.PCName != tag.Servername)
                {
                    // value from xml version of the tag, not necessarily of the connected client.
                    def = new ServerDef(tag.Servername, CompassData.OpcServicePort, trafficClient);
                    def.ConnectionChanged += new EventHandler(trafficClient_ConnectionChanged);
                    clientdef.AddServerDef(def);
                }

                if (newList.Contains(def))
                {
                    if ((newList[def] as Hashtable).Contains(tag.Serial))
                    {
                        (((newList[def] as Hashtable)[tag.Serial]) as ArrayList).Add(tag);
                    }
                    else
                    {
                        (newList[def] as Hashtable).Add(tag.Serial, new ArrayList());
                        (((newList[def] as Hashtable)[tag.Serial]) as ArrayList).Add(tag);
                    }
                }
                else
                {
                    newList.Add(def, new Hashtable());
                    (newList[def] as Hashtable).Add(tag.Serial, new ArrayList());
                    (((newList[def] as Hashtable)[tag.Serial]) as ArrayList).Add(tag);
                }
            }

            return newList;   
        }

        /// <summary>
        /// Compares the query keys with the nodes in the cache.
        /// </summary>
        /// <returns>Array with query keys that's not in the cache.</returns>
        private ArrayList getNewQueryKeysOnly()
        {
            // Keys come back in SortedList key order.
            ArrayList keys = new ArrayList();
            
            foreach (KeyContainer container in keyList.Values)
            {
                if (!DataCache.Contains(new CacheKey(typeof(TrafficLightInfo), container.key)))
                {
                    keys.Add(container.key);
                }
            }
            
            return keys;
        }

        #endregion

        #region Event handler

        private delegate void starter(ServerDef.ConnectionState state);

        private void trafficClient_ConnectionChanged(object sender, EventArgs args)
        {
            // The event's sender carries the ConnectionState value itself, not a ServerDef. Invoke
            // runs the handler synchronously on the transfer channel's thread when the caller is
            // on another thread.
            ServerDef.ConnectionState state = (ServerDef.ConnectionState)sender;
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new starter(HandleConnectionChanged), new object[] { state });
            }
            else
            {
                HandleConnectionChanged(state);
            }
        }

        private void trafficClient_UpdateSubscription(object sender, EventArgs args)
        {
            // Every subscription update is handled as GoneOffline, which drops tags of servers
            // that are not running and turns their lights blue.
            if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new starter(HandleConnectionChanged), new object[] { ServerDef.ConnectionState.GoneOffline });
            }
            else
            {
                HandleConnectionChanged(ServerDef.ConnectionState.GoneOffline);
            }
        }
        #endregion

        #region Client Update

        /// <summary>
        /// This is called every 5 seconds
        /// </summary>
        /// <param name="blinkIndex"></param>
        private void opctraffic_Blink(int blinkIndex)
        {
            // Kill timer while we complete this memory shuffle
            opctraffic.Blink -= new Blinker.BlinkDelegate(opctraffic_Blink);
            try
            {

            // doTreeUpdate becomes true only for tags whose converter reports Updated;
            // SetupVersion and MachineState tags never set it.
            bool doTreeUpdate = false;
            // Clients are all in Data collection
            // we have to remove any client if it is offline ... now dealth with by the ad hoc removal of faulty keys
            // and the general cache enumeration.

            if (data.Count != OnlineTags) ForceUpdate(string.Empty);

            // The loop runs over a snapshot array, so changes to data while it runs do not disturb
            // the enumeration.
            OPCAlarmTag[] tags = new OPCAlarmTag[data.Values.Count];
            data.Values.CopyTo(tags, 0);
            foreach (OPCAlarmTag tag in tags)
            {
                TrafficLightInfo dataObj;
                CacheKey key = new CacheKey(typeof(TrafficLightInfo), tag.NodeKey);

                // On a parse failure, such as unknown or null text, the error is logged and the
                // type stays OK, which falls to the default measurement branch. Enum.Parse also
                // accepts numeric strings.
                alarmtype type = alarmtype.OK;
                try
                {
                    type = (alarmtype)Enum.Parse(typeof(alarmtype), tag.Alarm);
                }
                catch
                {
                    log.Error("Invalid alarm tag value for key" + tag.NodeKey);
                }

                switch (type)
                {
                    case alarmtype.AR:
                        AlertRelayTrafficData arData = new AlertRelayTrafficData(tag, trafficClient.GetAlarmValueEx(tag));
                        // continue moves to the next tag, so a tag without a new value changes
                        // neither the cache nor doTreeUpdate.
                        if (!arData.Updated) continue;
                        dataObj = new TrafficLightInfo(arData.TrafficInfo);
                        // On a communication error the blue state from SetBlueforContainerKeys is
                        // cached instead of dataObj, but doTreeUpdate is still set.
                        if (arData.CommunicationError)
                        { 
                            SetBlueforContainerKeys(tag.NodeKey);
                        }
                        else
                        {
                            DataCache.Insert(key, dataObj);
                        }
                        doTreeUpdate = true;
                        break;
                    case alarmtype.DR:
                        DangerRelayTrafficData drData = new DangerRelayTrafficData(tag, trafficClient.GetAlarmValueEx(tag));
                        if (!drData.Updated) continue;
                        dataObj = new TrafficLightInfo(drData.TrafficInfo);
                        if (drData.CommunicationError)
                        {
                            SetBlueforContainerKeys(tag.NodeKey);
                        }
                        else
                        {
                            DataCache.Insert(key, dataObj);
                        }
                        doTreeUpdate = true;
                        break;
                    case alarmtype.OKLight:
                    case alarmtype.TMLight:
                    case alarmtype.TOLight:
                    case alarmtype.LatchingLight:
                        // The front-light converters have no communication-error check, so an
                        // updated result is always cached.
                        FrontLightData fld = new FrontLightData(tag, trafficClient.GetAlarmValueEx(tag));
                        if (!fld.Updated) continue;
                        dataObj = new TrafficLightInfo(fld.TrafficInfo);
                        DataCache.Insert(key, dataObj);
                        doTreeUpdate = true;
                        break;

                    case alarmtype.AlertLight:
                    case alarmtype.DangerLight:
                        FrontDangerAlertData fdad = new FrontDangerAlertData(tag, trafficClient.GetAlarmValueEx(tag));
                        if (!fdad.Updated) continue;
                        dataObj = new TrafficLightInfo(fdad.TrafficInfo);
                        DataCache.Insert(key, dataObj);
                        doTreeUpdate = true;
                        break;

                    // These are the control state registers.
                    case alarmtype.SetupVersion:
                        // Builds the measurement-point key from the first three path segments, so
                        // "a/b/c/d" gives "a/b/c". A key with fewer than three segments throws
                        // IndexOutOfRangeException, which ends this blink's loop; the finally
                        // block still re-attaches the handler.
                        string[] pathid = tag.NodeKey.Split('/');
                        NodeKey mpkey = new NodeKey(GlobalSettings.SetupApplicationId, string.Format("{0}/{1}/{2}", pathid[0], pathid[1], pathid[2]));
                        OPCAlarmValueEx ev = trafficClient.GetAlarmValueEx(tag);
                        if (!(ev.Value as OPCMeasValue).Updated) continue;
                        // Only updated values with good quality reach CompassSetup; all others are
                        // skipped for this cycle.
                        if (ev.Value.Quality.QualityField != qualityBits.good) continue;
                        CompassSetup.OnSetupVersionChanged(mpkey, Convert.ToInt32((ev.Value as OPCMeasValue).Value));
                        break;
                    case alarmtype.MachineState:
                        string[] pathid2 = tag.NodeKey.Split('/');
                        NodeKey mpkey2 = new NodeKey(GlobalSettings.SetupApplicationId, string.Format("{0}/{1}/{2}", pathid2[0], pathid2[1], pathid2[2]));
                        OPCAlarmValueEx ev2 = trafficClient.GetAlarmValueEx(tag);
                        if (!(ev2.Value as OPCMeasValue).Updated) continue;
                        if (ev2.Value.Quality.QualityField != qualityBits.good) continue;
                        // ev2.Value is cast as above, since its declared type does not carry
                        // Value and Time.
                        OPCMeasValue omv = ev2.Value as OPCMeasValue;
                        // Passes the state as an int together with the value's own timestamp.
                        CompassSetup.OnMachineStateChanged(mpkey2, Convert.ToInt32(omv.Value), omv.Time);
                        break;
                        // And now the simple measurement point traffic light.
                    default:
                        // Reached by AH, DH, AL, DL, AR-like measurement names without their own
                        // case, LP, LN, OK and any tag whose text failed to parse.
                        MeasurementTrafficData mtd = new MeasurementTrafficData(tag, trafficClient.GetAlarmValueEx(tag));
                        if (mtd.Updated)
                        {
                            dataObj = new TrafficLightInfo(mtd.TrafficInfo, mtd.TrafficInfoHigh, mtd.TrafficInfoLow);
                            if (mtd.CommunicationError)
                            {
                                SetBlueforContainerKeys(tag.NodeKey);
                            }
                            else
                            {
                                DataCache.Insert(key, dataObj);
                            }
                            doTreeUpdate = true;
                        }
                        break;
                }
                
                
            }

            // The tree push runs on every blink, even when no light changed.
            TreeElementProvider.PushAll();

            if (CompassData.SafetySystem)
            {
                TrafficStateUpdate safetyModelUpdate = new TrafficStateUpdate();
                // The safety model is updated only on safety systems, only when a light changed,
                // and only while the plant is not closing.
                if (doTreeUpdate && !CompassSetup.PlantIsClosing) safetyModelUpdate.UpdateTrafficLight();
            }
            }
            finally
            {
                // Runs even when the loop throws, so the 5000 Blinker keeps driving this method.
                opctraffic.Blink += new Blinker.BlinkDelegate(opctraffic_Blink);
            }
        }

        #endregion

        #region Data updates

        private void SetBlueforContainerKeys(string key)
        {
            CacheKey cachekey = new CacheKey(typeof(TrafficLightInfo), key);
            // Always sets enable true, unlike GetBlueTrafficState, which derives enable from setup
            // details.
            TrafficLightInfo traffic = new TrafficLightInfo(new NodeStateEx { enable = true, alertAlarm = NodeAlarmState.XPOff, dangerAlarm = NodeAlarmState.XPOff, systemAlarm = NodeAlarmState.XPOn, nodeKey = key });
            DataCache.Insert(cachekey, traffic);
        }

        public void Refresh(NodeKey key)
        {
            // key is not read. Counts are taken after the resync attempt, so OnlineTags matches
            // the source as it is now.
            ForceUpdate(new ArrayList());
            OfflineTags = source.OfflineTags.Count;
            OnlineTags = source.AlarmTags.Count;

            list = source.OfflineTags;
            foreach (OPCAlarmTag tag in list)
            {
                // Passing false means nodes whose details are neither measurement nor channel get
                // enable false.
                SetDetaultBlue(tag, false);
            }

            list = source.OtherOfflineTags;
            foreach (OPCAlarmTag tag in list)
            {
                SetDetaultBlue(tag, false);
            }
        }

        /// <summary>
        /// The server goes on of offline
        /// </summary>
        /// <param name="state">Did the server go on or offline</param>
        public void HandleConnectionChanged(ServerDef.ConnectionState state)
        {
            if (state == ServerDef.ConnectionState.GoneOffline)
            {
                // remove connection from offline Tags, which is basically telling us that some of the tags will become invalid (off line)
                list = source.AlarmTags;
                // AlarmTags is read before the removal. Every listed tag whose server is unknown
                // or not running is then turned blue with disconnected true.
                DoClientUpdate(GetoffStuff(true), Todo.removeOffline);
                foreach (OPCAlarmTag offtag in list)
                {
                    ServerDef def = clientdef.GetServer(offtag.Servername);
                    if (def == null || !def.Running)
                    {
                        SetDetaultBlue(offtag, true);
                    }
                }

                // Other alarm tags are not subscribed here, but they are turned blue by the same
                // server rule.
                list = source.OtherAlarmTags;
                foreach (OPCAlarmTag offtag in list)
                {
                    ServerDef def = clientdef.GetServer(offtag.Servername);
                    if (def == null || !def.Running)
                    {
                        SetDetaultBlue(offtag, true);
                    }
                }
            }
            else
            {
                // add connection from offline Tags, and data will start flowing again after blinker update.
                DoClientUpdate(GetonStuff(true), Todo.addOnline);
            }
        }

        private void DoClientUpdate(Hashtable newList, Todo work)
        {
            // Removal drops each tag from data and the cache and then removes the client group
            // once per serial. Addition fills data and adds one group per serial.
            if (work == Todo.removeOffline || work == Todo.removeDeleted)
            {
                TrafficStateUpdate safetyUpdateService = new TrafficStateUpdate();

                // Remove from the subscription update, and remove the traffic lines from hashtables 
                // (or create new grey lights and insert that)
                foreach (ServerDef def in newList.Keys)
                {
                    Hashtable serils = newList[def] as Hashtable;
                    foreach (string serial in serils.Keys)
                    {
                        foreach (OPCAlarmTag tag in serils[serial] as ArrayList)
                        {
                            // data is keyed by node plus server while the cache is keyed by node
                            // only, so removing one server's tag also clears the light shown for
                            // that node.
                            data.Remove(tag.NodeKey + tag.Servername);
                            DataCache.Remove(new CacheKey(typeof(TrafficLightInfo), tag.NodeKey));

                            // if measurement point then update the safety service with null information this should get
                            // called for each of the traffic types.
                            NodeKey key = new NodeKey(tag.NodeKey);
                            if (key.IsMeasurementNode)
                            {
                                // The safety service gets a blue state only for measurement nodes
                                // that pass CompassSetup.IsClean.
                                if (CompassSetup.IsClean(tag.NodeKey))
                                {
                                    safetyUpdateService.UdateModelTraficState(tag.NodeKey, GetBlueTrafficState(tag, false));
                                }
                            }
                        }
                        trafficClient.RemoveGroup(def, serial);
                    }
                }
            }
            else
            {
                // Add to the subscription update, traffic lines will be updated by the Blinker.
                foreach (ServerDef def in newList.Keys)
                {
                    Hashtable serils = newList[def] as Hashtable;
                    foreach (string serial in serils.Keys)
                    {
                        foreach (OPCAlarmTag tag in serils[serial] as ArrayList)
                        {
                            // Tags already in data are not added twice, but AddGroup still
                            // receives the full list for the serial.
                            if(!data.Contains(tag.NodeKey + tag.Servername)) data.Add(tag.NodeKey + tag.Servername, tag);
                        }
                        trafficClient.AddGroup(def, serils[serial] as ArrayList);
                    }
                }
            }
        }

        #endregion

        #region Utility

        private void SetDetaultBlue(OPCAlarmTag tag, bool disconnected)
        {
            CacheKey key = new CacheKey(typeof(TrafficLightInfo), tag.NodeKey);
            TrafficLightInfo blue = GetBlueTrafficState(tag, disconnected);
            // The insert is skipped when the cached entry does not compare unequal, by
            // TrafficLightInfo's != operator, to the new blue state.
            if ((DataCache.Get(key) as TrafficLightInfo) != blue)
            {
                DataCache.Insert(key, blue);
            }
        }

        /// <summary>
        /// Alert and danger are off and system is on. enable comes from the Enable flag of
        /// measurement or channel details, from disconnected for other detail types, and is false
        /// when the node fails IsClean or has no details.
        /// </summary>
        private TrafficLightInfo GetBlueTrafficState(OPCAlarmTag tag, bool disconnected)
        {
            NodeStateEx nodestate = new NodeStateEx();
            nodestate.alertAlarm = NodeAlarmState.XPOff;
            nodestate.dangerAlarm = NodeAlarmState.XPOff;
            nodestate.nodeKey = tag.NodeKey;
            nodestate.systemAlarm = NodeAlarmState.XPOn;

            SetupBaseDetails deets = null;
            if (CompassSetup.IsClean(tag.NodeKey))
            {
                deets = CompassSetup.GetDetails(new NodeKey(GlobalSettings.SetupApplicationId, tag.NodeKey));
            }

            if (deets != null)
            {
                if (deets is SetupMeasurementDetails)
                {
                    nodestate.enable = (deets as SetupMeasurementDetails).Enable;
                }
                else if (deets is SetupChannelDetails)
                {
                    nodestate.enable = (deets as SetupChannelDetails).Enable;
                }
                else
                {
                    // disconnected matters only here; for example, HandleConnectionChanged passes
                    // true, so such nodes show enabled blue, while Refresh passes false.
                    nodestate.enable = disconnected;
                }
            }
            else
            {
                nodestate.enable = false;
            }

            return new TrafficLightInfo(nodestate);
        }
        #endregion
    }
}
