/*
 * Setup-side data types for the plant tree. NodeDetailEx adds OPC and limit tag strings and two
 * flags to the node details. SetupNode bundles a tree element, its server node and its key.
 * SetupLimitsSource builds scalar limits for one measurement node from its setup details and the
 * current machine state of its SMM. Every limit it returns is MeasurementValue.InvalidValue unless
 * the details exist and that limit is enabled.
 */
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    public class NodeDetailEx : NodeDetailsEx2
    {
        /// <summary>
        /// DirectMeasurementServer splits this on '/' and needs at least four parts, server name
        /// first and serial second.
        /// </summary>
        public string OPCTag;
        public string DHTag;
        public string AHTag;
        public string DLTag;
        public string ALTag;
        public bool Enable;
        public bool Online;
    }

    public class SetupNode
    {
        public readonly ICommonTreeElement Element;
        public readonly PlantTreeNode ServerNode;
        public readonly NodeKey Key;

        public SetupNode(ICommonTreeElement element, PlantTreeNode sernode, NodeKey key)
        {
            this.Element = element;
            this.ServerNode = sernode;
            this.Key = key;
        }
    }

    public class SetupElementSource
    {
        public SetupElementSource()
        {
        }
    }

    public class SetupLimitsSource
    {
        private readonly NodeKey key;
        private readonly SmmMachineStateProvider ms;

        public SetupLimitsSource(NodeKey key)
	    {
            this.key = key;
            // With no SMM for the key there is no machine-state provider, and limits are looked up
            // with index -1.
            ITreeElement smm = ViewInfoHelper.GetSmmElementfromMeasKey(key);
            ms = (smm != null)? new SmmMachineStateProvider(smm) : null;
	    }

        public NorsaVex.Compass.PlotServer.ScalarLimits[] Limits
        {
            get 
            {
                // The details are fetched on every read of Limits, so a changed setup or machine
                // state shows up on the next read.
                SetupMeasurementDetails meas = CompassSetup.GetDetails(key) as SetupMeasurementDetails;

                NorsaVex.Compass.PlotServer.ScalarLimits limit = new NorsaVex.Compass.PlotServer.ScalarLimits();
                limit.highHigh = (float)MeasurementValue.InvalidValue;
                limit.high = (float)MeasurementValue.InvalidValue;
                limit.low = (float)MeasurementValue.InvalidValue;
                limit.lowLow = (float)MeasurementValue.InvalidValue;
                // The reference value is never taken from the details, so it always stays
                // InvalidValue.
                limit.@ref = (float)MeasurementValue.InvalidValue;

                if (meas != null)
                {
                    // The machine-state index selects which limit set GetLimit returns, so limits
                    // follow the SMM's current state.
                    int machinestateindex = ms != null? ms.MachineStateIndex : -1;

                    // A missing limit definition is replaced by a new SetupLimit; only a limit
                    // whose Enable is true gives its Value, otherwise the entry stays
                    // InvalidValue.
                    SetupLimit temp = meas.AlarmHigh != null? meas.AlarmHigh.GetLimit(machinestateindex) : new SetupLimit();
                    limit.high = temp.Enable == true ? temp.Value : (float)MeasurementValue.InvalidValue;
                    temp = meas.DangerHigh != null? meas.DangerHigh.GetLimit(machinestateindex) : new SetupLimit();
                    limit.highHigh = temp.Enable == true ? temp.Value : (float)MeasurementValue.InvalidValue;
                    temp = meas.AlarmLow != null? meas.AlarmLow.GetLimit(machinestateindex) : new SetupLimit();
                    limit.low = temp.Enable == true ? temp.Value : (float)MeasurementValue.InvalidValue;
                    temp = meas.DangerLow != null? meas.DangerLow.GetLimit(machinestateindex) : new SetupLimit();
                    limit.lowLow = temp.Enable == true ? temp.Value : (float)MeasurementValue.InvalidValue;
                }

                // Always exactly one element, even when no details were found.
                return new NorsaVex.Compass.PlotServer.ScalarLimits[] { limit };
            }
        }
    }
}
