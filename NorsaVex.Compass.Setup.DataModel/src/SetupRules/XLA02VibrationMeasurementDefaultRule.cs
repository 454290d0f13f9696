/*
 * These defaults apply to SM-610-A02 vibration channels when the main channel task changes or when
 * the rule runs with a null sender. The method follows the same filter-then-switch pattern as the
 * A01 vibration rule and reuses A01 limit-default keys in every case. It differs in the tasks it
 * accepts and in the limit strings written after each set.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLA02VibrationMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA02VibrationMeasurementDefaultRule()
			: base()
		{
			ID = "A02 Vibration Measurement Defaults";
			Description = "Sets Defaults in Measurements of Vibration Channels in SM-610-A02";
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

			// Unlike A01, this switch also accepts Single_Shaft_ISO and Single_Case_ISO. The
			// variable tasks get LowerLimit "10.00" and UpperLimit "10000" instead of "1.00" and
			// "1000". Each override follows SetLimitDefaults, so its string is the value left
			// after the case.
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
				case "Single_Shaft_ISO":
					SetLimitDefaults("A01:Single_Shaft_ISO");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Dual_Shaft_ISO_A":
					SetLimitDefaults("A01:Dual_Shaft_ISO_A");
					SetLookupParameter("LowerLimit", null, "10.00");
					break;
				case "Single_Case_ISO":
					SetLimitDefaults("A01:Single_Case_ISO");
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
					SetLookupParameter("LowerLimit", null, "10.00");
					SetLookupParameter("UpperLimit", null, "10000");
					break;
				case "Single_Case_Var":
					SetLimitDefaults("A01:Single_Case_Var");
					SetLookupParameter("LowerLimit", null, "10.00");
					SetLookupParameter("UpperLimit", null, "10000");
					break;
				// An unlisted task leaves the measurement unchanged, and the method returns false
				// so the caller sees the rule did not apply.
				default:
					ShowCallbackTerminated("Could not recognize ChannelTask " + GetTaskString(MainChannelTask));
					return false;
			}

			ShowCallbackEnded();
			return true;
		}
	}
}
