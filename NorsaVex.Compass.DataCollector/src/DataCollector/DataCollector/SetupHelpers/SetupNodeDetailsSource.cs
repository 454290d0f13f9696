/*
 * Assembles a NodeDetailEx for one measurement node from its own setup details plus channel values
 * taken from its parent. The details are read again on each access. The node's details must be
 * SetupMeasurementDetails, or the result is null. The parent's details, when they are
 * SetupChannelDetails, supply sensor angle, unit, sensitivity unit, sensitivity and DC offset,
 * which otherwise stay at zero or empty. Detector text is mapped to the Detector enum, and the
 * measurement name and transducer strings are parsed as enum names. An exception while filling the
 * fields is logged, and the partly filled object is still returned.
 */
using System;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.CommonDataModel;


namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{

    public class SetupNodeDetailsSource
    {
        private readonly NodeKey key;

        public SetupNodeDetailsSource(NodeKey key)
        {
            this.key = key;
        }

        public NodeDetailEx Details
        {
            get
            {
                SetupBaseDetails elementDetails = null;
                SetupMeasurementDetails details = null;
                // If TryGetDetails fails or gives other than measurement details, details stays
                // null and the property returns null, though the parent is still queried first.
                if (ConnectorPlugin.Instance.Setup.TryGetDetails(key, out elementDetails))
                    details = elementDetails as SetupMeasurementDetails;
                var angle = 0.0;
                var unit = String.Empty;
                var sensitivityUnit = String.Empty;
                float sensitivity = 0;
                float dcoffset = 0;
                SetupChannelDetails channelDetails = null;
                // The parent is found through the Setup service here, not through KeyHelper's
                // connection query.
                var parent = ConnectorPlugin.Instance.Setup.GetParent(key);
                if (parent != null)
                {
                    SetupBaseDetails chDetails;
                    if (ConnectorPlugin.Instance.Setup.TryGetDetails(parent.Key, out chDetails))
                        channelDetails = chDetails as SetupChannelDetails;
                    if (channelDetails != null)
                        angle = channelDetails.ChannelSensorAngle;
                    if (channelDetails != null)
                        unit = channelDetails.Unit;
                    if (channelDetails != null)
                        sensitivityUnit = channelDetails.SensitivityUnit;
                    if (channelDetails != null)
                        sensitivity = channelDetails.Sensitivity;
                    if (channelDetails != null)
                        dcoffset = channelDetails.DCOffset;
                }


                if (details != null)
                {
                    var ret = new NodeDetailEx();
                    try
                    {
                        ret.compPhysParam = details.PhysParam;
                        ret.compUnit = details.Unit;
                        // Strings are matched exactly and case-sensitively; any other text,
                        // including null, gives Detector.None. Example: "RMS" gives None, because
                        // only "rms" matches.
                        switch (details.Detector)
                        {
                            case "Pk":
                                ret.detector = Detector.Peak;
                                break;
                            case "PP":
                                ret.detector = Detector.PeakPeak;
                                break;
                            case "rms":
                                ret.detector = Detector.RMS;
                                break;
                            case "Smax":
                                ret.detector = Detector.Smax_1040;
                                break;
                            case "Max (X,Y) rms":
                                ret.detector = Detector.MAX_X_Y_RMS;
                                break;
                            case "Max (X,Y) Pk":
                                ret.detector = Detector.MAX_X_Y_Pk;
                                break;
                            case "Max (X,Y) PP":
                                ret.detector = Detector.MAX_X_Y_PP;
                                break;
                            default:
                                ret.detector = Detector.None;
                                break;
                        }
                        ret.OPCTag = details.OPCTag;
                        // The limit tags are always read at index 0, not at a machine-state index
                        // as SetupLimitsSource does.
                        const int chan = 0;
                        ret.AHTag = details.AlarmHigh != null ? details.AlarmHigh.GetLimit(chan).Tag : null;
                        ret.DHTag = details.DangerHigh != null ? details.DangerHigh.GetLimit(chan).Tag : null;
                        ret.ALTag = details.AlarmLow != null ? details.AlarmLow.GetLimit(chan).Tag : null;
                        ret.DLTag = details.DangerLow != null ? details.DangerLow.GetLimit(chan).Tag : null;

                        // Enum.Parse is case-sensitive and throws on an unknown name; the
                        // exception goes to the catch block, so every field after that point
                        // (nodeLine, onActive, transducer, and so on) stays unset.
                        if (details.MeasName != null && details.MeasName != string.Empty)
                            ret.measName = (MeasName)Enum.Parse(typeof(MeasName), details.MeasName);
                        ret.nodeLine = NodeLine.BK_MKII;
                        ret.onActive = details.OnActive;
                        if (details.Transducer != null && details.Transducer != string.Empty)
                            ret.transducer = (Transducer)Enum.Parse(typeof(Transducer), details.Transducer);
                        ret.OPCTag = details.OPCTag;
                        ret.Enable = details.Enable;
                        ret.Online = details.IsOnline;
                        // The angle is stored as a double and narrowed to float here.
                        ret.SensorAngle = (float)angle;
                        ret.ChannelUnit = unit;
                        ret.SensitivityUnit = sensitivityUnit;
                        ret.Sensitivity = sensitivity;
                        ret.DCOffset = dcoffset;
                    }
                    catch (Exception ex)
                    {
                        // The error is only logged at debug level, so a caller cannot tell a
                        // partial result from a complete one.
                        ErrorHandler.GetInstance().Debug("SetupNodeDetailsSource.Details", ex);
                    }
                    return ret;
                }
                // Reached when the node's details are missing or are not measurement details.
                return null;
            }
        }
    }
}
