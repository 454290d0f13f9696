/*
 * Turns a batch of OPC alarm tag readings into traffic-light cache entries and setup
 * notifications. Convert pairs each requested tag with its value from the supplied dictionary and
 * picks a handler by parsing the tag's alarm text into the private enum. It then writes a
 * TrafficLightInfo under a key made from the tag's node key. A null dictionary instead marks every
 * tag blue as disconnected, and setup-version and machine-state tags go to the setup change
 * service rather than the cache. After the batch, a traffic-state update runs if any light was
 * written and the plant is not closing.
 */
using System;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.CommonDataModel;
using log4net;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;

namespace NorsaVex.Compass.CacheHandlers
{
    public class OnlineTrafficCacheHandler : ICacheHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OnlineTrafficCacheHandler));

        /// <summary>
        /// Enum.Parse matches the alarm text against these member names exactly, since the call
        /// uses its case-sensitive default.
        /// </summary>
        private enum Alarmtype
        {
            AH, DH, AL, DL, AR, DR, OK, LP, LN, 
/// Special Traffic AlarmTags
            OKLight, TMLight, TOLight, AlertLight, DangerLight, LatchingLight, SetupVersion, MachineState
        }

        /// <summary>
        /// Set to true whenever a tag writes or blues a light entry. Nothing in this class resets
        /// it, so as an instance field it carries over to later Convert calls on the same handler.
        /// </summary>
        private bool lightsChanged;

        public void Convert(Type type, object requests, object o)
        {
            OPCAlarmTag[] alarmTags = (OPCAlarmTag[])requests;
            // When this dictionary is not null, every tag in the request array needs an entry in
            // it, or the indexers below throw KeyNotFoundException.
            Dictionary<OPCAlarmTag, OPCAlarmValueEx> opcTagDirectory = (Dictionary<OPCAlarmTag, OPCAlarmValueEx>)o;

            // A null result means no values were delivered, so every requested tag gets a blue
            // state with disconnected set to true.
            if (opcTagDirectory == null) {
                foreach (var request in alarmTags) {
                    SetDetaultBlue(request, true);
                }

            }
            else {
                foreach (OPCAlarmTag opcAlarmTag in alarmTags) {
                    // The key is built from the tag's node key text, so a new light for a node
                    // replaces the previous entry for the same node.
                    CacheKey key = new CacheKey(typeof(TrafficLightInfo), ((OPCMeasTag)opcAlarmTag).NodeKey);
                    TrafficLightInfo lightInfo;
                    // Defaults to OK so that unparsable or null alarm text is logged by the catch
                    // and then handled by the measurement path after the switch, because OK has no
                    // case.
                    Alarmtype alarmType = Alarmtype.OK;
                    try {
                        alarmType = (Alarmtype)Enum.Parse(typeof(Alarmtype), opcAlarmTag.Alarm);
                    } catch {
                        Log.Error("Invalid alarm tag value for key" + ((OPCMeasTag)opcAlarmTag).NodeKey);
                    }
                    // Every case ends in continue. Only tags whose type has no case here reach the
                    // measurement handling below: AH, DH, AL, DL, LP, LN, OK and unparsed text.
                    switch (alarmType) {
                        case Alarmtype.AR:
                            AlertRelayTrafficData a = new AlertRelayTrafficData(opcAlarmTag, opcTagDirectory[opcAlarmTag]);
                            // Relay data not marked updated leaves both the cache and
                            // lightsChanged untouched.
                            if (!a.Updated) continue;
                            lightInfo = new TrafficLightInfo(a.TrafficInfo);
                            // On a communication error the built light info is not stored; a blue
                            // system-alarm state is written for the node key instead.
                            if (a.CommunicationError) {
                                // Set blue for all containers;
                                SetBlueforContainerKeys(((OPCMeasTag)opcAlarmTag).NodeKey);
                            } else {
                                DataCollector.DataCollector.DataCache.Insert(key, lightInfo);
                            }
                            lightsChanged = true;
                            continue;
                        case Alarmtype.DR:
                            DangerRelayTrafficData d = new DangerRelayTrafficData(opcAlarmTag, opcTagDirectory[opcAlarmTag]);
                            if (!d.Updated) continue;
                            lightInfo = new TrafficLightInfo(d.TrafficInfo);
                            if (d.CommunicationError) {
                                SetBlueforContainerKeys(((OPCMeasTag)opcAlarmTag).NodeKey);
                            } else {
                                DataCollector.DataCollector.DataCache.Insert(key, lightInfo);
                            }
                            lightsChanged = true;
                            continue;
                        case Alarmtype.OKLight:
                        case Alarmtype.TMLight:
                        case Alarmtype.TOLight:
                        case Alarmtype.LatchingLight:
                            FrontLightData light = new FrontLightData(opcAlarmTag, opcTagDirectory[opcAlarmTag]);
                            if (!light.Updated) continue;
                            lightInfo = new TrafficLightInfo(light.TrafficInfo);
                            DataCollector.DataCollector.DataCache.Insert(key, lightInfo);
                            lightsChanged = true;
                            continue;
                        case Alarmtype.AlertLight:
                        case Alarmtype.DangerLight:
                            FrontDangerAlertData danger = new FrontDangerAlertData(opcAlarmTag, opcTagDirectory[opcAlarmTag]);
                            if (!danger.Updated) continue;
                            lightInfo = new TrafficLightInfo(danger.TrafficInfo);
                            DataCollector.DataCollector.DataCache.Insert(key, lightInfo);
                            lightsChanged = true;
                            continue;
                        case Alarmtype.SetupVersion:
                            var keyparts = ((OPCMeasTag)opcAlarmTag).NodeKey.Split('/');
                            // Keeps only the first three slash-separated segments of the node key
                            // under the setup application id, so "p/m/c/x" becomes "p/m/c". A key
                            // with fewer than three segments throws IndexOutOfRangeException here.
                            NodeKey nk = new NodeKey(GlobalSettings.SetupApplicationId, String.Format("{0}/{1}/{2}", keyparts[0], keyparts[1], keyparts[2]));
                            OPCAlarmValueEx opcAlarmValue = opcTagDirectory[opcAlarmTag];
                            // The version is reported only when the value is marked updated and
                            // its OPC quality is good. These tags never touch the traffic-light
                            // cache or lightsChanged.
                            if (((OPCMeasValue)opcAlarmValue.Value).Updated && opcAlarmValue.Value.Quality.QualityField == OpcXmlClientLib.XMLService.qualityBits.good) {
                                DataModelSubsystem.SetupChange.OnSetupVersionChanged(nk, System.Convert.ToInt32(((OPCMeasValue)opcAlarmValue.Value).Value));
                            }
                            continue;
                        case Alarmtype.MachineState:
                            var keypts = ((OPCMeasTag)opcAlarmTag).NodeKey.Split('/');
                            NodeKey nodekey = new NodeKey(GlobalSettings.SetupApplicationId, String.Format("{0}/{1}/{2}", keypts[0], keypts[1], keypts[2]));
                            OPCAlarmValueEx opcAlarValue = opcTagDirectory[opcAlarmTag];
                            if (((OPCMeasValue)opcAlarValue.Value).Updated && opcAlarValue.Value.Quality.QualityField == OpcXmlClientLib.XMLService.qualityBits.good) {
                                OPCMeasValueEx value = opcAlarValue.Value;
                                // Uses the same updated and good-quality filter as the setup
                                // version, and also passes the reading's timestamp along with the
                                // integer state.
                                DataModelSubsystem.SetupChange.OnMachineStateChanged(nodekey, System.Convert.ToInt32(value.Value),value.Time );
                            }
                            continue;
                    }
                    // Measurement data supplies high and low traffic infos besides the main one,
                    // and all three go into the light info.
                    MeasurementTrafficData m = new MeasurementTrafficData(opcAlarmTag, opcTagDirectory[opcAlarmTag]);
                    if (!m.Updated) continue;
                    lightInfo = new TrafficLightInfo(m.TrafficInfo, m.TrafficInfoHigh, m.TrafficInfoLow);
                    if (m.CommunicationError) {
                        // Set blue for this chan;
                        SetBlueforContainerKeys(((OPCMeasTag)opcAlarmTag).NodeKey);
                    } else {
                        DataCollector.DataCollector.DataCache.Insert(key, lightInfo);
                    }
                    lightsChanged = true;
                }

            }
            // Built on every call, but the update only runs when some light changed and the plant
            // is not closing.
            TrafficStateUpdate trafficStateUpdate = new TrafficStateUpdate();
            if (lightsChanged && !DataModelSubsystem.SetupChange.PlantIsClosing) {
                trafficStateUpdate.UpdateTrafficLight();
            }
        }

        /// <summary>
        /// Always returns null, so this handler filters no requests.
        /// </summary>
        public object Validate(object requests)
        {
            return null;
        }

        /// <summary>
        /// Inserts only when the cached object, cast to TrafficLightInfo, compares unequal under !=
        /// with the freshly built state. A missing or differently typed entry casts to null and
        /// counts as unequal.
        /// </summary>
        private void SetDetaultBlue(OPCAlarmTag tag, bool disconnected)
        {
            CacheKey key = new CacheKey(typeof(TrafficLightInfo), ((OPCMeasTag)tag).NodeKey);
            TrafficLightInfo trafficInfo = GetBlueTrafficState(tag, disconnected);
            if ((DataCollector.DataCollector.DataCache.Get(key) as TrafficLightInfo) != trafficInfo) DataCollector.DataCollector.DataCache.Insert(key, trafficInfo);
        }

        /// <summary>
        /// Writes a single blue entry for exactly the given node key: enabled, system alarm on,
        /// alert and danger off. It does no setup lookup.
        /// </summary>
        private void SetBlueforContainerKeys(string key)
        {
            CacheKey k = new CacheKey(typeof(TrafficLightInfo), key);
            NodeStateEx nse = new NodeStateEx { enable = true, alertAlarm = WebServiceDef.LogViewService.NodeAlarmState.off, dangerAlarm = WebServiceDef.LogViewService.NodeAlarmState.off, systemAlarm = WebServiceDef.LogViewService.NodeAlarmState.on, nodeKey = key };
            TrafficLightInfo lightInfo = new TrafficLightInfo(nse);
            DataCollector.DataCollector.DataCache.Insert(k, lightInfo);
        }
        /// <summary>
        /// Builds a blue state with system alarm on and alert and danger off. The enable flag comes
        /// from setup details when they can be fetched.
        /// </summary>
        private TrafficLightInfo GetBlueTrafficState(OPCAlarmTag tag, bool disconnected)
        {
            NodeStateEx nse = new NodeStateEx();
            nse.alertAlarm = WebServiceDef.LogViewService.NodeAlarmState.off;
            nse.dangerAlarm = WebServiceDef.LogViewService.NodeAlarmState.off;
            nse.nodeKey = ((OPCMeasTag)tag).NodeKey;
            nse.systemAlarm = WebServiceDef.LogViewService.NodeAlarmState.on;
            SetupBaseDetails detail = null;
            // Details, including parents, are queried from the node's server only when the setup
            // for this node is clean. Otherwise detail stays null and enable becomes false.
            if (DataModelSubsystem.SetupChange.IsClean(((OPCMeasTag)tag).NodeKey)) {
                NodeKey nodeKey = new NodeKey(GlobalSettings.SetupApplicationId, (((OPCMeasTag)tag).NodeKey));
                NodeKeyContainerQuery query = new NodeKeyContainerQuery(nodeKey, ConnectionQueryType.WithParents, ServerQueryAction.DoNoWai);
                detail = DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(nodeKey.Server, query);
            }
            if (detail != null) {
                if (detail is SetupMeasurementDetails) {
                    nse.enable = (detail as SetupMeasurementDetails).Enable;
                } else if (detail is SetupChannelDetails) {
                    nse.enable = (detail as SetupChannelDetails).Enable;
                } else {
                    nse.enable = disconnected;
                }
            } else {
                nse.enable = false;
            }
            return new TrafficLightInfo(nse);
        }

    }
}
