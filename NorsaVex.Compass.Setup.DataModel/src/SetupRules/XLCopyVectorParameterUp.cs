/*
 * Copies the vector parameters from the measurement up to the machine state. On activation it
 * copies only under the conditions in InitializeParameters, and after that on every ValueChanged
 * of a measurement parameter.
 */
using System;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLCopyVectorParameterUp : XLCopyVectorParameterBase
	{
		public XLCopyVectorParameterUp () : base()
		{
			ID			= "Copy Vector Measurement Parameters up";
			Description	= "Copies Vector Measurement Parameters to the MachineState.";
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
				ConnectParameterList(MeasParameters);
			}
		}

		public override void DeactivateRule ()
		{
			if (!_IsActive)
				return;

			DisconnectParameterList(MeasParameters);

			base.DeactivateRule ();
		}

		public override bool ExecuteRule (object sender, EventArgs args)
		{
			if (!base.ExecuteRule (sender, args))
				return false;

			CLParameterBase Src = sender as CLParameterBase;

			if (Src != null)
			{
				CLParameterBase Dest = StateParameters[Src.Name] as CLParameterBase;
				if (Dest != null)
					Dest.Val = Src.Val;
			}

			ShowCallbackEnded ();
			return true;
		}

		public void InitializeParameters ()
		{
			// Applies while the state's Unit is still empty; Unit is then taken from this
			// measurement, unless it was removed for a vector phase measurement.
			if (IsFirstVectorMagnitude())
			{
				// If we're initializing a new MachineState, try to copy Unit from the first MACQR/VRES
				CLParameterBase Dest = StateParameters[EMeasurementParameterNames.Unit.ToString()] as CLParameterBase;
				if (Dest != null)
				{
					CLParameterBase Src = MeasParameters[Dest.Name] as CLParameterBase;
					if (Src != null)
						Dest.Val = Src.Val;
				}
			}

			// A full copy happens only when no sibling is a vector measurement, so a later
			// measurement does not overwrite the state at activation. The first vector measurement
			// in a state with an empty Unit runs both blocks and writes Unit twice with the same
			// value.
			if (IsFirstVectorMeasurement())
			{
				// Synchronize parameters with MachineState
				foreach (CLParameterBase Src in MeasParameters.Values)
				{
					CLParameterBase Dest = StateParameters[Src.Name] as CLParameterBase;
					if (Dest != null)
						Dest.Val = Src.Val;
				}
			}
		}
	} // class XLCopyVectorParameterUp
} // namespace NorsaVex.Compass.Setup.DataModel.SetupRules
