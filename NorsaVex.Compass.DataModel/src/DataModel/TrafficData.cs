/*
 * Builds the alert, danger and system traffic-light states of a node from a cached
 * TrafficLightInfo and the latest OPC alarm readings. NodeStateEx layers LightState values over
 * the NodeAlarmState fields of NodeState and compares two states light by light. TrafficData reads
 * the cache entry for the tag's node key and adds the enable flag from a setup query. Its blue()
 * derives the system light and the communication-error flag from reading qualities.
 * MeasurementTrafficData overrides the lights with high and low limit readings and keeps the
 * higher of the two, while the two relay classes map a single relay reading through the node's
 * onActive setting.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using System;
using NodeState = NorsaVex.Compass.WebServiceDef.LogViewService.NodeState;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Each light has an Ex field and a valid flag; until the setter runs, the getter converts the
    /// inherited NodeAlarmState by its integer value instead.
    /// </summary>
    public class NodeStateEx : NodeState
    {
        /// <summary>
        /// Set by the matching Ex setter and never cleared, so afterwards the getter ignores later
        /// direct writes to the inherited alarm field.
        /// </summary>
        bool alertExValid;
        bool dangerExValid;
        bool systemExValid;

        TrafficLightInfo.LightState alertAlarmEx;
        TrafficLightInfo.LightState dangerAlarmEx;
        TrafficLightInfo.LightState systemAlarmEx;

        public NodeStateEx()
        {

        }
        /// <summary>
        /// Copies key, enable and the three alarm fields; the valid flags stay false, so the Ex
        /// getters start out as numeric casts of the copied fields.
        /// </summary>
        public NodeStateEx(NodeState nodestate)
        {
            nodeKey = nodestate.nodeKey;
            enable = nodestate.enable;

            alertAlarm = nodestate.alertAlarm;
            dangerAlarm = nodestate.dangerAlarm;
            systemAlarm = nodestate.systemAlarm;
        }
        public TrafficLightInfo.LightState AlertAlarmEx
        {
            get
            {
                if (!alertExValid)
                {
                    // The LightState returned is whichever member has the same number as the alarm
                    // field.
                    return (TrafficLightInfo.LightState)Convert.ToInt32(alertAlarm);
                }

                return alertAlarmEx;
            }
            set
            {
                alertAlarmEx = value;
                alertExValid = true;
                // Slow is written to the base field as NodeAlarmState.alarm; every other light is
                // written through by its numeric value, while the getter keeps returning the exact
                // LightState from the Ex field.
                if (value == TrafficLightInfo.LightState.Slow)
                {
                    alertAlarm = NodeAlarmState.alarm;
                }else
                {
                    alertAlarm = (NodeAlarmState)Convert.ToInt32(value);
                }
            }
        }

        public TrafficLightInfo.LightState DangerAlarmEx
        {
            get
            {
                if (!dangerExValid)
                {
                    return (TrafficLightInfo.LightState)Convert.ToInt32(dangerAlarm);
                }

                return dangerAlarmEx;
            }
            set
            {
                dangerAlarmEx = value;
                dangerExValid = true;

                if (value == TrafficLightInfo.LightState.Slow)
                {
                    dangerAlarm = NodeAlarmState.alarm;
                }
                else
                {
                    dangerAlarm = (NodeAlarmState)Convert.ToInt32(value);
                }
            }
        }

        public TrafficLightInfo.LightState SystemAlarmEx
        {
            get
            {
                if (!systemExValid)
                {
                    return (TrafficLightInfo.LightState)Convert.ToInt32(systemAlarm);
                }

                return systemAlarmEx;
            }
            set
            {
                systemAlarmEx = value;
                systemExValid = true;

                if (value == TrafficLightInfo.LightState.Slow)
                {
                    systemAlarm = NodeAlarmState.alarm;
                }
                else
                {
                    systemAlarm = (NodeAlarmState)Convert.ToInt32(value);
                }
            }
        }


        /// <summary>
        /// Returns true when the other state's alert light outranks this one's, in the order Off,
        /// Slow, On, Blink. A Blink on the other side wins even against Blink, and an Off there
        /// never wins. Example: this Slow, other On gives true; this Blink, other On gives false.
        /// </summary>
        public bool AlertIsHigher(NodeStateEx alert)
        {
                       switch (alert.AlertAlarmEx)
            {
                case TrafficLightInfo.LightState.Off:
                    return false;
                case TrafficLightInfo.LightState.Blink:
                    return true;
                case TrafficLightInfo.LightState.On:
                    switch (AlertAlarmEx)
                    {
                        case TrafficLightInfo.LightState.On:
                        case TrafficLightInfo.LightState.Blink:
                            return false;
                        case TrafficLightInfo.LightState.Off:
                        case TrafficLightInfo.LightState.Slow:
                            return true;
                    }
                    // Reached only when this light has a value none of the inner cases names; the
                    // method then ends with false.
                    break;
                case TrafficLightInfo.LightState.Slow:
                    switch (AlertAlarmEx)
                    {
                        case TrafficLightInfo.LightState.Off:
                            return true;
                        default:
                            // Against a Slow on the other side only an Off light here loses; Slow,
                            // On and Blink all hold.
                            return false;
                    }
            }

            return false;
        }
        /// <summary>
        /// Same ranking as AlertIsHigher, applied to the danger lights.
        /// </summary>
        public bool DangerIsHigher(NodeStateEx danger)
        {
            switch (danger.DangerAlarmEx)
            {
                case TrafficLightInfo.LightState.Off:
                    return false;
                case TrafficLightInfo.LightState.Blink:
                    return true;
                case TrafficLightInfo.LightState.On:
                    switch (DangerAlarmEx)
                    {
                        case TrafficLightInfo.LightState.On:
                        case TrafficLightInfo.LightState.Blink:
                            return false;
                        case TrafficLightInfo.LightState.Off:
                        case TrafficLightInfo.LightState.Slow:
                            return true;
                    }
                    break;
                case TrafficLightInfo.LightState.Slow:
                    switch (DangerAlarmEx)
                    {
                        case TrafficLightInfo.LightState.Off:
                            return true;
                        default:
                            return false;
                    }
            }

            return false;
        }
        /// <summary>
        /// Same ranking again, applied to the system lights.
        /// </summary>
        public bool SystemIsHigher(NodeStateEx system)
        {
            switch (system.SystemAlarmEx)
            {
                case TrafficLightInfo.LightState.Off:
                    return false;
                case TrafficLightInfo.LightState.Blink:
                    return true;
                case TrafficLightInfo.LightState.On:
                    switch (SystemAlarmEx)
                    {
                        case TrafficLightInfo.LightState.On:
                        case TrafficLightInfo.LightState.Blink:
                            return false;
                        case TrafficLightInfo.LightState.Off:
                        case TrafficLightInfo.LightState.Slow:
                            return true;
                    }
                    break;
                case TrafficLightInfo.LightState.Slow:
                    switch (SystemAlarmEx)
                    {
                        case TrafficLightInfo.LightState.Off:
                            return true;
                        default:
                            return false;
                    }
            }

            return false;
        }
    }

    /// <summary>
    /// Lights for one alarm tag, read from the data cache under the TrafficLightInfo type and the
    /// tag's node key; alarm carries the live readings and may be null.
    /// </summary>
    public class TrafficData
    {
        protected OPCAlarmTag Tag;
        protected OPCAlarmValueEx alarm;
        protected CacheKey cachekey;
        /// <summary>
        /// Written only by blue(), so CommunicationError shows the result of the last blue() call
        /// and stays false before the first one.
        /// </summary>
        bool communicationerror;

        public TrafficData(OPCAlarmTag tag, OPCAlarmValueEx alarm)
        {
            Tag = tag;
            cachekey = new CacheKey(typeof(TrafficLightInfo), Tag.NodeKey);
            this.alarm = alarm;
        }

        /// <summary>
        /// True when any of the five readings (AH, DH, AL, DL, Value) is present and flagged
        /// Updated; false when alarm is null.
        /// </summary>
        public virtual bool Updated
        {
            get
            {
                bool update = false;
                if (alarm != null)
                {
                    if (alarm.AHValue != null)
                        if (alarm.AHValue.Updated)
                            update = true;

                    if (alarm.DHValue != null)
                        if (alarm.DHValue.Updated)
                            update = true;

                    if (alarm.ALValue != null)
                        if (alarm.ALValue.Updated)
                            update = true;

                    if (alarm.DLValue != null)
                        if (alarm.DLValue.Updated)
                            update = true;

                    if (alarm.Value != null)
                        if (alarm.Value.Updated)
                            update = true;
                }

                return update;
            }
        }

        /// <summary>
        /// Builds a fresh NodeStateEx on each read from the cached alert and danger lights, or Off
        /// for both when no TrafficLightInfo is cached; the system light is not set here.
        /// </summary>
        public virtual NodeStateEx TrafficInfo
        {
            get
            {
                var v = DataCollector.DataCollector.DataCache.Get(cachekey);
                var t = new NodeStateEx();
                if (v is TrafficLightInfo)
                {
                    t.AlertAlarmEx = (v as TrafficLightInfo).Alert;
                    t.DangerAlarmEx = (v as TrafficLightInfo).Danger;
                }
                else
                {
                    t.DangerAlarmEx = TrafficLightInfo.LightState.Off;
                    t.AlertAlarmEx = TrafficLightInfo.LightState.Off;
                }

                t.nodeKey = Tag.NodeKey;
                // Pseudo nodes are enabled without asking the server. Other nodes send a
                // SetupMeasurementDetails query on every read and take Enable from measurement or
                // channel details, defaulting to enabled for any other result, null included.
                if (DataModelSubsystem.SetupChange.IsPseudo(Tag.NodeKey))
                {
                    t.enable = true;
                }
                else
                {
                    var nodeKey = new NodeKey(GlobalSettings.SetupApplicationId, Tag.NodeKey);
                    var query = new NodeKeyContainerQuery(nodeKey, ConnectionQueryType.SetupMeasurementDetails, ServerQueryAction.Get);
                    SetupBaseDetails measDetails = DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(nodeKey.Server, query);

                    if (measDetails is SetupMeasurementDetails)
                    {
                        t.enable = (measDetails as SetupMeasurementDetails).Enable;
                    }
                    else if (measDetails is SetupChannelDetails)
                    {
                        t.enable = (measDetails as SetupChannelDetails).Enable;
                    }
                    else
                    {
                        t.enable = true;
                    }
                }

                return t;
            }
        }

        /// <summary>
        /// Same as TrafficInfo but with the cached AlertLow and DangerLow lights.
        /// </summary>
        public virtual NodeStateEx TrafficInfoLow
        {
            get
            {
                var v = DataCollector.DataCollector.DataCache.Get(cachekey);
                var t = new NodeStateEx();
                if (v is TrafficLightInfo)
                {
                    t.AlertAlarmEx = (v as TrafficLightInfo).AlertLow;
                    t.DangerAlarmEx = (v as TrafficLightInfo).DangerLow;
                }
                else
                {
                    t.DangerAlarmEx = TrafficLightInfo.LightState.Off;
                    t.AlertAlarmEx = TrafficLightInfo.LightState.Off;
                }

                t.nodeKey = Tag.NodeKey;
                if (DataModelSubsystem.SetupChange.IsPseudo(Tag.NodeKey))
                {
                    t.enable = true;
                }
                else
                {
                    var nodeKey = new NodeKey(GlobalSettings.SetupApplicationId, Tag.NodeKey);
                    var query = new NodeKeyContainerQuery(nodeKey, ConnectionQueryType.SetupMeasurementDetails, ServerQueryAction.Get);
                    SetupBaseDetails measDetails = DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(nodeKey.Server, query);

                    if (measDetails is SetupMeasurementDetails)
                    {
                        t.enable = (measDetails as SetupMeasurementDetails).Enable;
                    }
                    else if (measDetails is SetupChannelDetails)
                    {
                        t.enable = (measDetails as SetupChannelDetails).Enable;
                    }
                    else
                    {
                        t.enable = true;
                    }
                }

                return t;
            }
        }

        /// <summary>
        /// Same as TrafficInfo but with the cached AlertHigh and DangerHigh lights.
        /// </summary>
        public virtual NodeStateEx TrafficInfoHigh
        {
            get
            {
                var v = DataCollector.DataCollector.DataCache.Get(cachekey);
                var t = new NodeStateEx();
                if (v is TrafficLightInfo)
                {
                    t.AlertAlarmEx = (v as TrafficLightInfo).AlertHigh;
                    t.DangerAlarmEx = (v as TrafficLightInfo).DangerHigh;
                }
                else
                {
                    t.DangerAlarmEx = TrafficLightInfo.LightState.Off;
                    t.AlertAlarmEx = TrafficLightInfo.LightState.Off;
                }
        
                t.nodeKey = Tag.NodeKey;
                if (DataModelSubsystem.SetupChange.IsPseudo(Tag.NodeKey))
                {
                    t.enable = true;
                }
                else
                {
                    var nodeKey = new NodeKey(GlobalSettings.SetupApplicationId, Tag.NodeKey);
                    var query = new NodeKeyContainerQuery(nodeKey, ConnectionQueryType.SetupMeasurementDetails, ServerQueryAction.Get);
                    SetupBaseDetails measDetails = DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(nodeKey.Server, query);

                    if (measDetails is SetupMeasurementDetails)
                    {
                        t.enable = (measDetails as SetupMeasurementDetails).Enable;
                    }
                    else if (measDetails is SetupChannelDetails)
                    {
                        t.enable = (measDetails as SetupChannelDetails).Enable;
                    }
                    else
                    {
                        t.enable = true;
                    }
                }

                return t;
            }
        }

        public bool CommunicationError
        {
            get
            {
                return communicationerror;
            }
        }

        /// <summary>
        /// Decides whether the system light should be on and updates communicationerror as a side
        /// effect. It starts from the cached System light and lets an updated Value reading
        /// override it: good quality clears it, anything else sets it. It then adds an error if any
        /// updated limit reading has bad quality. Example: cached System On, Value updated and
        /// good, AL updated and bad gives allBlue false and error true, so both the result and the
        /// flag end up true.
        /// </summary>
        protected virtual bool blue()
        {
            bool allBlue = false;

            var v = DataCollector.DataCollector.DataCache.Get(cachekey);
            if (v is TrafficLightInfo)
            {
                allBlue = (v as TrafficLightInfo).System == TrafficLightInfo.LightState.On;
            }

            // With no alarm readings the cached System light alone decides, and communicationerror
            // keeps its previous value.
            if (alarm != null)
            {
                if (alarm.Value != null)
                    if (alarm.Value.Updated)
                    {
                        if (alarm.Value.Quality.QualityField == qualityBits.good)
                        {
                            communicationerror = false;
                            allBlue = false;
                        }
                        else
                        {
                            communicationerror = true;
                            allBlue = true;
                        }
                    }

                bool error = false;

                // The else-if chain stops at the first bad limit reading; only whether any is bad
                // matters.
                if (alarm.AHValue != null && alarm.AHValue.Updated && alarm.AHValue.Quality.QualityField != qualityBits.good)
                    error = true;
                else if (alarm.DHValue != null && alarm.DHValue.Updated && alarm.DHValue.Quality.QualityField != qualityBits.good)
                    error = true;
                else if (alarm.ALValue != null && alarm.ALValue.Updated && alarm.ALValue.Quality.QualityField != qualityBits.good)
                    error = true;
                else if (alarm.DLValue != null && alarm.DLValue.Updated && alarm.DLValue.Quality.QualityField != qualityBits.good)
                    error = true;


                // With good limit tags the flag follows the system light as set so far, so a bad
                // Value reading keeps CommunicationError true.
                if (error)
                {
                    communicationerror = true;
                }
                else
                {
                    communicationerror = allBlue;
                }

                // Any bad limit reading also turns the system light on.
                allBlue |= error;
            }

            return allBlue;
        }


        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with halves going to the even number, so
        /// 3.6 gives 4 and 2.5 gives 2. NaN or values outside the int range throw and come back as
        /// -1, which GetState maps to Off.
        /// </summary>
        protected int getinternalalarmvalue(double val)
        {
            try
            {
                return Convert.ToInt32(val);
            }
            catch
            {
                return -1;
            }
        }

        protected TrafficLightInfo.LightState GetState(int val)
        {
            // The mapping repeats every four: 0 and 4 give Slow, 1 and 5 Blink, 2 and 6 Off, 3 and
            // 7 On; any other number, -1 included, falls through to Off.
            switch (val)
            {
                case 0:
                    return TrafficLightInfo.LightState.Slow;

                case 1:
                    return TrafficLightInfo.LightState.Blink;

                case 2:
                    return TrafficLightInfo.LightState.Off ;

                case 3:
                    return TrafficLightInfo.LightState.On;

                case 4:
                    return TrafficLightInfo.LightState.Slow;

                case 5:
                    return TrafficLightInfo.LightState.Blink;

                case 6:
                    return TrafficLightInfo.LightState.Off;

                case 7:
                    return TrafficLightInfo.LightState.On;

            }
            return TrafficLightInfo.LightState.Off;
        }

    }

    /// <summary>
    /// Derives lights from high and low limit readings. The three fields are filled only by
    /// TrafficInfo, and the High and Low getters call it first so they return values from that same
    /// pass.
    /// </summary>
    public class MeasurementTrafficData : TrafficData
    {
        NodeStateEx state;
        NodeStateEx high;
        NodeStateEx low;
       

        public MeasurementTrafficData(OPCAlarmTag tag, OPCAlarmValueEx alarm)
            : base(tag, alarm)
        {
        }

        public override NodeStateEx TrafficInfoHigh
        {
            get
            {
                // Read only for its side effect of refreshing high and low; each call repeats the
                // cache lookups and setup queries of a full TrafficInfo.
                var ti = TrafficInfo;
                return high;
            }
        }

        public override NodeStateEx TrafficInfoLow
        {
            get
            {
                var ti = TrafficInfo;
                return low;
            }
        }

        public override NodeStateEx TrafficInfo
        {
            get
            {
               // Starts from the cached lights for the combined, high and low states; on
               // non-pseudo nodes the three base getters each send their own setup query.
               state = base.TrafficInfo;
                high = base.TrafficInfoHigh;
                low = base.TrafficInfoLow;

                if (alarm != null)
                {
                    // With both alert limits updated, the high reading sets the combined and high
                    // lights and the low reading sets the low light. The combined light becomes
                    // the low one when that ranks higher. Example: AH 3 gives On and AL 1 gives
                    // Blink; Blink outranks On, so the combined alert is Blink.
                    if (alarm.AHValue != null && alarm.ALValue != null && alarm.AHValue.Updated && alarm.ALValue.Updated)
                    {
                        // Within this block the locals high and low hide the fields, which is why
                        // the fields are written through this.
                        MeasurementValue high = new MeasurementValue(Convert.ToSingle(alarm.AHValue.Value));

                        // An invalid reading leaves the cached light in place.
                        if (!high.Invalid)
                        {
                            state.AlertAlarmEx = GetState(getinternalalarmvalue((float)high));
                            this.high.AlertAlarmEx = state.AlertAlarmEx;
                        }

                        MeasurementValue low = new MeasurementValue(Convert.ToSingle(alarm.ALValue.Value));
                        if (!low.Invalid)
                        {
                            TrafficLightInfo.LightState alertLow = GetState(getinternalalarmvalue((float)low));
                            this.low.AlertAlarmEx = alertLow;

                            // Called on the combined state with the low state as argument, so true
                            // means the low light outranks the combined one.
                            if (state.AlertIsHigher(this.low))
                            {
                                state.AlertAlarmEx = this.low.AlertAlarmEx;
                            }
                        }
                    }
                    else
                    {
                        if (alarm.AHValue != null && alarm.AHValue.Updated)
                        {
                            MeasurementValue mesVal = new MeasurementValue(Convert.ToSingle(alarm.AHValue.Value));
                            if (!mesVal.Invalid)
                            {
                                // Without an AL tag there is nothing to compare, so the high
                                // reading alone sets the combined light and the high field keeps
                                // its cached value.
                                if (this.Tag.ALTag == null)
                                {
                                    state.AlertAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                }
                                else
                                {
                                    state.AlertAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                    this.high.AlertAlarmEx = state.AlertAlarmEx;

                                    // Here low names the field, so the comparison is against the
                                    // cached low light.
                                    if (state.AlertIsHigher(low))
                                    {
                                        state.AlertAlarmEx=low.AlertAlarmEx;
                                    }
                                }
                            }
                        }

                        // At most one of the AH and AL steps runs here, since both updated would
                        // have taken the first branch; this one mirrors the AH step with the sides
                        // swapped.
                        if (alarm.ALValue != null && alarm.ALValue.Updated)
                        {
                            MeasurementValue mesVal = new MeasurementValue(Convert.ToSingle(alarm.ALValue.Value));
                            if (!mesVal.Invalid)
                            {
                                if (this.Tag.AHTag == null)
                                {
                                    state.AlertAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                }
                                else
                                {
                                    state.AlertAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                    this.low.AlertAlarmEx = state.AlertAlarmEx;

                                    if (state.AlertIsHigher(high))
                                    {
                                        state.AlertAlarmEx=high.AlertAlarmEx;
                                    }
                                }
                            }
                        }
                    }

                    // Danger lights follow the same rules as the alert lights above, using DH and
                    // DL and their tags.
                    if (alarm.DHValue != null && alarm.DLValue != null && alarm.DHValue.Updated && alarm.DLValue.Updated)
                    {
                        MeasurementValue high = new MeasurementValue(Convert.ToSingle(alarm.DHValue.Value));
                        if (!high.Invalid)
                        {
                            state.DangerAlarmEx=GetState(getinternalalarmvalue((float)high));
                            this.high.DangerAlarmEx = state.DangerAlarmEx;
                        }

                        MeasurementValue low = new MeasurementValue(Convert.ToSingle(alarm.DLValue.Value));
                        if (!low.Invalid)
                        {
                            TrafficLightInfo.LightState danLow = GetState(getinternalalarmvalue((float)low));
                            this.low.DangerAlarmEx = danLow;

                            if (state.DangerIsHigher(this.low))
                            {
                                state.DangerAlarmEx = this.low.DangerAlarmEx;
                            }
                        }
                    }
                    else
                    {
                        if (alarm.DHValue != null && alarm.DHValue.Updated)
                        {
                            MeasurementValue mesVal = new MeasurementValue(Convert.ToSingle(alarm.DHValue.Value));

                            if (!mesVal.Invalid)
                            {
                                if (this.Tag.DLTag == null)
                                {
                                    state.DangerAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                }
                                else
                                {
                                    state.DangerAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                    this.high.DangerAlarmEx = state.DangerAlarmEx;

                                    if (state.DangerIsHigher(low))
                                    {
                                        state.DangerAlarmEx = low.DangerAlarmEx;
                                    }
                                }
                            }
                        }

                        if (alarm.DLValue != null && alarm.DLValue.Updated)
                        {
                            MeasurementValue mesVal = new MeasurementValue(Convert.ToSingle(alarm.DLValue.Value));

                            if (!mesVal.Invalid)
                            {
                                if (this.Tag.DHTag == null)
                                {
                                    state.DangerAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                }
                                else
                                {
                                    state.DangerAlarmEx = GetState(getinternalalarmvalue((float)mesVal));
                                    this.low.DangerAlarmEx = state.DangerAlarmEx;

                                    if (state.DangerIsHigher(high))
                                    {
                                        state.DangerAlarmEx = high.DangerAlarmEx;
                                    }
                                }
                            }
                        }
                    }

                    // The system light comes from blue(), which also updates CommunicationError;
                    // when alarm is null this step is skipped and the system light stays unset.
                    if (blue())
                    {
                        state.SystemAlarmEx = TrafficLightInfo.LightState.On;
                    }
                    else
                    {
                       state.SystemAlarmEx = TrafficLightInfo.LightState.Off;
                    }
                }

                return state;
            }
        }
    }

    /// <summary>
    /// Alert light from a single relay reading, interpreted through the node's onActive setup flag.
    /// </summary>
    public class AlertRelayTrafficData : TrafficData
    {

        public AlertRelayTrafficData(OPCAlarmTag tag, OPCAlarmValueEx alarm)
            : base(tag, alarm)
        {
        }

        public override NodeStateEx TrafficInfo
        {
            get
            {
                var info = base.TrafficInfo;
                // With alarm null the cached lights and enable flag are returned unchanged.
                if (alarm != null)
                {
                    if (alarm.Value != null)
                        if (alarm.Value.Updated)
                        {
                            // The setup details must be a NodeDetailsEx2; the cast below throws
                            // InvalidCastException for any other type.
                            var setupData = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, Tag.NodeKey));
                            MeasurementValue mesVal = new MeasurementValue(Convert.ToSingle(alarm.Value.Value));
                            if (!mesVal.Invalid)
                            {
                                // Example: onActive true and a reading of 0 give On; a reading of
                                // 1 gives Off.
                                info.AlertAlarmEx = GetRelayState(((NodeDetailsEx2)setupData.Details).onActive, getinternalalarmvalue((float)mesVal));
                            }
                        }

                    if (blue())
                    {
                        info.SystemAlarmEx = TrafficLightInfo.LightState.On;
                    }
                    else
                    {
                        info.SystemAlarmEx = TrafficLightInfo.LightState.Off;
                    }
                }

                return info;
            }
        }

        /// <summary>
        /// A value of 0 gives On when active and Off otherwise, and 1 the reverse; any other
        /// number, including -1 from a failed conversion, gives Off.
        /// </summary>
        private TrafficLightInfo.LightState GetRelayState(bool active, int val)
        {
            if (val==0)
            {
                if (active)
                    return TrafficLightInfo.LightState.On;
                else
                    return TrafficLightInfo.LightState.Off;
            }else if (val==1)
            {
                if (active)
                    return TrafficLightInfo.LightState.Off;
                else
                    return TrafficLightInfo.LightState.On;
            }
            return TrafficLightInfo.LightState.Off;
        }
    }

    /// <summary>
    /// Danger light from a single relay reading, with the same steps as AlertRelayTrafficData.
    /// </summary>
    public class DangerRelayTrafficData : TrafficData
    {
       
        public DangerRelayTrafficData(OPCAlarmTag tag, OPCAlarmValueEx alarm)
            : base(tag, alarm)
        {

        }

        public override NodeStateEx TrafficInfo
        {
            get
            {
                var info = base.TrafficInfo;
                if (alarm != null)
                {
                    if (alarm.Value != null)
                        if (alarm.Value.Updated)
                        {
                            var setupData = new SetupNodeDetailsSource(new NodeKey(GlobalSettings.SetupApplicationId, Tag.NodeKey));
                            MeasurementValue mesVal = new MeasurementValue(Convert.ToSingle(alarm.Value.Value));
                            if (!mesVal.Invalid)
                            {
                                info.DangerAlarmEx= GetRelayState(((NodeDetailsEx2)setupData.Details).onActive, getinternalalarmvalue((float)mesVal));
                            }
                        }

                    if (blue())
                    {
                        info.SystemAlarmEx = TrafficLightInfo.LightState.On;
                    }
                    else
                    {
                        info.SystemAlarmEx = TrafficLightInfo.LightState.Off;
                    }
                }
                return info;
            }
        }
        /// <summary>
        /// Same mapping as the alert relay, except that numbers other than 0 and 1 give On rather
        /// than Off.
        /// </summary>
        private TrafficLightInfo.LightState GetRelayState(bool active, int val)
        {
            if (val == 0)
            {
                if (active)
                    return TrafficLightInfo.LightState.On;
                else
                    return TrafficLightInfo.LightState.Off;
            }
            else if (val == 1)
            {
                if (active)
                    return TrafficLightInfo.LightState.Off;
                else
                    return TrafficLightInfo.LightState.On;
            }
            return TrafficLightInfo.LightState.On;
        }
    }

}
