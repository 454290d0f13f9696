/*
 * Sets unit and limit ranges on the danger and alert high and low limits and on Reference of a
 * calculated measurement, substituting "°" for offset-phase subtypes. It adds the
 * MeasurementSubtype parameter to the base triggers: the parameter is resolved before base
 * activation and subscribed after it, and the rule is then applied once.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.SetupRules;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLcmAdaptedMonitorRangeRule : XLPhysicalRangeRules
    {
        // the measurement subtype decides whether the unit is forced to "°" for offset phases
        protected CLLookupParameter MeasurementSubtype;

        public XLcmAdaptedMonitorRangeRule()
            : base()
        {
            ID = "Calculated Measurement Monitor Unit Propagation";
            Description = "Sets Unit and Value Range in Calculated Measurement (cm) Monitor Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive) return;
            // Resolved before base.ActivateRule, so a missing subtype stops activation before any
            // base subscription is made.
            MeasurementSubtype = GetLookupParameter("MeasurementSubtype");
            if (MeasurementSubtype == null)
            {
                ShowActivateTerminated("No Parameter for MeasurementType found");
                _IsActive = false;
                return;
            }

            base.ActivateRule();
            if (!_IsActive) return;

            // Subscribed only after the base has succeeded, so a failed base activation leaves no
            // handler on the subtype.
            MeasurementSubtype.ValueChanged += new EventHandler(TriggerRule);

            ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive) return;
            // Removed before the base tears down its own subscriptions.
            if (MeasurementSubtype != null)
                MeasurementSubtype.ValueChanged -= new EventHandler(TriggerRule);

            base.DeactivateRule();
        }

        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base rule and test if meas visible changed
            if (!base.ExecuteRule(sender, args)) return false;

            // get Unit or set to "°" if needed
            string unit = MeasurementUnit.Val;
            string measSubtype = MeasurementSubtype.LookupId;
            // Offset phases always use "°": the parameters get that unit and, when the measurement
            // is visible, used and not on a process channel, limits of -360..360. Otherwise the ""
            // fallback gives ±99999.
            if ((measSubtype == "RotorOffsetPhase") ||
                (measSubtype == "StatorOffsetPhase"))
                unit = "°";

            // set ranges...
            double upperLimit = GetUpperLimit(unit);
            double lowerLimit = GetLowerLimit(unit);

            SetParameterRange("DH_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AH_LimitValue", unit, lowerLimit, upperLimit);

            // Reference gets the same limit span as the alarm limits.
            SetParameterRange("Reference", unit, lowerLimit, upperLimit);

            SetParameterRange("DL_LimitValue", unit, lowerLimit, upperLimit);
            SetParameterRange("AL_LimitValue", unit, lowerLimit, upperLimit);

            ShowCallbackEnded();
            return true;
        }
    }
}
