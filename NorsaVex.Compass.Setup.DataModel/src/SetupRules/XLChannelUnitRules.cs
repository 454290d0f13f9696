/*
 * Two shared helpers that subclasses fall back on when their own lookup tables have no specific
 * match. SetProcessSensitivityUnit picks the sensitivity-unit list from the owning channel's type
 * and writes a default Sensitivity for each sensor type. SetProcessChannelUnit picks the
 * channel-unit list and unit for the same sensor types. XLPropagateSensorType calls the first from
 * its default branch, and XLPropagateStandardSensitivityUnit calls the second for "mV/Unit" and
 * "uA/Unit". Both helpers return true on every path.
 */
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	using NorsaVex.Compass.Setup.XmlTransmitter;

	/// <summary>
	/// this is a collection of rules to select ChannelUnit depending on SensitivityUnit 
	/// </summary>
	public class XLChannelUnitRules : XLBusinessRule
	{
		/// <summary>
		/// initialize the business rule
		/// </summary>
		public XLChannelUnitRules()
		{
			ID = "Default Values for Variable Applications";
			Description = "Sets Defaults in all kinds of elements (general definitions)";
		}

		public bool SetProcessSensitivityUnit(CLLookupParameter SensorType, CLLookupParameter SensitivityUnit)  {
			// Expects the rule's owner to be a CLChannel. Only a TPC_4622 channel gets the process
			// list with the unit enabled; every other type gets the mV list with it disabled.
			if ((_Owner as CLChannel).ChannelType== EChannelType.TPC_4622 ) {
				SetLookupParameter(SensitivityUnit, "SensitivityUnit Process", true);
			}
			else {
				SetLookupParameter(SensitivityUnit, "SensitivityUnit Process mV", false);
			}
			
			switch (SensorType.LookupId) {
				case "ProcessSensor":
					// The module flag doubles the process default. A ProcessSensor on a
					// generic4to20mA module gets 200 mV/Unit, and on any other module it gets 100.
					if ((SensorType.Owner as CLChannel).Module.ModuleFlags(EModuleFlags.generic4to20mA)) {
						SetParameterPhysical("Sensitivity", "mV/Unit", 200, true);
					} else {
						SetParameterPhysical("Sensitivity", "mV/Unit", 100, true);
					}
					break;
				case "AirGapSensor":
					SetParameterPhysical("Sensitivity", "mV/Unit", 500, true);
					break;
				case "MagneticFlux":
					SetParameterPhysical("Sensitivity", "mV/Unit", 5000, true);
					break;
				case "RotorTemp":
					SetParameterPhysical("Sensitivity", "mV/Unit", 100, true);
					break;
				case "RunnerGap":
					SetParameterPhysical("Sensitivity", "mV/Unit", 200, true);
					break;
				// An unlisted sensor type gets the same 200 mV/Unit as RunnerGap.
				default:
					SetParameterPhysical("Sensitivity", "mV/Unit", 200, true);
					break;
			}
			return true;
		}

		public bool SetProcessChannelUnit(CLLookupParameter SensorType, CLLookupParameter ChannelUnit)  {
			switch (SensorType.LookupId) {
				case "ProcessSensor":
					SetLookupParameter(ChannelUnit, "Unit Process FreeEntry", "MyUnit", true);
					break;
				case "AirGapSensor":
					SetLookupParameter(ChannelUnit, "Hydro ChannelUnit AirGap", "mm", true);
					break;
				case "MagneticFlux":
					SetLookupParameter(ChannelUnit, "Hydro ChannelUnit MagneticFlux", "Tesla", false);
					break;
				case "RotorTemp":
					SetLookupParameter(ChannelUnit, "Hydro ChannelUnit Temperature", "DegC", true);
					break;
				case "RunnerGap":
					SetLookupParameter(ChannelUnit, "Hydro ChannelUnit AirGap", "mm", true);
					break;
				// An unlisted sensor type leaves ChannelUnit unchanged.
				default:
					break;
			}
			return true;
		}
	}
}
