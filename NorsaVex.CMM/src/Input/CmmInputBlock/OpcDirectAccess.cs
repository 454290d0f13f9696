/*
 * Chooses between a simulated and a real OPC XML-DA connection, and implements the real one. The
 * factory returns the fake when the configuration turns on data-generator mode. The real class
 * takes the computer part from its URL and uses that part's host and port to create a DAClient. It
 * then subscribes one Subscribtion group, giving each item a deadband derived from the caller's
 * value. Group data and state changes are passed on through DataUpdate and OpcStateChanged. An
 * initial or failed state starts a ten-second one-shot reconnect timer, which resubscribes the
 * group and rearms itself until subscription succeeds or Deactivate clears Activated. Deactivate,
 * DisconnectFromOpcServer and the timer handler all lock the static lobj, which every instance
 * shares.
 */
using System;
using System.Collections;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using System.Xml.Serialization;
using System.Timers;
using NorsaVex.CMM.Common;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
    public static class OpcDirectAccessFactory 
    {
        public static IOpcDirectAccess CreateInstance(string url, string groupName, int updateRate, double deadband)
        {   
            var v = "";
            if (KApplicationHelper.LoadDataGeneratorModeFromConfig(out v))
            {
                return new FakeOpcDirectAccess(url, groupName, updateRate, deadband);   
            }
            return new OpcDirectAccess(url, groupName, updateRate, deadband);   
        }
    }

    public class OpcDirectAccess: IOpcDirectAccess
    {
        private double _DeadbandAbsolute = 0.0;
        /// <summary>
        /// Always one tenth of _DeadbandAbsolute, computed in the DeadbandAbsolute setter.
        /// </summary>
        private float _DeadbandRelative = 0.0f;


        /// <summary>
        /// Static, so the unsubscribe and reconnect work of all instances, whatever their group,
        /// runs one at a time under this lock.
        /// </summary>
        public static ArrayList lobj = new ArrayList();

        /// <summary>
        /// Ein einfaches OPC-DA-Device auslesen
        /// </summary>
        /// <param name="url">Der URL</param>
        /// <remarks>
        /// Der URL hat das Schema  opcda:///computer/server#item
        /// und ist zu schreiben als opcda:// gefolgt nach URI mit des Computers / Servers und einem # gefolgt vom Itemnamen</remarks>
        public OpcDirectAccess(string url, string groupName, int updateRate, double deadband)
        {
            Server = null;
            URL = url;
            GroupName = groupName;
            DeviceUpdateRate = updateRate;
            DeadbandAbsolute = deadband;
            Logger = KLogger.GetLogger(this, "OPCDirectAccess");

            // The handlers are attached once here, so group events are passed on for as long as
            // this object lives.
            OpcGrp = new Subscribtion();

            OpcGrp.StateChanged += OpcGrp_StateChanged;
            OpcGrp.DataChanged += OpcGrp_DataChanged;
            // With AutoReset off, each Start produces a single Elapsed, and the handler decides
            // whether to start the timer again.
            ReconnectTimer.AutoReset = false;
            ReconnectTimer.Elapsed += ReconnectTimer_Elapsed;
        }
		public string GroupName { get; set; } = "";
        public int DeviceUpdateRate { get; set; } = 1000;

	    [XmlIgnore]
        public InputBlockList GroupBlocks { get; set; } = new InputBlockList();
	    [XmlIgnore]
        public ArrayList InputBlocks = new ArrayList();


        System.Timers.Timer ReconnectTimer = new System.Timers.Timer(10000);
        private string _URL = "";
        private string Computer = "";

	    public string URL { 
            get { return _URL; } 
            set { 
                // Computer changes only when parsing succeeds, so an unparsable URL keeps the
                // previous computer.
                _URL = value; 
                OpcDaParser parse = OpcDaParser.Parse(_URL);
                if (parse != null)
                    Computer = parse.Computer;
            } 
        }
        private bool Subscribed = false;
        private bool Activated = false;
        public Subscribtion OpcGrp;
       
        private bool Connected = false;

 
        KLogger Logger = KLogger.DefaultLogger;

        public double DeadbandAbsolute
        {
            get { return _DeadbandAbsolute; }
            set
            {
                _DeadbandAbsolute = value;
                // For example, an absolute deadband of 5.0 gives a relative 0.5f. AddItem and
                // AddItems set this property for each item, so it ends up holding the last item's
                // value.
                _DeadbandRelative = (float)_DeadbandAbsolute / 10f; 
            }
        }

        /// <summary>
        /// Connects to the OPC server using the Macro URL settings. 
        /// <para>optionally the group will be registered</para>
        /// </summary>
        /// <returns>true upon success</returns>
        /// <remarks>Opens a connection to the OPC Server</remarks>
        public virtual bool Connect()
        {
            bool success = ConnectToOpcServer();
            // The group is subscribed only after the server status check succeeded.
            if (success) success &= ConnectToGroup();
            return success;
        }
        /// <summary>
        /// clean up connection
        /// </summary>
        public virtual void Disconnect()
        {
            // Server stays null until Activate or ConnectToOpcServer creates the client.
            if (Server != null)
                DisconnectFromOpcServer();
        }

        public void AddItems(InputBlockList blocks)
        {
            foreach (var b in blocks)
            {
                var ib = b as OpcInputBlock;
                if (ib != null)
                {
                    SubscribeRequestItem item = new SubscribeRequestItem();
                    DeadbandAbsolute = ib.Deadband;
                    item.ItemName = ib.OpcTag;
                    item.Deadband = _DeadbandRelative;
                    item.DeadbandSpecified = true;
                    OpcGrp.AddItem(item);
                    // OpcGrp.AddItem runs on every call, while InputBlocks holds each block only
                    // once.
                    if (-1 == InputBlocks.IndexOf(ib))
                        InputBlocks.Add(ib);
                }
            }
        }

        public void AddItem(string name, double deadband)
        {
            SubscribeRequestItem item = new SubscribeRequestItem();
            item.ItemName = name;
            DeadbandAbsolute = deadband;
            item.Deadband = _DeadbandRelative;
            item.DeadbandSpecified = true;
            OpcGrp.AddItem(item);
        }
        public DAClient Server { get; set; }
        #region EventHandler
        /// <summary>
        /// The sender is typed as OpcDirectAccess; FakeOpcDirectAccess passes null.
        /// </summary>
        public delegate void DataEventHandler(OpcDirectAccess socket, ItemValue[] item);
        public event DataEventHandler DataUpdate;

        public delegate void OpcStateChangedHandler(OpcDirectAccess socket, SubscriptionState state);
        public event OpcStateChangedHandler OpcStateChanged;

        private void OnOpcStateChanged(OpcDirectAccess socket, SubscriptionState state)
        {
            if (OpcStateChanged != null)
            {
                OpcStateChanged(socket, state);
                // A state of initial or a broken connection (the group left polling and must
                // be subscribed again) starts the reconnect timer, but only when a handler is
                // attached to OpcStateChanged.
                if (state == SubscriptionState.initial || state == SubscriptionState.failed)
                    ReconnectTimer.Start();
            }
        }
        #endregion

        public bool Activate()
        {
            Connected = false;
            Subscribed = false;
            string[] parts = Computer.Split(new char[] { (char)':' });
            parts[1] = parts[1].Remove(0, 2);
            try
            {
                Server = DAClient.CreateInstance(parts[1], Convert.ToInt32(parts[2]));
                Server.ShowDebug = false;
                Connected = true;
			}
			catch (Exception ex)
            {
                Connected = false;
                Logger.Error("Activate() Exception: ", ex);
            }
            // Group name and update rate are applied even when the client could not be created.
            OpcGrp.Name = GroupName;
            OpcGrp.UpdateRate = DeviceUpdateRate;

            if (Connected)
            {
                Activated = true;
                // Subscribed was reset to false above, so a successful connection always starts
                // the timer. The actual subscription happens in ReconnectTimer_Elapsed about ten
                // seconds later. The method returns only whether the client was created.
                if (!Subscribed)
                    ReconnectTimer.Start();
            }
            Logger.InfoFormat("Activate() Group {0}: Update rate: {1}, subscribed={2}, connected={3}", GroupName, DeviceUpdateRate, Subscribed, Connected);

		    return Connected;
        }

        public void Deactivate()
        {
            // Holding lobj stops the reconnect handler from resubscribing while the flags are
            // cleared and the group is unsubscribed.
            lock (lobj)
            {
                Connected = false;
                Subscribed = false;
                Activated = false;

				Logger.InfoFormat("Deactivate() Group {0}: Update rate: {1}", GroupName, DeviceUpdateRate);

                try
                {
                    if (Server != null)
                    {
                        Server.UnsubscribeGroup(OpcGrp);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Deactivate() Exception: ", ex);
                }
                // The timer is stopped after Activated is cleared. An Elapsed that is already
                // waiting on the lock then sees Activated false and stops the timer itself.
                ReconnectTimer.Stop();
            }
        }

        #region OPC Connection handling
        /// <summary>
        /// throw an exception of this fails
        /// </summary>
        /// <returns></returns>
        private bool ConnectToOpcServer()
        {
            bool result = true;
            string[] parts = Computer.Split(new char[] { (char)':' });
            parts[1] = parts[1].Remove(0, 2);

            ServerStatus status;
            try
            {
                Server = DAClient.CreateInstance(parts[1], Convert.ToInt32(parts[2]));
                Server.ShowDebug = false;
            }
            catch (Exception ex)
            {
                Logger.Warn("ConnectToOpcServer() Exception: ", ex);
            }
            // If CreateInstance threw and Server was null before, there is no client to query.
            if (Server == null)
            {
                Connected = false;
                return false;
            }
            // GetStatus returning false still marks the connection as down. The warning is logged
            // only when no status object came back at all.
            result = Server.GetStatus(out status);
            if (!result && status == null)
            {
                Logger.Warn("OPC Server not alive.");
            }

            Connected = result;
            return result;
        }

        private void DisconnectFromOpcServer()
        {
            lock (lobj)
            {
                Connected = false;
                try
                {
                    Server.UnsubscribeGroup(OpcGrp);
                }
                catch(Exception ex)
                {
                    Logger.Warn("DisconnectFromOpcServer() Exception: " + ex);
                }
            }
        }

        public bool ConnectToGroup()
        {
            OpcGrp.Name = GroupName;
            OpcGrp.UpdateRate = DeviceUpdateRate;

            bool result = true; 
            try
            {
                Logger.InfoFormat("ConnectToGroup(): Group {0}: Update rate: {1}", GroupName, DeviceUpdateRate);
                // Needs a non-null Server. Connect only reaches this after ConnectToOpcServer has
                // created the client.
                result = Server.SubscribeGroup(OpcGrp, true);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.Warn("ConnectToGroup Exception: ", ex);
                // On failure, every configured item name is logged so that missing tags can be
                // identified.
                for (int i = 0; i < OpcGrp.Items.Length; i++)
                {
                    Logger.Warn("OPC Tag " + OpcGrp.Items[i].ItemName + " not connected to OPC (does not exist)");
                }
            }

            return result;
        }
        #endregion
        #region Event Handler
        private void OpcGrp_DataChanged(object sender, ItemValue[] values)
        {
            if (DataUpdate != null)
            {
                DataUpdate(this, values);
            }
        }

        private void OpcGrp_StateChanged(object sender, SubscriptionState state)
        {
            Logger.Info("OpcGrp_StateChanged, SubscriptionState=" + state.ToString());
            OnOpcStateChanged(this, state);
        }

        private void ReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (lobj)
            {
                try
                {
                    // Runs on a timer thread. Server is normally created by Activate before the
                    // timer starts.
                    Subscribed = Server.SubscribeGroup(OpcGrp, true);
		            if (Subscribed)
                    {
		                Logger.InfoFormat("SubscribeGroup() Group {0}: Result={1}", GroupName, Subscribed);
                        for (int i = 0; i < OpcGrp.Items.Length; i++)
			            {
                            Logger.InfoFormat("Items[{0}]: Name = {1}", i, OpcGrp.Items[i].ItemName);
		                }
	                }
	            }
			    catch (Exception ex)
			    {
				    Subscribed = false;
                    Logger.Error("ReconnectTimer() Exception: ", ex);
                    for (int i = 0; i < OpcGrp.Items.Length;i++ )
			        {
                        Logger.Error("OPC Tag " + OpcGrp.Items[i].ItemName + " not connected to OPC (does not exist)");
			        }
			    }
                Logger.DebugFormat("ReconnectTimer() Group {0}: Result={1}", GroupName, Subscribed);
            }
            // After Deactivate the timer stops, after a failed attempt it retries in another ten
            // seconds, and after success it stops.
            if (!Activated)
            {
                ReconnectTimer.Stop();
            }
            else if (!Subscribed)
            {
                ReconnectTimer.Start();
            }
            else
            {
                ReconnectTimer.Stop();
            }
        }

        #endregion Event Handler

    }
}
