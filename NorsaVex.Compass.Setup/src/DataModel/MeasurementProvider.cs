/*
 * Gives one measurement node its setup by reading it out of the parent channel's data, which a
 * ChannelProvider loads and saves. DoSRequest and Update go through that channel provider. The
 * channel key is derived from the measurement key's string, and this provider's cache key points
 * at the channel's ChannelSetupData entry. Registering a handler also registers with the channel
 * provider, so a channel load reaches this provider's listeners through Notify.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using log4net;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class MeasurementProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(MeasurementProvider));

		private ChannelProvider channelProvider;

		public MeasurementProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(ChannelSetupData), GetChannelKey(key));
			channelProvider = new ChannelProvider(GetChannelKey(key));
		}

		public MeasurementSetup Measurement
		{
			get {return GetMeas();}
		}

		public override bool IsLoaded
		{
			get { return Measurement != null; }
		}

		public ChannelProvider Channel
		{
			get
			{
				return channelProvider;
			}
		}

		public override void Register(DelegateForNodeKey handler)
		{
			base.Register(handler);
			if (channelProvider != null)
				channelProvider.Register(new DelegateForNodeKey(ch_loaded));
		}

		public override void Unregister()
		{
			base.Unregister();
			if (channelProvider != null)
				channelProvider.Unregister();
		}

		public override void DoSRequest(bool fromserver)
		{
			if (channelProvider != null)
				channelProvider.DoSRequest(fromserver);
			else
				log.Error("Can't Request parent Channel for nodekey: " + key.ToString() + " Unknown Channel");
		}

		/// <summary>
		/// Stores the whole channel data under the channel's cache key, then saves it through the
		/// channel provider. A null argument is ignored.
		/// </summary>
		public void Update(ChannelSetupData channel)
		{
			if (channel != null)
			{
                SetupCache.Insert(cacheKey, channel);
				Update();
			}
		}

		/// <summary>
		/// Saves only when the channel provider is loaded; otherwise nothing happens.
		/// </summary>
		public override void Update()
		{
			if (channelProvider != null)
			if (channelProvider.IsLoaded)
				channelProvider.Update();
		}

		public bool IsPrimary
		{
			get { return (Key.IsMeasurementNode && (Key.IsMachineStateNode && (Key.MachineState == 8))); }
		}
		private void ch_loaded(NodeKey nkey)
		{
			Notify();
		}
		/// <summary>
		/// For a measurement node, cuts the key string two characters before its last "/" to get
		/// the channel key. Any other node logs an error and gets its own key back.
		/// </summary>
		private NodeKey GetChannelKey(NodeKey nkey)
		{

			if (nkey.IsMeasurementNode)
			{
				string pstr = key.ToString().Substring(0, nkey.ToString().LastIndexOf("/") - 2);
				return new NodeKey(pstr);
			}
			else
			{
				log.Error("Internal Error: Trying to get parent channel for invalid meas node");
				return nkey;
			}
		}

		/// <summary>
		/// Primary measurements are searched first, and only when the machine state is 8; they
		/// match on channel id and setup number but not on machine state. Scalar and then array
		/// measurements follow, each matching channel id, machine state and setup number. The first
		/// match wins and null entries are skipped. The result is null when the channel is not
		/// loaded or nothing matches.
		/// </summary>
		private MeasurementSetup GetMeas()
		{
			if (channelProvider.IsLoaded)
			{

				if ((channelProvider.Channel.PrimaryMeasurements != null) && (channelProvider.Channel.PrimaryMeasurements.Length > 0) && (Key.MachineState == 8))
				{
					foreach (PrimaryMeasurementSetup meas in channelProvider.Channel.PrimaryMeasurements)
					{
						if (meas == null)
							continue;
						if ((meas.ChannelId == channelProvider.Key.NodeId) &&
							(meas.SetupNumber == this.Key.SetupNo))
							return meas;
					}
				}
				if ((channelProvider.Channel.ScalarMeasurements != null) && (channelProvider.Channel.ScalarMeasurements.Length > 0))
				{
					foreach (ScalarMeasurementSetup meas in channelProvider.Channel.ScalarMeasurements)
					{
						if (meas == null)
							continue;
						if ((meas.ChannelId == channelProvider.Key.NodeId) &&
							(meas.MachineState == Key.MachineState) &&
							(meas.SetupNumber == this.Key.SetupNo))
							return meas;
					}
				}
				if ((channelProvider.Channel.ArrayMeasurements != null) && (channelProvider.Channel.ArrayMeasurements.Length > 0))
				{
					foreach (ArrayMeasurementSetup meas in channelProvider.Channel.ArrayMeasurements)
					{
						if (meas == null)
							continue;
						if ((meas.ChannelId == channelProvider.Key.NodeId) &&
							(meas.MachineState == Key.MachineState) &&
							(meas.SetupNumber == this.Key.SetupNo))
							return meas;
					}
				}
				return null;
			}
			else
				return null;
		}
	}
}
