/*
 * Builds the scalar alarm limits for a measurement node from its setup details, choosing each
 * limit by the current machine state of the node's grandparent. The machine-state provider is
 * created once, in the constructor. Limits reads the details again on each access and returns an
 * array holding one ScalarLimits entry.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
    public class SetupLimitsSource
    {
        private readonly NodeKey key;
        private readonly SmmMachineStateProvider ms;

        public SetupLimitsSource(NodeKey key)
        {
            this.key = key;
            var smmKey = KeyHelper.GetSmmKey(key);
            // With no grandparent (a non-measurement key, or no parent), there is no state
            // provider, and the limits are read with index -1.
            ms = smmKey != null ? new SmmMachineStateProvider(smmKey) : null;
        }

        public ScalarLimits[] Limits
        {
            get
            {
                var details = ConnectorPlugin.Instance.Setup.GetDetails(key) as SetupMeasurementDetails;
                // -1e+37f marks a limit that is not set. It remains for missing details and for
                // any disabled limit, and ref is never filled here.
                var limits = new ScalarLimits { highHigh = -1e+37f, high = -1e+37f, low = -1e+37f, lowLow = -1e+37f, @ref = -1e+37f };
                if (details != null)
                {
                    var index = ms != null ? ms.MachineStateIndex : -1;
                    // A missing limit group is replaced by a new SetupLimit, so its Enable flag
                    // decides the value just as it does for a real one.
                    var l = details.AlarmHigh != null ? details.AlarmHigh.GetLimit(index) : new SetupLimit();
                    limits.high = l.Enable ? l.Value : -1e+37f;
                    l = details.DangerHigh != null ? details.DangerHigh.GetLimit(index) : new SetupLimit();
                    limits.highHigh = l.Enable ? l.Value : -1e+37f;
                    l = details.AlarmLow != null ? details.AlarmLow.GetLimit(index) : new SetupLimit();
                    limits.low = l.Enable ? l.Value : -1e+37f;
                    l = details.DangerLow != null ? details.DangerLow.GetLimit(index) : new SetupLimit();
                    limits.lowLow = l.Enable ? l.Value : -1e+37f;
                }
                return new[] { limits };
            }
        }
    }

}
