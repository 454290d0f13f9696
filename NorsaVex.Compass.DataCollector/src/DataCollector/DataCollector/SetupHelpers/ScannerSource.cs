/*
 * Builds lists of OPC alarm-tag descriptions from the connector's setup tree, which it reads
 * through the ConnectorPlugin.Instance singleton. SetupChangedHandler supplies the Modules and
 * PrimaryMeasurements hashtables, and Setup is used to find parents, details and children of each
 * element. Modules yield fixed status-light tags addressed by serial number plus a path constant.
 * Measurements yield tags addressed by parts of their own slash-separated OPC tag. Each property
 * builds a fresh ArrayList on every get, and the class itself keeps no state. Two small result
 * containers follow at the end.
 */
using System;
using System.Collections;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
    /// <summary>
    /// Stateless, so each getter below re-reads the current setup, and two reads can differ if the
    /// setup changes in between.
    /// </summary>
    public class SetupTrafficSource
    {
        /// <summary>
        /// Each path is appended directly to a module's serial number to form the OPC item. For
        /// example, serial "S1" gives "S1/OK RELAY/Current state". The paths already start with a
        /// slash, so no separator is added.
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
        /// Used as OpdateRate on every tag built in AlarmTags and GetAlarmTag. The OFFLINE tags in
        /// OfflineTags never set it.
        /// </summary>
        public const int TrafficInterval = 5000;

        /// <summary>
        /// Gives status-light tags for online modules and alarm tags for online primary
        /// measurements. Offline elements are left to OfflineTags and OtherOfflineTags.
        /// </summary>
        public ArrayList AlarmTags
        {
            get
            {
                // The result is untyped, and each entry is an OPCAlarmTag.
                var result = new ArrayList();


                // The lock stays held for the whole loop, including the setup lookups and tag
                // building. This differs from GetOtherTags and OfflineTags, which only hold it
                // while copying.
                lock (ConnectorPlugin.Instance.SetupChangedHandler.Modules.Values.SyncRoot)
                {
                    // The loop runs over a ToList copy of the hashtable values, so the values
                    // collection itself is not enumerated while tags are built.
                    foreach (ICommonTreeElement setupChild in ConnectorPlugin.Instance.SetupChangedHandler.Modules.Values.Cast<ICommonTreeElement>().ToList())
                    {
                        // The OPC server details are taken from the module's grandparent, that is,
                        // the parent of its parent.
                        ICommonTreeElement upperElement = ConnectorPlugin.Instance.Setup.GetParent(setupChild.Key);
                        ICommonTreeElement opcServerElement = ConnectorPlugin.Instance.Setup.GetParent(upperElement.Key);

                        var details = ConnectorPlugin.Instance.Setup.GetDetails(setupChild.Key) as SetupSMMDetails;
                        var opcServer = ConnectorPlugin.Instance.Setup.GetDetails(opcServerElement.Key) as SetupOpcServerDetails;

                        // A module contributes nothing if its details are not SetupSMMDetails, if
                        // its grandparent's details are not SetupOpcServerDetails, or if it is
                        // offline.
                        if (opcServer != null && 
                            details != null && 
                            details.IsOnline)
                        {
                            var server = opcServer.ServerName;
                            var deviceSerial = details.SerialNumber;
                            // Every module tag uses the same pattern. NodeKey is the module key
                            // with a ResourceItem suffix, and OpcTag is the serial plus one of the
                            // path constants.
                            result.Add(new OPCAlarmTag()
                                           {
                                               dataType = typeof (int), Deadband = 0, Alarm = "OKLight", EnableState = true,
                                               NodeKey = setupChild.Key + ResourceItem.OKExtension,
                                               OpcTag = deviceSerial + OKLightURL,
                                               OpdateRate = TrafficInterval,
                                               Serial = deviceSerial,
                                               Servername = server
                                           });
                            result.Add(new OPCAlarmTag()
                            {
                                dataType = typeof(int),
                                Deadband = 0,
                                Alarm = "TMLight",
                                EnableState = true,
                                NodeKey = setupChild.Key + ResourceItem.TMExtension,
                                OpcTag = deviceSerial + TMLightURL,
                                OpdateRate = TrafficInterval,
                                Serial = deviceSerial,
                                Servername = server
                            });

                            result.Add(new OPCAlarmTag()
                                           {
                                               dataType = typeof (int), Deadband = 0, Alarm = "TOLight", EnableState = true,
                                               NodeKey = setupChild.Key + ResourceItem.TOExtension,
                                               OpcTag = deviceSerial + TOLightURL,
                                               OpdateRate = TrafficInterval,
                                               Serial = deviceSerial,
                                               Servername = server
                                           });

                            result.Add(new OPCAlarmTag()
                                           {
                                               dataType = typeof (int), Deadband = 0, Alarm = "AlertLight", EnableState = true,
                                               NodeKey = setupChild.Key + ResourceItem.AlertExtension,
                                               OpcTag = deviceSerial + AlertLightURL,
                                               OpdateRate = TrafficInterval,
                                               Serial = deviceSerial,
                                               Servername = server
                                           });
                            result.Add(new OPCAlarmTag()
                                           {
                                               dataType = typeof (int), Deadband = 0, Alarm = "DangerLight", EnableState = true,
                                               NodeKey = setupChild.Key + ResourceItem.DangerExtension,
                                               OpcTag = deviceSerial + DangerLightURL,
                                               OpdateRate = TrafficInterval,
                                               Serial = deviceSerial,
                                               Servername = server
                                           });

                            result.Add(new OPCAlarmTag()
                                           {
                                               dataType = typeof (int), Deadband = 0, Alarm = "LatchingLight", EnableState = true,
                                               NodeKey = setupChild.Key + ResourceItem.LatchingExtension,
                                               OpcTag = deviceSerial + LatchingLightURL,
                                               OpdateRate = TrafficInterval,
                                               Serial = deviceSerial,
                                               Servername = server
                                           });

                            // The setup-version tag is built only here. OfflineTags adds only the
                            // six light tags for an offline module.
                            result.Add(new OPCAlarmTag()
                            {
                                dataType = typeof(int),
                                Deadband = 0,
                                Alarm = "SetupVersion",
                                EnableState = true,
                                NodeKey = setupChild.Key + ResourceItem.VersionExtension,
                                OpcTag = deviceSerial + SetupVersionURL,
                                OpdateRate = TrafficInterval,
                                Serial = deviceSerial,
                                Servername = server
                            });

                            // An online module therefore adds seven tags, or eight when
                            // HasMachineState is true.
                            if (details.HasMachineState)
                            {
                                result.Add(new OPCAlarmTag()
                                {
                                    dataType = typeof(int),
                                    Deadband = 0,
                                    Alarm = "MachineState",
                                    EnableState = true,
                                    NodeKey = setupChild.Key + ResourceItem.MachineStateTag,
                                    OpcTag = deviceSerial + MachineStateURL,
                                    OpdateRate = TrafficInterval,
                                    Serial = deviceSerial,
                                    Servername = server
                                });
                            }
                            
                        }
                    }
                }


                // This is a separate lock on the measurement table's values. It is taken after the
                // module lock is released, and it is held for the whole loop.
                lock (ConnectorPlugin.Instance.SetupChangedHandler.PrimaryMeasurements.Values.SyncRoot)
                {
                    foreach (ICommonTreeElement setupChild in ConnectorPlugin.Instance.SetupChangedHandler.PrimaryMeasurements.Values.Cast<ICommonTreeElement>().ToList())
                    {
                        // The details are looked up again for each measurement key. Elements whose
                        // Details is null, or is not Online, are skipped.
                        var nodeDetails = new SetupNodeDetailsSource(setupChild.Key);

                        if (nodeDetails.Details != null && nodeDetails.Details.Online)
                        {
                            // The measurement's OPCTag is read as slash-separated parts: server,
                            // serial, then two path parts. For example, "Srv/S1/Ch1/Level" gives
                            // server "Srv", serial "S1" and OPC item "S1/Ch1/Level". The server
                            // and serial fall back to empty when parts are absent. A tag with fewer
                            // than four parts is skipped, as the tag builders below read parts 2 and 3.
                            var subStrings = nodeDetails.Details.OPCTag.Split('/');
                            if (subStrings.Length < 4)
                            {
                                continue;
                            }
                            // Once the length check has passed, both guards always take the
                            // indexed branch.
                            var server = subStrings.Length > 0 ? subStrings[0] : string.Empty;
                            var deviceSerial = subStrings.Length > 1 ? subStrings[1] : string.Empty;
                            // Unlike module tags, which are always enabled, measurement tags copy
                            // the measurement's own Enable flag.
                            bool isEnabled = nodeDetails.Details.Enable;
                            var measName = nodeDetails.Details.measName;

                            switch (measName)
                            {
                                // Inside the switch, continue moves to the next measurement, so
                                // LOGGING measurements add no tag.
                                case LogViewService.MeasName.LOGGING:
                                    continue;

                                // BAND measurements raise "DR" when the transducer is AE_PHISICAL
                                // and "AR" otherwise, both typed as int.
                                case LogViewService.MeasName.BAND:
                                    {
                                        result.Add(new OPCAlarmTag()
                                        {
                                            dataType = typeof(int),
                                            Deadband = 0,
                                            Alarm = nodeDetails.Details.transducer == LogViewService.Transducer.AE_PHISICAL ? "DR" : "AR",
                                            EnableState = isEnabled,
                                            NodeKey = setupChild.Key.ToString(),
                                            OpcTag = deviceSerial + "/" + subStrings[2] + "/" + subStrings[3],
                                            OpdateRate = TrafficInterval,
                                            Serial = deviceSerial,
                                            Servername = server
                                        });
                                    }
                                    break;
                                // STATISTIC measurements get a plain "OK" int tag. It is addressed
                                // the same way as BAND.
                                case LogViewService.MeasName.STATISTIC:
                                    result.Add(new OPCAlarmTag()
                                    {
                                        dataType = typeof(int),
                                        Deadband = 0,
                                        Alarm = "OK",
                                        EnableState = isEnabled,
                                        NodeKey = setupChild.Key.ToString(),
                                        OpcTag = deviceSerial + "/" + subStrings[2] + "/" + subStrings[3],
                                        OpdateRate = TrafficInterval,
                                        Serial = deviceSerial,
                                        Servername = server
                                    });
                                    break;
                                // All other measurement kinds get a uint tag, and up to four limit
                                // tags can be attached to it.
                                default:
                                    {
                                        string dh = nodeDetails.Details.DHTag;
                                        string ah = nodeDetails.Details.AHTag;
                                        string dl = nodeDetails.Details.DLTag;
                                        string al = nodeDetails.Details.ALTag;

                                        // The tag is built first so that the limit tags can be set
                                        // on it conditionally before it is added.
                                        var alarmTag = new OPCAlarmTag()
                                        {
                                            dataType = typeof(uint),
                                            Deadband = 0,
                                            Alarm = "OK",
                                            EnableState = isEnabled,
                                            NodeKey = setupChild.Key.ToString(),
                                            OpcTag = deviceSerial + "/" + subStrings[2] + "/" + subStrings[3],
                                            OpdateRate = TrafficInterval,
                                            Serial = deviceSerial,
                                            Servername = server
                                        };

                                        // Each limit tag is prefixed with the serial. For example,
                                        // a DHTag of "Ch1/DH" with serial "S1" becomes
                                        // "S1/Ch1/DH". A null limit tag leaves that property
                                        // unset.
                                        if (dh != null)
                                        {
                                            alarmTag.DHTag = deviceSerial + "/" + dh;
                                        }

                                        if (ah != null)
                                        {
                                            alarmTag.AHTag = deviceSerial + "/" + ah;
                                        }

                                        if (dl != null)
                                        {
                                            alarmTag.DLTag = deviceSerial + "/" + dl;
                                        }

                                        if (al != null)
                                        {
                                            alarmTag.ALTag = deviceSerial + "/" + al;
                                        }

                                        result.Add(alarmTag);
                                        break;
                                    }
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Tags for the parent, OPC server and channel elements around online modules.
        /// </summary>
        public ArrayList OtherAlarmTags
        {
            get { return GetOtherTags(false); }
        }

        /// <summary>
        /// Tags for the same elements around offline modules.
        /// </summary>
        public ArrayList OtherOfflineTags
        {
            get { return GetOtherTags(true); }
        }

        /// <summary>
        /// The offline flag picks which modules are included. true keeps modules that are not
        /// online, and false keeps modules that are online. Like AlarmTags, this loop works on a
        /// snapshot of the module collection taken while its lock is held.
        /// </summary>
        private ArrayList GetOtherTags(bool offline)
        {
            var result = new ArrayList();

            // The lock is held only while copying, so the lookups below run without holding it.
            ICommonTreeElement[] modules = Snapshot(ConnectorPlugin.Instance.SetupChangedHandler.Modules);

            foreach (ICommonTreeElement setupChild in modules)
            {
                ICommonTreeElement upperElement = ConnectorPlugin.Instance.Setup.GetParent(setupChild.Key);
                ICommonTreeElement opcServerElement = ConnectorPlugin.Instance.Setup.GetParent(upperElement.Key);

                var details = ConnectorPlugin.Instance.Setup.GetDetails(setupChild.Key) as SetupSMMDetails;
                var opcServer = ConnectorPlugin.Instance.Setup.GetDetails(opcServerElement.Key) as SetupOpcServerDetails;

                // Trace with offline true and IsOnline false: the inner expression yields
                // IsOnline, which is false, and the negation makes it true, so the module is
                // included. With offline false, the inner expression is !IsOnline.
                if (details != null && opcServer != null && !(offline ? details.IsOnline : (!details.IsOnline)))
                {
                    var server = opcServer.ServerName;
                    // Children of the module key are treated as its channels.
                    var channels = Channels(setupChild.Key);

                    // Tags are added in order: the module's parent, its OPC server element, then
                    // each channel. A parent or server shared by several qualifying modules is
                    // added once per module.
                    result.Add(GetAlarmTag(upperElement, server));
                    result.Add(GetAlarmTag(opcServerElement, server));
                    foreach (ICommonTreeElement channel in channels)
                    {
                        result.Add(GetAlarmTag(channel, server));
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Builds a generic enabled "OK" int tag. OpcTag and Serial are empty, so the tag is
        /// identified only by the element's NodeKey and the server name.
        /// </summary>
        private static OPCAlarmTag GetAlarmTag(ICommonTreeElement element, string server)
        {
            return new OPCAlarmTag()
            {
                dataType = typeof(int),
                Deadband = 0,
                Alarm = "OK",
                EnableState = true,
                NodeKey = element.Key.ToString(),
                OpcTag = string.Empty,
                OpdateRate = TrafficInterval,
                Serial = string.Empty,
                Servername = server
            };
        }

        /// <summary>
        /// The table's elements, copied while its SyncRoot is held, so that a loop over them is not
        /// disturbed by later changes.
        /// </summary>
        private static ICommonTreeElement[] Snapshot(Hashtable table)
        {
            // The lock covers only the ToArray copy. Later changes to the table do not affect the
            // returned array, but the elements themselves are shared.
            lock (table.Values.SyncRoot)
            {
                return table.Values.Cast<ICommonTreeElement>().ToArray();
            }
        }

        /// <summary>
        /// Returns whatever Setup.GetChilds gives for the key. GetOtherTags iterates the result
        /// directly.
        /// </summary>
        public ICommonTreeElement[] Channels(NodeKey key)
        {
            return ConnectorPlugin.Instance.Setup.GetChilds(key);
        }

        /// <summary>
        /// Gives the six light tags for each offline module, plus one "OFFLINE" tag for each
        /// offline primary measurement.
        /// </summary>
        public ArrayList OfflineTags
        {
            get
            {
                var result = new ArrayList();

                // This loop and the measurement loop below work on snapshots copied while the
                // collection's SyncRoot is held.
                ICommonTreeElement[] modules = Snapshot(ConnectorPlugin.Instance.SetupChangedHandler.Modules);
                foreach (ICommonTreeElement setupChild in modules)
                {
                    ICommonTreeElement upperElement = ConnectorPlugin.Instance.Setup.GetParent(setupChild.Key);
                    ICommonTreeElement opcServerElement = ConnectorPlugin.Instance.Setup.GetParent(upperElement.Key);

                    var details = ConnectorPlugin.Instance.Setup.GetDetails(setupChild.Key) as SetupSMMDetails;
                    var opcServer = ConnectorPlugin.Instance.Setup.GetDetails(opcServerElement.Key) as SetupOpcServerDetails;

                    // This repeats AlarmTags' module test with the online check inverted. It adds
                    // the same six light tags but leaves out SetupVersion and MachineState.
                    if (details != null && opcServer != null && !details.IsOnline)
                    {
                        var server = opcServer.ServerName;
                        var deviceSerial = details.SerialNumber;
                        result.Add(new OPCAlarmTag()
                                       {
                                           dataType = typeof (int), Deadband = 0, Alarm = "OKLight", EnableState = true,
                                           NodeKey = setupChild.Key + ResourceItem.OKExtension,
                                           OpcTag = deviceSerial + OKLightURL,
                                           OpdateRate = TrafficInterval,
                                           Serial = deviceSerial,
                                           Servername = server
                                       });

                        result.Add(new OPCAlarmTag()
                        {
                            dataType = typeof(int),
                            Deadband = 0,
                            Alarm = "TMLight",
                            EnableState = true,
                            NodeKey = setupChild.Key + ResourceItem.TMExtension,
                            OpcTag = deviceSerial + TMLightURL,
                            OpdateRate = TrafficInterval,
                            Serial = deviceSerial,
                            Servername = server
                        });

                        result.Add(new OPCAlarmTag()
                                       {
                                           dataType = typeof (int), Deadband = 0, Alarm = "TOLight", EnableState = true,
                                           NodeKey = setupChild.Key + ResourceItem.TOExtension,
                                           OpcTag = deviceSerial + TOLightURL,
                                           OpdateRate = TrafficInterval,
                                           Serial = deviceSerial,
                                           Servername = server
                                       });

                        result.Add(new OPCAlarmTag()
                                       {
                                           dataType = typeof (int), Deadband = 0, Alarm = "AlertLight", EnableState = true,
                                           NodeKey = setupChild.Key + ResourceItem.AlertExtension,
                                           OpcTag = deviceSerial + AlertLightURL,
                                           OpdateRate = TrafficInterval,
                                           Serial = deviceSerial,
                                           Servername = server
                                       });
                        result.Add(new OPCAlarmTag()
                                       {
                                           dataType = typeof (int), Deadband = 0, Alarm = "DangerLight", EnableState = true,
                                           NodeKey = setupChild.Key + ResourceItem.DangerExtension,
                                           OpcTag = deviceSerial + DangerLightURL,
                                           OpdateRate = TrafficInterval,
                                           Serial = deviceSerial,
                                           Servername = server
                                       });
                        result.Add(new OPCAlarmTag()
                                       {
                                           dataType = typeof (int), Deadband = 0, Alarm = "LatchingLight", EnableState = true,
                                           NodeKey = setupChild.Key + ResourceItem.LatchingExtension,
                                           OpcTag = deviceSerial + LatchingLightURL,
                                           OpdateRate = TrafficInterval,
                                           Serial = deviceSerial,
                                           Servername = server
                                       });
                    }
                }

                ICommonTreeElement[] measurements = Snapshot(ConnectorPlugin.Instance.SetupChangedHandler.PrimaryMeasurements);
                foreach (ICommonTreeElement setupChild in measurements)
                {
                    // It stays null when OPCTag is null, and server and serial then fall back to
                    // empty strings.
                    string[] subStrings = null;
                    var nodeDetails = new SetupNodeDetailsSource(setupChild.Key);
                    // Only measurements with details that are not Online are reported here.
                    if (nodeDetails.Details != null && !nodeDetails.Details.Online)
                    {
                        if (nodeDetails.Details.OPCTag != null)
                        {
                            subStrings = nodeDetails.Details.OPCTag.Split('/');
                        }
                        // No four-part check is needed here because this tag takes only the server
                        // and serial, not the OPC item path. For example, "Srv" alone gives server
                        // "Srv" and an empty serial.
                        var server = subStrings != null && subStrings.Length > 0 ? subStrings[0] : string.Empty;
                        var deviceSerial = subStrings != null && subStrings.Length > 1 ? subStrings[1] : string.Empty;

                        // Enable is read from the setup details rather than from nodeDetails. It
                        // stays false when those details are neither SetupMeasurementDetails nor
                        // SetupChannelDetails.
                        bool isEnabled = false;

                        var setupdetails = ConnectorPlugin.Instance.Setup.GetDetails(setupChild.Key);

                        if (setupdetails is SetupMeasurementDetails)
                        {
                            isEnabled = (setupdetails as SetupMeasurementDetails).Enable;
                        }
                        if (setupdetails is SetupChannelDetails)
                        {
                            isEnabled = (setupdetails as SetupChannelDetails).Enable;
                        }
                        // dataType, Deadband, OpcTag and OpdateRate are not set, so they keep
                        // whatever defaults OPCAlarmTag gives them.
                        var alarmTag = new OPCAlarmTag()
                        {
                            Alarm = "OFFLINE",
                            EnableState = isEnabled,
                            NodeKey = setupChild.Key.ToString(),
                            Serial = deviceSerial,
                            Servername = server
                        };

                        result.Add(alarmTag);
                    }
                }

                return result;
            }
            }
    }

    /// <summary>
    /// Pairs a returned value with a flag saying whether it was obtained. The flag is what
    /// distinguishes a real default value from a failed attempt.
    /// </summary>
    public class TryGetContainer<TEnrty>
    {
        public TEnrty ReturnPart { get; set; }

        public Boolean Success { get; set; }
    }

    /// <summary>
    /// Carries only a success flag for a verification outcome.
    /// </summary>
    public class VerifyContainer
    {

        public bool Success { get; set; }
    }
}
