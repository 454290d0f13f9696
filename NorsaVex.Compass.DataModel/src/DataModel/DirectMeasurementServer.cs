/*
 * Polls OPC values for registered measurement-point keys and stores them in DataCache as Point
 * entries. Keys are reference-counted through RegisterUpdate and UnregisterUpdate. Push resolves
 * each key through the tree providers to an OPC address and builds a tag. It adds a server
 * definition when needed and hands a server-to-serial-to-tags map to
 * OPCClient.UpdateSubscriptions. Each Blinker tick reads values for the tags in data and inserts
 * Points, which notifies DataCache subscribers. Connection and subscription events from the client
 * run ChangeState on the ThreadTransferChannel thread. ChangeState stops polling and asks the
 * setup to update the selected frame.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.OPC.XMLServer;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.GridDataConverters;


namespace NorsaVex.Compass.DataModel
{
    public class DirectMeasurementServer : IUpdateServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DirectMeasurementServer));

        /// <summary>
        /// Client that holds the OPC server definitions and subscriptions and returns the values
        /// read each tick.
        /// </summary>
        private OPCClient measClient;
        private ClientSetupDef clientdef;
        /// <summary>
        /// Node key to OPCMeasTag for online points; opcdata_Blink polls every entry here.
        /// </summary>
        private Hashtable data = new Hashtable();
        /// <summary>
        /// Drives the polling; each Blink event runs opcdata_Blink.
        /// </summary>
        private Blinker opcdata = new Blinker(1000);
        /// <summary>
        /// Node key to KeyContainer; the sorted list of keys that Push resolves.
        /// </summary>
        private SortedList keyList = new SortedList();

        public DirectMeasurementServer()
        {
            clientdef = new ClientSetupDef();
            measClient = new OPCClient(clientdef);
            // Both events are unhooked again in Cleanup.
            measClient.UpdateSubscription += new EventHandler(measClient_UpdateSubscription);
            opcdata.Blink += new Blinker.BlinkDelegate(opcdata_Blink);
        }

        /// <summary>
        /// Unlike the private overload, this only adds the tag to data; it creates no server
        /// definition and changes no client subscription.
        /// </summary>
        public void ForceUpdate(string queryKey)
        {
            // Retrieve the opc address, measurement point name and machine train name for this measurement point
            ViewObkectTreeElementProvider ms = new ViewObkectTreeElementProvider(new CacheKey(typeof(IResourceSetupTreeElement), queryKey));
            // A key whose element or physicals are not loaded is skipped without any message.
            if (ms.IsLoaded)
            {
                PhysicalsProvider p = new PhysicalsProvider(ms.element);
                if (p.IsLoaded)
                {
                    OPCMeasTag tag = new OPCMeasTag();
                    tag.dataType = typeof(double);
                    tag.Deadband = 0.0f;
                    tag.NodeKey = queryKey;
                    NodeDetailEx details = p.Physicals.details as NodeDetailEx;
                    if (details == null)
                    {
                        return;
                    }
                    // The address must have at least four '/' parts. For "A/B/C/D", Servername is
                    // "A", Serial is "B" and OpcTag is "B/C/D"; any parts after the fourth are
                    // dropped.
                    string[] strarr = details.OPCTag.Split(new char[] { '/' });
                    if (strarr.Length < 4)
                    {
                        throw new BaseException(string.Format("Invalid OPC address '{0}' in DirectMeasurementServer!", details.OPCTag));
                    }
                    tag.Servername = strarr[0];
                    tag.Serial = strarr[1];
                    tag.OpcTag = strarr[1] + "/" + strarr[2] + "/" + strarr[3];
                    tag.OpdateRate = 1000;

                    // Offline points are not polled, and a key already present keeps its existing
                    // tag.
                    if (Isonline(queryKey) && !data.Contains(tag.NodeKey))
                    {
                        data.Add(tag.NodeKey, tag);
                    }
                }
            }
        }

        /// <summary>
        /// Builds newdata as ServerDef to Hashtable of serial to ArrayList of tags, and passes it
        /// to the client only if it holds at least one tag.
        /// </summary>
        private void ForceUpdate(ArrayList queryKeys)
        {
            // Retrieve the opc address, measurement point name and machine train name for this measurement point
            Hashtable newdata = new Hashtable();

            foreach(string key in queryKeys)
            {
                ViewObkectTreeElementProvider ms = new ViewObkectTreeElementProvider(new CacheKey(typeof(IResourceSetupTreeElement), key));
                if(ms.IsLoaded)
                {
                    PhysicalsProvider p = new PhysicalsProvider(ms.element);
                    if(p.IsLoaded)
                    {
                        OPCMeasTag tag = new OPCMeasTag();
                        tag.dataType = typeof(double);
                        tag.Deadband = 0.0f;
                        tag.NodeKey = key;

                        // A key whose physicals have no details is skipped.
                        if(p.Physicals.details != null)
                        {
                            string[] strarr = (p.Physicals.details as NodeDetailEx).OPCTag.Split(new char[] { '/' });
                            if (strarr.Length < 4)
                            {
                                throw new BaseException(string.Format("Invalid OPC address '{0}' in DirectMeasurementServer!", (p.Physicals.details as NodeDetailEx).OPCTag));
                            }

                            tag.Servername = strarr[0];
                            tag.Serial = strarr[1];
                            tag.OpcTag = strarr[1] + "/" + strarr[2] + "/" + strarr[3];

                            // Set up or change the opcserver definition
                            ServerDef serverdef = clientdef.GetServer(tag.Servername);
                            // A new definition is created and added both when none exists for the
                            // name and when the found one reports a different PCName.
                            if(serverdef != null)
                            {
                                // Site name has changed or updated
                                if(serverdef.PCName != tag.Servername)
                                {
                                    serverdef = new ServerDef(tag.Servername, CompassData.OpcServicePort, measClient);
                                    serverdef.ConnectionChanged += new EventHandler(measClient_ConnectionChanged);
                                    clientdef.AddServerDef(serverdef);
                                }
                            }

                            else
                            {
                                serverdef = new ServerDef(tag.Servername, CompassData.OpcServicePort, measClient);
                                serverdef.ConnectionChanged += new EventHandler(measClient_ConnectionChanged);
                                clientdef.AddServerDef(serverdef);
                            }

                            tag.OpdateRate = 1000;
                            // An offline key still gets a server definition but is neither polled
                            // nor placed in the subscription map.
                            if (this.Isonline(key))
                            {

                                if (!data.Contains(tag.NodeKey))
                                {
                                    data.Add(tag.NodeKey, tag);
                                }

                                // Tags are grouped first by server definition and then by serial,
                                // the shape UpdateSubscriptions receives.
                                if (newdata.Contains(serverdef))
                                {
                                    if ((newdata[serverdef] as Hashtable).Contains(tag.Serial))
                                    {
                                       ((newdata[serverdef] as Hashtable)[tag.Serial] as ArrayList).Add(tag);
                                    }

                                    else
                                    {
                                        (newdata[serverdef] as Hashtable).Add(tag.Serial, new ArrayList());
                                        ((newdata[serverdef] as Hashtable)[tag.Serial] as ArrayList).Add(tag);
                                    }

                                }

                                else
                                {
                                    newdata.Add(serverdef, new Hashtable());
                                    (newdata[serverdef] as Hashtable).Add(tag.Serial, new ArrayList());
                                    ((newdata[serverdef] as Hashtable)[tag.Serial] as ArrayList).Add(tag);
                                }

                            }
                        }
                    }

                }
            }

            // With no online tags the client's subscriptions are left as they were.
            if(newdata.Count > 0)
            {
                measClient.UpdateSubscriptions(newdata);
            }
        }

        public void Push()
        {
            ArrayList queries = GetAllQueryKeys();
            
            // With no registered keys nothing is resolved and the client is not called.
            if (queries.Count > 0)
            {
                ForceUpdate(queries);
            }
        }

        /// <summary>
        /// Refreshes only groups that already exist. The SMM element is two parent levels above the
        /// Physicals element, and the train is two levels above the SMM. The server name comes from
        /// the train, and the group is looked up by the SMM serial number.
        /// </summary>
        public void RefreshSubscriptions(ICommonTreeElement[] measlist)
        {
            foreach (ICommonTreeElement item in measlist)
            {
                if (item.ElementType == NodeType.Physicals)
                {
                    ICommonTreeElement smm = CompassSetup.GetParent(CompassSetup.GetParent(item.Key).Key);
                    ICommonTreeElement train = CompassSetup.GetParent(CompassSetup.GetParent(smm.Key).Key);
                    SetupSMMDetails nodedata = CompassSetup.GetDetails(smm.Key) as SetupSMMDetails;
                    SetupOpcServerDetails traindata = CompassSetup.GetDetails(train.Key) as SetupOpcServerDetails;
                    
                    if (nodedata.IsOnline)
                    {
                        string PcName = traindata.ServerName;
                        string Serial = nodedata.SerialNumber;


                        // Set up or change the opcserver definition
                        ServerDef serverdef = clientdef.GetServer(PcName);
                        if (serverdef != null)
                        {
                            GroupDef grp = serverdef.GetGroup(Serial);
                            if (grp != null)
                            {
                                measClient.UpdateGroup(grp);
                            }
                        }
                    }
                }
            }
        }

        public void RegisterUpdate(string key)
        {
            // A repeated registration only raises the count; the key is subscribed at the next
            // Push, not here.
            if(keyList.ContainsKey(key))
            {
                (keyList[key] as KeyContainer).referenceCount++;
                return;
            }
            KeyContainer conta = new KeyContainer(key);
            keyList[key] = conta;
        }

        public void UnregisterUpdate(string key)
        {
            // Unregistering an unknown key does nothing.
            KeyContainer conta = keyList[key] as KeyContainer;
            if(conta != null)
            {
                conta.referenceCount--;
                // At zero the key, its polled tag and its cached Point are all dropped, so readers
                // no longer find a value that will not be refreshed.
                if(conta.referenceCount == 0)
                {
                    keyList.Remove(key);
                    if(data.Contains(key))
                    {
                        data.Remove(key);
                    }

                    DataCache.Remove(new CacheKey(typeof(Point), key));
                }
            }
        }

        public void Refresh(NodeKey key)
        {
            // The key argument is not used; all registered keys are pushed, and with none the
            // client's subscriptions are updated with null.
            if (GetAllQueryKeys().Count > 0)
            {
                Push();
                return;
            }

            measClient.UpdateSubscriptions(null);
        }

        
        private bool Isonline(string key)
        {
            // The key is checked against the setup application's node space.
            return ViewInfoHelper.IsOnline(new NodeKey(GlobalSettings.SetupApplicationId, key));
        }

        public void Stop()
        {
            measClient.StopClient();
            data.Clear();
            // Every cached Point is removed, but keyList is kept, so a later Push can rebuild the
            // tags.
            DataCache.Cleanup(typeof(Point));
        }

        public void Cleanup()
        {
            // New delegates for the same method and target compare equal, so this removes the
            // handlers added in the constructor.
            measClient.UpdateSubscription -= new System.EventHandler(measClient_UpdateSubscription);
            opcdata.Blink -= new Blinker.BlinkDelegate(opcdata_Blink);
            Stop();
        }

        private ArrayList GetAllQueryKeys()
        {
            ArrayList queries = new ArrayList();

            foreach (KeyContainer obj in keyList.Values)
            {
                queries.Add(obj.key);
            }
            return queries;
        }
        #region events
        private void measClient_ConnectionChanged(object sender, EventArgs args)
        {
            // ChangeState must run on the thread that owns ThreadTransferChannel; Invoke waits
            // until it has run there.
            if(GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new starter(ChangeState),null);
            }
            else
            {
                this.ChangeState();
            }
        }
        private void measClient_UpdateSubscription(object sender, EventArgs e)
        {
            if(GlobalSettings.ThreadTransferChannel.InvokeRequired)
            {
                GlobalSettings.ThreadTransferChannel.Invoke(new starter(ChangeState),null);
            }
            else
            {
                this.ChangeState();
            }
        }

        private void opcdata_Blink(int blinkIndex)
        {
            // The handler unsubscribes while it runs and subscribes again at the end, so a slow
            // poll does not overlap the next tick, also after an exception.
            opcdata.Blink -= new NorsaVex.Compass.OPC.XMLServer.Blinker.BlinkDelegate(opcdata_Blink);
            try
            {
            // Polling rebuilds itself only when the safety system flag is set, a plant is loaded
            // and nothing is being polled.
            if (CompassData.SafetySystem && CompassSetup.Plant != null && data.Count == 0)
            {
                Push();
            }

            // The tags are copied into a list so they can be passed to the client as one
            // OPCMeasTag array.
            ArrayList tobechanged = new ArrayList();
            
            foreach(OPCMeasTag obj in data.Values)
            {
                tobechanged.Add(obj);
            }

            if(tobechanged.Count > 0)
            {
                foreach(OPCMeasValueEx temp in measClient.GetMeasValueEx(tobechanged.ToArray(typeof(OPCMeasTag)) as OPCMeasTag[]))
                {
                    // Only values flagged as updated become Points, so an unchanged value does not
                    // notify subscribers again.
                    if(temp.Updated)
                    {
                        Point point = new Point();
                        point.pTime = UnixTime.FromDateTime(temp.Time);

                        // A quality other than good is stored as MeasurementValue.InvalidValue,
                        // keeping the time stamp.
                        if (temp.Quality.QualityField == OpcXmlClientLib.XMLService.qualityBits.good)
                        {
                            point.pVal = Convert.ToSingle(temp.Value);
                        }
                        
                        else
                        {
                            point.pVal = (float)MeasurementValue.InvalidValue;
                        }

                        // Stored under (Point type, node key), the same key UnregisterUpdate
                        // removes, and notifies both key and Point-type subscribers.
                        DataCache.Insert(new CacheKey(point.GetType(), temp.NodeKey), point);
                    }
                }
            }
            }
            finally
            {
                opcdata.Blink += new NorsaVex.Compass.OPC.XMLServer.Blinker.BlinkDelegate(opcdata_Blink);
            }

        }


        #endregion

        #region helper methods
        private delegate void starter();

        /// <summary>
        /// Stop runs first, clearing tags and cached Points; the selected frame is updated only
        /// when a node is selected.
        /// </summary>
        private void ChangeState()
        {
            GenericTreeElement selectednode = DataModelSubsystem.TreeService.SelectedNode;

            Stop();
            
            if (selectednode != null)
            {
                CompassSetup.UpdateFrame(selectednode.Key);
            }
        }

        /// <summary>
        /// Reference count for one registered key, starting at 1 for the first registration.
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
        #endregion        
    }
}
