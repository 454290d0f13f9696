/*
 * Holds the setup data for one adapted measurement, and its EAdaptedMeasurementType decides its
 * measurement kind, its flags, the checks Verify runs and the parameters it watches for the
 * DeletePrevious control. Elements come from a layout (CreateVirtual) or from XML
 * (ReadFromXmlClass), and SaveToXml writes them back with the type as an attribute.
 * CreateReferences hooks the element into its owner's NodeIdChanged event and into parameter
 * change tracking, and ReleaseReferences undoes these steps in reverse order. The tracking keeps
 * the last saved value of each watched parameter. When a watched value differs from it, the user
 * is asked to confirm, and DeletePrevious is then forced on and locked until the plant is saved or
 * the values match again.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using XmlTransmitter;
	using Validation;

	/// <remarks>
	/// CLAdaptedMeasurement
	/// </remarks>
	[CLXmlNodeName("AdaptedMeasurement")]
	public class CLAdaptedMeasurement : CLMeasurement, IVerifiable
	{
		#region Embedded Types
		//------------------------------
		public class AlarmLimit {
			/// <summary>
			/// Plain data holder for one limit set. Only Limits has setter logic; the other fields
			/// are read and written directly.
			/// </summary>
			public bool Enable;
			public double Offset;
			public double LogOffset;
			public int SmearingFactor;
			/// <summary>
			/// A null assignment is stored as an empty array, so readers can take Limits.Length
			/// without a null check. For example, Limits = null followed by Limits.Length gives 0.
			/// </summary>
			public double[] Limits {
				get { return _Limits; }
				set { _Limits = (value != null) ? value : new double[0]; }
			}
			/// <summary>
			/// Starts empty, so a freshly built AlarmLimit already has a non-null Limits.
			/// </summary>
			private double[] _Limits = new double[0];

			public AlarmLimit() { }
		}
		#endregion


		#region private members
		//------------------------------
		protected EAdaptedMeasurementType _MeasurementType;

		/// <summary>
		/// Backing fields for the limit properties below. Their getters return null instead of
		/// these fields while DeleteOldData is true.
		/// </summary>
		private AlarmLimit _DhLimit;
		private AlarmLimit _AhLimit;
		private AlarmLimit _AlLimit;
		private AlarmLimit _DlLimit;
		private AlarmLimit _Reference;

		#endregion


		#region public static methods
		//------------------------------
		public static CLAdaptedMeasurement CreateVirtual()
		{
			// A missing layout is treated as fatal and throws instead of returning null.
			XLSetupBase xl = CLLayoutFileProvider.Instance.GetVirtualAdaptedMeasurementLayout (EAdaptedMeasurementType.AdaptedVirtual);

			if (xl == null) {
				throw new BaseException ("Layoutfile for virtual adapted measurement is missing!");
			}

			// The cast yields null when the layout produces some other element type, and that case
			// is also turned into an exception.
			CLAdaptedMeasurement m = CLXmlSetup.CreateElement (xl) as CLAdaptedMeasurement;
			if (m == null) {
				throw new BaseException ("Error creating virtual adapted measurement element!");
			}

			// With IsLoaded set, Pb_OnValueChanged treats later parameter changes as user edits
			// instead of just taking them as the new saved values.
			m.IsLoaded = true;

			return m;
		}
		#endregion


		/// <summary>
		/// Maps each watched CLParameterBase to its Val as of the last load or plant save.
		/// ConnectRelevantParameterForDeleteOldData fills it, RefreshSavedValues overwrites it and
		/// IsAnyParameterChanged compares against it.
		/// </summary>
		private Hashtable parameterValueList = new Hashtable();
		/// <summary>
		/// DeletePrevious value to put back when the watched parameters return to their saved
		/// values and the lock is lifted.
		/// </summary>
		private string deleteOldDataValue = String.Empty;

		#region Constructor/Destructor
		/// <summary>
		/// Without an argument the element has type None, which MeasurementKind maps to None.
		/// </summary>
		public CLAdaptedMeasurement()
		{
			this.Initialize (EAdaptedMeasurementType.None);
		}

		public CLAdaptedMeasurement(string typstr)
		{
			this.Initialize(typstr);
		}

		public CLAdaptedMeasurement(EAdaptedMeasurementType type)
		{
			this.Initialize(type);
		}

		/// <summary>
		/// A null, empty or unparsable string gives None. Enum.Parse is case-sensitive here, so
		/// "Orbit" gives Orbit while "orbit" throws, and the catch turns that into None.
		/// </summary>
		private void Initialize(string typstr)
		{
			EAdaptedMeasurementType type = EAdaptedMeasurementType.None;

			if (typstr != null && typstr.Length > 0) {
				try {
					object o = Enum.Parse (typeof (EAdaptedMeasurementType), typstr);
					type = (EAdaptedMeasurementType) o;
				}
				catch (Exception) {
					type = EAdaptedMeasurementType.None;
				}
			}

			Initialize (type);
		}

		/// <summary>
		/// Every constructor path ends here. The property setter only stores the type and raises no
		/// change notification.
		/// </summary>
		private void Initialize (EAdaptedMeasurementType type)
		{
			this.MeasurementType = type;
		}
		#endregion


		#region public methods
		//------------------------------
		public override string GetXmlName()
		{
			// Matches the CLXmlNodeName attribute on the class and the child element name
			// SaveToXml appends.
			return "AdaptedMeasurement";
		}

		public override bool HasGeneratedNodeName()
		{
			return true;
		}

		/// <summary>
		/// The setter ignores the assigned value and builds the name from the 1-based index and the
		/// enum's display text. With Index 2 and type text T, the name becomes "3 T".
		/// CreateReferences uses NodeName = NodeName to regenerate it.
		/// </summary>
		public override string NodeName
		{
			set {
				string name = CLEnumTextAttribute.GetText((Enum) this.MeasurementType);
				base.NodeName = string.Format("{0} {1}", (this.Index + 1), name);
			}
			get { return base.NodeName; }
		}

		public override string FullName
		{
			// Joins the owner's FullName and this NodeName with a backslash. It uses "-" in place
			// of the owner part when the owner is not a CLElementBase.
			get { return string.Format ("{0}\\{1}", (this.Owner is CLElementBase) ? (this.Owner as CLElementBase).FullName : "-", this.NodeName); }
		}

		/// <summary>
		/// Builds a global and a local key from the grandparent's NodeId (-1 if absent), the
		/// owner's Index (6 if the owner is not an element) and this 1-based index. With data model
		/// "D", plant database "P", NodeId 12, owner index 2 and Index 0, this gives "D/P/12/2/1"
		/// and "//12/2/1". It is re-run through the owner's NodeIdChanged event.
		/// </summary>
		protected override void UpdateNodeKey (Object sender, EventArgs args)
		{
			_NodeKey = string.Format ("{0}/{1}/{2}/{3}/{4}",
				DataModel != null ? DataModel.NodeName : "",
				Plant != null ? Plant.DatabaseName : "",
				Owner != null && Owner.Owner is CLElementBase ? (Owner.Owner as CLElementBase).NodeId : -1,
				Owner is CLElementBase ? (Owner as CLElementBase).Index : 6,
				Index + 1);
			_LocalKey = String.Format ("//{0}/{1}/{2}",
				Owner != null && Owner.Owner is CLElementBase ? (Owner.Owner as CLElementBase).NodeId : -1,
				Owner is CLElementBase ? (Owner as CLElementBase).Index : 6,
				Index + 1);
		}

		/// <summary>
		/// The setter only stores the value. It neither sets the modified flag nor raises
		/// OnChanged, so a type change alone is not reported as an edit.
		/// </summary>
		public EAdaptedMeasurementType MeasurementType
		{
			set { _MeasurementType = value; }
			get { return _MeasurementType; }
		}

		/// <summary>
		/// Maps every known type to a kind. Verify, MeasurementFlags(Scalar) and
		/// VerifyMeasurementKind on other elements depend on this mapping, so adding a type here
		/// usually needs matching cases in those switches.
		/// </summary>
		public override EMeasurementKind MeasurementKind
		{
			get {
				switch (this._MeasurementType) {
					case EAdaptedMeasurementType.AdaptedMax: 
					case EAdaptedMeasurementType.AdaptedMin: 
					case EAdaptedMeasurementType.PhasorAngle: 
					case EAdaptedMeasurementType.AdaptedPP: 
					case EAdaptedMeasurementType.CheckStatus: 
					case EAdaptedMeasurementType.AdaptedRMS: 
					case EAdaptedMeasurementType.AnalogOut: 
					case EAdaptedMeasurementType.AdaptedCrestFactor: 
					case EAdaptedMeasurementType.AdaptedAngle: 
					case EAdaptedMeasurementType.AdaptedAverage:
											return EMeasurementKind.Scalar;

					case EAdaptedMeasurementType.MonitoredMeasurement: return EMeasurementKind.Complex;

					case EAdaptedMeasurementType.OrbitFromGap:
					case EAdaptedMeasurementType.Orbit:
					case EAdaptedMeasurementType.BPFODemodulatedSpec:
					case EAdaptedMeasurementType.MDOld:
					case EAdaptedMeasurementType.EnvelopingSpectrum:
					case EAdaptedMeasurementType.MagnPhase:
						return EMeasurementKind.Spectrum;

					// A virtual measurement counts as digital only when it has a MachineStateIndex
					// parameter, which is the same test as the DigitalResult flag.
					case EAdaptedMeasurementType.AdaptedVirtual: {
							if (this.ParameterList[EAdaptedMeasurementParameterNames.MachineStateIndex] != null) {
								return EMeasurementKind.DigitalMeasurement;
							}
							return EMeasurementKind.Dig;
						}

					case EAdaptedMeasurementType.TrendValue:
					case EAdaptedMeasurementType.Constant:
						return EMeasurementKind.Dig;

					case EAdaptedMeasurementType.StatorOffsets:
					case EAdaptedMeasurementType.StatorOffset:
					case EAdaptedMeasurementType.RotorOffsetInv:
					case EAdaptedMeasurementType.RotorOffset:
						return EMeasurementKind.Profiling;

					case EAdaptedMeasurementType.ECG:
					case EAdaptedMeasurementType.ConstantSpectrum:
						return EMeasurementKind.ECG;

					case EAdaptedMeasurementType.None:
						return EMeasurementKind.None;

					// Unlisted types are logged as a debug message instead of throwing, and are
					// treated like None.
					default: {
							ErrorHandler.GetInstance().Debug(new BaseException("Unknown MeasurementType " + this._MeasurementType.ToString() + ". No MeasurementKind found."));
							return EMeasurementKind.None;
						}
				}
			}
		}

		/// <summary>
		/// Test if the object has certain flags
		/// </summary>
		public override bool MeasurementFlags (EMeasurementFlags flags)
		{
			// Answers each flag from the measurement type or from which parameters exist. Flags
			// not handled here are answered by the base class.
			switch (flags) {
				case EMeasurementFlags.Detector:
					// Detector is true whenever a Reference parameter exists, whatever its value.
					return this.ParameterList [EMeasurementParameterNames.Reference] != null;

				case EMeasurementFlags.Limit:
					// Limit is true only if TM_LimitType exists and is a lookup parameter. A
					// parameter of another kind under that name gives false.
					return this.ParameterList [EMeasurementParameterNames.TM_LimitType] is CLLookupParameter;

				case EMeasurementFlags.Scalar:
					return (this.MeasurementKind == EMeasurementKind.Scalar);

				// UpdateRate covers the same ten types that MeasurementKind maps to Scalar.
				case EMeasurementFlags.UpdateRate:
					switch(this.MeasurementType) {
						case EAdaptedMeasurementType.AdaptedMax:
						case EAdaptedMeasurementType.AdaptedMin:
						case EAdaptedMeasurementType.PhasorAngle:
						case EAdaptedMeasurementType.AdaptedPP:
						case EAdaptedMeasurementType.CheckStatus:
						case EAdaptedMeasurementType.AdaptedRMS:
						case EAdaptedMeasurementType.AnalogOut:
						case EAdaptedMeasurementType.AdaptedCrestFactor:
						case EAdaptedMeasurementType.AdaptedAngle:
						case EAdaptedMeasurementType.AdaptedAverage:
							return true;
					}

					return false;

				// Update covers a subset of five types. Verify uses this flag to check that a
				// machine state holds at least one operative measurement.
				case EMeasurementFlags.Update:
					switch(this.MeasurementType) {
						case EAdaptedMeasurementType.AdaptedMax:
						case EAdaptedMeasurementType.AdaptedMin:
						case EAdaptedMeasurementType.AdaptedPP:
						case EAdaptedMeasurementType.AdaptedRMS:
						case EAdaptedMeasurementType.AdaptedCrestFactor:
							return true;
					}

					return false;

				// Avg covers four types, which are all in the Verify group that requires an Update
				// measurement alongside them.
				case EMeasurementFlags.Avg:
					switch(this.MeasurementType) {
						case EAdaptedMeasurementType.PhasorAngle:
						case EAdaptedMeasurementType.CheckStatus:
						case EAdaptedMeasurementType.AnalogOut:
						case EAdaptedMeasurementType.AdaptedAngle:
							return true;
					}

					return false;

				case EMeasurementFlags.RefSubstract:
					if (this.MeasurementType == EAdaptedMeasurementType.AdaptedAverage) {
						return true;
					}

					return false;

				// MS marks the four offset types. Verify (ECG case) looks for an active element
				// with this flag in the same machine state.
				case EMeasurementFlags.MS: {
						switch (this.MeasurementType) {
							case EAdaptedMeasurementType.StatorOffsets:
							case EAdaptedMeasurementType.StatorOffset:
							case EAdaptedMeasurementType.RotorOffsetInv:
							case EAdaptedMeasurementType.RotorOffset:
								return true;
						}

						return false;
					}

				// DigitalResult leads Verify to skip the sample-export check for this element.
				case EMeasurementFlags.DigitalResult:
					return this.ParameterList [EAdaptedMeasurementParameterNames.MachineStateIndex] != null;

				default:
					return base.MeasurementFlags (flags);
			}
		}


		/// <summary>
		/// Lists the existing parameters Connected1 to Connected17
		/// </summary>
		public List<CLParameterBase> ConnectedParameters()
		{
			// Tries all 17 names and skips missing ones. ListAirgapSensors instead stops at the
			// first missing name. If Connected1, Connected2 and Connected4 exist, this returns
			// three parameters while ListAirgapSensors yields two.
			List<CLParameterBase> list = new List<CLParameterBase>();

			for (int i=1; i<=17; ++i) {
				string name = string.Format ("Connected{0}", i);
				if (this.ParameterList[name] != null) {
					list.Add (this.ParameterList [name]);
				}
			}

			return list;
		}

		/// <summary>
		/// The getter hides the limit while DeletePrevious is on. The setter compares by reference,
		/// so only a different instance sets the modified flag and raises OnChanged; changing
		/// fields inside the same instance does neither. AhLimit, AlLimit, DlLimit and Reference
		/// follow the same pattern.
		/// </summary>
		public AlarmLimit DhLimit { 
			get {
				if (this.DeleteOldData)
					return null;

				return _DhLimit;
			}
			set { 
				if (_DhLimit != value) {
					_DhLimit = value; 
					this._ModifiedFlag = true;
					this.OnChanged();
				}
			}
		}

		public AlarmLimit AhLimit {
			get {
				if (this.DeleteOldData)
					return null;

				return _AhLimit;
			}
			set {
				if (_AhLimit != value) {
					_AhLimit = value; 
					this._ModifiedFlag = true;
					this.OnChanged();
				}
			}
		}
		public AlarmLimit AlLimit { 
			get {
				if (this.DeleteOldData)
					return null;

				return _AlLimit;
			}
			set {
				if (_AlLimit != value) {
					_AlLimit = value; 
					this._ModifiedFlag = true;
					this.OnChanged();
				}
			}
		}
		public AlarmLimit DlLimit { 
			get {
				if (this.DeleteOldData)
					return null;

				return _DlLimit;
			}
			set {
				if (_DlLimit != value) {
					_DlLimit = value; 
					this._ModifiedFlag = true;
					this.OnChanged();
				}
			}
		}
		public AlarmLimit Reference { 
			get {
				if (DeleteOldData)
					return null;

				return _Reference;
			}
			set {
				if (_Reference != value) {
					_Reference = value; 
					this._ModifiedFlag = true;
					this.OnChanged();
				}
			}
		}
		#endregion


		#region Methods for CLMemberBase
		//------------------------------
		public override void CreateReferences()
		{
			// Base references are created first, so the owner chain and parameters used below are
			// in place.
			base.CreateReferences();

			// The MachineStateIndex parameter takes the owning machine state's index.
			// ReleaseReferences resets it to -1.
			CLParameterBase pb = this.ParameterList [EAdaptedMeasurementParameterNames.MachineStateIndex];
			if (pb != null) {
				CLMachineState ms = Owner as CLMachineState;
				if (ms != null) {
					pb.I = ms.Index;
				}
			}

			// The self-assignment runs the generating setter, so the name picks up the current
			// index and type.
			NodeName = NodeName;

			// ReleaseReferences removes this subscription. Without it, the handler would keep this
			// element reachable from its old owner.
			if (Owner is CLElementBase) {
				(Owner as CLElementBase).NodeIdChanged += UpdateNodeKey;
			}

			// Takes the current values of the watched parameters as the saved baseline and
			// subscribes to their changes and to plant saves.
			ConnectRelevantParameterForDeleteOldData();
		}

		/// <summary>
		/// Undoes CreateReferences in reverse order and calls the base last.
		/// </summary>
		public override void ReleaseReferences()
		{
			DisconnectRelevantParameterForDeleteOldData ();

			if (Owner is CLElementBase) {
				(Owner as CLElementBase).NodeIdChanged -= UpdateNodeKey;
			}

			CLParameterBase pb = this.ParameterList [EAdaptedMeasurementParameterNames.MachineStateIndex];
			if (pb != null) {
				pb.I = -1;
			}

			base.ReleaseReferences();
		}

		public override void ReadFromXmlClass(XLSetupBase member)
		{
			// Any other XML class is ignored entirely, and the base reading is skipped as well.
			if (!(member is XLAdaptedMeasurement)) {
				return;
			}

			XLAdaptedMeasurement xlMember = member as XLAdaptedMeasurement;

			try {
				// Type is converted to text and parsed into the enum. If parsing fails, the error
				// is logged and the type falls back to None instead of aborting the load.
				object o = Enum.Parse (typeof (EAdaptedMeasurementType), xlMember.Type.ToString());
				this.MeasurementType = (EAdaptedMeasurementType) o;
			}
			catch (Exception e) {
				ErrorHandler.GetInstance().Debug ("AdaptedMeasurement::ReadFromXmlClass", e);
				MeasurementType = EAdaptedMeasurementType.None;
			}

			// The type is set before the base reads the remaining content.
			base.ReadFromXmlClass(member);
		}

		public override void SaveToXml(CLXmlElement element)
		{
			// The base content goes inside the new child element, and the Type attribute is added
			// afterwards. ReadFromXmlClass parses that attribute back.
			CLXmlElement addElement = element.AppendChild("AdaptedMeasurement");
			base.SaveToXml(addElement);
			addElement.AppendAttribute("Type", this.MeasurementType.ToString());
		}

		/// <summary>
		/// Checks that the source has the same type and measurement type. If the source has no owner,
		/// the units are compared as well.
		/// </summary>
		/// <param name="source">The source item to be copied, this parameter will be null otherwise</param>
		/// <param name="reason">The reason why the item couldn't be copied</param>
		/// <returns>True if the item can be copied</returns>
		public override bool CanCopy (CLMemberBase source, out string reason)
		{
			// Checks run in order: same class, same measurement type, the unit (only when the
			// source has no owner), then the base checks. The first failure sets reason and
			// returns false.
			reason = null;

			if (source == null || this.GetType () != source.GetType ()) {
				reason = "Paste Settings disabled: Source element has a different type.";
				return false;
			}

			// The earlier GetType comparison guarantees this cast succeeds.
			CLAdaptedMeasurement o = source as CLAdaptedMeasurement;

			if (this.MeasurementType != o.MeasurementType) {
				reason = "Paste Settings disabled: Source measurement type is different.";
				return false;
			}

			// The unit is compared only for an owner-less source.
			if (source.Owner == null) {
				//compare unit
				CLLookupParameter ut = this.ParameterList [EMeasurementParameterNames.Unit] as CLLookupParameter;
				CLLookupParameter us = o.ParameterList [EMeasurementParameterNames.Unit] as CLLookupParameter;

				if (ut != null && us != null) {
					// If the target unit can be edited, the lookup lists must match. If it is
					// read-only, the selected entries must match. Example: the same list with
					// different selections passes when editable but fails when read-only.
					bool target_unit_editable = ut.IsEnabled && (ut.ViewLayout == null || ut.ViewLayout.ValueEnabled);
					if (target_unit_editable && (ut.LookupName != us.LookupName)) {
						reason = "Paste Settings disabled: Source measurement units are incompatible.";
						CLDebugger.ShowDebugInfo(this,
							"{0}: Can't copy from \"{1}\": different Unit.LookupList",
							FullName, o.FullName);
						return false;
					} else if (!target_unit_editable && ut.LookupId != us.LookupId) {
						reason = "Paste Settings disabled: Source measurement has a different unit.";
						CLDebugger.ShowDebugInfo(this,
							"{0}: Can't copy from \"{1}\": different read-only Unit",
							FullName, o.FullName);
						return false;
					}
				}
			}

			// The base may still refuse, and it overwrites reason.
			return base.CanCopy (source, out reason);
		}

		public override void CopyFrom (CLMemberBase source)
		{
			// Adds nothing to the base copy.
			base.CopyFrom (source);
		}
		#endregion


		#region IVerifiable interface
		//------------------------------
		public XLMessage[] Verify()
		{
			// Returns null, not an empty array, when the element is inactive, not under a machine
			// state, on an inactive or hidden channel, or under a missing or inactive machine.
			if (!Active)
				return null;

			CLMachineState machineState = Owner as CLMachineState;
			if (machineState == null)
				return null;

			CLChannel channel = Owner.Owner as CLChannel;
			if (channel == null || !channel.Active || !channel.Visible)
				return null;

			CLMachine machine = channel.Machine;
			if (machine == null || !machine.Active)
				return null;

			ArrayList messages = new ArrayList();

			// existing machinestate?
			if (!machine.MachineStateSetup.IsValid(machineState.Index)) {
				// A warning, not an error, when the owning machine state index is not valid in the
				// machine's setup.
				messages.Add (new XLMessage (XTMessageType.Warning,
					CLTextRepository.Instance.GetTextFormatString ("Validate.MachineState.EmptyState", machine.MachineStateSetup.GetMachineStateName(machineState.Index))
					));
			}

			// The harmonic orders stay 0 unless set below. A 0 on either side skips the
			// equal-order test.
			int halfOrder, rmssrcHalfOrder, peakOrder, rmssrcPeakOrder;
			halfOrder = rmssrcHalfOrder = peakOrder = rmssrcPeakOrder = 0;

			// Digital-result elements skip the sample-export check.
			bool verifyMeasurement = this.MeasurementFlags (EMeasurementFlags.DigitalResult) ? false : true;
			// Defaults: the channel check is on, and the trigger and tacho checks are off until a
			// type case turns them on.
			bool verifyTriggers = false;
			bool verifyChannel = true;
			bool verifyTacho = false;

			XLMessage message = null;
			CLLookupParameter parameter = null;
			CLParameterBase paramB = null;

			switch (this._MeasurementType) {
				case EAdaptedMeasurementType.OrbitFromGap: {
						parameter = this.ParameterList [EAdaptedMeasurementParameterNames.Freq_Time_Mode] as CLLookupParameter;
						// Tracking mode needs a tacho channel, which is checked after the switch.
						if (parameter != null && parameter.LookupId == "tracking") {
							verifyTacho = true;
						}

						verifyTriggers = true;
					}
					break;

				case EAdaptedMeasurementType.Orbit: {
						verifyTriggers = true;
					}
					break;

				case EAdaptedMeasurementType.MagnPhase: {
						parameter = this.ParameterList [EAdaptedMeasurementParameterNames.AvgMode] as CLLookupParameter;
						if (parameter != null && parameter.LookupId == "triggered") {
							verifyTacho = true;
						}

						parameter = this.ParameterList [EAdaptedMeasurementParameterNames.Freq_Time_Mode] as CLLookupParameter;
						if (parameter != null && parameter.LookupId == "tracking") {
							verifyTacho = true;
						}
						// MagnPhase also checks its X channel and checks that the Y channel's unit
						// matches this channel's unit.
						VerifyChannelAvailable (messages, machine, EAdaptedMeasurementParameterNames.XChannel, "X channel");
						VerifyYChannelUnit (messages, machine);

						verifyTriggers = true;
					}
					break;

				case EAdaptedMeasurementType.MonitoredMeasurement: {
						// The kind of each referenced measurement is checked only if the reference
						// itself passed.
						if (VerifyMeasurementHere (messages, machine, EAdaptedMeasurementParameterNames.Measurement, "monitored measurement")) {
							VerifyMeasurementKind (messages, machine, EAdaptedMeasurementParameterNames.Measurement, "monitored measurement");
						}
						if (VerifyMeasurementAvailable (messages, machine, EMeasurementParameterNames.Reference, "reference measurement")) {
							VerifyMeasurementKind (messages, machine, EMeasurementParameterNames.Reference, "reference measurement");
						}
						// These elements are not tied to their own channel's samples, so the
						// channel and sample-export checks are turned off.
						verifyMeasurement = false;
						verifyChannel = false;
					}
					break;

				case EAdaptedMeasurementType.AdaptedVirtual: {
						verifyTriggers = true;

						parameter = this.ParameterList [EMeasurementParameterNames.Detector] as CLLookupParameter;
						if (verifyMeasurement && parameter != null && "Smax,Max_X_Y_rms,Max_X_Y_Pk,Max_X_Y_PP".Contains (parameter.LookupId)) {
							VerifyYChannelUnit (messages, machine);
						}
					}
					break;

				case EAdaptedMeasurementType.ConstantSpectrum: {
						verifyMeasurement = false;
						verifyChannel = false;
					}
					break;

				case EAdaptedMeasurementType.TrendValue: {
						verifyTriggers = true;
						verifyTacho = true;
					}
					break;

				case EAdaptedMeasurementType.PhasorAngle:
				case EAdaptedMeasurementType.CheckStatus:
				case EAdaptedMeasurementType.AnalogOut:
				case EAdaptedMeasurementType.AdaptedAngle:
				case EAdaptedMeasurementType.AdaptedAverage: {
						bool found = false;

						// at least one operative measurement
						foreach (CLAdaptedMeasurement adapted in machineState.ElementList) {
							if (adapted != null && adapted.Active && adapted.MeasurementFlags(EMeasurementFlags.Update)) {
								found = true;
								break;
							}
						}

						if (!found) {
							message = new XLMessage (XTMessageType.Error, CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.maMeasurementNeeded"));
							if (message != null) messages.Add (message);
						}

						// For AnalogOut, its own X_Harmonic is compared with the Y_Harmonic of the
						// first active AdaptedAngle in the state. Values 2 and 2 give the
						// SamePHHarmonics error, and 2 and 0 give none.
						if (this.MeasurementType == EAdaptedMeasurementType.AnalogOut) {
							paramB = this.ParameterList [EMeasurementParameterNames.X_Harmonic];
							if (paramB != null) {
								halfOrder = paramB.I;
							}

							foreach (CLAdaptedMeasurement adapted in machineState.ElementList) {
								if (adapted != null && adapted.Active && adapted.MeasurementType == EAdaptedMeasurementType.AdaptedAngle) {
									paramB = adapted.ParameterList [EMeasurementParameterNames.Y_Harmonic];
									if (paramB == null) {
										// The search stops at the first AdaptedAngle even if that
										// element lacks Y_Harmonic.
										break;
									}
									peakOrder = paramB.I;
									break;
								}
							}

							// half order == max order
							if (halfOrder != 0 && peakOrder != 0 && halfOrder == peakOrder) {
								messages.Add (new XLMessage (XTMessageType.Error, 
									CLTextRepository.Instance.GetTextFormatString ("Validate.AdaptedMeas.SamePHHarmonics", this.FullName)));
							}
						}
					}
					break;

				case EAdaptedMeasurementType.AdaptedMax:
				case EAdaptedMeasurementType.AdaptedMin:
				case EAdaptedMeasurementType.AdaptedPP:
				case EAdaptedMeasurementType.AdaptedRMS:
				case EAdaptedMeasurementType.AdaptedCrestFactor: {
						verifyTriggers = true;
						verifyTacho = true;

						// Same pairing as for AnalogOut, here AdaptedRMS X_Harmonic against the
						// first active AdaptedCrestFactor's Y_Harmonic.
						if (this.MeasurementType == EAdaptedMeasurementType.AdaptedRMS) {
							paramB = this.ParameterList [EMeasurementParameterNames.X_Harmonic];
							if (paramB != null) {
								rmssrcHalfOrder = paramB.I;
							}

							foreach (CLAdaptedMeasurement adapted in machineState.ElementList) {
								if (adapted != null && adapted.Active && adapted.MeasurementType == EAdaptedMeasurementType.AdaptedCrestFactor) {
									paramB = adapted.ParameterList [EMeasurementParameterNames.Y_Harmonic];
									if (paramB == null) {
										break;
									}
									rmssrcPeakOrder = paramB.I;
									break;
								}
							}

							// half order == max order
							if (rmssrcHalfOrder != 0 && rmssrcPeakOrder != 0 && rmssrcHalfOrder == rmssrcPeakOrder) {
								messages.Add (new XLMessage (XTMessageType.Error, 
									CLTextRepository.Instance.GetTextFormatString ("Validate.AdaptedMeas.SameMAHarmonics", this.FullName)));
							}
						}
					}
					break;

				case EAdaptedMeasurementType.StatorOffsets:
				case EAdaptedMeasurementType.RotorOffset: {
						verifyTriggers = true;
						verifyTacho = true;

						// With no filled sensor reference, only the empty-list error is reported.
						// Otherwise the gap, unit and angle checks each report at most one error.
						if (CountSegmentedSensors (this) == 0) {
							messages.Add (new XLMessage (XTMessageType.Error, CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.EmptySensorList")));
						}
						else {
							VerifySegmentedSensors (messages, this);
							VerifySegmentedSensorUnits (messages, this);
							VerifySegmentedSensorAngles (messages, this);
						}
					}
					break;

				case EAdaptedMeasurementType.StatorOffset:
				case EAdaptedMeasurementType.RotorOffsetInv: {
						verifyTriggers = true;
						verifyTacho = true;
					}
					break;

				case EAdaptedMeasurementType.ECG: {
						CLAdaptedMeasurement segmented = null;

						// at least one segmented measurement
						foreach (CLAdaptedMeasurement adapted in machineState.ElementList) {
							// The first active MS-flagged element in the same machine state
							// supplies the pole count and sensor list.
							if (adapted != null && adapted.Active && adapted.MeasurementFlags (EMeasurementFlags.MS)) {
								segmented = adapted;
								break;
							}
						}

						if (segmented == null) {
							string list = "segmented";

							messages.Add (new XLMessage (XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString(
								"Validate.AdaptedMeas.NeedSegMeas", list)));
						} else {
							// The subtype decides which count must be at least 3. Example:
							// RotorOffsetMagn with PoleCount 2 gives NeedMorePoles with 3, while a
							// sensor count of 2 is not checked for that subtype. Subtypes not
							// listed get no count check.
							CLLookupParameter lp = this.ParameterList [EAdaptedMeasurementParameterNames.MeasurementSubtype] as CLLookupParameter;
							int poleCount = segmented.ParameterList [EAdaptedMeasurementParameterNames.PoleCount].I;
							int sensorCount = CountSegmentedSensors (segmented);

							switch (lp.LookupId) {
								case "RotorOffsetMagn":
								case "RotorOffsetPhase": {
										if (poleCount < 3) {
											messages.Add (new XLMessage (XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString(
												"Validate.AdaptedMeas.NeedMorePoles", 3)));
										}
									}
									break;

								case "StatorOffsetMagn":
								case "StatorOffsetPhase": {
										if (sensorCount < 3) {
											messages.Add (new XLMessage (XTMessageType.Error, CLTextRepository.Instance.GetTextFormatString(
												"Validate.AdaptedMeas.NeedMoreSensors", 3)));
										}
									}
									break;
							}
						}
					}
					break;
			}

			// Checks shared by all types, as set by the switch above.
			if (verifyChannel) {
				VerifyChannelNotEmpty (messages, channel);
			}
			if (verifyMeasurement) {
				VerifySampleExportEnable(messages);
			}
			if (verifyTacho) {
				VerifyChannelAvailable (messages, machine, EAdaptedMeasurementParameterNames.UsedTacho, "used tacho");
			}
			if (verifyTriggers) {
				// A trigger is checked only when a reference is set, so an empty trigger is
				// allowed.
				CLReferenceParameter rp = this.ParameterList [EAdaptedMeasurementParameterNames.LoggingTrigger] as CLReferenceParameter;
				if (rp != null && rp.Reference != null) {
					VerifyMeasurementAvailable (messages, machine, EAdaptedMeasurementParameterNames.LoggingTrigger, "speed logging measurement");
				}

				rp = this.ParameterList [EAdaptedMeasurementParameterNames.AmplitudeTrigger] as CLReferenceParameter;
				if (rp != null && rp.Reference != null) {
					VerifyMeasurementAvailable (messages, machine, EAdaptedMeasurementParameterNames.AmplitudeTrigger, "amplitude logging measurement");
				}
			}

			// Callers get null, not an empty array, when there is nothing to report.
			if (messages.Count > 0)
				return (XLMessage[]) messages.ToArray (typeof (XLMessage));

			return null;
		}

		/// <summary>
		/// Always returns false, so a caller can write return AddMessage(...) to record an error
		/// and report failure in one step.
		/// </summary>
		private bool AddMessage(ArrayList messages, XLMessage message)
		{
			messages.Add (message);
			return false;
		}

		/// <summary>
		/// Checks stop at the first failure: empty selection, disabled channel, different machine,
		/// then different device. A missing parameter is only logged as a debug message, adds no
		/// user message and returns false.
		/// </summary>
		private bool VerifyChannelAvailable (ArrayList messages, CLMachine machine, Enum paramName, string caption)
		{
			CLReferenceParameter rp = null;
			CLChannel here = null;
			CLChannel channel = null;
			IOwner ownerSource;
			IOwner ownerTarget;

			rp = this.ParameterList [paramName] as CLReferenceParameter;
			if (rp == null){
				string s = string.Format("Parameter '{0}' is not part of measurement '{1}'", paramName, this.FullName);
				ErrorHandler.GetInstance().Debug(s, new System.Exception());

				return false;
			}

			// The channel this element sits on, reached from the parameter three owner levels up.
			here = rp.Owner.Owner.Owner as CLChannel;
			channel = rp.Reference as CLChannel;

			if (channel == null) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.EmptyChannelSelection", caption, this.FullName)));
			}
			if (!channel.Active || !channel.Visible) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.ChannelDisabled", caption, this.FullName)));
			}
			if (channel.Machine == null || machine != channel.Machine) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.DifferentMachine", caption, this.FullName)));
			}

			// A device is the channel's owner if that is a CLVim, otherwise the owner's owner.
			// Both channels must resolve to the same object.
			ownerSource = here.Owner is CLVim ? here.Owner : here.Owner.Owner;
			ownerTarget = channel.Owner is CLVim ? channel.Owner : channel.Owner.Owner;
			if (ownerSource != ownerTarget) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.DifferentDevice", caption, this.FullName)));
			}

			return true;
		}

		/// <summary>
		/// Runs the availability checks first. A referenced channel whose number converts to a
		/// negative int is rejected as a sample channel.
		/// </summary>
		private bool VerifySampleChannel (ArrayList messages, CLMachine machine, Enum paramName, string caption)
		{
			if (!VerifyChannelAvailable (messages, machine, paramName, caption))
				return false;

			CLReferenceParameter rp = this.ParameterList [paramName] as CLReferenceParameter;
			CLChannel channel = rp.Reference as CLChannel;
			int nr = (channel != null) ? (int)channel.ChannelNumber : -1;

			if (nr < 0) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.NoSampleChannel", caption, this.FullName)));
			}
			return true;
		}

		/// <summary>
		/// The Unit values of this channel and the Y channel must match as strings. If either
		/// channel lacks a Unit parameter, the check passes.
		/// </summary>
		private bool VerifyYChannelUnit (ArrayList messages, CLMachine machine)
		{
			string caption = "Y channel";

			if (!VerifySampleChannel (messages, machine, EAdaptedMeasurementParameterNames.YChannel, caption))
				return false;

			CLReferenceParameter rp = this.ParameterList [EAdaptedMeasurementParameterNames.YChannel] as CLReferenceParameter;
			CLChannel here = Owner.Owner as CLChannel;
			CLChannel channel = rp.Reference as CLChannel;

			CLParameterBase left = here.ParameterList [EChannelParameterNames.Unit];
			CLParameterBase right = channel.ParameterList [EChannelParameterNames.Unit];

			if (left != null && right != null && left.Val != right.Val) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetText ("Validate.Reference.DifferentUnits")));
			}

			return true;
		}

		/// <summary>
		/// A missing parameter passes silently. A primary reference must be active and visible in
		/// both senses, and its channel is its owner. An adapted reference must be active, visible
		/// and in a machine state with the same index, and its channel is its owner's owner.
		/// Anything else, including no reference, counts as an empty selection.
		/// </summary>
		private bool VerifyMeasurementAvailable (ArrayList messages, CLMachine machine, Enum paramName, string caption)
		{
			CLReferenceParameter rp = null;
			CLChannel channel = null;
			CLPrimaryMeasurement primary = null;
			CLAdaptedMeasurement adapted = null;

			rp = this.ParameterList [paramName] as CLReferenceParameter;
			if (rp != null) {
				primary = rp.Reference as CLPrimaryMeasurement;
				if (primary != null) {
					if (!primary.Active || !primary.ResVisible || !primary.HierVisible) {
						return AddMessage (messages, new XLMessage (XTMessageType.Error, 
							CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.MeasurementDisabled", caption, this.FullName)));
					}
					channel = primary.Owner as CLChannel;
				}

				adapted = rp.Reference as CLAdaptedMeasurement;
				if (adapted != null) {
					if (!adapted.Active || !adapted.Visible) {
						return AddMessage (messages, new XLMessage (XTMessageType.Error, 
							CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.MeasurementDisabled", caption, this.FullName)));
					}

					// Compares the indexes of the two owning machine states. This element in state
					// 1 and the reference in state 2 gives DifferentMachineState.
					int indexThis = (Owner as CLElementBase).Index;
					int indexMeas = (rp.Reference.Owner as CLElementBase).Index;
					if (indexThis != indexMeas) {
						return AddMessage (messages, new XLMessage (XTMessageType.Error,
							CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.DifferentMachineState", caption, rp.Reference.FullName, rp.Caption)));
					}

					channel = adapted.Owner.Owner as CLChannel;
				}

				// Also covers a null reference, since both casts then fail.
				if (primary == null && adapted == null) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error, 
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.EmptyMeasurementSelection", caption, this.FullName)));
				}
				if (channel == null) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error, 
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.EmptyChannelSelection", caption, this.FullName)));
				}
				if (!channel.Active || !channel.Visible) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error, 
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.ChannelDisabled", caption, this.FullName)));
				}
				if (channel.Machine == null || machine != channel.Machine) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error, 
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.DifferentMachine", caption, this.FullName)));
				}
			}

			return true;
		}

		/// <summary>
		/// After the availability check, the referenced measurement must sit on this element's own
		/// channel. If this element has no channel, the check passes.
		/// </summary>
		private bool VerifyMeasurementHere (ArrayList messages, CLMachine machine, Enum paramName, string caption)
		{
			if (!VerifyMeasurementAvailable (messages, machine, EAdaptedMeasurementParameterNames.Measurement, "monitored measurement"))
				return false;

			CLReferenceParameter rp = null;
			CLElementBase measurement = null;
			CLChannel here = Owner.Owner as CLChannel;

			if (here == null)
				return true;

			rp = this.ParameterList [paramName] as CLReferenceParameter;
			if (rp != null && rp.Reference != null) {
				if (rp.Reference is CLPrimaryMeasurement) {
					// A primary measurement's owner is its channel, and an adapted measurement is
					// one level deeper, under a machine state.
					measurement = rp.Reference.Owner as CLElementBase;
				}
				else if (rp.Reference is CLAdaptedMeasurement) {
					measurement = rp.Reference.Owner.Owner as CLElementBase;
				}

				if (measurement != here) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error,
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.DifferentChannel", caption, this.FullName, rp.Caption)));
				}
			}

			return true;
		}

		/// <summary>
		/// Only adapted-measurement references are compared, by the index of their owning machine
		/// state against this element's. Primary references and elements without a channel pass.
		/// </summary>
		private bool VerifyMeasurementState (ArrayList messages, CLMachine machine, Enum paramName, string caption)
		{
			CLReferenceParameter rp = null;
			CLChannel channel = Owner.Owner as CLChannel;

			if (channel == null)
				return true;

			rp = this.ParameterList [paramName] as CLReferenceParameter;
			if (rp != null && rp.Reference is CLAdaptedMeasurement) {
				int indexThis = (Owner as CLElementBase).Index;
				int indexMeas = (rp.Reference.Owner as CLElementBase).Index;
				if (indexThis != indexMeas) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error,
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.DifferentMachineState", caption, rp.Reference.FullName, rp.Caption)));
				}
			}

			return true;
		}

		/// <summary>
		/// A referenced adapted measurement must be of kind Dig, Scalar or ECG. Primary references
		/// and empty references pass.
		/// </summary>
		private bool VerifyMeasurementKind (ArrayList messages, CLMachine machine, Enum paramName, string caption)
		{
			CLReferenceParameter rp = null;

			rp = this.ParameterList [paramName] as CLReferenceParameter;
			if (rp != null && rp.Reference != null && rp.Reference is CLAdaptedMeasurement) {
				CLAdaptedMeasurement adapted = rp.Reference as CLAdaptedMeasurement;
				if (adapted.MeasurementKind != EMeasurementKind.Dig &&
					adapted.MeasurementKind != EMeasurementKind.Scalar &&
					adapted.MeasurementKind != EMeasurementKind.ECG) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error, 
						CLTextRepository.Instance.GetTextFormatString ("Validate.Reference.InvalidKind", caption, this.FullName, rp.Caption)));
				}
			}

			return true;
		}

		private bool VerifySampleExportEnable (ArrayList messages)
		{
			// Only elements whose Module is a CLSMM are checked, and all others, including a null
			// Module, pass at once.
			if (Module is CLSMM == false) {
				return true;
			}
		
			if (Module == null) {
				ErrorHandler.GetInstance().Debug(new BaseException(
					string.Format("No SMM found for AdaptedMeasurement.", FullName)));
				return true;
			}

			CLElementBase vc6000 = Module.Owner as CLElementBase;
			if (vc6000 == null) {
				ErrorHandler.GetInstance().Debug(new BaseException(
					string.Format("No VC6000 found for AdaptedMeasurement.", FullName)));
				return true;
			}

			// The module owner's LanASamples flag being false gives a warning, not an error.
			bool sampleExportParameterValue = vc6000.ParameterList [EVC6000ParameterNames.LanASamples].B;
			if (sampleExportParameterValue == false) {
				return AddMessage (messages, new XLMessage (XTMessageType.Warning, 
					CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.SampleExportNotActive")));
			}

			return true;
		}

		private bool VerifyChannelNotEmpty (ArrayList messages, CLChannel channel)
		{
			// Both conditions give the same NoSamplesHere error, and the channel flag is tested
			// first.
			if (channel.ChannelFlags (EChannelFlags.NoSamples)) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.NoSamplesHere")));
			}
			if (channel.Module.ModuleFlags (EModuleFlags.SampleCount)) {
				return AddMessage (messages, new XLMessage (XTMessageType.Error, 
					CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.NoSamplesHere")));
			}

			return true;
		}

		/// <summary>
		/// A gap is an empty entry followed by a filled one. Connected1 set, Connected2 empty,
		/// Connected3 set gives SensorListHasGaps, while empty entries only at the end are
		/// accepted.
		/// </summary>
		private bool VerifySegmentedSensors (ArrayList messages, CLAdaptedMeasurement segMeas)
		{
			bool nothing = false;

			foreach (CLParameterBase pb in ListAirgapSensors(segMeas)) {
				if (string.IsNullOrEmpty(pb.Val)) {
					nothing = true;
				}
				else if (nothing) {
					return AddMessage (messages, new XLMessage (XTMessageType.Error, 
						CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.SensorListHasGaps")));
				}
			}

			return true;
		}

		/// <summary>
		/// The first referenced channel's unit is the baseline, and the first channel with a
		/// different unit gives one error. Entries without a channel reference are skipped.
		/// </summary>
		private bool VerifySegmentedSensorUnits (ArrayList messages, CLAdaptedMeasurement segMeas)
		{
			string measurementUnit = null;

			foreach (CLParameterBase obj in ListAirgapSensors(segMeas)) {
				if (obj != null) {
					CLChannel chn = (obj as CLReferenceParameter).Reference as CLChannel;
					if (chn != null) {
						string chnMeasurementUnit = chn.ParameterList [EChannelParameterNames.Unit].Val;
						if (measurementUnit == null) {
							measurementUnit = chnMeasurementUnit;
						}
						else if (measurementUnit != chnMeasurementUnit){
							return AddMessage (messages, new XLMessage (XTMessageType.Error, 
								CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.DifferentSensorUnits")));
						}
					}
				}
			}

			return true;
		}

		private bool VerifySegmentedSensorAngles (ArrayList messages, CLAdaptedMeasurement segMeas)
		{
			ArrayList angles = new ArrayList();

			foreach (CLParameterBase obj in ListAirgapSensors(segMeas)) {
				if (obj != null) {
					CLChannel chnMeasurement = (obj as CLReferenceParameter).Reference as CLChannel;
					if (chnMeasurement != null) {
						// A missing SensorAngle parameter counts as 361.0, so two sensors without
						// it collide.
						double angle = chnMeasurement.ParameterList [EChannelParameterNames.SensorAngle]?.D ?? 361.0;
						// ArrayList.Contains compares the boxed doubles by value, so two sensors
						// at 90.0 give DuplicateSensorAngles.
						if (angles.Contains (angle)) {
							return AddMessage (messages, new XLMessage (XTMessageType.Error, 
								CLTextRepository.Instance.GetText ("Validate.AdaptedMeas.DuplicateSensorAngles")));
						}

						angles.Add (angle);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Counts entries with a non-empty value among the leading run that ListAirgapSensors
		/// yields.
		/// </summary>
		private int CountSegmentedSensors (CLAdaptedMeasurement segMeas)
		{
			int retval = 0;
			foreach (CLParameterBase pb in ListAirgapSensors(segMeas)) {
				if (!string.IsNullOrEmpty (pb.Val)) {
					retval++;
				}
			}

			return retval;
		}

		/// <summary>
		/// Lazily yields Connected1 up to Connected17 and stops at the first missing name, so at
		/// most 17 parameters come back.
		/// </summary>
		private IEnumerable<CLParameterBase> ListAirgapSensors(CLAdaptedMeasurement segMeas)
		{
			int count = 1;
			while (count <= 17) {
				CLParameterBase pb = segMeas.ParameterList [string.Format("Connected{0}", count)];
				if (pb == null) {
					break;
				}

				yield return pb;
				count++;
			}
		}

		#endregion


		#region Relevant Code For Delete Old Data
		//------------------------------
		private void ConnectRelevantParameterForDeleteOldData()
		{
			// Nothing is tracked without a plant. Types whose list is null do not subscribe to
			// PlantSaved either.
			if (Plant == null)
				return;

			CLParameterBase[] parameters = GetDeleteOldDataRelevantParameter (this._MeasurementType);
			if (parameters == null || parameters.Length == 0)
				return;

			foreach (CLParameterBase pb in parameters) {
				if (pb != null) {
					// Hashtable.Add throws on a duplicate key, so each call must be paired with
					// DisconnectRelevantParameterForDeleteOldData before connecting again.
					parameterValueList.Add (pb, pb.Val);
					pb.ValueChanged += new EventHandler (Pb_OnValueChanged);
				}
			}
			// On each plant save, OnPlantSaved resets DeletePrevious and takes the new saved
			// baseline.
			Plant.PlantSaved += new PlantSavedEventHandler (this.OnPlantSaved);
		}

		private void DisconnectRelevantParameterForDeleteOldData()
		{
			if (Plant == null)
				return;

			// The list is recomputed from the current type. Removing a freshly built EventHandler
			// works because delegates with the same target and method are equal.
			CLParameterBase[] parameters = GetDeleteOldDataRelevantParameter (this._MeasurementType);
			if (parameters == null || parameters.Length == 0)
				return;

			foreach (CLParameterBase pb in parameters) {
				if (pb != null) {
					parameterValueList.Remove (pb);
					pb.ValueChanged -= new EventHandler (Pb_OnValueChanged);
				}
			}
			Plant.PlantSaved -= new PlantSavedEventHandler (this.OnPlantSaved);
		}

		/// <summary>
		/// Returns the parameters whose change triggers the DeletePrevious prompt for the given
		/// type. Missing parameters are logged and left out, and an empty result becomes null.
		/// </summary>
		private CLParameterBase[] GetDeleteOldDataRelevantParameter(EAdaptedMeasurementType aType)
		{
			ArrayList parameterList = new ArrayList();

			switch (aType) {
				case EAdaptedMeasurementType.OrbitFromGap: {
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.Lines);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.Freq_Time_Mode);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.FreqSpan);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.OrderSpan);
					}
					break;

				case EAdaptedMeasurementType.Orbit: {
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.Lines);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.FreqSpan);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.UpperEnvelope);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.LowerEnvelope);
					}
					break;

				case EAdaptedMeasurementType.BPFODemodulatedSpec:
				case EAdaptedMeasurementType.MDOld:
				case EAdaptedMeasurementType.EnvelopingSpectrum: {
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.LowerBand);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.UpperBand);
					}
					break;

				case EAdaptedMeasurementType.TrendValue:
				case EAdaptedMeasurementType.AdaptedVirtual:
				case EAdaptedMeasurementType.AdaptedMax:
				case EAdaptedMeasurementType.AdaptedMin:
				case EAdaptedMeasurementType.PhasorAngle:
				case EAdaptedMeasurementType.AdaptedPP:
				case EAdaptedMeasurementType.CheckStatus:
				case EAdaptedMeasurementType.AdaptedRMS:
				case EAdaptedMeasurementType.AnalogOut:
				case EAdaptedMeasurementType.AdaptedCrestFactor:
				case EAdaptedMeasurementType.AdaptedAngle:
				case EAdaptedMeasurementType.AdaptedAverage:
				case EAdaptedMeasurementType.Constant:
				case EAdaptedMeasurementType.ECG:
				// These types have no watched parameters, so no change handlers are attached for
				// them.
				case EAdaptedMeasurementType.ConstantSpectrum: {
						return null;
					}

				case EAdaptedMeasurementType.MagnPhase: {
						return null;
					}

				case EAdaptedMeasurementType.MonitoredMeasurement: {
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.LowerRange);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.UpperRange);
					}
					break;

				case EAdaptedMeasurementType.StatorOffsets:
				case EAdaptedMeasurementType.StatorOffset:
				case EAdaptedMeasurementType.RotorOffsetInv:
				case EAdaptedMeasurementType.RotorOffset: {
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.PoleCount);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.FirstPoleAngle);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.PoleNumbering);
						GetDeleteOldDataRelevantParameter (parameterList, EAdaptedMeasurementParameterNames.RotDirection);
					}
					break;

				default: {
						// An unknown type is logged and gets no tracking instead of throwing.
						ErrorHandler.GetInstance ().Debug ("Unonown MeasurementType '" + aType.ToString () + "' in " + FullName, new System.Exception ("DeletePrevious Control"));
						return null;
					}

			}

			if (parameterList.Count == 0)
				return null;

			return (CLParameterBase[]) parameterList.ToArray (typeof (CLParameterBase));
		}

		/// <summary>
		/// Adds the named parameter to the list, or logs a debug message and skips it when the
		/// element lacks it.
		/// </summary>
		private void GetDeleteOldDataRelevantParameter(ArrayList parameterList, Enum parameterName)
		{
			CLParameterBase pb = this.ParameterList [parameterName];
			if (pb == null) {
				ErrorHandler.GetInstance ().Debug (string.Format ("Missing {1} parameter in element {0}.", 
					this.FullName, parameterName.ToString()), new System.Exception ("DeleteOldData"));
				return;
			}

			parameterList.Add (pb);
		}

		private void Pb_OnValueChanged(object sender, EventArgs e)
		{
			if (!this.IsLoaded) {
				RefreshSavedValues ();
				return;
			}

			CLParameterBase pb = sender as CLParameterBase;
			CLParameterBase deleteOldPb = this.ParameterList [EMeasurementParameterNames.DeletePrevious];
			if (deleteOldPb == null) {
				ErrorHandler.GetInstance ().Debug ("No DeletePrevious parameter found in element: " + this.FullName, new System.Exception ("DeletePrevious Control"));
				return;
			}

			if (IsAnyParameterChanged()) {
				if (!deleteOldPb.ReadOnly) {
					if (!deleteOldPb.B) {
						DialogResult dr = SendUIMessage (CLTextRepository.Instance.GetText ("DeleteOldData.Question.Text"),
							CLTextRepository.Instance.GetText ("MessageBox.Question.Title"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
						if (dr == DialogResult.Cancel) {
							// Only the parameter that raised the event is put back to its saved
							// value.
							string lastValue = parameterValueList [pb] as string;
							pb.Val = lastValue;
							return;
						}
					}

					// Keeps the current value so it can be restored when the lock is lifted.
					this.deleteOldDataValue = deleteOldPb.Val;
					deleteOldPb.B = true;
					deleteOldPb.ReadOnly = true;
				}
			}
			else {
				// No watched value differs any more, so the earlier DeletePrevious value comes
				// back and the parameter is editable again.
				if (deleteOldPb.ReadOnly) {
					deleteOldPb.Val = this.deleteOldDataValue;
					deleteOldPb.ReadOnly = false;
				}
			}
		}

		/// <summary>
		/// Compares each watched parameter's current Val with its saved value, and the first
		/// difference returns true.
		/// </summary>
		private bool IsAnyParameterChanged()
		{
			foreach (CLParameterBase pb in parameterValueList.Keys) {
				string lastValue = parameterValueList [pb] as string;
				string currentValue = pb.Val;
				if (lastValue != currentValue) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// After a save the baseline is the saved state. DeletePrevious goes back to off and
		/// editable with no modified mark, and its value becomes the one to restore. The toServer
		/// argument is not used.
		/// </summary>
		private void OnPlantSaved(CLPlant sender, bool toServer)
		{
			CLParameterBase pb = this.ParameterList [EMeasurementParameterNames.DeletePrevious];
			if (pb == null) {
				ErrorHandler.GetInstance ().Debug ("No DeletePrevious parameter for element found: " + this.FullName, new System.Exception ("ShowDeleteWarning"));
				return;
			}

			pb.B = false;
			pb.ReadOnly = false;
			pb.ClearModified();
			this.deleteOldDataValue = pb.Val;

			RefreshSavedValues ();
		}

		/// <summary>
		/// A missing DeletePrevious parameter reads as false after a debug log, so the limit
		/// getters then return their fields.
		/// </summary>
		private bool DeleteOldData
		{
			get {
				CLParameterBase pb = this.ParameterList [EMeasurementParameterNames.DeletePrevious];
				if (pb == null) {
					ErrorHandler.GetInstance ().Debug ("No DeletePrevious parameter for element found: " + this.FullName, new System.Exception ("ShowDeleteWarning"));
					return false;
				}

				return pb.B;
			}
		}

		private void RefreshSavedValues()
		{
			// The keys are copied first, so the Hashtable is not written to while its key
			// collection is being enumerated.
			ArrayList parameterList = new ArrayList (this.parameterValueList.Keys);
			foreach (CLParameterBase parameter in parameterList) {
				this.parameterValueList [parameter] = parameter.Val;
			}

			parameterList.Clear ();
		}
		#endregion
	}
}
