using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// Process sensors get no conversion; every other sensor type gets rounded conversion.
    /// </summary>
    public class XLStandardProcessMonitorConversionRule : XLProcessMonitorConversionRule
    {
        public XLStandardProcessMonitorConversionRule()
        {
            ID = "Standard Process Monitor Limit Conversion";
            Description = "Disables Auto-Conversion in Process Monitor Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            base.ActivateRule();
            if (!_IsActive)
                return;

            // Fire the first time
            ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;
            // Also removed in the base, so the handler is taken off twice.
            if (this.SensorType != null)
                this.SensorType.ValueChanged -= new EventHandler(this.TriggerRule);
            base.DeactivateRule();
        }

        //
        // Force Conversion Mode for all ParameterList
        // settings depending on sensor type
        //
        public override bool ExecuteRule(object sender, EventArgs args)
        {
            if (!base.ExecuteRule(sender, args))
                return false;

            // If Offset is absent, None is read here; every parameter is compared below.
            EConversionType current = GetParameterConversion(ParameterList[0]);
            EConversionType newType = EConversionType.Rounded;

            if (SensorType.LookupId == "ProcessSensor")
                newType = EConversionType.None;

            // Skips writes and notification when every parameter's mode already matches.
            bool changed = current != newType;
            foreach (string a in ParameterList)
                if (GetParameterConversion(a) != newType)
                    changed = true;
            if (!changed) // no change
                return true;

            foreach (string a in ParameterList)
                this.SetParameterConversion(a, newType);

            //
            // End User Notification
            //
            ShowCallbackEnded();
            return true;
        }
    }
}
