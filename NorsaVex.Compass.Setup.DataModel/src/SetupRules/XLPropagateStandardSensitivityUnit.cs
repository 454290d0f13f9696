namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	using System;

	/// <summary>
	/// This SetupRule Class sets the ChannelUnit LookupList of a Channel
	/// depending on ChannelType, SensorType and SensitivityUnit
	/// </summary>
	public class XLPropagateStandardSensitivityUnit : XLChannelUnitRules
	{
		private CLLookupParameter ChannelType;
		private CLLookupParameter SensorType;
		private CLLookupParameter SensitivityUnit;
		private CLLookupParameter ChannelUnit;

		/// <summary>
		/// initialize the business rule
		/// </summary>
		public XLPropagateStandardSensitivityUnit()
		{
			ID = "Propagate Standard SensitivityUnit to ChannelUnit";
			Description = "Sets the ChannelUnit LookupList depending on ChannelType and SensitivityUnit (and SensorType).";
		}

		/// <summary>
		/// Setup all relevant parameters
		/// </summary>
		override public void ActivateRule()
		{
			// Expansion channels never activate this rule; the check comes before the active flag,
			// so such a rule is never marked active.
			if ((_Owner as CLChannel).ChannelFlags(NorsaVex.Compass.Setup.XmlTransmitter.EChannelFlags.expansionChannel) == true) {
				return;
			}
			if (_IsActive == true) {
				return;
			}
			base.ActivateRule();			// remember active state, only call in positive branch!
			if (_IsActive == false) {
				return;
			}

			ChannelType = GetLookupParameter("ChannelType");
			SensorType = GetLookupParameter("SensorType");
			SensitivityUnit = GetLookupParameter("SensitivityUnit");
			ChannelUnit = GetLookupParameter("Unit");

			if (	(ChannelType == null)
				||	(SensorType == null) || (SensitivityUnit == null) || (ChannelUnit == null) 
			) {
				// The rule stays inactive without handlers, so ExecuteRule never sees null fields.
				_IsActive = false;
				return;
			}

			//Initialize all settings
			ExecuteRule(null, EventArgs.Empty);

			// track changes in the parameters influencing us
			SensorType.ValueChanged += new EventHandler(TriggerRule);
			SensitivityUnit.ValueChanged += new EventHandler(TriggerRule);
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

			if (SensitivityUnit != null) {
				SensitivityUnit.ValueChanged -= new EventHandler(TriggerRule);
			}

			base.DeactivateRule();
		}

		/// <summary>
		/// Is triggered with a change to the SensorType or SensitivityUnit, and sets the
		/// ChannelUnit depending on them
		/// </summary>
		override public bool ExecuteRule(object sender, EventArgs args)
		{
			if (base.ExecuteRule(sender, args) == false) {
				return false;
			}
			// AC/DC sensors get their own acceleration, velocity or displacement lists, except on
			// "Vib.(CCS-ISO-Single)" channels, which take the general branch.
			if (SensorType.LookupId == "AC/DCSensor" && ChannelType.LookupId != "Vib.(CCS-ISO-Single)") {
				switch(SensitivityUnit.LookupId) {
					case "mV/g":
					case "mV/m/s2":
						SetLookupParameter(ChannelUnit, "ChannelUnit Acc", true);
						break;	
					case "mV/mm/s":
					case "mV/in/s":
						SetLookupParameter(ChannelUnit, "ChannelUnit Vel", true);
						break;	
					case "mV/in":
					case "mV/mil":
					case "mV/mm":
					case "mV/um":
						SetLookupParameter(ChannelUnit, "TCS ChannelUnit Displ (um)", true);
						break;	
					// Other sensitivity units leave the channel unit unchanged for AC/DC sensors.
					default:
						break;
				}
			} else {
				switch(SensitivityUnit.LookupId) {
					case "mV/g":
					case "mV/m/s2":
						SetLookupParameter(ChannelUnit, "ChannelUnit Acc-Vel", true);
						break;	
					case "mV/mm/s":
					case "mV/in/s":
						SetLookupParameter(ChannelUnit, "ChannelUnit Vel-Displ", true);
						break;	
					case "mV/in":
					case "mV/mil":
					case "mV/mm":
					case "mV/um":
					case "uA/in":
					case "uA/mil":
					case "uA/mm":
					case "uA/um":
						// displacement sensors - but never if gone through process type selectoin
						// displacement sensors
						if (SensorType.LookupId == "AC/DCSensor") {
							SetLookupParameter(ChannelUnit, "TCS ChannelUnit Displ (um)", true);
							break;	
						}
						// shaft vibration
						switch (ChannelType.LookupId) {
							case "AxialPosition":
							case "CyclicVib":
							case "Rod Drop":
							case "Vib.(Var-BP-1X)":
								SetLookupParameter(ChannelUnit, "TCS ChannelUnit Displ (um)", true);
								break;
							case "Vib.(CCS-ISO-Single)": // Workaround!
							case "Vib.(ISO-Single-1)":
							case "Vib.(ISO-Single-2)":
							case "Vib.(ISO-Dual-1)":
							case "Vib.(ISO-Dual-2)":
							case "Vib.(ISO-Dual-3)":
							case "Vib.(Var-BP-ISO)":
							case "Vib.(Vec.-Dual-1)":
							case "Vib.(Vec.-Dual-2)":
							case "Vib.(Vec.-Dual-3)":
								SetLookupParameter(ChannelUnit, "ChannelUnit Displ small", true);
								break;
							case "Dual Expansion":
								SetLookupParameter(ChannelUnit, "TCS ChannelUnit Displ (mm)", true);
								break;
							// These channel types, and any not listed, keep the current channel
							// unit.
							case "Rod Drop Gap":
							case "Rod Drop Angle":
							case "Dual Expansion:Extended":
								break;
						}
						break;	
					case "mV/mV":
						// Dual expansion reads in mV; every other mV/mV channel uses the tacho
						// list in V, both locked.
						if (ChannelType.LookupId == "Dual Expansion") {
							SetLookupParameter(ChannelUnit, "TCS ChannelUnit mV", "mV", false);
						} else {
							SetLookupParameter(ChannelUnit, "ChannelUnit Tacho", "V", false);
						}
						break;	
					case "mV/Unit":
					case "uA/Unit":
						SetProcessChannelUnit(SensorType, ChannelUnit);
						break;	
					default:
						// enable by default - some classes don't provide a SensorType, which dynamichally
						// sets the unit for a process signal!
						SetParameterEnabled(ChannelUnit, true);
						break;
				}
			} 
			this.ShowCallbackEnded();
			return true;
		}
	}	

}
