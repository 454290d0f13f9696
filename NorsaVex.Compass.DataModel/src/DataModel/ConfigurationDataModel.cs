/*
 * Builds a NodeDetailEx snapshot for one setup tree node and maps resource measurement kinds to
 * tag suffix strings. SetupNodeDetailsSource.Details reads the node's own details from
 * CompassSetup, then reads sensor values from the parent node's details and merges both into a new
 * object. The detector text, the limit tags for the current machine state, and the enum values
 * parsed from strings are filled in along the way. ResourceItem's two static lookups work as a
 * pair: an integer selects a ResourceMeasurement, and that measurement selects its suffix.
 */
#region Using Directives
using System;
using System.Windows.Forms;

using NorsaVex.Compass.Comm;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.CommonResourceIds;
using NorsaVex.Compass.ComWrapper;
using NorsaVex.Compass.DataModel.Dataview.Configuration;
using NorsaVex.Compass.DataModel.Dataview.Evaluate;
using NorsaVex.Compass.DataModel.Dataview.Evaluate.ValueType;
using NorsaVex.Compass.DataModel.Dataview.Reporting;
using NorsaVex.Compass.DataNodes.Reporting;
using NorsaVex.Compass.DataNodes.Reporting.CrossSection;
using NorsaVex.Compass.DataTypes;
using NorsaVex.Compass.Evaluate;
using NorsaVex.Compass.EventHandling;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.LogViewServer;
using NorsaVex.Compass.Network;
using NorsaVex.Compass.Resources;
using CompassCore.OpcWrapper;

using HostManager = NorsaVex.Compass.Hosting.HostManager;
using Message = NorsaVex.Compass.DataModel.Message;
#endregion

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Configuration of setup
    /// </summary>
    public class SetupNodeDetailsSource
    {
        /// <summary>
        /// Identifies the node whose details are built; it is set only by the constructor and read
        /// on every Details access.
        /// </summary>
        private NodeKey key;

        public SetupNodeDetailsSource(NodeKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// Access details for nodes setups
        /// </summary>
        public NodeDetailEx Details
        {
            // Nothing is cached, so each read queries CompassSetup again and returns a new
            // NodeDetailEx or null.
            get
            {
                // Get the node details
                SetupBaseDetails nodeDetails;
                SetupMeasurementDetails nodeDetailsMeasurement = null;
                // If the lookup fails or the details are another SetupBaseDetails subtype,
                // nodeDetailsMeasurement stays null and the getter returns null, although the
                // parent lookup below still runs.
                if (CompassSetup.TryGetDetails(key, out nodeDetails))
                {
                    nodeDetailsMeasurement = nodeDetails as SetupMeasurementDetails;
                }

                // Get details for sensor
                double SensorAngle = 0;
                // These defaults (empty units, zero angle, sensitivity and offset) reach the
                // result when the node has no parent or the parent's details are not
                // SetupChannelDetails.
                String ChannelUnit = "";
                String SensitivityUnit = "";
                float Sensitivity = 0;
                float DCOffset = 0;
                SetupChannelDetails channelDetails = null;

                // Sensor angle, units, sensitivity and DC offset are read from the parent node's
                // channel details, not from the measurement node.
                ICommonTreeElement parent = CompassSetup.GetParent(key);
                if (parent != null)
                {
                    SetupBaseDetails temp;
                    if (CompassSetup.TryGetDetails(parent.Key, out temp))
                    {
                        channelDetails = temp as SetupChannelDetails;
                    }

                    // Get sensor angle
                    if (channelDetails != null) SensorAngle = channelDetails.ChannelSensorAngle;

                    // Get Channel unit
                    if (channelDetails != null) ChannelUnit = channelDetails.Unit;

                    // Get sensitivity unit
                    if (channelDetails != null) SensitivityUnit = channelDetails.SensitivityUnit;

                    // Get the sensitivity
                    if (channelDetails != null) Sensitivity = channelDetails.Sensitivity;

                    // Get the DCOffset
                    if (channelDetails != null) DCOffset = channelDetails.DCOffset;
                }

                // If measurement type then return details with valid value

                if (nodeDetailsMeasurement != null)
                {
                    // Created before the try block so that whatever was assigned before an
                    // exception is still returned.
                    NodeDetailEx nodeDetail = new NodeDetailEx();

                    try
                    {
                        // Basic details
                        nodeDetail.compPhysParam = nodeDetailsMeasurement.PhysParam;
                        nodeDetail.compUnit = nodeDetailsMeasurement.Unit;
                        // Matching is exact and case-sensitive, so "RMS" or " rms" falls to
                        // NODETECTORDEFINED rather than XPRMS.
                        switch (nodeDetailsMeasurement.Detector)
                        {
                            case "Pk": nodeDetail.detector = Detector.XPPEAK; break;
                            case "PP": nodeDetail.detector = Detector.XPPEAKTOPEAK; break;
                            case "rms": nodeDetail.detector = Detector.XPRMS; break;
                            case "Smax": nodeDetail.detector = Detector.XPDSMAX; break;
                            case "Max (X,Y) rms": nodeDetail.detector = Detector.XPMAXXYRMS; break;
                            case "Max (X,Y) Pk": nodeDetail.detector = Detector.XPMAXXYP; break;
                            case "Max (X,Y) PP": nodeDetail.detector = Detector.XPMAXXYPP; break;
                            default: nodeDetail.detector = Detector.NODETECTORDEFINED; break;
                        }
                        nodeDetail.OPCTag = nodeDetailsMeasurement.OPCTag;

                        // Limits
                        int machineState = ViewInfoHelper.MachineState(key);
                        // Each limit contributes the tag of its entry for the node's machine
                        // state, as returned by ViewInfoHelper; a missing limit object gives a
                        // null tag, not an exception.
                        nodeDetail.AHTag = nodeDetailsMeasurement.AlarmHigh != null ? nodeDetailsMeasurement.AlarmHigh.GetLimit(machineState).Tag : null;
                        nodeDetail.DHTag = nodeDetailsMeasurement.DangerHigh != null ? nodeDetailsMeasurement.DangerHigh.GetLimit(machineState).Tag : null;
                        nodeDetail.ALTag = nodeDetailsMeasurement.AlarmLow != null ? nodeDetailsMeasurement.AlarmLow.GetLimit(machineState).Tag : null;
                        nodeDetail.DLTag = nodeDetailsMeasurement.DangerLow != null ? nodeDetailsMeasurement.DangerLow.GetLimit(machineState).Tag : null;

                        // Additional information
                        if (nodeDetailsMeasurement.MeasName != null && nodeDetailsMeasurement.MeasName != String.Empty)
                        {
                            // Enum.Parse here is case-sensitive and throws when the text is
                            // neither a member name nor a number; the catch below then skips every
                            // later assignment, including transducer, Enable, Online and all
                            // sensor fields.
                            nodeDetail.measName = (MeasName)Enum.Parse(typeof(MeasName), nodeDetailsMeasurement.MeasName);
                        }
                        nodeDetail.nodeLine = NodeLine.XPCMM;
                        nodeDetail.onActive = nodeDetailsMeasurement.OnActive;
                        if (nodeDetailsMeasurement.Transducer != null && nodeDetailsMeasurement.Transducer != String.Empty)
                        {
                            nodeDetail.transducer = (Transducer)Enum.Parse(typeof(Transducer), nodeDetailsMeasurement.Transducer);
                        }
                        nodeDetail.OPCTag = nodeDetailsMeasurement.OPCTag;
                        nodeDetail.Enable = nodeDetailsMeasurement.Enable;
                        nodeDetail.Online = ((SetupBaseDetails)nodeDetailsMeasurement).IsOnline;

                        // Add current details for sensor
                        nodeDetail.SensorAngle = (float)SensorAngle;
                        nodeDetail.ChannelUnit = ChannelUnit;
                        nodeDetail.SensitivityUnit = SensitivityUnit;
                        nodeDetail.Sensitivity = Sensitivity;
                        nodeDetail.DCOffset = DCOffset;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and not rethrown, so the caller gets a partly
                        // filled NodeDetailEx rather than null and cannot tell it apart from a
                        // complete one.
                        ErrorHandler.GetInstance().Debug("SetupNodeDetailsSource.Details", ex);
                    }

                    return nodeDetail;
                }
                else
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Static lookups between ResourceMeasurement values, their setup numbers and the suffix
    /// strings below.
    /// </summary>
    public class ResourceItem
    {
        /// <summary>
        /// Each suffix ends in a segment 1 to 10 matching the number GetResourceId takes for the
        /// same measurement.
        /// </summary>
        public static readonly string OKExtension = "/8/1";
        public static readonly string LatchingExtension = "/8/2";
        public static readonly string TMExtension = "/8/3";
        public static readonly string TOExtension = "/8/4";
        public static readonly string ApplicationIdExtension = "/8/5";
        public static readonly string SerialnumberExtension = "/8/6";
        public static readonly string DangerExtension = "/8/7";
        public static readonly string AlertExtension = "/8/8";
        public static readonly string VersionExtension = "/8/9";
        public static readonly string MachineStateTag = "/8/10";

        /// <summary>
        /// Any enum value without a case, including values added to ResourceMeasurement later,
        /// falls back to the OK suffix "/8/1".
        /// </summary>
        public static string GetExtension(ResourceMeasurement meas)
        {
            switch (meas)
            {
                case ResourceMeasurement.ApplicationId:
                    return ApplicationIdExtension;
                case ResourceMeasurement.Latching:
                    return LatchingExtension;
                case ResourceMeasurement.OK:
                    return OKExtension;
                case ResourceMeasurement.SerialNumber:
                    return SerialnumberExtension;
                case ResourceMeasurement.TM:
                    return TMExtension;
                case ResourceMeasurement.TO:
                    return TOExtension;
                case ResourceMeasurement.Alert:
                    return AlertExtension;
                case ResourceMeasurement.Danger:
                    return DangerExtension;
                case ResourceMeasurement.SetupVersion:
                    return VersionExtension;
                case ResourceMeasurement.MachineState:
                    return MachineStateTag;
                default:
                    return OKExtension;
            }
        }
        /// <summary>
        /// Numbers 1 to 10 map in the same order as the suffixes, so GetExtension(GetResourceId(n))
        /// gives "/8/n" for n = 1 to 10; for example 7 gives Danger and then "/8/7". Any other
        /// number, such as 0, 11 or a negative value, gives OK and so "/8/1".
        /// </summary>
        public static ResourceMeasurement GetResourceId(int setupno)
        {
            switch (setupno)
            {
                case 1: return ResourceMeasurement.OK;
                case 2: return ResourceMeasurement.Latching;
                case 3: return ResourceMeasurement.TM;
                case 4: return ResourceMeasurement.TO;
                case 5: return ResourceMeasurement.ApplicationId;
                case 6: return ResourceMeasurement.SerialNumber;
                case 7: return ResourceMeasurement.Danger;
                case 8: return ResourceMeasurement.Alert;
                case 9: return ResourceMeasurement.SetupVersion;
                case 10: return ResourceMeasurement.MachineState;
                default: return ResourceMeasurement.OK;
            }
        }
    }
}
