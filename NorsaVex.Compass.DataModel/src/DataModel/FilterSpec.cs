/*
 * Holds a log view filter as a LogViewServer.Filters object, plus the database selection and three
 * time settings kept beside it, and stores all of it through custom ISerializable code. Both
 * constructors run initialize, so every nested object exists and every flag has a default before
 * anything else touches it. GetObjectData writes the filter fields by name, and the deserializing
 * constructor reads them back over those defaults. The newer flag groups are read in try blocks so
 * that data stored without them still loads.
 */
using System;
using System.Runtime.Serialization;

namespace NorsaVex.Compass.DataModel
{
	[Serializable]
	public class FilterSpec : ISerializable
    {
		/// <summary>
		/// The object sent to the log view server. SoapFilterSpec hands out this same instance, so
		/// changes made through it reach the serialized state.
		/// </summary>
		private NorsaVex.Compass.LogViewServer.Filters soapFilterSpec;
		private string[] databasesSelectedForFilter;
		private FilterTime lowerSearchTime;
		private FilterTime upperSearchTime;
		private FilterBackTime backInTime;

        public FilterSpec()
		{
			initialize();
		}

		/// <summary>
		/// Resets every field to its default. It must run before any code sets nodeName.unichar or
		/// user.unichar, because those nested objects are created only here.
		/// </summary>
		private void initialize() {
			soapFilterSpec = new NorsaVex.Compass.LogViewServer.Filters();
			soapFilterSpec.nodeName = new NorsaVex.Compass.LogViewServer.unidbchar();
			soapFilterSpec.user = new NorsaVex.Compass.LogViewServer.unidbchar();
			soapFilterSpec.note = new NorsaVex.Compass.LogViewServer.unidbchar();

			NorsaVex.Compass.LogViewServer.MachineState[] machineSpecines = new NorsaVex.Compass.LogViewServer.MachineState[0];
			NorsaVex.Compass.LogViewServer.MeasName[] measurementNameSpecines = new NorsaVex.Compass.LogViewServer.MeasName[0];
			soapFilterSpec.databaseNames = new string [0];
			// Both references start on the same empty array. Assigning DatabasesSelectedForFilter
			// later replaces only this field and leaves soapFilterSpec.databaseNames as it was.
			databasesSelectedForFilter = soapFilterSpec.databaseNames;
			soapFilterSpec.nodeName.unichar = "";
			soapFilterSpec.relayExtra = false;
			soapFilterSpec.machineStates = machineSpecines;
			soapFilterSpec.onlineContinuous = false;
			soapFilterSpec.onlineIntermittent = false;
			soapFilterSpec.offline = false;
			soapFilterSpec.computed = false;
			soapFilterSpec.simsPrim = false;
			soapFilterSpec.cmm = false;
			soapFilterSpec.primary = false;
			soapFilterSpec.vimPrim = false;
			soapFilterSpec.vimCmm = false;
			soapFilterSpec.measNames = measurementNameSpecines;
			// This flag starts true while every other boolean filter flag starts false, and the
			// enum filters start at their All values.
			soapFilterSpec.unackOrActive = true;
			soapFilterSpec.alarmKind = NorsaVex.Compass.LogViewServer.AlarmKind.AllAlarmKind;
			soapFilterSpec.alarmCode = NorsaVex.Compass.LogViewServer.AlarmCode.AllAlarmCode;
			soapFilterSpec.activeAlarm = NorsaVex.Compass.LogViewServer.ActiveAlarm.AllActiveAlarm;
			soapFilterSpec.acknowledge = NorsaVex.Compass.LogViewServer.Acknowledge.XPACNACK;
			soapFilterSpec.user.unichar = "";
			// timeSpec is set only here and GetObjectData does not write it, so a deserialized
			// filter comes back with these three -1 values. Time settings are stored only through
			// the FilterTime and FilterBackTime fields.
			soapFilterSpec.timeSpec = new NorsaVex.Compass.LogViewServer.TimeSpec();
			soapFilterSpec.timeSpec.lowerSearchTime = -1;
			soapFilterSpec.timeSpec.upperSearchTime = -1;
			soapFilterSpec.timeSpec.backInTime = -1;

			this.lowerSearchTime = new FilterTime();
			this.upperSearchTime = new FilterTime();
			this.backInTime = new FilterBackTime();
		}

		public string[] DatabasesSelectedForFilter
		{
			get {return databasesSelectedForFilter;}
			set {databasesSelectedForFilter = value;}
		}

		public NorsaVex.Compass.LogViewServer.Filters SoapFilterSpec
		{
			get {return soapFilterSpec;}
			set {soapFilterSpec = value;}
		}

		public FilterTime LowerSearchTime
		{
			get {return lowerSearchTime;}
			set {lowerSearchTime = value;}
		}
		public FilterTime UpperSearchTime
		{
			get {return upperSearchTime;}
			set {upperSearchTime = value;}
		}
		public FilterBackTime BackInTime
		{
			get {return backInTime;}
			set {backInTime = value;}
		}


		///////////////////////////////////////////////////////
		///// iSerializable interface implementation.
		///////////////////////////////////////////////////////
		protected FilterSpec(SerializationInfo info, StreamingContext context) {
			// Runs the defaults first: the reads below assign into nodeName and user, which would
			// otherwise be null, and any field not read here keeps its default.
			initialize();
			
			soapFilterSpec.nodeName.unichar = info.GetString("nodeName");
			soapFilterSpec.relayExtra = info.GetBoolean("relayExtra");
			soapFilterSpec.machineStates = (NorsaVex.Compass.LogViewServer.MachineState[]) info.GetValue("machineStates", typeof(NorsaVex.Compass.LogViewServer.MachineState[]));
			soapFilterSpec.onlineContinuous = info.GetBoolean("onlineContinuous");
			soapFilterSpec.onlineIntermittent = info.GetBoolean("onlineIntermittent");
			soapFilterSpec.offline = info.GetBoolean("offline");
			soapFilterSpec.computed = info.GetBoolean("computed");
			// undefined is read outside any try, so stored data must contain it or GetBoolean
			// throws and the whole load fails, unlike the flags in the try blocks below.
			soapFilterSpec.undefined = info.GetBoolean("undefined");
			soapFilterSpec.measNames = (NorsaVex.Compass.LogViewServer.MeasName[]) info.GetValue("measNames", typeof(NorsaVex.Compass.LogViewServer.MeasName[]));
			soapFilterSpec.alarmKind = (NorsaVex.Compass.LogViewServer.AlarmKind) info.GetValue("alarmKind", typeof(NorsaVex.Compass.LogViewServer.AlarmKind));
			soapFilterSpec.alarmCode = (NorsaVex.Compass.LogViewServer.AlarmCode) info.GetValue("alarmCode", typeof(NorsaVex.Compass.LogViewServer.AlarmCode));
			soapFilterSpec.unackOrActive = info.GetBoolean("unackOrActive");
			soapFilterSpec.activeAlarm = (NorsaVex.Compass.LogViewServer.ActiveAlarm) info.GetValue("activeAlarm", typeof(NorsaVex.Compass.LogViewServer.ActiveAlarm));
			soapFilterSpec.acknowledge = (NorsaVex.Compass.LogViewServer.Acknowledge) info.GetValue("acknowledge", typeof(NorsaVex.Compass.LogViewServer.Acknowledge));
			soapFilterSpec.user.unichar = info.GetString("user");
			soapFilterSpec.@lock = info.GetBoolean("lock");
			soapFilterSpec.sound = info.GetBoolean("sound");

			// Read into the field only; soapFilterSpec.databaseNames keeps the empty array from
			// initialize.
			this.databasesSelectedForFilter = (string[]) info.GetValue("databasesSelectedForFilter", typeof(string[]));
			this.lowerSearchTime = (FilterTime) info.GetValue("lowerSearchTime", typeof(FilterTime));
			this.upperSearchTime = (FilterTime) info.GetValue("upperSearchTime", typeof(FilterTime));
			this.backInTime = (FilterBackTime) info.GetValue("backInTime", typeof(FilterBackTime));

			// The three flags share one try. If simsPrim is present but cmm is missing, GetBoolean
			// throws on cmm and the catch resets all three, including the simsPrim value already
			// read.
			try {
				// If the user had created a filter with these settings - use them.
				soapFilterSpec.simsPrim = info.GetBoolean("simsPrim");
				soapFilterSpec.cmm = info.GetBoolean("cmm");
				soapFilterSpec.primary = info.GetBoolean("primary");
			}
			catch {
				// If there are no values stored we set the values to default.
				soapFilterSpec.simsPrim = false;
				soapFilterSpec.cmm = false;
				soapFilterSpec.primary = false;
			}

			// Kept separate from the block above, so data that has the first group but not this
			// one keeps its first-group values.
			try {
				// If the user had created a filter with these settings - use them.
				soapFilterSpec.vimPrim = info.GetBoolean("vimPrim");
				soapFilterSpec.vimCmm = info.GetBoolean("vimCmm");
			}
			catch {
				// If there are no values stored we set the values to default.
				soapFilterSpec.vimPrim = false;
				soapFilterSpec.vimCmm = false;
			}
		}

		/// <summary>
		/// Writes the same names that the deserializing constructor reads; renaming a key on only
		/// one side breaks loading of stored filters.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			info.AddValue("preferenceVersion", preferenceVersion);
			info.AddValue("nodeName", soapFilterSpec.nodeName.unichar);
			info.AddValue("relayExtra", soapFilterSpec.relayExtra);
			info.AddValue("machineStates", soapFilterSpec.machineStates);
			info.AddValue("onlineContinuous", soapFilterSpec.onlineContinuous);
			info.AddValue("onlineIntermittent", soapFilterSpec.onlineIntermittent);
			info.AddValue("offline", soapFilterSpec.offline);
			info.AddValue("computed", soapFilterSpec.computed);
			info.AddValue("simsPrim", soapFilterSpec.simsPrim);
			info.AddValue("cmm", soapFilterSpec.cmm);
			info.AddValue("primary", soapFilterSpec.primary);
			info.AddValue("vimPrim", soapFilterSpec.vimPrim);
			info.AddValue("vimCmm", soapFilterSpec.vimCmm);
			info.AddValue("undefined", soapFilterSpec.undefined);
			info.AddValue("measNames", soapFilterSpec.measNames);
			info.AddValue("alarmKind", soapFilterSpec.alarmKind);
			info.AddValue("alarmCode", soapFilterSpec.alarmCode);
			info.AddValue("unackOrActive", soapFilterSpec.unackOrActive);
			info.AddValue("activeAlarm", soapFilterSpec.activeAlarm);
			info.AddValue("acknowledge", soapFilterSpec.acknowledge);
			info.AddValue("user", soapFilterSpec.user.unichar);
			info.AddValue("lock", soapFilterSpec.@lock);
			info.AddValue("sound", soapFilterSpec.sound);

			info.AddValue("databasesSelectedForFilter", databasesSelectedForFilter);
			// The time objects are stored whole, so FilterTime and FilterBackTime must themselves
			// be serializable for this to succeed.
			info.AddValue("lowerSearchTime", lowerSearchTime);
			info.AddValue("upperSearchTime", upperSearchTime);
			info.AddValue("backInTime", backInTime);		
		}

				
		/// <summary>
		/// Returns the current preference version from the user preference service, or 0 when that
		/// service is not set.
		/// </summary>
		int preferenceVersion
		{
			get{
				int preferenceVersion = 0;
				if (DataModelSubsystem.UserPreferenceService != null)
					preferenceVersion = DataModelSubsystem.UserPreferenceService.CurrentPreferenceVersion;
				return preferenceVersion;
			}
		}
	}
}
