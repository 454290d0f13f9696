/*
 * Applies a fixed set of channel defaults each time the MainChannelTask parameter selects a task.
 * ActivateRule resolves five parameters by name, runs ExecuteRule once with a null sender to
 * initialize, and then hooks TriggerRule to MainChannelTask, SensorType and SensitivityUnit.
 * DeactivateRule removes the same three handlers. ExecuteRule continues only for a null sender or
 * MainChannelTask itself. It maps the task id, and for some tasks the module application id and
 * the channel number, to a key in the static ChannelDefaults table. SetChannelDefaults then writes
 * sensor type, sensitivity unit, sensitivity and channel unit, and SetSensorAngle sets the
 * SensorAngle display and value.
 */
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
	using System;
	using System.Collections;

	using NorsaVex.Compass.Setup.XmlTransmitter;
	
	/// <summary>
	/// Implements the Setting of ChannelDefaults for ChannelTask selection.
	/// </summary>
	public class XLVariableChannelDefaultRule : XLChannelUnitRules
	{
		/// <summary>
		/// Resolved in ActivateRule; stays null unless activation reaches the lookups. Like the
		/// fields below, it is also the event source that DeactivateRule unhooks.
		/// </summary>
		private CLChannelTaskReferenceParameter MainChannelTask;

		private CLLookupParameter SensorType;
		private CLLookupParameter SensitivityUnit;
		private CLPhysicalParameter Sensitivity;
		/// <summary>
		/// The channel's "Unit" parameter. Its value after defaults are applied also sets the
		/// MeasuringRange unit.
		/// </summary>
		private CLLookupParameter ChannelUnit;

		/// <summary>
		/// initialize the business rule
		/// </summary>
		public XLVariableChannelDefaultRule()
		{
			ID = "Set VariableChannel Defaults";
			Description = "Set Channel defaults when the ChannelTask is loaded.";
		}

		/// <summary>
		/// Setup all relevant parameters
		/// </summary>
		override public void ActivateRule()
		{
			// Repeated activation is a no-op, so handlers are never subscribed twice.
			if (_IsActive == true) {
				return;
			}

			base.ActivateRule();			// remember active state, only call in positive branch!

			// The base call can leave _IsActive false; this check stops before any lookup or
			// subscription.
			if (_IsActive == false) {
				return;
			}

			MainChannelTask = GetParameterBase("MainChannelTask") as CLChannelTaskReferenceParameter;
			SensorType = GetLookupParameter("SensorType");
			SensitivityUnit = GetLookupParameter("SensitivityUnit");
			Sensitivity = GetParameterBase("Sensitivity") as CLPhysicalParameter;
			ChannelUnit = GetLookupParameter("Unit");

			// A missing parameter, or MainChannelTask not being a CLChannelTaskReferenceParameter
			// (the "as" cast then yields null), leaves the rule inactive with no handlers.
			// DeactivateRule then returns at once.
			if (	(MainChannelTask == null) 
				||	(SensorType == null) || (SensitivityUnit == null) || (Sensitivity == null) || (ChannelUnit == null) 
			) {
				// we have a nasty incomplete setup, but what should I do? 
				// There is no way to propagate errors to the return values
				_IsActive = false;
				return;
			}

			//Initialize all settings
			ExecuteRule(null, EventArgs.Empty);

			//register the ValueChanged event handler to be executed only in special cases
			MainChannelTask.ValueChanged += new EventHandler(TriggerRule);

			// track changes in the parameters influencing us
			SensorType.ValueChanged += new EventHandler(TriggerRule);
			// Subscribing only after the initial ExecuteRule means any ValueChanged raised by its
			// own writes finds no handler of this rule yet.
			SensitivityUnit.ValueChanged += new EventHandler(TriggerRule);
		}

		/// <summary>
		/// Deactivates the Rule
		/// </summary>
		public override void DeactivateRule()
		{
			// Handlers exist only if activation completed, which is when _IsActive is true.
			if (_IsActive == false) {
				return;
			}

			if (MainChannelTask != null) {
				// Removal with a fresh delegate works because C# delegates compare equal on target
				// and method.
				MainChannelTask.ValueChanged -= new EventHandler(TriggerRule);
			}

			if (SensorType != null) {
				SensorType.ValueChanged -= new EventHandler(TriggerRule);
			}

			if (SensitivityUnit != null) {
				SensitivityUnit.ValueChanged -= new EventHandler(TriggerRule);
			}

			// Runs after all handlers are gone, so no event can re-enter the rule during base
			// deactivation.
			base.DeactivateRule();
		}

		/// <summary>
		/// Is triggered with a change to the MainChannelTask, and sets all defaults
		/// for the selected ChannelTask
		/// </summary>
		override public bool ExecuteRule(object sender, EventArgs args)
		{
			if(base.ExecuteRule(sender, args) == false) {
				return false;
			}
			// For example, a change raised with SensorType as sender ends here with "No
			// ChannelTask change" and returns false. Only the initial null-sender call or a task
			// change applies defaults.
			if (sender!=null && sender!=MainChannelTask) {
				this.ShowCallbackTerminated("No ChannelTask change");
				return false;
			}

			// Several task ids share one table key and differ only in the angle.
			// "Dual_Shaft_ISO_A" and "Single_Shaft_ISO" both use "Shaft ISO", but the dual task
			// shows the angle with -45/45 while the single one uses 0/0.
			switch(MainChannelTask.LookupId) {
				case "AxialPosition":
					// Modules SM-610-A01..A03 get "A01:AxialPosition" (channel unit "mm"); all
					// others, including a missing module, get "A04:AxialPosition" ("um").
					if (isA01A02A03()) {
						SetChannelDefaults(FindChannelDefaults("A01:AxialPosition"));
					} else {
						SetChannelDefaults(FindChannelDefaults("A04:AxialPosition"));
					}
					SetSensorAngle(false, 0.0, 0.0);
					break;
				case "GenericDC":
					SetChannelDefaults(FindChannelDefaults("GenericDC"));
					SetSensorAngle(false, 0.0, 0.0);
					break;
				case "ProcessVariable":
				case "ProcessInput":
					SetChannelDefaults(FindChannelDefaults("ProcessVariable"));
					// After the table defaults, four transfer values are written by name: input -1
					// to output 10 and input -5 to output 50.
					SetParameterDouble("Transfer_Input1", -1);
					SetParameterDouble("Transfer_Output1", 10);
					SetParameterDouble("Transfer_Input2", -5);
					SetParameterDouble("Transfer_Output2", 50);
					SetSensorAngle(true, 0.0, 0.0);
					break;
				case "RelativeExpansionA":
					SetChannelDefaults(FindChannelDefaults("RelativeExpansionA"));
					SetSensorAngle(false, 0.0, 0.0);
					break;
				case "RelativeExpansionB":
					SetChannelDefaults(FindChannelDefaults("RelativeExpansionB"));
					SetSensorAngle(false, 0.0, 0.0);
					break;
				case "CyclicVib":
					SetChannelDefaults(FindChannelDefaults("CyclicVib"));
					SetSensorAngle(false, 0.0, 0.0);
					break;
				// All three tacho variants share the "Tachometer" entry, whose unit becomes "V"
				// and whose Sensitivity is left as is.
				case "TachoVariable":
				case "TachoVariableSL":
				case "TachoVariableMS":
					SetChannelDefaults(FindChannelDefaults("Tachometer"));
					SetSensorAngle(true, 0, 0);
					break;
				case "SingleVibration":
				case "GenericVibrationA":
				case "GenericVibrationB":
					SetChannelDefaults(FindChannelDefaults("Generic Vibration"));
					SetSensorAngle(true, 0, 0);
					break;
				case "Dual_Shaft_ISO_A":
				case "Dual_Shaft_ISO_B":
					SetChannelDefaults(FindChannelDefaults("Shaft ISO"));
					SetSensorAngle(true, -45.0, 45.0);
					break;
				case "Single_Shaft_ISO":
					SetChannelDefaults(FindChannelDefaults("Shaft ISO"));
					SetSensorAngle(true, 0.0, 0.0);
					break;
				case "Single_Shaft_Var":
					SetChannelDefaults(FindChannelDefaults("Shaft Var.BP"));
					SetSensorAngle(true, 0.0, 0.0);
					break;
				case "Dual_Shaft_Var_A":
				case "Dual_Shaft_Var_B":
					SetChannelDefaults(FindChannelDefaults("Shaft Var.BP"));
					SetSensorAngle(true, -45.0, 45.0);
					break;
				case "Single_Case_ISO":
					SetChannelDefaults(FindChannelDefaults("Case ISO"));
					SetSensorAngle(true, 0.0, 0.0);
					break;
				case "Dual_Case_ISO_A":
				case "Dual_Case_ISO_B":
					SetChannelDefaults(FindChannelDefaults("Case ISO"));
					SetSensorAngle(true, -45.0, 45.0);
					break;
				case "Single_Case_Var":
					SetChannelDefaults(FindChannelDefaults("Case Var.BP"));
					SetSensorAngle(true, 0.0, 0.0);
					break;
				case "Dual_Case_Var_A":
				case "Dual_Case_Var_B":
					SetChannelDefaults(FindChannelDefaults("Case Var.BP"));
					SetSensorAngle(true, -45.0, 45.0);
					break;
				// An empty id is treated like "EmptyChannel". An A01..A03 module picks
				// "A01:5B:Empty Channel" for Channel09 and "A01:Empty Channel" otherwise; A07
				// picks its own key; anything else, including no module, picks "A04:Empty
				// Channel".
				case "":
				case "EmptyChannel":
					if (isA01A02A03()) {
						if (isSocket5B()) {
							SetChannelDefaults(FindChannelDefaults("A01:5B:Empty Channel"));
						}
						else {
							SetChannelDefaults(FindChannelDefaults("A01:Empty Channel"));
						}
					}
					else if (isA07()) {
						SetChannelDefaults(FindChannelDefaults("A07:Empty Channel"));
					}
					else {
						SetChannelDefaults(FindChannelDefaults("A04:Empty Channel"));
					}
					SetSensorAngle(false, 0.0, 0.0);
					break;
				default:
					// An unknown task id changes no parameter and returns false.
					this.ShowCallbackTerminated("Could not recognize ChannelTask " + MainChannelTask.LookupId);
					return false;
			}
			this.ShowCallbackEnded();
			return true;
		}

		/// <summary>
		/// Exact match on three application ids; a channel without a module counts as false.
		/// </summary>
		private bool isA01A02A03() {
			if (_Owner.Module == null) {
				return false;
			}
			switch (_Owner.Module.ApplicationId) {
				case "SM-610-A01":
				case "SM-610-A02":
				case "SM-610-A03":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Only "SM-610-A07" matches; a missing module gives false.
		/// </summary>
		private bool isA07() {
			if (_Owner.Module == null) {
				return false;
			}
			switch (_Owner.Module.ApplicationId) {
				case "SM-610-A07":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// A non-channel owner is false. Otherwise it is true only for Channel09.
		/// </summary>
		private bool isSocket5B() {
			if (!(_Owner is CLChannel)) {
				return false;
			}
			return ((_Owner as CLChannel).ChannelNumber == EChannelNumber.Channel09);
		}

		/// <summary>
		/// Static and shared by every instance, keyed by the strings that ExecuteRule builds.
		/// Entries with a number after the sensitivity-unit flag use the full constructor and write
		/// Sensitivity: for example, "ProcessVariable" sets 100 enabled, and the empty-channel keys
		/// set -8.0. Every other entry leaves the Sensitivity value alone.
		/// </summary>
		protected static Hashtable ChannelDefaults = new Hashtable {
			{
				"A01:AxialPosition", 
				new ChannelDefault(
					"SensorType Displacement", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"TCS ChannelUnit Displ (mm)", "mm", true
				)
			}, 
			{
				"A04:AxialPosition", 
				new ChannelDefault(
					"SensorType Displacement", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"TCS ChannelUnit Displ (um)", "um", true
				)
			}, 
			{
				"GenericDC", 
				new ChannelDefault(
					"SensorType DC generic", "DisplacementSensor",
					"SensitivityUnit", "mV/um", true,
					"TCS ChannelUnit Displ (um)", "um", true
				)
			}, 
			{
				"ProcessVariable", 
				new ChannelDefault(
					"SensorType Process", "ProcessSensor",
					"SensitivityUnit Process", "mV/Unit", false,
					100, true, 
					"Unit Process FreeEntry", "FreeEntry", true
				)
			}, 
			{
				"RelativeExpansionA", 
				new ChannelDefault(
					"TCS SensorType Displ-Gen", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"TCS ChannelUnit Displ (mm)", "um", true
				)
			}, 
			{
				"RelativeExpansionB", 
				new ChannelDefault(
					"TCS SensorType Displ-Gen", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"TCS ChannelUnit Displ (mm)", "um", true
				)
			}, 
			{
				"RelativeExpansionA:Extended", 
				new ChannelDefault(
					"TCS SensorType Exp-Gen", "DisplacementSensor",
					"SensitivityUnit Expansion", "mV/mV", false,
					1, false,
					"TCS ChannelUnit mV", "mV", false
				)
			}, 
			{
				"RelativeExpansionB:Extended", 
				new ChannelDefault(
					"TCS SensorType Exp-Gen", "DisplacementSensor",
					"SensitivityUnit Expansion", "mV/mV", false,
					1, false,
					"TCS ChannelUnit mV", "mV", false
				)
			}, 
			{
				"CyclicVib", 
				new ChannelDefault(
					"TCS SensorType Displ-Gen", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"TCS ChannelUnit Displ (um)", "um", true
				)
			}, 
			{
				"Tachometer", 
				new ChannelDefault(
					"SensorType Tacho", "TachoSensor",
					"SensitivityUnit Tacho", "mV/mV", false,
					"ChannelUnit Tacho", "V", false
				)
			}, 
			{
				"Generic Vibration", 
				new ChannelDefault(
					"TCS SensorType Variable", "AC/DCSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"TCS ChannelUnit Displ (mm)", "um", true
				)
			}, 
			{
				"Shaft ISO", 
				new ChannelDefault(
					"TCS SensorType Displ-Gen", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"ChannelUnit Displ small", "um", true
				)
			}, 
			{
				"Shaft Var.BP", 
				new ChannelDefault(
					"TCS SensorType Displ-Gen", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					"ChannelUnit Displ small", "um", true
				)
			}, 
			{
				"Case ISO", 
				new ChannelDefault(
					"SensorType Acc-Vel", "ACSensor",
					"SensitivityUnit Acc-Vel", "mV/g", true,
					"ChannelUnit Acc-Vel", "g", true
				)
			}, 
			{
				"Case Var.BP", 
				new ChannelDefault(
					"SensorType Acc-Vel NI", "ACSensor",
					"SensitivityUnit Acc-Vel", "mV/g", true,
					"ChannelUnit Acc-Vel", "g", true
				)
			}, 
			{
				"Case ISO:Displ", 
				new ChannelDefault(
					"SensorType Acc-Vel", "ACSensor",
					"SensitivityUnit Displacement", "mV/g", true,
					"ChannelUnit Acc-Vel", "g", true
				)
			}, 
			{
				"Case Var.BP:Displ", 
				new ChannelDefault(
					"SensorType Acc-Vel NI", "ACSensor",
					"SensitivityUnit Displacement", "mV/g", true,
					"ChannelUnit Acc-Vel", "g", true
				)
			}, 
			{
				"A01:Empty Channel", 
				new ChannelDefault(
					"TCS SensorType", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					-8.0, true,
					"TCS ChannelUnit Displ (mm)", "um", true
				)
			}, 
			{
				"A01:5B:Empty Channel", 
				new ChannelDefault(
					"TCS SensorType", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					-8.0, true,
					"TCS ChannelUnit Displ (mm)", "mm", true
				)
			}, 
			{
				"A04:Empty Channel", 
				new ChannelDefault(
					"TCS SensorType", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					-8.0, true,
					"TCS ChannelUnit Displ (mm)", "um", true
				)
			}, 
			{
				"A07:Empty Channel", 
				new ChannelDefault(
					"TCS SensorType", "DisplacementSensor",
					"SensitivityUnit Displacement", "mV/um", true,
					-8.0, true,
					"ChannelUnit Process", "um", true
				)
			}
			
		};

		/// <summary>
		/// The container class of channel defaults is used in a new implementation.
		/// </summary>
		protected class ChannelDefault
		{
			/// <summary>
			/// Lookup list name, followed by the id chosen within that list; the unit pairs below
			/// follow the same pattern.
			/// </summary>
			public string SensorTypeList;
			public string SensorType;
			public string SensitivityUnitList;
			public string SensitivityUnit;
			public bool	SensitivityUnitEnabled;
			/// <summary>
			/// True only through the full constructor. It decides whether SetChannelDefaults writes
			/// Sensitivity or only its enabled state.
			/// </summary>
			public bool	SetSensitivity;
			public double Sensitivity;
			public bool SensitivityEnabled;
			public string ChannelUnitList;
			public string ChannelUnit;
			public bool	ChannelUnitEnabled;
			/// <summary>
			/// The most complete ChannelDefault constructor (all fields)
			/// </summary>
			public ChannelDefault(
				string sensorTypeList, string sensorType,
				string sensitivityUnitList, string sensitivityUnit, bool sensitivityUnitEnabled,
				double sensitivity, bool sensitivityEnabled,
				string channelUnitList, string channelUnit, bool channelUnitEnabled
			)
			{
				SensorTypeList = sensorTypeList;
				SensorType = sensorType;
				SensitivityUnitList = sensitivityUnitList;
				SensitivityUnit = sensitivityUnit;
				SensitivityUnitEnabled = sensitivityUnitEnabled;
				// Marks this entry as carrying a Sensitivity value to write.
				SetSensitivity = true;
				Sensitivity = sensitivity;
				SensitivityEnabled = sensitivityEnabled;
				ChannelUnitList = channelUnitList;
				ChannelUnit = channelUnit;
				ChannelUnitEnabled = channelUnitEnabled;
			}
			/// <summary>
			/// most usual option - no Sensitivity given
			/// </summary>
			public ChannelDefault(
				string sensorTypeList, string sensorType,
				string sensitivityUnitList, string sensitivityUnit, bool sensitivityUnitEnabled,
				string channelUnitList, string channelUnit, bool channelUnitEnabled
			)
			{
				SensorTypeList = sensorTypeList;
				SensorType = sensorType;
				// Sensitivity and SensitivityEnabled keep their defaults (0, false), but
				// SetChannelDefaults never reads them when this flag is false.
				SetSensitivity = false;
				SensitivityUnitList = sensitivityUnitList;
				SensitivityUnit = sensitivityUnit;
				SensitivityUnitEnabled = sensitivityUnitEnabled;
				ChannelUnitList = channelUnitList;
				ChannelUnit = channelUnit;
				ChannelUnitEnabled = channelUnitEnabled;
			}
		}

		/// <summary>
		/// find Defaults (logging version for bughandling)
		/// </summary>
		protected ChannelDefault FindChannelDefaults(string id) {
			// A missing key logs the miss and returns null. SetChannelDefaults then does nothing,
			// yet ExecuteRule still goes on to the angle and returns true.
			if (ChannelDefaults.ContainsKey(id)) {
				ShowProgress("Found ChannelDefault for " + id);
				return ChannelDefaults[id] as ChannelDefault;
			}
			ShowProgress("Couldn't find ChannelDefault for " + id);
			return null;
		}
		/// <summary>
		/// Actually setup things
		/// </summary>
		protected void SetChannelDefaults(ChannelDefault def) {
			if (def==null) {
				return;
			}
			// This overload passes no enabled flag, unlike the two unit calls below.
			SetLookupParameter(SensorType, def.SensorTypeList, def.SensorType);
			SetLookupParameter(SensitivityUnit, def.SensitivityUnitList, def.SensitivityUnit, def.SensitivityUnitEnabled);
			CLLookupParameter SensorModel = GetLookupParameter("SensorModel");
			bool SensorDependentEnable = true;
			// Sensitivity stays editable only for a "Generic" or "Process" sensor model; any other
			// model disables it regardless of the table entry.
			if ((SensorModel.LookupId != "Generic") && (SensorModel.LookupId != "Process")) {
				SensorDependentEnable = false;
			}
			if (def.SetSensitivity) {
				SetParameterDouble(Sensitivity, def.Sensitivity);
				// Non-short-circuit AND of the table flag and the model check. For
				// "ProcessVariable" with model "Generic": 100 and enabled. With any other model:
				// 100 and disabled.
				SetParameterEnabled(Sensitivity, (def.SensitivityEnabled & SensorDependentEnable));
			} else {
				// Entries without a sensitivity keep the current value; only its enabled state
				// follows the sensor model.
				SetParameterEnabled(Sensitivity, SensorDependentEnable);
			}
			SetLookupParameter(ChannelUnit, def.ChannelUnitList, def.ChannelUnit, def.ChannelUnitEnabled);
			// Reads the unit just written by the line above. "mV" is mapped to "V" for
			// MeasuringRange, so both "TCS ChannelUnit mV" and the tacho "V" give a range in "V";
			// any other unit is copied as is.
			if (ChannelUnit.Val == "mV") {
				SetParameterUnit("MeasuringRange", "V");
			} else {
				SetParameterUnit("MeasuringRange", ChannelUnit.Val);
			}
		}

		/// <summary>
		/// Set SensorAngle, if node not destroyed by option selection
		/// This function has two variants now for expansion and vibration.
		/// VM600 variant solved in Setup 3.6 by including the SensorAngle in the TaskValues.
		/// Exclusion of Process implemented for Setup 3.6.
		/// </summary>
		protected void SetSensorAngle(bool enabled, double angleA, double angleB) {
			CLPhysicalParameter angle = GetParameterBase("SensorAngle") as CLPhysicalParameter;
			// Without a SensorAngle parameter the angle step is skipped and no error is raised.
			if (angle == null) {
				// might have been destroyed due to chance of option selection
				return;
			}
			// Display follows the enabled argument on every call, and the value is still written
			// when hidden.
			SetParameterDisplayed(angle, enabled);
			// Channels flagged versionVM600_3xx take the first angle, all others the second. For a
			// dual ISO task that gives -45 versus 45.
			if ((_Owner as CLChannel).ChannelFlags( EChannelFlags.versionVM600_3xx)) {
				SetParameterPhysical(angle, null, angleA);
			} else {
				SetParameterPhysical(angle, null, angleB);
			}
		}
	}
}
