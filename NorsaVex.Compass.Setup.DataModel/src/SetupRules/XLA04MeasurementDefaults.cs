/*
 * These six rules fill in measurement defaults for SM-610-A04 channels: vibration, harmonics,
 * axial position, dual expansion, eccentricity and tachometer measurements. Each ExecuteRule
 * defers to the base rule and then filters on which channel task sent the event, so it acts on a
 * null sender or on a change of the relevant task. Most write a keyed limit-default set followed
 * by explicit parameter values. The vibration rule also sets ResVisible on the owning measurement,
 * and the harmonics rule bases its choices on the measurement type and rewrites the description.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLA04VibrationMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA04VibrationMeasurementDefaultRule()
			: base()
		{
			ID = "A04 Vibration Measurement Defaults";
			Description = "Sets Defaults in Vibration Measurements of Vibration Channels in SM-610-A04/A05";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			// The owner's Index decides which task governs this measurement: 0 reads
			// MainChannelTask and 2 reads SecChannelTask. The sender filter only rejects a
			// mismatch at those two indices. At any other index a non-null sender passes it and is
			// then rejected by the index check below.
			int index = _Owner.Index;
			if (sender != null && ((index == 0 && sender != MainChannelTask) || (index == 2 && sender != SecChannelTask)))
			{
				ShowCallbackTerminated("No relevant change, ignored");
				return false;
			}
			string taskString = string.Empty;
			if (index == 0)
				taskString = GetTaskString(MainChannelTask);
			else if (index == 2)
				taskString = GetTaskString(SecChannelTask);
			else
			{
				ShowCallbackTerminated("Change ignored, inapplicable index");
				return false;
			}
			ShowProgress("Finding Task " + taskString);

			// Each ISO task shares one key with its Var counterpart. ResVisible is set false only
			// for the B variants and true for the A and single tasks. For example, Dual_Case_Var_B
			// applies A04:Dual_Case_B and sets ResVisible false.
			switch (taskString)
			{
				// The empty and generic tasks do not touch ResVisible, so it keeps whatever value
				// it had.
				case "":
					SetLimitDefaults("A04:EmptyVibration");
					SetParameterPhysical("MeasTime", null, 1.0);
					break;
				case "SingleVibration":
				case "GenericVibrationA":
				case "GenericVibrationB":
					SetLimitDefaults("A04:GenericVibration");
					break;
				case "Dual_Shaft_ISO_A":
				case "Dual_Shaft_Var_A":
					SetLimitDefaults("A04:Dual_Shaft_A");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				case "Dual_Shaft_ISO_B":
				case "Dual_Shaft_Var_B":
					SetLimitDefaults("A04:Dual_Shaft_B");
					(_Owner as CLPrimaryMeasurement).ResVisible = false;
					break;
				case "Single_Shaft_ISO":
				case "Single_Shaft_Var":
					SetLimitDefaults("A04:Single_Shaft");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				case "Dual_Case_ISO_A":
				case "Dual_Case_Var_A":
					SetLimitDefaults("A04:Dual_Case_A");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				case "Dual_Case_ISO_B":
				case "Dual_Case_Var_B":
					SetLimitDefaults("A04:Dual_Case_B");
					(_Owner as CLPrimaryMeasurement).ResVisible = false;
					break;
				case "Single_Case_ISO":
				case "Single_Case_Var":
					CLLookupParameter lookUnit = GetLookupParameter("Unit");
					// A04:Single_Case_Default is used only on a run with a null sender whose Unit
					// lookup id is "mm/s". A task-change event, any other unit or a missing Unit
					// parameter gets A04:Single_Case.
					if (sender == null && lookUnit != null && lookUnit.LookupId == "mm/s")
						SetLimitDefaults("A04:Single_Case_Default");
					else
						SetLimitDefaults("A04:Single_Case");
					(_Owner as CLPrimaryMeasurement).ResVisible = true;
					break;
				default:
					ShowCallbackTerminated("ChannelTask change ignored, unknown Task " + taskString);
					return false;
			}

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA04HarmonicsMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA04HarmonicsMeasurementDefaultRule()
			: base()
		{
			ID = "A04 Harmonics Measurement Defaults";
			Description = "Sets Defaults in Harmonics Measurements of Vibration Channels in SM-610-A04";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			// The rule is triggered by the auxiliary task. The rest of the method is driven by the
			// owner's MeasurementType, not by a task string.
			if (sender != null && sender != AuxChannelTask)
			{
				ShowCallbackTerminated("ChannelTask change ignored");
				return false;
			}

			// MeasurementType is turned into its name, such as "PM_X2PH". That name is tested for
			// "PH" to spot phase items and then matched in the description switch below.
			string taskString = (_Owner as CLPrimaryMeasurement).MeasurementType.ToString();
			ShowProgress("Finding MeasType " + taskString);

			// Check for Phase PopItems
			if (taskString.Contains("PH"))
			{
				// Phase items get their own set and then AL 10, DL 0 and a lower scale of -180.0,
				// all with no unit. The Case or Shaft split below is skipped for them.
				SetLimitDefaults("A04:HarmonicsPhase");
				SetParameterPhysical("AL_LimitValue", null, 10);
				SetParameterPhysical("DL_LimitValue", null, 0);
				SetParameterPhysical("LowerScale", null, -180.0);
			}
			// Find Limits by MeasTask
			else if (MainChannelTask != null && MainChannelTask.LookupId != null && MainChannelTask.LookupId.Contains("Case"))
				SetLimitDefaults("A04:Harmonics_Case");
			else
				SetLimitDefaults("A04:Harmonics_Shaft");
			// Special Description Handling
			string desc = string.Empty;
			// Only the listed types get a new description. Any other type leaves desc empty, so
			// the Description parameter keeps its current value. For example, PM_X1MA becomes "1'
			// Order Magnitude".
			switch (taskString)
			{
				case "PM_X1MA":
					desc = "1' Order Magnitude";
					break;
				case "PM_X1PH":
					desc = "1' Order Phase";
					break;
				case "PM_X2MA":
					desc = "2' Order Magnitude";
					break;
				case "PM_X2PH":
					desc = "2' Order Phase";
					break;
				case "PM_X3MA":
					desc = "3' Order Magnitude";
					break;
				case "PM_X3PH":
					desc = "3' Order Phase";
					break;
				case "PM_X4MA":
					desc = "4' Order Magnitude";
					break;
				case "PM_X4PH":
					desc = "4' Order Phase";
					break;
				case "PM_XXMA":
					desc = "X' Order Magnitude";
					break;
				case "PM_XXPH":
					desc = "X' Order Phase";
					break;
				case "PM_XYMA":
					desc = "Y' Order Magnitude";
					break;
				case "PM_XYPH":
					desc = "Y' Order Phase";
					break;
				case "PM_RES":
					desc = "Residual rms Value";
					break;
				case "PM_RMS":
					desc = "Overall rms Value";
					break;
			}
			if (desc != null && desc.Length > 0)
				GetParameterBase("Description").Val = desc;

			// Only the first-order magnitude gets the Peak-Peak detector; every other type leaves
			// Detector as it was.
			if (taskString == "PM_X1MA")
				SetLookupParameter("Detector", null, "Peak-Peak");

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA04AxialPositionMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA04AxialPositionMeasurementDefaultRule()
			: base()
		{
			ID = "A04 AxialPosition Measurement Defaults";
			Description = "Sets Defaults in Measurements of AxialPosition Channel in SM-610-A04/A06";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			if (sender != null && sender != MainChannelTask)
			{
				ShowCallbackTerminated("No ChannelTask change, ignored");
				return false;
			}

			SetLimitDefaults("A04:AxialPosition");
			// Unit is read after the limit defaults and used only for the zero Offset. MeasTime is
			// written without a unit.
			string unit = GetLookupParameter("Unit").Val;
			SetParameterPhysical("MeasTime", null, 1.0);
			SetParameterPhysical("Offset", unit, 0.0);

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA04DualExpansionMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA04DualExpansionMeasurementDefaultRule()
			: base()
		{
			ID = "A04 DualExpansion Measurement Defaults";
			Description = "Sets Defaults in Measurements of DualExpansion Channel in SM-610-A04/A06";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			if (sender != null && sender != MainChannelTask)
			{
				ShowCallbackTerminated("No ChannelTask change, ignored");
				return false;
			}

			SetLimitDefaults("A04:DualExpansion");
			// This rule combines the axial-position values (MeasTime and Offset) with the display
			// settings of the A01 dual-expansion rule. Both Offset and DisplacementZeroOffset use
			// the unit read after SetLimitDefaults.
			string unit = GetLookupParameter("Unit").Val;
			SetParameterPhysical("MeasTime", null, 1.0);
			SetParameterPhysical("Offset", unit, 0.0);
			SetLookupParameter("DisplMode", null, "Position/Expansion");
			SetLookupParameter("DisplDirection", null, "Normal");
			SetParameterPhysical("DisplConeAngle", null, 14.0);
			SetParameterPhysical("DisplacementZeroOffset", unit, 0.0);

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA04EccentricityMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA04EccentricityMeasurementDefaultRule()
			: base()
		{
			ID = "A04 Eccentricity Measurement Defaults";
			Description = "Sets Defaults in Measurements of Eccentricity Channel in SM-610-A04";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			if (sender != null && sender != MainChannelTask)
			{
				ShowCallbackTerminated("No ChannelTask change, ignored");
				return false;
			}

			// Beyond the limit set, this rule clears the TriggerSource reference and fixes
			// RiseTime at 0.003, TimeOut at 3.0 and the Average count at 1. Only Offset carries
			// the unit.
			SetLimitDefaults("A04:Eccentricity");
			string unit = GetLookupParameter("Unit").Val;
			SetParameterPhysical("MeasTime", null, 1.0);
			SetParameterPhysical("Offset", unit, 0.0);
			(GetParameterBase("TriggerSource") as CLIndexReferenceParameter).Reference = null;
			SetParameterPhysical("RiseTime", null, 0.003);
			SetParameterPhysical("TimeOut", null, 3.0);
			(GetParameterBase("Average") as CLIntegerParameter).I = 1;
			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA04TachometerMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA04TachometerMeasurementDefaultRule()
			: base()
		{
			ID = "A04 Tachometer Measurement Defaults";
			Description = "Sets Defaults in Measurements of Tachometer Channel in SM-610-A04/A05/A06";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			if (sender != null && sender != MainChannelTask)
			{
				ShowCallbackTerminated("No ChannelTask change, ignored");
				return false;
			}

			SetLimitDefaults("A04:Tachometer");
			// Unit is used only for the AL and DL limit values of 100 and 30. MeasTime, TimeOut,
			// TachoLevel and TachoHysteresis go through SetParameterDouble as plain numbers, and
			// the multiplier and divider are both reset to 1.
			string unit = GetLookupParameter("Unit").Val;
			(GetParameterBase("Multiplier") as CLIntegerParameter).I = 1;
			(GetParameterBase("Divider") as CLIntegerParameter).I = 1;
			SetParameterDouble("MeasTime", 0.5);
			SetParameterDouble("TimeOut", 1.0);
			SetLookupParameter("TachoTriggerMode", null, "Auto");
			SetParameterDouble("TachoLevel", -15.0);
			SetParameterDouble("TachoHysteresis", 1.5);
			SetLookupParameter("TachoSignalSlope", null, "Falling");
			SetParameterPhysical("AL_LimitValue", unit, 100);
			SetParameterPhysical("DL_LimitValue", unit, 30);
			ShowCallbackEnded();
			return true;
		}
	}
}
