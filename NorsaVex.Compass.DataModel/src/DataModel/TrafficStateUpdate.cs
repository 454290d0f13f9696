/*
 * Computes traffic-light alarm states for the setup tree and caches them in DataCache, one
 * TrafficLightInfo entry per node key. UpdateTrafficLight walks racks, their SMMs and their
 * channels through FullTree queries. Channel states are built from measurement providers, and each
 * higher level merges the entries its children already wrote to the cache. That makes the write
 * order matter: channels, then SMMs, then racks, then machines, OPC servers and plant. While
 * channels are evaluated, each measurement's state is also sent to its server as a ChannelState
 * command.
 */
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;

namespace NorsaVex.Compass.DataModel
{
	public class TrafficStateUpdate
	{
		/// <summary>
		/// Reduces a light info to one NodeState and sends it to the server of the node key. Null
		/// gives Unknown, and disabled info stays Ok. For enabled info, System, Danger and Alert
		/// are checked in that order, and the first one that is neither Ok nor Slow decides.
		/// Example: System Slow with Danger and Alert both non-Ok gives Danger.
		/// </summary>
		public void UpdateModelTraficState(string nodekey, TrafficLightInfo info)
		{
			var state = NodeState.Ok;
            if (info == null)
            {
                state = NodeState.Unknown;
            }
            else if (info.Enable)
            {
                if (info.System != TrafficLightInfo.LightState.Ok && info.System != TrafficLightInfo.LightState.Slow)
                {
                    state = NodeState.System;
                }
				else if (info.Danger != TrafficLightInfo.LightState.Ok && info.Danger != TrafficLightInfo.LightState.Slow)
                {
                    state = NodeState.Danger;
                }
				else if (info.Alert != TrafficLightInfo.LightState.Ok && info.Alert != TrafficLightInfo.LightState.Slow)
                {
                    state = NodeState.Alert;
                }
                else
                {
                    state = NodeState.Ok;
                }
            }

			var key = new NodeKey(GlobalSettings.SetupApplicationId, nodekey);
			var cmd = new ServerCommand { Command = ServerCommandType.SendToServer, Request = ConnectionRequestType.ChannelState, ArgList = new System.Collections.Generic.List<object> { key, state } };
            DataModelSubsystem.ConnectionService.SendCommand(key.Server, cmd);
		}

		/// <summary>
		/// Rebuilds all cached light entries. Channels, SMMs and racks are computed here with
		/// fromcache false, while machines, OPC servers and the plant are merged from their
		/// children's cached entries.
		/// </summary>
		public void UpdateTrafficLight()
		{
            #region agregate Traffic LED for other objects
            foreach (ICommonTreeElement rack in DataModelSubsystem.SetupChange.Racks.Values.Cast<ICommonTreeElement>().ToList())
            {
                NodeKeyContainerQuery query = new NodeKeyContainerQuery(rack.Key, ConnectionQueryType.FullTree);
                foreach (ICommonTreeElement smm in DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(rack.Key.Server, query))
                {
                    query = new NodeKeyContainerQuery(smm.Key, ConnectionQueryType.FullTree);
                    foreach (ICommonTreeElement channel in DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(smm.Key.Server, query))
                    {
                        // Computes the channel freshly, which also sends each of its measurements'
                        // states to the server.
                        var info = GetChannelLightInfo(channel.Key.ToString(), false);
                        var cachekey = new CacheKey(typeof(TrafficLightInfo), channel.Key.ToString());
                        // The entry is written when it is absent or when the cached value, cast to
                        // TrafficLightInfo, compares unequal to the new one. A
                        // non-TrafficLightInfo entry casts to null.
                        if (DataCache.Get(cachekey) == null || DataCache.Get(cachekey) as TrafficLightInfo != info)
                        {
							DataCache.Insert(cachekey, info);
                        }
                    }
                    // This must follow the channel loop. GetSmmLightInfo still reads its children
                    // from the cache, so it merges the channel entries just inserted.
                    var smminfo = GetSmmLightInfo(smm.Key.ToString(), false);
                    DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), smm.Key.ToString()), smminfo);
                }
                // Likewise, the rack merges the SMM entries inserted in the loop above.
                var rackinfo = GetRackLightInfo(rack.Key.ToString(), false);
                DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), rack.Key.ToString()), rackinfo);
            }

            // These passes come after the racks because they merge cached child entries. Children
            // with no entry are skipped.
            foreach (ICommonTreeElement item in DataModelSubsystem.SetupChange.Machines.Values)
            {
                var info = GetMachineLightInfo(item.Key);
                DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), item.Key.ToString()), info);
            }

            foreach (ICommonTreeElement item in DataModelSubsystem.SetupChange.OpcServers.Values)
            {
                var info = GetOpcServerLightInfo(item.Key.ToString());
                DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), item.Key.ToString()), info);
            }
            if (DataModelSubsystem.SetupChange.Plant != null)
            {
                // The plant merge recomputes each of its children with GetOpcServerLightInfo from
                // cached rack entries rather than reading OPC server entries.
                var info = GetPlantLightInfo(DataModelSubsystem.SetupChange.Plant.Key.ToString());
                DataCache.Insert(new CacheKey(typeof(TrafficLightInfo), DataModelSubsystem.SetupChange.Plant.Key.ToString()), info);
            }
            #endregion
		}

		#region private
		/// <summary>
		/// Merges the cached entries of the machine's children, whatever their kind.
		/// GetChannelLightInfo with fromcache true is only a cache lookup by key. The first child
		/// with an entry seeds the state. After that, Danger, Alert and System are each replaced on
		/// their own when the child's value is higher, so the result can mix components from
		/// different children. With no cached child, all three are Ok.
		/// </summary>
		private TrafficLightInfo GetMachineLightInfo(NodeKey machinekey)
		{
			NodeKeyContainerQuery query = new NodeKeyContainerQuery(machinekey, ConnectionQueryType.FullTree);
			ICommonTreeElement[] rackelements = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(machinekey.Server, query);

			NodeStateEx machineInfo = null;
			foreach (ICommonTreeElement rack in rackelements)
			{
				var info = GetChannelLightInfo(rack.Key.ToString(), true);
				if (info != null)
				{
					if (machineInfo == null)
						machineInfo = CreateState(info, machinekey.ToString(), true);
					if (machineInfo.DangerIsHigher(info.serverState))
						machineInfo.DangerAlarmEx = info.serverState.DangerAlarmEx;
					if (machineInfo.AlertIsHigher(info.serverState))
						machineInfo.AlertAlarmEx = info.serverState.AlertAlarmEx;
					if (machineInfo.SystemIsHigher(info.serverState))
						machineInfo.SystemAlarmEx = info.serverState.SystemAlarmEx;
				}
			}
			if (machineInfo == null)
				machineInfo = CreateState(null, machinekey.ToString(), true);

			return new TrafficLightInfo(machineInfo);
		}
		/// <summary>
		/// Uses the same merge over the plant's children, but each child is evaluated by
		/// GetOpcServerLightInfo, which queries that child's own children.
		/// </summary>
		private TrafficLightInfo GetPlantLightInfo(string plantkey)
		{
			NodeStateEx plantInfo = null;
			NodeKey machinekey = new NodeKey(GlobalSettings.SetupApplicationId, plantkey);
			{
				NodeKeyContainerQuery query = new NodeKeyContainerQuery(machinekey, ConnectionQueryType.FullTree);
				ICommonTreeElement[] rackelements = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(machinekey.Server, query);

				foreach (ICommonTreeElement rack in rackelements)
				{
					var info = GetOpcServerLightInfo(rack.Key.ToString());
					if (info != null)
					{
						if (plantInfo == null)
							plantInfo = CreateState(info, plantkey.ToString(), true);
						if (plantInfo.DangerIsHigher(info.serverState))
							plantInfo.DangerAlarmEx = info.serverState.DangerAlarmEx;
						if (plantInfo.AlertIsHigher(info.serverState))
							plantInfo.AlertAlarmEx = info.serverState.AlertAlarmEx;
						if (plantInfo.SystemIsHigher(info.serverState))
							plantInfo.SystemAlarmEx = info.serverState.SystemAlarmEx;
					}
				}
				if (plantInfo == null)
					plantInfo = CreateState(null, plantkey.ToString(), true);
			}
			return new TrafficLightInfo(plantInfo);
		}
		/// <summary>
		/// Merges the cached rack entries of the OPC server's children. It has no cache shortcut,
		/// so it always recomputes.
		/// </summary>
		private TrafficLightInfo GetOpcServerLightInfo(string opcserverkey)
		{
			NodeStateEx opcserverInfo = null;
			NodeKey opcserverkeyconnkey = new NodeKey(GlobalSettings.SetupApplicationId, opcserverkey);
			{
				NodeKeyContainerQuery query = new NodeKeyContainerQuery(opcserverkeyconnkey, ConnectionQueryType.FullTree);
				ICommonTreeElement[] rackelements = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(opcserverkeyconnkey.Server, query);

				foreach (ICommonTreeElement rack in rackelements)
				{
					var info = GetRackLightInfo(rack.Key.ToString(), true);
					if (info != null)
					{
						if (opcserverInfo == null)
							opcserverInfo = CreateState(info, opcserverkey, true);
						if (opcserverInfo.DangerIsHigher(info.serverState))
							opcserverInfo.DangerAlarmEx = info.serverState.DangerAlarmEx;
						if (opcserverInfo.AlertIsHigher(info.serverState))
							opcserverInfo.AlertAlarmEx = info.serverState.AlertAlarmEx;
						if (opcserverInfo.SystemIsHigher(info.serverState))
							opcserverInfo.SystemAlarmEx = info.serverState.SystemAlarmEx;
					}
				}
				if (opcserverInfo == null)
					opcserverInfo = CreateState(null, opcserverkey, true);
			}
			return new TrafficLightInfo(opcserverInfo);
		}
		/// <summary>
		/// With fromcache true, this returns only the cached entry, which may be null. Otherwise it
		/// merges the cached SMM entries of the rack's children and returns a new info.
		/// </summary>
		private TrafficLightInfo GetRackLightInfo(string rackKey, bool fromcache)
		{
			if (fromcache)
				return DataCache.Get(new CacheKey(typeof(TrafficLightInfo), rackKey)) as TrafficLightInfo;

			NodeStateEx rackInfo = null;
			NodeKey rackconnkey = new NodeKey(GlobalSettings.SetupApplicationId, rackKey);
			{
				NodeKeyContainerQuery query = new NodeKeyContainerQuery(rackconnkey, ConnectionQueryType.FullTree);
				ICommonTreeElement[] smmelements = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(rackconnkey.Server, query);

				foreach (ICommonTreeElement smm in smmelements)
				{
					var info = GetSmmLightInfo(smm.Key.ToString(), true);
					if (info != null)
					{
						if (rackInfo == null)
							rackInfo = CreateState(info, rackKey, true);
						if (rackInfo.DangerIsHigher(info.serverState))
							rackInfo.DangerAlarmEx = info.serverState.DangerAlarmEx;
						if (rackInfo.AlertIsHigher(info.serverState))
							rackInfo.AlertAlarmEx = info.serverState.AlertAlarmEx;
						if (rackInfo.SystemIsHigher(info.serverState))
							rackInfo.SystemAlarmEx = info.serverState.SystemAlarmEx;
					}
				}
				if (rackInfo == null)
					rackInfo = CreateState(null, rackKey, true);
			}
			return new TrafficLightInfo(rackInfo);
		}
		/// <summary>
		/// Follows the same pattern one level down: either the cached entry, or a merge of the
		/// children's cached channel entries.
		/// </summary>
		private TrafficLightInfo GetSmmLightInfo(string smmKey, bool fromcache)
		{
			if (fromcache)
				return DataCache.Get(new CacheKey(typeof(TrafficLightInfo), smmKey)) as TrafficLightInfo;

			var key = new NodeKey(GlobalSettings.SetupApplicationId, smmKey);
			NodeKeyContainerQuery query = new NodeKeyContainerQuery(key, ConnectionQueryType.FullTree);
			ICommonTreeElement[] measelements = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(key.Server, query);

			NodeStateEx smmInfo = null;
			foreach (ICommonTreeElement meas in measelements)
			{
				var info = GetChannelLightInfo(meas.Key.ToString(), true);
				if (info != null)
				{
					if (smmInfo == null)
						smmInfo = CreateState(info, smmKey, true);
					if (smmInfo.DangerIsHigher(info.serverState))
						smmInfo.DangerAlarmEx = info.serverState.DangerAlarmEx;
					if (smmInfo.AlertIsHigher(info.serverState))
						smmInfo.AlertAlarmEx = info.serverState.AlertAlarmEx;
					if (smmInfo.SystemIsHigher(info.serverState))
						smmInfo.SystemAlarmEx = info.serverState.SystemAlarmEx;
				}
			}
			if (smmInfo == null)
				smmInfo = CreateState(null, smmKey, true);

			return new TrafficLightInfo(smmInfo);
		}
		/// <summary>
		/// With fromcache false, the children are queried first and then ChannelDetails.
		/// Measurements are read only when the details exist and Enable is set. Each one is pushed
		/// to its server through a new TrafficStateUpdate and then merged. A missing or disabled
		/// channel, or one with no measurement info, gets all-Ok lights with enable false.
		/// </summary>
		private TrafficLightInfo GetChannelLightInfo(string channelKey, bool fromcache)
		{
			if (fromcache)
				return DataCache.Get(new CacheKey(typeof(TrafficLightInfo), channelKey)) as TrafficLightInfo;

			var key = new NodeKey(GlobalSettings.SetupApplicationId, channelKey);
			NodeKeyContainerQuery query = new NodeKeyContainerQuery(key, ConnectionQueryType.FullTree);
			ICommonTreeElement[] measelements = DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(key.Server, query);

			NodeStateEx channelInfo = null;

			query = new NodeKeyContainerQuery(key, ConnectionQueryType.ChannelDetails);
			var channelconf = DataModelSubsystem.ConnectionService.SendQuery<SetupChannelDetails>(key.Server, query);
			if (channelconf != null && channelconf.Enable)
			{
				foreach (ICommonTreeElement meas in measelements)
				{
					var info = GetMeasurementLightInfo(meas.Key.ToString());
					TrafficStateUpdate tsu = new TrafficStateUpdate();
					tsu.UpdateModelTraficState(meas.Key.ToString(), info);
					if (info != null)
					{
						if (channelInfo == null)
							channelInfo = CreateState(info, channelKey, channelconf.Enable);
						if (channelInfo.DangerIsHigher(info.serverState))
							channelInfo.DangerAlarmEx = info.serverState.DangerAlarmEx;
						if (channelInfo.AlertIsHigher(info.serverState))
							channelInfo.AlertAlarmEx = info.serverState.AlertAlarmEx;
						if (channelInfo.SystemIsHigher(info.serverState))
							channelInfo.SystemAlarmEx = info.serverState.SystemAlarmEx;
					}
				}
			}
			if (channelInfo == null)
				channelInfo = CreateState(null, channelKey, false);

			return new TrafficLightInfo(channelInfo);
		}

		/// <summary>
		/// Seeds a merge state by copying the three light components from initvalue, or setting all
		/// to Ok when it is null, and storing the key and enable flag as given.
		/// </summary>
		private NodeStateEx CreateState(TrafficLightInfo initvalue, string key, bool enable)
		{
			return new NodeStateEx
			{
				AlertAlarmEx = initvalue != null ? initvalue.Alert : TrafficLightInfo.LightState.Ok,
				DangerAlarmEx = initvalue != null ? initvalue.Danger : TrafficLightInfo.LightState.Ok,
				SystemAlarmEx = initvalue != null ? initvalue.System : TrafficLightInfo.LightState.Ok,
				enable = enable, nodeKey=key
			};
		}
        /// <summary>
        /// Starts from an info over an empty NodeStateEx. It uses the provider's LightInfo only
        /// when both the setup tree element and its TrafficLightProvider are loaded. If the element
        /// is not loaded yet, its setup cache key is registered with TreeElementProvider and the
        /// default is returned.
        /// </summary>
        private TrafficLightInfo GetMeasurementLightInfo(string measkey)
        {
            TrafficLightInfo info = new TrafficLightInfo(new NodeStateEx());
            TrafficLightProvider provider;
            ViewObjectTreeElementProvider p = new ViewObjectTreeElementProvider(TreeElement.CreateResourceSetupCacheKey(measkey));
            if (p.IsLoaded)
            {
                provider = new TrafficLightProvider(p.element);
                if (provider.IsLoaded)
                {
                    info = provider.LightInfo;
                }
            }
            else {
				TreeElementProvider.RegisterCacheKey(TreeElement.CreateResourceSetupCacheKey(measkey));
            }
            return info;
        }

        #endregion
	}
}
