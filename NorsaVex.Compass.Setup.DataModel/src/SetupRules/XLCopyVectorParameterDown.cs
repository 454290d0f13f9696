/*
 * Copies the vector parameters from the machine state down to the measurement: all values once on
 * activation, then each state parameter whenever it raises ValueChanged.
 */
using System;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLCopyVectorParameterDown : XLCopyVectorParameterBase
	{
		public XLCopyVectorParameterDown () : base()
		{
			ID			= "Copy Vector Measurement Parameters down";
			Description	= "Copies Vector Measurement Parameters from the MachineState.";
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
				InitializeParameters();
				// Only the state side is watched, so edits on the measurement are not pushed back
				// by this rule.
				ConnectParameterList(StateParameters);
			}
		}

		public override void DeactivateRule ()
		{
			if (!_IsActive)
				return;

			// Runs before base.DeactivateRule clears StateParameters; in the other order the
			// handlers would stay attached.
			DisconnectParameterList(StateParameters);

			base.DeactivateRule ();
		}

		public override bool ExecuteRule (object sender, EventArgs args)
		{
			if (!base.ExecuteRule (sender, args))
				return false;

			CLParameterBase Src = sender as CLParameterBase;

			if (Src != null)
			{
				// A counterpart is found only when the parameter's Name equals the ParamNames
				// entry it was stored under; entries removed for vector phase or resonance give
				// null and are skipped.
				CLParameterBase Dest = MeasParameters[Src.Name] as CLParameterBase;
				if (Dest != null)
					Dest.Val = Src.Val;
			}

			ShowCallbackEnded ();
			return true;
		}

		public void InitializeParameters ()
		{
			foreach (CLParameterBase Src in StateParameters.Values)
			{
				CLParameterBase Dest = MeasParameters[Src.Name] as CLParameterBase;
				if (Dest != null)
					Dest.Val = Src.Val;
			}
		}

	} // class XLCopyVectorParameterDown
} // namespace NorsaVex.Compass.Setup.DataModel.SetupRules
