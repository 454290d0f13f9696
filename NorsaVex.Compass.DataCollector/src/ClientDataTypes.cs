using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass
{
    /// <summary>The ancestor keys of a node, from the server's GetAncestors (root first).</summary>
    public class Ancestor
    {
        public string[] Keys;
    }

    /// <summary>Type under which the results of a node search (FindNodes) are handed to the cache.</summary>
    public class SearchNodes
    {
    }

    /// <summary>The last measurement times of a node, as the plot server returns them.</summary>
    public class TimeStamps
    {
        public double[] Ticks;
    }

    /// <summary>
    /// A current value read from an OPC server: unix time and value (-1e37 when the quality is bad).
    /// It is the plot server's last value point, so the last measurement's readers take it.
    /// </summary>
    public class OpcPoint : NorsaVex.Compass.WebServiceDef.PlotServer.Point
    {
    }

    /// <summary>
    /// Status items of a module and the address suffixes under "/8" that their setup nodes get.
    /// (Same members as 007's DataModel copy, which the older generation uses.)
    /// </summary>
    public class ResourceItem
    {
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
        /// An item with no case of its own gets the OK suffix "/8/1", so an unmapped item is never
        /// reported as an error here.
        /// </summary>
        public static string GetExtension(NorsaVex.Compass.DataModel.ResourceMeasurement meas)
        {
            switch (meas)
            {
                case NorsaVex.Compass.DataModel.ResourceMeasurement.ApplicationId:
                    return ApplicationIdExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.Latching:
                    return LatchingExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.OK:
                    return OKExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.SerialNumber:
                    return SerialnumberExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.TM:
                    return TMExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.TO:
                    return TOExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.Alert:
                    return AlertExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.Danger:
                    return DangerExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.SetupVersion:
                    return VersionExtension;
                case NorsaVex.Compass.DataModel.ResourceMeasurement.MachineState:
                    return MachineStateTag;
                default:
                    return OKExtension;
            }
        }
        /// <summary>
        /// The setup number equals the last part of the suffix, e.g. 7 gives Danger, whose suffix
        /// is "/8/7". Zero, negative or out-of-range numbers fall back to OK. When adding an item,
        /// keep this switch and GetExtension in step.
        /// </summary>
        public static NorsaVex.Compass.DataModel.ResourceMeasurement GetResourceId(int setupno)
        {
            switch (setupno)
            {
                case 1: return NorsaVex.Compass.DataModel.ResourceMeasurement.OK;
                case 2: return NorsaVex.Compass.DataModel.ResourceMeasurement.Latching;
                case 3: return NorsaVex.Compass.DataModel.ResourceMeasurement.TM;
                case 4: return NorsaVex.Compass.DataModel.ResourceMeasurement.TO;
                case 5: return NorsaVex.Compass.DataModel.ResourceMeasurement.ApplicationId;
                case 6: return NorsaVex.Compass.DataModel.ResourceMeasurement.SerialNumber;
                case 7: return NorsaVex.Compass.DataModel.ResourceMeasurement.Danger;
                case 8: return NorsaVex.Compass.DataModel.ResourceMeasurement.Alert;
                case 9: return NorsaVex.Compass.DataModel.ResourceMeasurement.SetupVersion;
                case 10: return NorsaVex.Compass.DataModel.ResourceMeasurement.MachineState;
                default: return NorsaVex.Compass.DataModel.ResourceMeasurement.OK;
            }
        }
    }
}

namespace NorsaVex.CompassCore.DataCollectorFacade.DataModel
{
    /// <summary>Type under which the last hour's values of a node are handed to the cache.</summary>
    public class HourPoint
    {
    }

    /// <summary>Type under which the last day's values of a node are handed to the cache.</summary>
    public class DayPoint
    {
    }

    /// <summary>Type under which mixed (scalar and event) plot data are handed to the cache.</summary>
    public class MixedPoint
    {
    }
}

namespace NorsaVex.CompassCore.DataCollectorFacade.Interfaces
{
    /// <summary>The node details cache handler: which of the subscribed keys still need their details.</summary>
    public interface INodeDetailsCacheHandler
    {
        List<string> GetQueryKeys(List<NodeKey> keyList);
    }
}
