/*
 * Shared base for rules that force the conversion mode of a fixed group of process monitor
 * parameters. ActivateRule resolves the channel of the owning primary measurement and its
 * SensorType, then subscribes TriggerRule so sensor type changes reach the subclass ExecuteRule
 * overrides; this class runs nothing itself. The two helpers read and write the Conversion of a
 * named physical parameter on the owner.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    public class XLProcessMonitorConversionRule : XLBusinessRule
    {
        protected CLChannel Channel;
        protected CLLookupParameter SensorType;

        /// <summary>
        /// Eleven names treated as one group; subclasses read index 0, Offset, as the
        /// representative current mode, so its position matters.
        /// </summary>
        protected string[] ParameterList = new string[] {
            "Offset", "UpperScale", "LowerScale", "DH_LimitValue",
            "AH_LimitValue", "Hysteresis_High", "DL_LimitValue",
            "AL_LimitValue","Hysteresis_Low","Reference","Deadband" };

        public XLProcessMonitorConversionRule()
        {
            ID = "Base class for Process Monitor Limit Conversion";
            Description = "Disables Auto-Conversion in Process Monitor Parameters.";
        }

        public override void ActivateRule()
        {
            if (_IsActive)
                return;
            base.ActivateRule();
            if (!_IsActive)
                return;

            Channel = (_Owner as CLPrimaryMeasurement)?.Channel;
            if (Channel == null)
            {
                this.ShowActivateTerminated("Can't reach my own channel");
                _IsActive = false;
                return;
            }

            SensorType = GetLookupParameter(Channel, "SensorType");
            if (SensorType == null)
            {
                this.ShowActivateTerminated("Parameter 'SensorType' not available in channel");
                _IsActive = false;
                return;
            }

            SensorType.ValueChanged += new EventHandler(this.TriggerRule);
        }

        public override void DeactivateRule()
        {
            if (!_IsActive)
                return;

            if (SensorType != null)
                SensorType.ValueChanged -= new EventHandler(this.TriggerRule);

            base.DeactivateRule();
        }

        /// <summary>
        /// Returns None when there is no owner or the named entry is null or not a
        /// CLPhysicalParameter, so a missing parameter reads the same as one set to None.
        /// </summary>
        protected EConversionType GetParameterConversion(string name)
        {
            if (_Owner == null)
                return EConversionType.None;

            CLPhysicalParameter p = _Owner.ParameterList[name] as CLPhysicalParameter;
            if (p == null)
                return EConversionType.None;

            return p.Conversion;
        }

        /// <summary>
        /// Uses the same lookup as the getter; missing or non-physical entries are skipped
        /// silently, so a group write carries on past absent names.
        /// </summary>
        protected void SetParameterConversion(string name, EConversionType conversion)
        {
            if (_Owner == null)
                return;

            CLPhysicalParameter p = _Owner.ParameterList[name] as CLPhysicalParameter;
            if (p == null)
                return;

            p.Conversion = conversion;
        }
    }
}
