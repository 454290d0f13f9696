/*
 * Sets the conversion mode of the process monitor parameters from both the channel task and the
 * sensor type. The base activation already subscribes to SensorType; this class adds a
 * subscription to the channel's task parameter and then runs once. ExecuteRule chooses None only
 * for a process channel task combined with a ProcessSensor, and Rounded otherwise.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLVariableProcessMonitorConversionRule : XLProcessMonitorConversionRule
    {
        protected CLParameterBase ChannelType;

        public XLVariableProcessMonitorConversionRule()
        {
            ID = "Variable Process Monitor Limit Conversion";
            Description = "Disables Auto-Conversion in Variable Process Monitor Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;

            base.ActivateRule();
            if (!_IsActive)
                return;

            // Tries MainChannelTask, then ChannelTask, then ChannelType and keeps the first one
            // found; if none exists, activation ends.
            ChannelType = this.GetParameterBase(Channel, "MainChannelTask");
            if (ChannelType == null)
                ChannelType = this.GetParameterBase(Channel, "ChannelTask");
            if (ChannelType == null)
                ChannelType = this.GetParameterBase(Channel, "ChannelType");

            if (ChannelType == null)
            {
                this.ShowActivateTerminated(
                    "No Parameter for ChannelType found in channel");
                _IsActive = false;
                return;
            }

            ChannelType.ValueChanged += new EventHandler(this.TriggerRule);
            ExecuteRule(null, EventArgs.Empty);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;
            if (ChannelType != null)
                ChannelType.ValueChanged -= new EventHandler(this.TriggerRule);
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

            EConversionType current = GetParameterConversion(ParameterList[0]);
            EConversionType newType = EConversionType.Rounded;

            // Stays empty when the parameter is neither lookup type, which leads to Rounded below.
            string tasktype = string.Empty;

            if (ChannelType is CLLookupParameter)
                tasktype = (ChannelType as CLLookupParameter).LookupId;
            else if (ChannelType is CLChannelTaskReferenceParameter)
                tasktype = (ChannelType as CLChannelTaskReferenceParameter).LookupId;

            // Example: task ProcessVariable with sensor ProcessSensor gives None; task
            // ProcessInput with any other sensor, or any other task, keeps Rounded.
            if (tasktype == "ProcessInput" || tasktype == "ProcessVariable")
            {
                if (SensorType.LookupId == "ProcessSensor")
                    newType = EConversionType.None;
            }

            // Only the Offset mode is compared; if it already equals the target, the other ten
            // parameters are left as they are and no notification is shown.
            if (current == newType) // no change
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
