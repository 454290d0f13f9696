/*
 * This rule applies limit defaults to generic DC measurements of SM-610-A07 channels. It picks the
 * set from the main channel task and, for process variables, from the sensor type. Only the
 * measurement at owner index 0 is handled; any other index returns false.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	public class XLA07GenericDCMeasurementDefaultRule : XLVariableMeasurementDefaultRules
	{
		public XLA07GenericDCMeasurementDefaultRule()
			: base()
		{
			ID = "A07 GenericDC Measurement Defaults";
			Description = "Sets Defaults in AxialPosition/Process Measurements in SM-610-A07";
		}

		public override bool ExecuteRule(object sender, EventArgs args)
		{
			if (!base.ExecuteRule(sender, args))
				return false;

			int index = _Owner.Index;
			// At index 0, a change of either MainChannelTask or SensorType passes the filter, so
			// changing the sensor re-applies a sensor-specific set.
			if (sender != null && (index == 0 && sender != MainChannelTask && sender != SensorType))
			{
				ShowCallbackTerminated("No relevant change, ignored");
				return false;
			}
			string taskString = string.Empty;
			if (index == 0)
				taskString = GetTaskString(MainChannelTask);
			else
			{
				ShowCallbackTerminated("Change ignored, inapplicable index");
				return false;
			}
			ShowProgress("Finding Task " + taskString);

			switch (taskString)
			{
				case "":
					SetLimitDefaults("A07:EmptyGenericDC");
					break;
				case "GenericDC":
					SetLimitDefaults("A07:GenericDC");
					break;
				case "AxialPosition":
					SetLimitDefaults("A07:AxialPosition");
					break;
				case "ProcessVariable":
					// A null SensorType gives a null lookup id and falls to the default branch, so
					// a missing or unlisted sensor gets A07:ProcessInput.
					switch (SensorType?.LookupId)
					{
						case "AirGapSensor":
							SetLimitDefaults("A07:AirGapSensor");
							break;
						case "MagneticFlux":
							SetLimitDefaults("A07:MagneticFlux");
							break;
						case "RotorTemp":
							SetLimitDefaults("A07:RotorTemp");
							break;
						case "RunnerGap":
							SetLimitDefaults("A07:RunnerGap");
							break;
						default:
							SetLimitDefaults("A07:ProcessInput");
							break;
					}
					break;
				default:
					ShowCallbackTerminated("ChannelTask change ignored, unknown Task " + taskString);
					return false;
			}

			ShowCallbackEnded();
			return true;
		}
	}
}
