/*
 * Builds lists of OPCAlarmTag descriptors from the CompassSetup tree so that status values can be
 * polled over OPC. For each module in CompassSetup.Modules, it walks two parents up to reach the
 * server node and reads the module and server details. It then emits a fixed set of tags, each
 * built from the module's serial number plus one of the constant paths below. Each measurement in
 * CompassSetup.PrimaryMeasurements gets at most one tag, whose path comes from the measurement's
 * stored OPC tag string. AlarmTags covers online items and OfflineTags offline ones, while
 * OtherAlarmTags and OtherOfflineTags add path-less tags for each module's parent, grandparent and
 * children. Every getter builds a new ArrayList from the current setup on each call, so nothing is
 * kept between calls.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.LogViewServer;
using NorsaVex.Compass.OPC.XMLServer;
using System.Collections;

namespace NorsaVex.Compass.DataModel
{
    public class SetupTrafficSource
    {
        /// <summary>
        /// Path suffixes appended directly to a module serial number, with no extra separator,
        /// because each begins with '/'; a serial "S1" gives the OPC tag "S1/OK RELAY/Current
        /// state".
        /// </summary>
        public const string OKLightURL = "/OK RELAY/Current state";
        public const string DangerLightURL = "/SYSTEM/Dang_LED_State";
        public const string AlertLightURL = "/SYSTEM/Alert_LED_State";
        public const string LatchingLightURL = "/SYSTEM/Latch_LED_State";
        public const string TMLightURL = "/SYSTEM/TM_Status";
        public const string TOLightURL = "/SYSTEM/TO_Status";
        public const string SetupVersionURL = "/DEVICE INFO/Setup version";
        public const string MachineStateURL = "/STATECODER01/Machine state";
        /// <summary>
        /// Copied into OpdateRate of every tag built here, except the offline measurement tags in
        /// OfflineTags, which do not set it.
        /// </summary>
        public const int TrafficInterval = 5000;

        /// <summary>
        /// For an online module this yields seven tags (OK, TM, TO, Alert, Danger, Latching,
        /// SetupVersion) in that order, plus an eighth MachineState tag when the module has one;
        /// offline modules add nothing here.
        /// </summary>
        public ArrayList AlarmTags
        {
            get
            {
                var tags = new ArrayList();
                foreach (var smmKey in CompassSetup.Modules.Values)
                {
                    // The module's parent is the channel node and that node's parent is the server
                    // node, whose details supply the server name; GetOtherTags walks the same
                    // path.
                    var serverKey = CompassSetup.GetParent(CompassSetup.GetParent(smmKey.Key).Key);
                    var details = CompassSetup.GetDetails(smmKey.Key) as SetupSMMDetails;
                    var serverDetails = CompassSetup.GetDetails(serverKey.Key) as SetupOpcServerDetails;
                    if (details.IsOnline)
                    {
                        var servername = serverDetails.ServerName;
                        var serial = details.SerialNumber;
                        // NodeKey is the module key plus a per-light suffix from ResourceItem, so
                        // the tags for one module share a prefix but have distinct node keys.
                        var smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "OKLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.OKExtension,
                            OpcTag = serial + OKLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "TMLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.TMExtension,
                            OpcTag = serial + TMLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "TOLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.TOExtension,
                            OpcTag = serial + TOLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "AlertLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.AlertExtension,
                            OpcTag = serial + AlertLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "DangerLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.DangerExtension,
                            OpcTag = serial + DangerLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "LatchingLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.LatchingExtension,
                            OpcTag = serial + LatchingLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "SetupVersion",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.VersionExtension,
                            OpcTag = serial + SetupVersionURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        // Only modules whose details report a machine state get the MachineState
                        // tag, so the tag count per module is seven or eight.
                        if (details.HasMachineState)
                        {
                            smm = new OPCAlarmTag
                            {
                                dataType = typeof(int),
                                Deadband = 0F,
                                Alarm = "MachineState",
                                EnableState = true,
                                NodeKey = smmKey.Key + ResourceItem.MachineStateTag,
                                OpcTag = serial + MachineStateURL,
                                OpdateRate = TrafficInterval,
                                Serial = serial,
                                Servername = servername
                            };
                            tags.Add(smm);
                        }
                    }
                }
                // Measurement tags follow all module tags in the same list, one per online
                // measurement that has details.
                foreach (var measurementKey in CompassSetup.PrimaryMeasurements.Values)
                {
                    // Measurements whose details are null, or which are offline, are skipped here
                    // and handled by OfflineTags instead.
                    var details = new SetupNodeDetailsSource(measurementKey.Key);
                    if (details.Details != null && details.Details.Online)
                    {
                        // The stored tag is read as server/serial/part/part. For
                        // "SrvA/S1/CH1/Value", the server name is "SrvA" and the serial is "S1",
                        // and the cases below rebuild "S1/CH1/Value", dropping the server segment.
                        // Those cases read segments 2 and 3 directly, so they expect at least four
                        // segments.
                        var parsedTag = details.Details.OPCTag.Split('/');
                        var servername = parsedTag.Length > 0 ? parsedTag[0] : string.Empty;
                        var serial = parsedTag.Length > 1 ? parsedTag[1] : string.Empty;
                        var enableMeasurement = details.Details.Enable;
                        // XPNOMON measurements produce no tag, XPRO and XPDDC get one int tag
                        // each, and all other kinds get a uint tag with optional limit tags.
                        switch (details.Details.measName)
                        {
                            case MeasName.XPNOMON:
                                break;
                            case MeasName.XPRO:
                                // For XPRO, the alarm name depends on the transducer: "DR" for
                                // XPTRIPRELAY and "AR" for any other transducer.
                                var opc = new OPCAlarmTag
                                {
                                    dataType = typeof(int),
                                    Deadband = 0F,
                                    Alarm = details.Details.transducer == Transducer.XPTRIPRELAY ? "DR" : "AR",
                                    EnableState = enableMeasurement,
                                    NodeKey = measurementKey.Key.ToString(),
                                    OpcTag = serial + "/" + parsedTag[2] + "/" + parsedTag[3],
                                    OpdateRate = TrafficInterval,
                                    Serial = serial,
                                    Servername = servername
                                };
                                tags.Add(opc);
                                break;
                            case MeasName.XPDDC:
                                opc = new OPCAlarmTag
                                {
                                    dataType = typeof(int),
                                    Deadband = 0F,
                                    Alarm = "OK",
                                    EnableState = enableMeasurement,
                                    NodeKey = measurementKey.Key.ToString(),
                                    OpcTag = serial + "/" + parsedTag[2] + "/" + parsedTag[3],
                                    OpdateRate = TrafficInterval,
                                    Serial = serial,
                                    Servername = servername
                                };
                                tags.Add(opc);
                                break;
                            // Any measurement kind not listed above, including new MeasName
                            // values, takes this path.
                            default:
                                string DHT = details.Details.DHTag;
                                string AHT = details.Details.AHTag;
                                string DLT = details.Details.DLTag;
                                string ALT = details.Details.ALTag;

                                // Unlike every other tag built here, this one is declared as uint.
                                opc = new OPCAlarmTag
                                {
                                    dataType = typeof(uint),
                                    Deadband = 0F,
                                    Alarm = "OK",
                                    EnableState = enableMeasurement,
                                    NodeKey = measurementKey.Key.ToString(),
                                    OpcTag = serial + "/" + parsedTag[2] + "/" + parsedTag[3],
                                    OpdateRate = TrafficInterval,
                                    Serial = serial,
                                    Servername = servername
                                };

                                // Each limit tag is set only when the details supply a value, and
                                // then it is prefixed with the serial and '/' like the main tag;
                                // when null, the property is left as OPCAlarmTag's default.
                                if (DHT != null)
                                {
                                    opc.DHTag = serial + "/" + DHT;
                                }
                                if (AHT != null)
                                {
                                    opc.AHTag = serial + "/" + AHT;
                                }
                                if (DLT != null)
                                {
                                    opc.DLTag = serial + "/" + DLT;
                                }
                                if (ALT != null)
                                {
                                    opc.ALTag = serial + "/" + ALT;
                                }
                                tags.Add(opc);
                                break;
                        }
                    }
                }
                return tags;
            }
        }

        /// <summary>
        /// These two properties share GetOtherTags and differ only in whether online or offline
        /// modules are selected.
        /// </summary>
        public ArrayList OtherAlarmTags { get { return GetOtherTags(false); } }
        public ArrayList OtherOfflineTags { get { return GetOtherTags(true); } }

        /// <summary>
        /// For each selected module, this adds three kinds of tags in order: one for its parent
        /// (the channel), one for its grandparent (the server), then one for each child returned by
        /// Channels. The same channel or server node can therefore appear several times when more
        /// than one module sits under it.
        /// </summary>
        private ArrayList GetOtherTags(bool offline)
        {
            var tags = new ArrayList();
            foreach (var smmKey in CompassSetup.Modules.Values)
            {
                var channelKey = CompassSetup.GetParent(smmKey.Key);
                var serverKey = CompassSetup.GetParent(channelKey.Key);
                var smmDetails = CompassSetup.GetDetails(smmKey.Key) as SetupSMMDetails;
                var serverDetails = CompassSetup.GetDetails(serverKey.Key) as SetupOpcServerDetails;
                // query is true when the module's online state matches the requested one: offline
                // modules when offline is true, online modules otherwise.
                var query = offline ? smmDetails.IsOnline == false : smmDetails.IsOnline == true;
                if (query)
                {
                    var servername = serverDetails.ServerName;
                    var serial = smmDetails.SerialNumber;
                    ICommonTreeElement[] measurements = Channels(smmKey.Key);

                    tags.Add(GetAlarmTag(channelKey,servername));
                    tags.Add(GetAlarmTag(serverKey,servername));

                    foreach (var tri in measurements)
                    {
                        tags.Add(GetAlarmTag(tri,servername));
                    }
                }
            }
            return tags;
        }

        /// <summary>
        /// Builds a tag that carries only the node key, the server name and the fixed alarm "OK";
        /// OpcTag and Serial are empty, so it names no OPC path.
        /// </summary>
        private OPCAlarmTag GetAlarmTag(ICommonTreeElement element, string server)
        {
            var alarm = new OPCAlarmTag
            {
                dataType = typeof(int),
                Deadband = 0F,
                Alarm = "OK",
                EnableState = true,
                NodeKey = element.Key.ToString(),
                OpcTag = string.Empty,
                OpdateRate = TrafficInterval,
                Serial = string.Empty,
                Servername = server
            };
            return alarm;
        }

        /// <summary>
        /// Returns the children of the given node from CompassSetup. GetOtherTags uses these
        /// children of a module as its measurement list.
        /// </summary>
        public ICommonTreeElement[] Channels(NodeKey key) 
        {
            return CompassSetup.GetChilds(key);
        }


        /// <summary>
        /// The offline counterpart of AlarmTags. Offline modules get only the six light tags, with
        /// no SetupVersion or MachineState tag. Each offline measurement gets one "OFFLINE" tag
        /// whatever its MeasName, including XPNOMON.
        /// </summary>
        public ArrayList OfflineTags
        {
            get
            {
                var tags = new ArrayList();
                foreach (var smmKey in CompassSetup.Modules.Values)
                {
                    var serverKey = CompassSetup.GetParent(CompassSetup.GetParent(smmKey.Key).Key);
                    var serverDetails = CompassSetup.GetDetails(serverKey.Key) as SetupOpcServerDetails;
                    var details = CompassSetup.GetDetails(smmKey.Key) as SetupSMMDetails;
                    if (!details.IsOnline)
                    {
                        var servername = serverDetails.ServerName;
                        var serial = details.SerialNumber;
                        var smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "OKLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.OKExtension,
                            OpcTag = serial + OKLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "TMLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.TMExtension,
                            OpcTag = serial + TMLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "TOLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.TOExtension,
                            OpcTag = serial + TOLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "AlertLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.AlertExtension,
                            OpcTag = serial + AlertLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "DangerLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.DangerExtension,
                            OpcTag = serial + DangerLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);

                        smm = new OPCAlarmTag
                        {
                            dataType = typeof(int),
                            Deadband = 0F,
                            Alarm = "LatchingLight",
                            EnableState = true,
                            NodeKey = smmKey.Key + ResourceItem.LatchingExtension,
                            OpcTag = serial + LatchingLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(smm);
                    }
                }
                foreach (var measurementKey in CompassSetup.PrimaryMeasurements.Values)
                {
                    string[] parsedTag = null;
                    var details = new SetupNodeDetailsSource(measurementKey.Key);
                    if (details.Details != null && !details.Details.Online)
                    {
                        // OPCTag may be null for an offline measurement; parsedTag then stays null
                        // and both server name and serial fall back to empty strings.
                        if(details.Details.OPCTag != null)
                        {
                            parsedTag = details.Details.OPCTag != null ? details.Details.OPCTag.Split('/') : null;
                        }
                        var servername = parsedTag != null && parsedTag.Length > 0 ? parsedTag[0] : string.Empty;
                        var serial = parsedTag != null && parsedTag.Length > 1 ? parsedTag[1] : string.Empty;
                        // Enable is read from CompassSetup's own details for the node, which may
                        // be measurement or channel details; when it is neither, the tag is built
                        // with EnableState false.
                        var enableMeasurement = false;
                        var tri = CompassSetup.GetDetails(measurementKey.Key);
                        if(tri is SetupMeasurementDetails)
                        {
                            enableMeasurement = (tri as SetupMeasurementDetails).Enable;
                        }
                        if (tri is SetupChannelDetails)
                        {
                            enableMeasurement = (tri as SetupChannelDetails).Enable;
                        }
                        // Only alarm, enable, node key, serial and server are set, so data type,
                        // deadband, OpcTag and update rate keep OPCAlarmTag's defaults.
                        var opc = new OPCAlarmTag
                        {
                            Alarm = "OFFLINE",
                            EnableState = enableMeasurement,
                            NodeKey = measurementKey.Key.ToString(),
                            Serial = serial,
                            Servername = servername
                        };
                        tags.Add(opc);
                    }
                }
                return tags;
            }
        }

    }
}
