/*
 * Keeps a reference-counted set of node keys, turns the online ones into OPC measurement tags
 * grouped by server and serial, subscribes them through an OPC client and polls their values on a
 * timer, raising ServerUpdate for each updated value. Register and Unregister maintain keyList,
 * and Push or Refresh rebuild the subscriptions from it through ForceUpdate, which also fills the
 * data table that the blink handler polls. Connection changes and subscription updates from the
 * client go through ChangeState to Stop, which empties data. The next blink then pushes again when
 * a plant is set. Cleanup detaches the handlers and stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.OPCXml;
using System.Runtime.CompilerServices;
using ClientDef = NorsaVex.Compass.DataCollector.DataCollector.OPCXml.ClientDef;

namespace NorsaVex.Compass.DataModel
{
	public class DirectMeasurementServer 
	{
        /// <summary>
        /// Counts how often a key was registered; the count starts at 1 because creating the
        /// container is the first registration.
        /// </summary>
        private class KeyContainer
        {
            public string key;
            public int ReferenceCount = 1;
            
            public KeyContainer(string key)
            {
                this.key = key;
            }
        }

        OPCClient measClient;
        ClientDef clientdef;

		/// <summary>
		/// Maps a node key string to the OPCMeasTag polled on each blink; Stop empties it and
		/// ForceUpdate refills it with online keys only.
		/// </summary>
		Hashtable data = new Hashtable();
        private Blinker opcdata = new Blinker(GlobalSettings.PollIntervalMSec1);
        /// <summary>
        /// Keyed by NodeKey.ToString(), so Register and Unregister must be given keys whose strings
        /// match.
        /// </summary>
        SortedList<string, KeyContainer> keyList = new SortedList<string, KeyContainer>();

		private delegate void starter();
		
		public DirectMeasurementServer()
		{
            clientdef = new ClientDef();

			measClient = new OPCClient(clientdef, "MeasSrvClient");
			measClient.UpdateSubscription += new EventHandler(this.measClient_UpdateSubscription);
            opcdata.Blink += new Blinker.BlinkDelegate(this.opcdata_Blink);
		}

		/// <summary>
		/// Builds a nested table, server definition to serial to list of tags, and sends it in one
		/// UpdateSubscriptions call. Keys without measurement details are skipped silently.
		/// </summary>
		private void ForceUpdate(ArrayList queryKeys)
		{
            Hashtable subscriptions = new Hashtable();

			foreach (string key in queryKeys)
			{
				OPCMeasTag measTag = new OPCMeasTag();
				measTag.dataType = typeof(Double);
				measTag.Deadband = 0;
				measTag.NodeKey = key;

                SetupBaseDetails baseDetails;
                if (ConnectorPlugin.Instance.Setup.TryGetDetails(new NodeKey(GlobalSettings.SetupApplicationId, key), out baseDetails))
                {
                    var details = baseDetails as SetupMeasurementDetails;
                    
                    if (details != null)
					    {
						    // Example: "SrvA/123/ch/7" gives Servername "SrvA", Serial "123" and
						    // OpcTag "123/ch/7". Segments after the fourth are ignored. Fewer than
						    // four segments throw and end the whole call before any subscription
						    // is sent, while online keys handled earlier stay in data.
						    String[] arr = details.OPCTag.Split('/');
						    if (arr.Length < 4)
							    throw new BaseException(
                                    string.Format("Invalid OPC address '{0}' in DirectMeasurementServer!",
                                    details.OPCTag));
    				
						    measTag.Servername = arr[0];
						    measTag.Serial = arr[1];
						    measTag.OpcTag = arr[1] + "/" + arr[2] + "/" + arr[3];

                            ServerDef serverdef = this.clientdef.GetServerDef(measTag.Servername);
						    // A server definition is created only once per server name. Its
						    // ConnectionChanged handler makes a connection change stop this
						    // server.
						    if (serverdef == null || serverdef.Name != measTag.Servername)
						    {
							    serverdef = new ServerDef(measTag.Servername, ConnectorPlugin.Instance.Setup.OpcServicePort, measClient);
							    serverdef.ConnectionChanged += new EventHandler(this.measClient_ConnectionChanged);
							    this.clientdef.AddServerDef(serverdef);
						    }

						    measTag.OpdateRate = GlobalSettings.PollIntervalMSec1;
						    // Offline keys may still create a server definition, but they are
						    // neither polled nor subscribed.
						    if (IsOnline(key))
						    {
							    // The first tag stored for a key is kept, so a repeated push does
							    // not replace it.
							    if (!data.Contains(measTag.NodeKey))
								    data.Add(measTag.NodeKey, measTag);

							    if (subscriptions.ContainsKey(serverdef))
							    {
								    Hashtable groups = subscriptions[serverdef] as Hashtable;
								    if (!groups.Contains(measTag.Serial))
									    groups.Add(measTag.Serial, new ArrayList());
								    (groups[measTag.Serial] as ArrayList).Add(measTag);
							    }
							    else
							    {
								    subscriptions.Add(serverdef, new Hashtable());
								    (subscriptions[serverdef] as Hashtable).Add(measTag.Serial, new ArrayList());
								    ((subscriptions[serverdef] as Hashtable)[measTag.Serial] as ArrayList).Add(measTag);
							    }
						    }
					    }
                }
			}
			// With no online keys nothing is sent. Refresh covers the empty key list by passing
			// null instead.
			if (subscriptions.Count > 0)
			{
                measClient.UpdateSubscriptions(subscriptions);
			}
		}

		public void Push()
		{
			ArrayList keyArr = GetAllQueryKeys();
			if (keyArr.Count > 0)
			{
				this.ForceUpdate(keyArr);
			}
		}
		
		/// <summary>
		/// Walks four parents up from the key (channel, SMM, channel group, server). Each parent's
		/// Key is dereferenced, so the key must sit at that depth. The SMM serial number is the
		/// group name, which matches the Serial that ForceUpdate groups tags by.
		/// </summary>
		public void RefreshSubscriptions(NodeKey key)
		{
		    ICommonTreeElement channel = ConnectorPlugin.Instance.Setup.GetParent(key);
		    ICommonTreeElement smm = ConnectorPlugin.Instance.Setup.GetParent(channel.Key);
		    ICommonTreeElement channelgroup = ConnectorPlugin.Instance.Setup.GetParent(smm.Key);
		    ICommonTreeElement server = ConnectorPlugin.Instance.Setup.GetParent(channelgroup.Key);
            
            SetupSMMDetails smmdetails = ConnectorPlugin.Instance.Setup.GetDetails(smm.Key) as SetupSMMDetails;
			SetupOpcServerDetails sdetails = ConnectorPlugin.Instance.Setup.GetDetails(server.Key) as SetupOpcServerDetails;

            //dont do anything if the parent channelgroup is not online
            if (! smmdetails.IsOnline)
                return;

			String servername = sdetails.ServerName;
            String groupname = smmdetails.SerialNumber;
			ServerDef sdef = clientdef.GetServerDef(servername);
			if (sdef != null)
			{
				GroupDef groupdef = sdef.GetGroupDef(groupname);
                if (groupdef != null)
                {
                    measClient.UpdateGroup(groupdef);
                }
			}
		}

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
        /// Unknown keys are ignored, and an entry is removed when its count reaches zero.
        /// Subscriptions are not touched until Push or Refresh is called.
        /// </summary>
        public void Unregister(NodeKey key)
        {
            if (keyList.ContainsKey(key.ToString()))
            {
                KeyContainer container = keyList[key.ToString()];
                container.ReferenceCount--;

                if (container.ReferenceCount == 0)
                {
                    keyList.Remove(key.ToString());                    
                }
            }
        }

        /// <summary>
        /// Clears all subscriptions with null when no keys remain, because Push would do nothing in
        /// that case.
        /// </summary>
        public void Refresh()
        {
            if (GetAllQueryKeys().Count > 0)
                Push();
            else
                measClient.UpdateSubscriptions(null);
        }

        private bool IsOnline(string key)
        {
            NodeKey nodeKey = new NodeKey(GlobalSettings.SetupApplicationId, key);
            NodeType nodetype = ConnectorPlugin.Instance.Setup.GetNodeType(nodeKey);

            //All channels in online folders are online.
            if (nodetype == NodeType.Folder ||
                nodetype == NodeType.Folder2 ||
                nodetype == NodeType.OpcTag)
                return true;

            return ConnectorPlugin.Instance.Setup.GetDetails(nodeKey).IsOnline;            
        }
        
		public void Stop()
		{
			measClient.StopClient();
			// Emptying data makes the next blink call Push again.
			data.Clear();
		}


        public void Cleanup()
        {
            measClient.UpdateSubscription -= this.measClient_UpdateSubscription;
            opcdata.Blink -= this.opcdata_Blink;

            this.Stop();
        }
        
        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;
        protected virtual void OnServerUpdate(Type type, object requesters, object e)
        {
            if (ServerUpdate != null)
                ServerUpdate(type, requesters, e);
        }

		private ArrayList GetAllQueryKeys()
		{
			ArrayList keyArr = new ArrayList();
			foreach (KeyContainer container in keyList.Values)
			{
                keyArr.Add(container.key);
			}
			return keyArr;
		}
		
		private void ChangeState()
		{
			this.Stop();
		}
		
		private void measClient_ConnectionChanged(object sender, EventArgs args)
		{	
			// Runs ChangeState on the thread that owns ThreadTransferChannel and waits for it,
			// because Invoke is synchronous.
			if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
			{
				object o = GlobalSettings.ThreadTransferChannel.Invoke((starter) ChangeState);
				return;
			}
			this.ChangeState();
		}

		private void measClient_UpdateSubscription(object sender, EventArgs e)
		{
			if (GlobalSettings.ThreadTransferChannel.InvokeRequired)
			{
				object o = GlobalSettings.ThreadTransferChannel.Invoke((starter) ChangeState);
				return; 
			}
            this.ChangeState();
		}

		/// <summary>
		/// Detaches itself while it runs so a slow poll is not entered again by the next blink. The
		/// finally block reattaches it even when the poll throws.
		/// </summary>
		private void opcdata_Blink(int blinkIndex)
		{
            opcdata.Blink -= this.opcdata_Blink;
			try
			{
			#region Create Subscription
			// Cerate new subscriptions if a new Plant is loaded
            if (ConnectorPlugin.Instance.SetupChangedHandler.Plant != null && this.data.Count == 0)
                this.Push();
			#endregion
			#region RequestMeasurements
            // Copies the values first, because the array handed to GetMeasValueListEx must be
            // typed OPCMeasTag[].
            ArrayList queryArr = new ArrayList();
			foreach (OPCMeasTag measTag in data.Values)
			{
				queryArr.Add(measTag);
			}
			if (queryArr.Count > 0)
			{
				OPCMeasTag[] queryTag = (OPCMeasTag[]) queryArr.ToArray(typeof(OPCMeasTag));
				OPCMeasValueEx[] measValue = measClient.GetMeasValueListEx(queryTag);
                foreach (OPCMeasValueEx value in measValue)
				{
					// Only values flagged as updated raise ServerUpdate, so unchanged tags produce
					// no event.
					if (value.Updated == true)
					{
						OpcPoint opoint = new OpcPoint();
						opoint.pTime = UnixTime.FromDateTime(value.Time);
						// Good-quality values are converted to float, and any other quality is
						// reported as -1e+37 so consumers can tell it apart from a real reading.
						if (value.Quality.QualityField == NorsaVex.Compass.OpcXmlClientLib.XMLService.qualityBits.good)
							opoint.pVal = Convert.ToSingle(value.Value);
						else
							opoint.pVal = -1e+37f;

						OnServerUpdate(typeof(OpcPoint), new NodeKey(value.NodeKey), opoint);
					}
				}
			}
			#endregion
			}
			finally
			{
            opcdata.Blink += new Blinker.BlinkDelegate(this.opcdata_Blink);
			}
		}

		#region Helpers
		/// <summary>
		/// Removes the fixed connection name from the address before writing the debug line. The
		/// caller name is filled in by the compiler through CallerMemberName.
		/// </summary>
		protected void DebuggerProgress(string address, string mess, [CallerMemberName] string caller = "")
		{
			CompassDebugger.Debug("{Online} " + address.Replace("7126 plus System Connection", "")  , "{0}.{1}(): {2}", GetType().Name, caller, mess);
        }
		#endregion

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DirectMeasurementServer));
    }
}
