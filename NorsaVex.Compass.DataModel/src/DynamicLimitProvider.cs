/*
 * Loads the dynamic setup limits of one measurement into DataCache. Whenever the related machine's
 * state changes, it derives the scalar limits for that state and stores them under a second key of
 * type IDynamicLimits. The constructor attaches the state-change handler, which does nothing until
 * AssureUpdate has cached a setup with at least one limit band. AssureUpdate then runs the handler
 * once itself, so the derived limits exist before the first state change. DynamicLimits and
 * IsLoaded both read the setup-limits entry.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector;
using DataCache = NorsaVex.Compass.DataCollector.DataCollector.DataCache;
using MachineState = NorsaVex.Compass.DataModel.MachineState;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Provider class for DynamicLimits
    /// </summary>
    public class DynamicLimitProvider:DataCollector.DataCollector.ProviderBase
    {
        #region Privates

        /// <summary>
        /// The measurement's PlotKey keys both cache entries, and its Server selects the list of
        /// machine-state names.
        /// </summary>
        private readonly NodeKey measKey;
        private readonly ITreeElement machine;

        private readonly MachineStateProvider machineStateProvider;
        #endregion

        #region Ctor.
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicLimitProvider"/> class.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="machine">The machine.</param>
        public DynamicLimitProvider(ITreeElement measurement, ITreeElement machine)
        {
            measKey = measurement.PlotKey;
            this.machine = machine;
            cacheKey = new CacheKey(typeof (DynamicSetupLimits), measKey.ToString());
            // From here on, every state change reported by this provider runs
            // MachineStateProviderMStateChanged.
            machineStateProvider=new MachineStateProvider(machine);
            machineStateProvider.mStateChanged+=MachineStateProviderMStateChanged;
        }

        private void MachineStateProviderMStateChanged(object sender, EventArgs e)
        {
            if(!IsLoaded)
                return;
            var mstateName = machineStateProvider.MachineStateName;
            // The id stays -1 when no definition matches the current name, and the range check
            // below rejects it.
            int msId = -1;
            // The loop does not stop at the first match, so with duplicate names the last matching
            // definition wins.
            foreach (
                MachineStateDefinition mdef in
                    MachineState.Instance.GetGlobalMachineStateNames(measKey.Server))
            {
                if (mdef.MachineStateName == mstateName)
                    msId = mdef.MachineStateId;
            }
            // Only ids 1 to 5 are used. For any other id, whatever IDynamicLimits entry is already
            // cached stays in place.
            if(msId <=0 || msId >= 6)
                return;
            var l = new ScalarLimits();
            // Each of the four bands follows the same rule. A missing band, or a limit that is
            // disabled for this state, gives InvalidValue; otherwise the configured value is used.
            // For example, an AlarmHigh limit enabled for state 2 with 7.5 gives high = 7.5.
            l.highHigh = DynamicLimits.DangerHigh == null ? (float) MeasurementValue.InvalidValue : DynamicLimits.DangerHigh.GetLimit(msId).Enable ? DynamicLimits.DangerHigh.GetLimit(msId).Value : (float)MeasurementValue.InvalidValue;
            l.high = DynamicLimits.AlarmHigh == null ? (float) MeasurementValue.InvalidValue : DynamicLimits.AlarmHigh.GetLimit(msId).Enable ? DynamicLimits.AlarmHigh.GetLimit(msId).Value : (float)MeasurementValue.InvalidValue;
            l.low = DynamicLimits.AlarmLow == null ? (float) MeasurementValue.InvalidValue : DynamicLimits.AlarmLow.GetLimit(msId).Enable ? DynamicLimits.AlarmLow.GetLimit(msId).Value : (float)MeasurementValue.InvalidValue;
            l.lowLow = DynamicLimits.DangerLow == null ? (float) MeasurementValue.InvalidValue : DynamicLimits.DangerLow.GetLimit(msId).Enable ? DynamicLimits.DangerLow.GetLimit(msId).Value : (float)MeasurementValue.InvalidValue;
            // The reference limit is never dynamic and is always set invalid.
            l.@ref = (float) MeasurementValue.InvalidValue;
            // The derived limits are wrapped as a single-element array.
            var dyn = new LimitsHandler(new []{l});
            if (IsLoaded)
            {
                DataCollector.DataCollector.DataCache.Insert(
                    new CacheKey(typeof (IDynamicLimits), measKey.ToString()), dyn);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Assures the update.
        /// </summary>
        public void AssureUpdate()
        {
            // Loads the setup synchronously from the setup service; a null result leaves the cache
            // untouched.
            DynamicSetupLimits dyn = DataModelSubsystem.SetupService.RemoteLoadGeneric(measKey);
            if(null==dyn)
                return;
            // A setup with no band at all is not cached. IsLoaded then stays false, and the
            // state-change handler keeps returning early.
            if (null == dyn.AlarmHigh
                && null == dyn.DangerHigh
                && null == dyn.AlarmLow
                && null == dyn.DangerLow)
                return;
            DataCollector.DataCollector.DataCache.Insert(cacheKey, dyn);
            // Called directly so the derived limits match the current machine state without
            // waiting for a change event.
            MachineStateProviderMStateChanged(this,EventArgs.Empty);
        }

        #endregion
        #region Properties
        /// <summary>
        /// Gets the dynamic limits.
        /// </summary>
        /// <value>The dynamic limits.</value>
        public DynamicSetupLimits DynamicLimits
        {
            get
            {
                return DataCache.Get(cacheKey) as DynamicSetupLimits;
            }
        }

        /// <summary>
        /// IsLoaded
        /// </summary>
        public override bool IsLoaded
        {
            get { return DataCache.Get(cacheKey) is DynamicSetupLimits; }
        }
        #endregion
    }
}
