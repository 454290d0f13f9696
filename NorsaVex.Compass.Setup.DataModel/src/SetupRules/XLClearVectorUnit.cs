/*
 * Clears the owner measurement's Unit parameter to an empty string once, at the moment the rule is
 * activated. It inherits the parameter tables from XLCopyVectorParameterBase but attaches no
 * change handlers. It therefore runs again only when ExecuteRule or TriggerRule is called
 * directly.
 */
using System;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLClearVectorUnit : XLCopyVectorParameterBase
	{
		public XLClearVectorUnit () : base()
		{
			ID			= "Clear Vector Unit in MachineState";
			Description	= "Clears the Vector Measurement Unit Parameter in MachineState.";
		}

		public override void ActivateRule ()
		{
			if (_IsActive)
				return;

			base.ActivateRule ();

			if (!_IsActive)
				return;

			if (_IsActive)
			{
				// A null sender makes the trace read just "triggered."
				ExecuteRule (null, EventArgs.Empty);
			}
		}

		public override void DeactivateRule ()
		{
			if (!_IsActive)
				return;

			base.DeactivateRule ();
		}

		public override bool ExecuteRule (object sender, EventArgs args)
		{
			if (!base.ExecuteRule (sender, args))
				return false;

			CLParameterBase unit = GetParameterBase(EMeasurementParameterNames.Unit.ToString());
			if (unit != null)
				unit.Val = string.Empty;

			ShowCallbackEnded ();
			return true;
		}
	} // class XLClearVectorUnit
} // namespace NorsaVex.Compass.Setup.DataModel.SetupRules
