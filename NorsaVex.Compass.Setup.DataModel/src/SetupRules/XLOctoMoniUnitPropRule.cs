using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Rule to assign the MeasurementUnit to all limits.
    /// </summary>
    public class XLOctoMoniUnitPropRule : XlOctoPhysicalRangeRules
    {
        /// <summary>
        /// No parameters.
        /// </summary>
        public XLOctoMoniUnitPropRule()
        {
            ID = "Octo Monitor Unit Propagation";
            Description = "Copies the Unit to all parameters.";
        }

        /// <summary>
        /// Bind events.
        /// </summary>
        public override void ActivateRule()
        {
            // do nothing if we are already active
            if (_IsActive)
                return;
            // validate finding all params and binding events
            base.ActivateRule();
            if (_IsActive == false)
                return;
            // we are all set up trigger ourselves:
            ExecuteRule(null, EventArgs.Empty);
        }

        /// <summary>
        /// Unbind events.
        /// </summary>
        public override void DeactivateRule()
        {
            // do nothing if we are not already active
            if (!_IsActive)
                return;
            base.DeactivateRule();
        }

        /// <summary>
        /// Implement basic rule.
        /// </summary>
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            // call base checks first.
            if (base.ExecuteRule(sender, args) == false)
                return false;
            // Without a unit lookup there is nothing to copy, so the rule reports failure and
            // changes no parameter.
            if (MeasurementUnit == null)
                return false;
            // this is a lengthy process
            ShowExecuteCallback(sender);
            // we allow recall as lookups change
            base.ExecuteRule(sender, args);
            // get the target unit string form the MeasurementUnit Lookup parameter
            string targetUnit = MeasurementUnit.LookupId;
            // The displayed value of the lookup is what becomes the unit; the lookup id is read
            // but not applied.
            string tUnit = MeasurementUnit.Val;
            // set all parameters in our sets to this unit:
            foreach (LimitParams lim in OctoLimits)
            {
                // Entries whose limits were not found in the owner's list stay null and are
                // skipped, so a partial module still gets its units.
                if (lim.DangerLimitParam != null)
                    lim.DangerLimitParam.Unit = tUnit;
                if (lim.AlertLimitParam != null)
                    lim.AlertLimitParam.Unit = tUnit;
            }
            // Pairs with the progress display opened above; each success path closes it before
            // returning.
            ShowCallbackEnded();
            return true;
        }
    }
}
