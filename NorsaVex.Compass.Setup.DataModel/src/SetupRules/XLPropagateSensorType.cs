namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	using System;

	using NorsaVex.Compass.Setup.XmlTransmitter;
	
	/// <summary>
	/// This SetupRule Class sets the SensitivityUnit LookupList of a Channel
	/// depending on the SensorType
	/// </summary>
	public class XLPropagateSensorType : XLChannelUnitRules
	{
		private CLLookupParameter SensorType;
		private CLLookupParameter SensitivityUnit;
		private CLPhysicalParameter Sensitivity;

		/// <summary>
		/// initialize the business rule
		/// </summary>
		public XLPropagateSensorType()
		{
			ID = "Propagate SensorType to SensitivityUnit";
			Description = "Sets the SensitivityUnit LookupList depending on SensorType.";
		}

		/// <summary>
		/// Setup all relevant parameters
		/// </summary>
		override public void ActivateRule()
		{
			if (_IsActive == true) {
				return;
			}

			// The base call may leave the rule inactive, so it is checked again below.
			base.ActivateRule();			// remember active state, only call in positive branch!
			if (_IsActive == false) {
				return;
			}

			SensorType = GetLookupParameter("SensorType");
			SensitivityUnit = GetLookupParameter("SensitivityUnit");
			Sensitivity = GetParameterBase("Sensitivity") as CLPhysicalParameter;

			if ((SensorType == null) || (SensitivityUnit == null) || (Sensitivity == null)) {
				this.ShowActivateTerminated("Mandatory Parameter not accessible");
				_IsActive = false;
				return;
			}

			//Initialize all settings
			ExecuteRule(null, EventArgs.Empty);
			// Subscribed after the first run so that the initial execution does not trigger
			// itself.
			SensorType.ValueChanged += new EventHandler(TriggerRule);
		}

		/// <summary>
		/// Deactivates the Rule
		/// </summary>
		public override void DeactivateRule()
		{
			if (_IsActive == false) {
				return;
			}

			if (SensorType != null) {
				SensorType.ValueChanged -= new EventHandler(TriggerRule);
			}

			base.DeactivateRule();
		}

		/// <summary>
		/// Is triggered with a change to the SensorType, and sets the SensitivityUnit
		/// and the parameters depending on it
		/// </summary>
		override public bool ExecuteRule(object sender, EventArgs args)
		{
			if (base.ExecuteRule(sender, args) == false) {
				return false;
			}
			
			/* may be needed for a few SensorTypes to remove Unit lines.
			 * if moved back to Sensor, it is needed in there also to insert units again!
			 * as seen in different triggers, the defined sequence on changes is in the reverse
			 * order!
			 */
			SetParameterDisplayed(SensitivityUnit, true);
			SetParameterDisplayed(Sensitivity, true);
			SetParameterEnabled(Sensitivity, true);
			SetParameterDisplayed("Unit", true);

			switch(SensorType.LookupId) {
				case "ACSensor":
					SetLookupParameter(SensitivityUnit, "SensitivityUnit Acc-Vel", true);
					break;	
				case "VS-8HzEQSensor":
				case "VS-15HzEQSensor":
				case "VSnEQSensor":
					SetLookupParameter(SensitivityUnit, "SensitivityUnit Velocity", true);
					break;	
				case "DisplacementSensor":
					// A displacement sensor id can come from different lists, so the list name
					// decides the units.
					switch(SensorType.LookupName) {
					case "SensorType Tacho":
						SetParameterDisplayed(SensitivityUnit, false);
						SetLookupParameter(SensitivityUnit, "SensitivityUnit Tacho", false);
						SetParameterDisplayed(Sensitivity, false);
						SetParameterEnabled(Sensitivity, false);
						// Tacho sensors have a fixed sensitivity of 1, hidden and locked.
						SetParameterDouble(Sensitivity, 1);
						SetParameterDisplayed("Unit", false);	
						break;
					case "TCS SensorType Exp-Gen":
						SetLookupParameter(SensitivityUnit, "SensitivityUnit Expansion", false);
						break;
					default:
						SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement", true);
						break;
					}
					break;	
				case "TachoSensor":
				case "TachoDisplacementSensor":
					SetParameterDisplayed(SensitivityUnit, false);
					SetLookupParameter(SensitivityUnit, "SensitivityUnit Tacho", false);
					SetParameterDisplayed(Sensitivity, false);
					SetParameterEnabled(Sensitivity, false);
					SetParameterDouble(Sensitivity, 1);
					SetParameterDisplayed("Unit", false);
					break;
				case "AC/DCSensor":
					switch(SensorType.LookupName) {
					case "TCS SensorType Variable":
					case "TCS SensorType Variable small":
						SetLookupParameter(SensitivityUnit, "SensitivityUnit Vibration", true);
						break;
					case "TCS SensorType Exp-Gen":
						SetLookupParameter(SensitivityUnit, "SensitivityUnit Expansion", false);
						break;
					default:
						SetLookupParameter(SensitivityUnit, "SensitivityUnit Displacement", true);
						break;
					}
					break;	
				default:
					// Looks like here is no specialization possible, revert to process settings
					SetProcessSensitivityUnit(SensorType, SensitivityUnit);
					break;	
			}
			
			this.ShowCallbackEnded();
			return true;
		}
	}
}
