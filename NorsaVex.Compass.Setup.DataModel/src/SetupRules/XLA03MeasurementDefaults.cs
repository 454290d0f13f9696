/*
 * These three rules fill in measurement defaults for SM-610-A03 vibration, harmonics and
 * axial-position measurements. Each defers to the base rule, ignores a non-null sender other than
 * the task it watches, and applies a keyed limit-default set before reporting the end of the
 * callback. The vibration rule reuses A01 keys for the empty and generic tasks, but uses A03 keys
 * for the four dual ISO tasks.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLA03VibrationMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA03VibrationMeasurementDefaultRule()
			: base()
		{
			ID = "A03 Vibration Measurement Defaults";
			Description = "Sets Defaults in Measurements of Vibration Channels in SM-610-A03";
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

			string taskString = GetTaskString(MainChannelTask);

			// Only the empty, generic and dual ISO tasks are handled. The single and variable
			// tasks that the A01 or A02 rules accept fall to the default branch here and return
			// false.
			switch (taskString)
			{
				case "":
					SetLimitDefaults("A01:EmptyVibration");
					SetParameterPhysical("MeasTime", null, 1.0);
					break;
				case "SingleVibration":
				case "GenericVibrationA":
				case "GenericVibrationB":
					SetLimitDefaults("A01:GenericVibration");
					break;
				case "Dual_Shaft_ISO_A":
					SetLimitDefaults("A03:Dual_Shaft_ISO_A");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Case_ISO_A":
					SetLimitDefaults("A03:Dual_Case_ISO_A");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Shaft_ISO_B":
					SetLimitDefaults("A03:Dual_Shaft_ISO_B");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Case_ISO_B":
					SetLimitDefaults("A03:Dual_Case_ISO_B");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				default:
					ShowCallbackTerminated("Could not recognize ChannelTask " + GetTaskString(MainChannelTask));
					return false;
			}

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA03HarmonicsMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA03HarmonicsMeasurementDefaultRule()
			: base()
		{
			ID = "A03 Harmonics Measurement Defaults";
			Description = "Sets Defaults in Harmonics Measurements of Vibration Channels in SM-610-A03";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			// The rule is triggered by the auxiliary task, but its key comes from MainChannelTask.
			// For example, a main task of "Single_Shaft_Var" is found in the first substring list
			// and gives A03:Harmonics_S, and a missing main task also falls back to
			// A03:Harmonics_S.
			if (sender != null && sender != AuxChannelTask)
			{
				ShowCallbackTerminated("ChannelTask change ignored");
				return false;
			}

			if (MainChannelTask == null)
				SetLimitDefaults("A03:Harmonics_S");
			else if ("Single_Shaft_Var,Dual_Shaft_ISO_A,Dual_Shaft_ISO_B".Contains(MainChannelTask.LookupId))
				SetLimitDefaults("A03:Harmonics_S");
			else if ("Single_Case_Var,Dual_Case_ISO_A,Dual_Case_ISO_B".Contains(MainChannelTask.LookupId))
				SetLimitDefaults("A03:Harmonics_C");
			else
			{
				// A main task id found in neither list, such as a generic vibration task, stops
				// the rule with false and no harmonics set.
				ShowCallbackTerminated("Could not recognize ChannelTask " + GetTaskString(MainChannelTask));
				return false;
			}
			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA03AxialPositionMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA03AxialPositionMeasurementDefaultRule()
			: base()
		{
			ID = "A03 AxialPosition Measurement Defaults";
			Description = "Sets Defaults in Measurements of AxialPosition Channel in SM-610-A03";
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

			// Axial position gets one fixed set, whatever task is selected.
			SetLimitDefaults("A03:AxialPosition");

			ShowCallbackEnded();
			return true;
		}
	}
}
