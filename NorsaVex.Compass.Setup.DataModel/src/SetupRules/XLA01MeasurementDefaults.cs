/*
 * These rules fill in measurement defaults for SM-610-A01 channels when a rule runs. Each
 * ExecuteRule first defers to the base rule, then ignores a non-null sender that is not the
 * channel task it watches, applies a limit-default set chosen by a fixed key, and writes a few
 * parameters by name. The vibration, axial-position and dual-expansion rules react to the main
 * channel task. The harmonics rule reacts to the auxiliary task but takes its key from the main
 * task. Every path past the base check ends with ShowCallbackTerminated and false or with
 * ShowCallbackEnded and true.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLA01VibrationMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA01VibrationMeasurementDefaultRule()
			: base()
		{
			ID = "A01 Vibration Measurement Defaults";
			Description = "Sets Defaults in Measurements of Vibration Channels in SM-610-A01";
		}

		/// <summary>
		/// Returns false without changing anything when the base rule declines, or when a non-null
		/// sender is some object other than MainChannelTask. A null sender skips that filter, so a
		/// run with no triggering object always reaches the task switch.
		/// </summary>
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

			// The task string picks the limit-default key and any extra values. For example,
			// "Single_Shaft_Var" applies A01:Single_Shaft_Var and then writes LowerLimit "1.00"
			// and UpperLimit "1000", while the dual ISO tasks only override LowerLimit with
			// "10.00".
			switch (taskString)
			{
				// An empty task string gets its own default set plus a MeasTime of 1.0, passed
				// with no unit.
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
					SetLimitDefaults("A01:Dual_Shaft_ISO_A");
					// The lookup overrides run after SetLimitDefaults, so these strings are the
					// values left in LowerLimit and UpperLimit when the case ends.
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Case_ISO_A":
					SetLimitDefaults("A01:Dual_Case_ISO_A");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Shaft_ISO_B":
					SetLimitDefaults("A01:Dual_Shaft_ISO_B");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Case_ISO_B":
					SetLimitDefaults("A01:Dual_Case_ISO_B");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Single_Shaft_Var":
					SetLimitDefaults("A01:Single_Shaft_Var");
					SetLookupParameter("LowerLimit", null, "1.00");
					SetLookupParameter("UpperLimit", null, "1000");
					break;
				case "Single_Case_Var":
					SetLimitDefaults("A01:Single_Case_Var");
					SetLookupParameter("LowerLimit", null, "1.00");
					SetLookupParameter("UpperLimit", null, "1000");
					break;
				// Any task not listed, including Single_Shaft_ISO and Single_Case_ISO, is
				// reported, and the rule returns false with no defaults applied.
				default:
					ShowCallbackTerminated("Could not recognize ChannelTask " + GetTaskString(MainChannelTask));
					return false;
			}

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA01HarmonicsMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA01HarmonicsMeasurementDefaultRule()
			: base()
		{
			ID = "A01 Harmonics Measurement Defaults";
			Description = "Sets Defaults in Harmonics Measurements of Vibration Channels in SM-610-A01/A02";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			// This rule listens to the auxiliary task rather than the main one: a non-null sender
			// other than AuxChannelTask is ignored, yet the key below still comes from
			// MainChannelTask.
			if (sender != null && sender != AuxChannelTask)
			{
				ShowCallbackTerminated("ChannelTask change ignored");
				return false;
			}

			// With no main task, the shaft harmonics set is used. Otherwise the lookup id is
			// searched for as a substring of a comma-separated list, so "Dual_Case_ISO_B" is not
			// found in the first list, is found in the second, and gives A01:Harmonics_C. An id
			// found in neither list stops the rule with false.
			if (MainChannelTask == null)
				SetLimitDefaults("A01:Harmonics_S");
			else if ("Single_Shaft_Var,Dual_Shaft_ISO_A,Dual_Shaft_ISO_B".Contains(MainChannelTask.LookupId))
				SetLimitDefaults("A01:Harmonics_S");
			else if ("Single_Case_Var,Dual_Case_ISO_A,Dual_Case_ISO_B".Contains(MainChannelTask.LookupId))
				SetLimitDefaults("A01:Harmonics_C");
			else
			{
				ShowCallbackTerminated("Could not recognize ChannelTask " + GetTaskString(MainChannelTask));
				return false;
			}
			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA01AxialPositionMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA01AxialPositionMeasurementDefaultRule()
			: base()
		{
			ID = "A01 AxialPosition Measurement Defaults";
			Description = "Sets Defaults in Measurements of AxialPosition Channel in SM-610-A01/A02";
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

			// Only the A01:AxialPosition set is applied; the value of the main task is not
			// inspected, only whether it was the sender.
			SetLimitDefaults("A01:AxialPosition");

			ShowCallbackEnded();
			return true;
		}
	}

	public class XLA01DualExpansionMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA01DualExpansionMeasurementDefaultRule()
			: base()
		{
			ID = "A01 DualExpansion Measurement Defaults";
			Description = "Sets Defaults in Measurements of DualExpansion Channel in SM-610-A01/A02/A03";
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

			SetLimitDefaults("A01:DualExpansion");
			// Unit is read after SetLimitDefaults, so the zero offset below is written in whatever
			// unit the Unit lookup holds at that point. The cone angle of 14.0 is passed with no
			// unit.
			string unit = GetLookupParameter("Unit").Val;
			SetLookupParameter("DisplMode", null, "Position/Expansion");
			SetLookupParameter("DisplDirection", null, "Normal");
			SetParameterPhysical("DisplConeAngle", null, 14.0);
			SetParameterPhysical("DisplacementZeroOffset", unit, 0.0);

			ShowCallbackEnded();
			return true;
		}
	}
}
