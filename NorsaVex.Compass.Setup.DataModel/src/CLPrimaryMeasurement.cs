/*
 * Models one primary measurement in the setup data model. Its type drives the generated node name,
 * the node keys, the capability answers from MeasurementFlags, and the measurement kind and limit
 * type. The class is read from and written to the XML setup classes, checked and copied for
 * paste-settings, and navigated like other members. For a fail-safe measurement on a
 * shaft-position channel, CreateReferences links two packed integer parameters (fail-safe bits and
 * enable bits) to lists of single boolean parameters, and guarded ValueChanged handlers keep both
 * sides in step until ReleaseReferences removes them. Nested comparers report per-bit differences
 * between the device value and the OPC value of those packed parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>	
	///		Class representing Measurement on Compass ORTS.
	/// </summary>
	/// <remarks>	
	///		Internal Compass data structure:
	///		<Measurement>
	///			<NodeName>string</NodeName>
	///			<Type>enum</Type> //prim
	///			<Visible>CLIBoolValue</Visible> //prim
	///			<ParameterList /> // Parameters
	///		</Measurement>
	/// </remarks>
	[CLXmlNodeName("PrimaryMeasurement")]
	public class CLPrimaryMeasurement : CLMeasurement
	{
		#region Variables
		/// <summary>
		/// Backing field for MeasurementType; MeasurementKind and MeasurementLimitType switch on
		/// this field directly instead of the property.
		/// </summary>
		protected EPrimaryMeasurementType _MeasurementType;

		/// <summary>
		/// Channel type as read from XML; the ChannelType getter returns it only when the owner is
		/// not a CLChannel.
		/// </summary>
		protected EChannelType _ChannelType;
		/// <summary>
		/// Filled lazily by FailSafeParameters; the list order decides which bit of MS_FailSafeBits
		/// each parameter mirrors. GetFailSafeIndex reads this field directly, and FailsafeChanged
		/// is subscribed only after CreateReferences has enumerated FailSafeParameters, so the list
		/// exists by then.
		/// </summary>
		private IList<CLParameterBase> failSafeParameters;
		/// <summary>
		/// Filled lazily by EnableMoniParameters: bits 0 to 7 of MS_EnableBits map to the MS1 to
		/// MS8 AH enables and bits 8 to 15 to the MS1 to MS8 DH enables.
		/// </summary>
		private IList<CLParameterBase> enableMoniParameters;

		/// <summary>
		/// Set while UpdateFailSafeInUi copies the bits into the booleans, so the ValueChanged
		/// events this raises make FailsafeChanged return instead of writing each boolean back into
		/// the bits.
		/// </summary>
		private bool _IsFailSafeBitChangeOngoing = false;
		/// <summary>
		/// Set while FailsafeChanged writes one boolean into MS_FailSafeBits, so the resulting
		/// bit-parameter change does not make UpdateFailSafeInUi rewrite every boolean.
		/// </summary>
		private bool _IsFailSafeUiChangeOngoing = false;
		/// <summary>
		/// Same guard as the fail-safe one, for UpdateEnableMoniInUi pushing MS_EnableBits into the
		/// enable booleans.
		/// </summary>
		private bool _IsEnableMoniBitChangeOngoing = false;
		/// <summary>
		/// Same guard as the fail-safe one, for EnableMoniChanged writing a single enable back into
		/// MS_EnableBits.
		/// </summary>
		private bool _IsEnableMoniUiChangeOngoing = false;
		#endregion Variables

		#region Constructor
		/// <summary>
		/// Constructor (default).
		/// </summary>
		public CLPrimaryMeasurement()
		{
			// A default instance starts with type NotSet.
			Initialize(EPrimaryMeasurementType.NotSet);
		}

		/// <summary>
		/// Constructor (with type's string).
		/// </summary>
		/// <param name="typstr">The char value of <A>EMeasurementType</A>.</param>
		public CLPrimaryMeasurement(string typstr)
		{
			// The string is parsed as an EPrimaryMeasurementType name; bad input falls back to
			// NotSet rather than throwing.
			Initialize(typstr);
		}

		/// <summary>
		/// Constructor (with type).
		/// </summary>
		/// <param name="type">The <A>EMeasurementType</A> type value.</param>
		public CLPrimaryMeasurement(EPrimaryMeasurementType type)
		{
			Initialize(type);
		}

		/// <summary>
		/// private string Constructor
		/// </summary>
		/// <param name="typstr">The char value of <A>EMeasurementType</A>.</param>
		private void Initialize(string typstr)
		{
			// Null or empty input skips parsing and keeps NotSet.
			var type = EPrimaryMeasurementType.NotSet;
			if (typstr != null && typstr.Length > 0)
			{
				try
				{
					// Enum.Parse is case-sensitive here and also accepts numeric strings.
					type = (EPrimaryMeasurementType)Enum.Parse(typeof(EPrimaryMeasurementType), typstr);
				}
				catch
				{
					// Any parse failure is swallowed and gives NotSet.
					type = EPrimaryMeasurementType.NotSet;
				}
			}
			Initialize(type);
		}

		/// <summary>
		/// private Overloaded Constructor
		/// </summary>
		/// <param name="type">The <A>EMeasurementType</A> type value.</param>
		private void Initialize(EPrimaryMeasurementType type)
		{
			// Assigns through the property, not the field, so that a real change regenerates the
			// node name and raises OnChanged.
			MeasurementType = type;
		} 
		#endregion Constructor
		
		#region Overrides
		public override string GetXmlName()
		{
			// Matches the CLXmlNodeName attribute on the class and the element name that SaveToXml
			// appends.
			return "PrimaryMeasurement";
		}

		public override bool HasGeneratedNodeName()
		{
			// True because the NodeName setter builds the name itself instead of storing the
			// assigned value.
			return true;
		}

		/// <see cref="CLElementBase.NodeName"/>
		public override string NodeName
		{
			get
			{
				return base.NodeName;
			}

			set
			{
				// The assigned value is ignored. The name is Index + 1 followed by the display
				// text of MeasurementType: for example, Index 0 gives "1 " plus that text. Writing
				// NodeName = NodeName is therefore how callers refresh it.
				base.NodeName = string.Format("{0} {1}", Index + 1, CLEnumTextAttribute.GetText(MeasurementType));
			}
		}

		/// <see cref="CLElementBase.FullName"/>
		public override string FullName
		{
			get
			{
				// Joins the owner's FullName and this NodeName with a backslash; an owner that is
				// not a CLElementBase gives "-" as the prefix, for example "-\1 " plus the type
				// text.
				return string.Format("{0}\\{1}", Owner is CLElementBase ? ((CLElementBase)Owner).FullName : "-", NodeName);
			}
		}

		/// <summary>
		/// Rebuilds both keys from the owner's NodeId and this Index. CreateReferences subscribes
		/// this method to the owner's NodeIdChanged so the keys follow renumbering. A missing data
		/// model or plant gives an empty segment, and a missing owner gives -1. For example, data
		/// model "M", plant database "P", owner NodeId 12 and Index 2 give "M/P/12/8/3" and local
		/// key "//12/8/3".
		/// </summary>
		protected override void UpdateNodeKey(object sender, EventArgs args)
		{
			_NodeKey = string.Format("{0}/{1}/{2}/{3}/{4}",
				DataModel != null ? DataModel.NodeName : "",
				Plant != null ? Plant.DatabaseName : "",
				Owner != null ? ((CLElementBase)Owner).NodeId : -1,
				8,
				Index + 1);

			_LocalKey = string.Format("//{0}/{1}/{2}",
				Owner != null ? ((CLElementBase)Owner).NodeId : -1,
				8,
				Index + 1);

		} 
		#endregion Overrides
		
		#region Parameters

		/// <summary>
		/// Measurement's type.
		/// </summary>
		public EPrimaryMeasurementType MeasurementType
		{
			get { return _MeasurementType; }
			set
			{
				// Assigning the current value does nothing: no rename and no OnChanged.
				if (_MeasurementType != value)
				{
					_MeasurementType = value;

					// trigger setting of new list element's name
					NodeName = NodeName;
					// call event delegate
					OnChanged();
				}
			}
		}
		/// <summary>
		/// Imex Measurment?
		/// </summary>
		public bool IsImexMeasurement
		{
			get
			{
				// Delegates to the IsImpUnitMeasurement flag, which is true when the unit lookup
				// list name starts with "ImpUnit".
				return MeasurementFlags(EMeasurementFlags.IsImpUnitMeasurement);
			}
		}
		#endregion Parameters
		

		#region Compass specific

		#region Flags

		//
		// internal compass output flags, needed for dynamic output of fields
		// see model converter TypeIdHandler.cs
		//
		/// <summary>Indicates if the measurement provides Dual Monitor elements (e.g. alarm enables and thresholds)</summary>
		public override bool MeasurementFlags(EMeasurementFlags flags)
		{
			// The switch compares the whole flags value, so a case runs only when flags equals
			// exactly that label; any other value, including combinations, goes to the base
			// implementation. Most cases answer by checking whether a characteristic parameter
			// exists, and a few answer from MeasurementType.
			switch (flags)
			{
				case EMeasurementFlags.IsDualMeasurement:
					// Selector_High must exist and also sit on the DualMeasurementsAll node tab;
					// the parameter existing on another tab gives false.
					return ParameterList[EMeasurementParameterNames.Selector_High] != null &&
						   ParameterList[EMeasurementParameterNames.Selector_High].NodeTab == (int)ENodeTab.DualMeasurementsAll;

				/// <summary>Indicates if the measurement provides Single Monitor elements (e.g. alarm enables and thresholds)</summary>
				case EMeasurementFlags.IsSingleMeasurement:
					return ParameterList[EMeasurementParameterNames.TM1_Selector] != null;

				/// <summary>Indicates if the measurement provides Relative Gap elements (e.g. alarm enables and thresholds)</summary>
				case EMeasurementFlags.IsGapMeasurement:
					return ParameterList[EPrimaryMeasurementParameterNames.RDA_Selector] != null;

				/// <summary>Indicates if the measurement provides import/export count levels and fourier amplitude output elements.</summary>
				case EMeasurementFlags.IsImportExportMeasurement:
					// Decided by type alone, so only the two EnergyCount types listed here
					// qualify, whatever parameters they carry.
					return MeasurementType == EPrimaryMeasurementType.EnergyCount_EX10RI ||
						   MeasurementType == EPrimaryMeasurementType.EnergyCount_EX10A;

				/// <summary>Indicates if the measurement provides a reference trigger (e.g. tacho trigger position, ATS reference)</summary>
				case EMeasurementFlags.IsReferenceMeasurement:
					return ParameterList[EMeasurementParameterNames.Reference] != null;

				/// <summary>Indicates if the measurement provides a temperature alarm threshold type</summary>
				case EMeasurementFlags.IsTempMeasurement:
					return ParameterList[EMeasurementParameterNames.TM_LimitType] != null;

				/// <summary>Indicates which type of TachoTriggerMode is being used</summary>
				case EMeasurementFlags.IsTachoTriggerMeasurement:
					return ParameterList[EChannelParameterNames.TachoTriggerMode] != null;

				/// <summary>Widget will override the value of "TM1 Enable" on the UI with a lock and read whether TM1 is enabled for this measurement</summary>
				case EMeasurementFlags.IsMachineStateMeasurement:
					// True only for a Temperature measurement whose owning channel belongs to a
					// CLSMM with one of the two application ids, and only when at least one of TM1
					// to TM5 Enable exists with a layout marking its value as not editable.
					// Missing enable parameters are skipped, and the first locked one ends the
					// search.
					if (MeasurementType == EPrimaryMeasurementType.Temperature)
					{
						var owner = Owner as CLChannel;
						if (owner != null && owner.Owner is CLSMM)
						{
							var smm = (CLSMM)owner.Owner;
							if (smm.ApplicationId == "SM-610-A06" || smm.ApplicationId == "SM-610-A08")
							{
								var param = ParameterList[EMeasurementParameterNames.TM1_Enable];
								if (param != null && !param.PropertyLayout.ValueEnabled) return true;
								param = ParameterList[EMeasurementParameterNames.TM2_Enable];
								if (param != null && !param.PropertyLayout.ValueEnabled) return true;
								param = ParameterList[EMeasurementParameterNames.TM3_Enable];
								if (param != null && !param.PropertyLayout.ValueEnabled) return true;
								param = ParameterList[EMeasurementParameterNames.TM4_Enable];
								if (param != null && !param.PropertyLayout.ValueEnabled) return true;
								param = ParameterList[EMeasurementParameterNames.TM5_Enable];
								if (param != null && !param.PropertyLayout.ValueEnabled) return true;
							}
						}
					}

					return false;

				/// <summary>Indicates whether the measurement has DC Gap Old value configured</summary>
				case EMeasurementFlags.IsDCGapMeasurement:
					// Needs both the RDA_Harmonic parameter and an unset measurement type; either
					// alone gives false.
					return ParameterList[EPrimaryMeasurementParameterNames.RDA_Harmonic] != null && MeasurementType == EPrimaryMeasurementType.NotSet;

				/// <summary>Indicates whether the measurement's detector is one with configurable alert limits</summary>
				case EMeasurementFlags.IsAlertLimitMeasurement:
					// The Detector must be a lookup parameter whose selected LookupId is one of
					// the four listed ids; a detector of any other parameter type gives false.
					return ParameterList[EMeasurementParameterNames.Detector] is CLLookupParameter &&
						   new[] { "Smax", "Max_X_Y_rms", "Max_X_Y_Pk", "Max_X_Y_PP" }.Contains(((CLLookupParameter)ParameterList[EMeasurementParameterNames.Detector]).LookupId);

				/// <summary>Indicates if the measurement provides filter task, type, orders, cutoff elements </summary>
				case EMeasurementFlags.IsFilterMeasurement:
					return ParameterList[EPrimaryMeasurementParameterNames.FilterTask] != null;
				// The ISO and variable filter flags share one body below.
				case EMeasurementFlags.IsISOFilterMeasurement:
				/// <summary>Indicates if the measurement provides variable filter order and cutoff elements</summary>
				case EMeasurementFlags.IsVariableFilterMeasurement:
					// A FilterType LookupId starting with "ISO" answers by testing the requested
					// flag against the ISO flag, and one starting with "Var" tests it against the
					// variable flag. Any other filter type, or a FilterType that is not a lookup
					// parameter, gives false.
					CLLookupParameter filterTypeParam = ParameterList[EPrimaryMeasurementParameterNames.FilterType] as CLLookupParameter;
					if (filterTypeParam != null)
					{
						if (filterTypeParam.LookupId.StartsWith("ISO")) return ((flags & EMeasurementFlags.IsISOFilterMeasurement) != 0);
						if (filterTypeParam.LookupId.StartsWith("Var")) return ((flags & EMeasurementFlags.IsVariableFilterMeasurement) != 0);
					}
					return false;

				/// <summary>Indicates whether the measurement or channel provides fail safe determination through limits</summary>
				case EMeasurementFlags.IsFailSafeMeasurement:
					// Fail-safe capability is recognised by the MS1_AH_LimitValue parameter;
					// CreateReferences and ReleaseReferences use this flag to decide on the bit
					// synchronisation.
					return ParameterList[EMachineStateParameterNames.MS1_AH_LimitValue] != null;

				case EMeasurementFlags.IsTemperatureProtectionMeasurement:
					// Temperature protection depends only on MeasurementType; every type outside
					// this list gives false.
					switch (MeasurementType)
					{
						case EPrimaryMeasurementType.EnergyCount_EX10RI:
						case EPrimaryMeasurementType.TemperatureView:
						case EPrimaryMeasurementType.AlarmLed:
						case EPrimaryMeasurementType.Bearing:
						case EPrimaryMeasurementType.Winding:
						case EPrimaryMeasurementType.Coil:
						case EPrimaryMeasurementType.ExtremeValueTemperature:
						case EPrimaryMeasurementType.Pt100:
						case EPrimaryMeasurementType.Pt100Trend:
						case EPrimaryMeasurementType.ExtremeValueLED:
						case EPrimaryMeasurementType.TemperatureLED:
						case EPrimaryMeasurementType.AlarmLED_HighLow:
						case EPrimaryMeasurementType.Pt100_HighLow:
						case EPrimaryMeasurementType.DualPt100_HighLow:
						case EPrimaryMeasurementType.EnergyCount_EX10A:
							return true;
						default:
							return false;
					}
				case EMeasurementFlags.IsImpUnitMeasurement:
					CLLookupParameter unitParameter = ParameterList[EMeasurementParameterNames.Unit] as CLLookupParameter;
					// Checks the lookup list name, not the selected item, so any unit chosen from
					// an "ImpUnit" list counts.
					return unitParameter != null && unitParameter.LookupName.StartsWith("ImpUnit");

				default:
					return base.MeasurementFlags(flags);
			}
		}

		#endregion Flags

		/// <summary>The channel type (MainChannel1, 2 or 3, SecChannel, AuxChannel) of the owning channel when in shaft position mode, otherwise type of the owning channel.</summary>
		public EChannelType ChannelType
		{
			// On a shaft-position channel, the owner's task that points at the same channel as
			// this measurement's OriginalChannelTask decides the type. For example, a match with
			// SecChannelTask parses that task's LookupId into EChannelType. With no match, or
			// outside shaft-position mode, the owner's own ChannelType is used. The stored
			// _ChannelType is used only when the owner is not a CLChannel.
			get
			{
				if (Owner is CLChannel)
				{
					var owningChannel = (CLChannel)Owner;
					if (owningChannel.ChannelFlags(EChannelFlags.IsShaftPosMode))
					{
						var measChTaskRef = ParameterList[EPrimaryMeasurementParameterNames.OriginalChannelTask] as CLChannelTaskReferenceParameter;
						CLChannelTaskReferenceParameter chTaskReference;
						// If no task reference matches, chTaskString stays empty and the owning
						// channel's type is returned. The task LookupId must be a name defined in EChannelType.
						if (measChTaskRef != null && measChTaskRef.Reference is CLChannel)
						{
							// compare shaft pos channel ref with main, sec and in compare aux and return the name of the corresponding channel 
							var chTaskString = string.Empty;
							// Main, then Sec, then Aux are tried, and the first task whose
							// Reference equals (==) the measurement's reference wins.
							chTaskReference = owningChannel.ParameterList[EChannelParameterNames.MainChannelTask] as CLChannelTaskReferenceParameter;
							if (chTaskReference != null && chTaskReference.Reference == measChTaskRef.Reference)
							{
								chTaskString = chTaskReference.LookupId;
							}
							else
							{
								chTaskReference = owningChannel.ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
								if (chTaskReference != null && chTaskReference.Reference == measChTaskRef.Reference)
								{
									chTaskString = chTaskReference.LookupId;
								}
								else
								{
									chTaskReference = owningChannel.ParameterList[EChannelParameterNames.AuxChannelTask] as CLChannelTaskReferenceParameter;
									if (chTaskReference != null && chTaskReference.Reference == measChTaskRef.Reference)
									{
										chTaskString = chTaskReference.LookupId;
									}
								}
							}

							if (chTaskString.Length > 0)
								return (EChannelType)Enum.Parse(typeof(EChannelType), chTaskString);
						}
					}
					return owningChannel.ChannelType;
				}
				return _ChannelType;
			}
		}

		#region Buffer Parameters

		#region Visible / ResVisible / HierVisible

		/// <summary>
		/// Alias of Visible, so the ResVisible parameter name reads and writes the same state.
		/// </summary>
		[CLParameterName("ResVisible")]
		public virtual bool ResVisible
		{
			get { return Visible; }
			set { Visible = value; }
		}

		[CLParameterName("HierVisible")]
		public virtual bool HierVisible
		{
			get { return _HierVisible; }
			set
			{
				// Only a real change sets _ModifiedFlag and raises OnChanged.
				if (_HierVisible != value)
				{
					_HierVisible = value;
					_ModifiedFlag = true;
					OnChanged();
				}
			}
		}
		/// <summary>
		/// Measurements start hierarchically visible.
		/// </summary>
		protected bool _HierVisible = true;

		#endregion Visible / ResVisible / HierVisible

		/// <summary>Gets or sets the measurement's alarm status (0 on hold / hazard, 1 valid / normal, 2 alert, 3 danger, 4 fault).</summary>
		/// <value>EAlarmStates</value>
		public override EAlarmStates AlarmStatus
		{
			// A measurement whose ResVisible is false reports Undef whatever status is stored; the
			// setter still stores the value.
			get { return ResVisible ? base.AlarmStatus : EAlarmStates.Undef; }
			set { base.AlarmStatus = value; }
		}

		#endregion Buffer Parameters

		#region Protected methods

		/// <summary>The measurement's limit type.</summary>
		public EMeasurementLimitType MeasurementLimitType
		{
			get
			{
				// Dynamic, Temperature and Gap use absolute vibration limits, Process uses process
				// limits, and every other type has none.
				switch (_MeasurementType)
				{
					case EPrimaryMeasurementType.Dynamic:
					case EPrimaryMeasurementType.Temperature:
					case EPrimaryMeasurementType.Gap:
						return EMeasurementLimitType.AbsoluteVibration;
					case EPrimaryMeasurementType.Process:
						return EMeasurementLimitType.Process;
					default:
						return EMeasurementLimitType.None;
				}
			}
		}

		/// <summary>
		/// Returns the calue of the Measurement's type as <A>MeasurementKind</A>
		/// </summary>
		public override EMeasurementKind MeasurementKind
		{
			get
			{
				// Maps each type to a kind; a type not listed is logged at debug level and treated
				// as NotSet instead of throwing.
				switch (_MeasurementType)
				{
					case EPrimaryMeasurementType.Dynamic:
					case EPrimaryMeasurementType.CurrentSpectrum:
					case EPrimaryMeasurementType.Demodulation:
					case EPrimaryMeasurementType.TemperatureView:
					case EPrimaryMeasurementType.AlarmLed:
					case EPrimaryMeasurementType.Bearing:
					case EPrimaryMeasurementType.Winding:
					case EPrimaryMeasurementType.Coil:
					case EPrimaryMeasurementType.Temperature:
					case EPrimaryMeasurementType.PilotTone:
					case EPrimaryMeasurementType.SelectiveDemodulation:
					case EPrimaryMeasurementType.CompositeDemodulation:
					case EPrimaryMeasurementType.EnergyCount_EX10RI:
					case EPrimaryMeasurementType.EnergyCount_EX11R:
					case EPrimaryMeasurementType.EnergyCount_EX11B:
					case EPrimaryMeasurementType.EnergyCount_EX2A:
					case EPrimaryMeasurementType.EnergyCount_EX2B:
					case EPrimaryMeasurementType.EnergyCount_EX22:
					case EPrimaryMeasurementType.TemperatureLED:
					case EPrimaryMeasurementType.AlarmLED_HighLow:
					case EPrimaryMeasurementType.Pt100_HighLow:
					case EPrimaryMeasurementType.DualPt100_HighLow:
					case EPrimaryMeasurementType.EnergyCount_EX10A:
						return EMeasurementKind.Buffer;

					case EPrimaryMeasurementType.Middle:
					case EPrimaryMeasurementType.Process:
						return EMeasurementKind.Process;

					case EPrimaryMeasurementType.Gap:
						return EMeasurementKind.Gap;

					case EPrimaryMeasurementType.NotSet:
						return EMeasurementKind.NotSet;

					default:
						ErrorHandler.GetInstance().Debug(new BaseException("Unknown MeasurementType " + _MeasurementType.ToString() + ". No MeasurementKind found."));
						return EMeasurementKind.NotSet;
				}
			}
		}
		#endregion Protected methods

		#region Public methods

		public override void CreateReferences()
		{
			// The base references come first; this override then hooks the owner's NodeIdChanged
			// so UpdateNodeKey runs when the owner is renumbered.
			base.CreateReferences();

			if (Owner is CLElementBase)
			{
				((CLElementBase)Owner).NodeIdChanged += UpdateNodeKey;
			}

			var ownerCh = Owner as CLChannel;
			// Bit synchronisation is set up only for a fail-safe measurement whose owner is a
			// CLChannel in shaft-position mode; ReleaseReferences tests the same conditions.
			if(MeasurementFlags(EMeasurementFlags.IsFailSafeMeasurement) && ownerCh != null && ownerCh.ChannelFlags(EChannelFlags.IsShaftPosMode))
			{
				if (ParameterList[EMachineStateParameterNames.MS_FailSafeBits] != null)
				{
					// The booleans are first filled from the current bits, before any handler is
					// attached, so this initial copy does not write back into the bits.
					UpdateFailSafeInUi();
					// register to bit param change
					ParameterList[EMachineStateParameterNames.MS_FailSafeBits].ValueChanged += FailSafeBitsChanged;

					// register to parameter changes
					foreach (var cLParameterBase in FailSafeParameters)
					{
						cLParameterBase.ValueChanged += FailsafeChanged;
					}
				}

				if(ParameterList[EMachineStateParameterNames.MS_EnableBits] != null)
				{
					UpdateEnableMoniInUi();
					ParameterList[EMachineStateParameterNames.MS_EnableBits].ValueChanged += EnableMoniBitsChanged;

					foreach (var cLParameterBase in EnableMoniParameters)
					{
						cLParameterBase.ValueChanged += EnableMoniChanged;
					}
				}
			}
		}

		public override void ReleaseReferences()
		{
			// Removes the handlers that CreateReferences added, under the same conditions and in
			// the same per-parameter order. base.ReleaseReferences runs last, the reverse of
			// CreateReferences, where the base call runs first.
			var ownerCh = Owner as CLChannel;
			if (MeasurementFlags(EMeasurementFlags.IsFailSafeMeasurement) && ownerCh != null && ownerCh.ChannelFlags(EChannelFlags.IsShaftPosMode))
			{
				// unregister to parameter changes
				if (ParameterList[EMachineStateParameterNames.MS_FailSafeBits] != null)
				{
					ParameterList[EMachineStateParameterNames.MS_FailSafeBits].ValueChanged -= FailSafeBitsChanged;
					foreach (var cLParameterBase in FailSafeParameters)
					{
						cLParameterBase.ValueChanged -= FailsafeChanged;
					}
				}

				if (ParameterList[EMachineStateParameterNames.MS_EnableBits] != null)
				{
					ParameterList[EMachineStateParameterNames.MS_EnableBits].ValueChanged -= EnableMoniBitsChanged;
					foreach (var cLParameterBase in EnableMoniParameters)
					{
						cLParameterBase.ValueChanged -= EnableMoniChanged;
					}
				}
			}

			if (Owner is CLElementBase)
			{
				((CLElementBase)Owner).NodeIdChanged -= UpdateNodeKey;
			}

			base.ReleaseReferences();
		}
		/// <summary>
		/// An argument that is not an XLPrimaryMeasurement is ignored entirely, including the base
		/// read.
		/// </summary>
		public override void ReadFromXmlClass(XLSetupBase member)
		{
			// Arg typecheck
			if (!(member is XLPrimaryMeasurement)) return;

			var xlPrimaryMeasurement = (XLPrimaryMeasurement)member;

			try
			{
				// The XML enum is converted by name through ToString. Setting the type before the
				// base read regenerates NodeName and raises OnChanged; an unknown name is logged
				// and becomes NotSet.
				MeasurementType = (EPrimaryMeasurementType)Enum.Parse(typeof(EPrimaryMeasurementType), xlPrimaryMeasurement.Type.ToString());
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("ReadFromXmlClass for Measurement error", ex);
				MeasurementType = EPrimaryMeasurementType.NotSet;
			}
			try
			{
				// The channel type is stored directly in the field, without raising OnChanged; an
				// unknown name is logged and becomes NotSet.
				_ChannelType = (EChannelType)Enum.Parse(typeof(EChannelType), xlPrimaryMeasurement.ChannelType.ToString());
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Debug("ReadFromXmlClass for Measurement error", ex);
				_ChannelType = EChannelType.NotSet;
			}
			base.ReadFromXmlClass(member);
		}

		public override void SaveToXml(CLXmlElement element)
		{
			// The base members are written inside a new PrimaryMeasurement child element, and then
			// this class adds its own attributes to that element.
			var subElement = element.AppendChild("PrimaryMeasurement");

			base.SaveToXml(subElement);

			subElement.AppendAttribute("Type", MeasurementType.ToString());
			
			if(Owner is CLChannel)
			{
				// Written only for channel-owned measurements, using the ChannelType getter, so in
				// shaft-position mode the resolved task type is saved rather than the owner's
				// type.
				subElement.AppendAttribute("ChannelType", ChannelType.ToString());
			}
		} 

		/// <summary>
		/// The checks run in order, and the first failure sets a user-facing reason and returns
		/// false. The type and measurement type must match, and machine-state measurements on
		/// either side are refused. Sources without an owner (templates) must also match in unit,
		/// detector, displacement mode and filter type. All remaining checks are left to the base
		/// class.
		/// </summary>
		public override bool CanCopy(CLMemberBase source, out string reason)
		{
			reason = null;
			if (source == null || GetType() != source.GetType())
			{
				reason = "Paste Settings disabled: Source element has a different type.";
				return false;
			}
			var sourceMeas = (CLPrimaryMeasurement)source;
			if (MeasurementType != sourceMeas.MeasurementType)
			{
				reason = "Paste Settings disabled: Source measurement type is different.";
				CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different MeasurementType", FullName, sourceMeas.FullName);
				return false;
			}
			// Refused if either this measurement or the source is a machine-state measurement.
			if (MeasurementFlags(EMeasurementFlags.IsMachineStateMeasurement) || sourceMeas.MeasurementFlags(EMeasurementFlags.IsMachineStateMeasurement))
			{
				reason = "Paste Settings disabled: Measurement is used for MachineState.";
				return false;
			}
			// A source without an owner is treated as a template and gets extra compatibility
			// checks.
			if (source.Owner == null) // template check
			{
				CLLookupParameter unitMe = ParameterList[EMeasurementParameterNames.Unit] as CLLookupParameter;
				CLLookupParameter unitTemplate = sourceMeas.ParameterList[EMeasurementParameterNames.Unit] as CLLookupParameter;
				if (unitMe != null && unitTemplate != null)
				{
					// Items may have been disabled for this measurement, therefore loose checking
					bool isEditable = unitMe.IsEnabled && (unitMe.PropertyLayout == null || unitMe.PropertyLayout.ValueEnabled);
					// An editable unit needs only the same lookup list, because the selected item
					// will be copied; a read-only unit must already have the same selected item.
					if (isEditable && (unitMe.LookupName != unitTemplate.LookupName))
					{
						reason = "Paste Settings disabled: Source measurement units are incompatible.";
						CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different Unit.LookupList", FullName, sourceMeas.FullName);
						return false;
					}
					if (!isEditable && (unitMe.LookupId != unitTemplate.LookupId))
					{
						reason = "Paste Settings disabled: Source measurement has a different unit.";
						CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different read-only Unit", FullName, sourceMeas.FullName);
						return false;
					}
				}
				// The detectors must come from the same lookup list; the check applies only when
				// both sides have a lookup Detector.
				if ((ParameterList[EMeasurementParameterNames.Detector] is CLLookupParameter) &&  // some of these check could be merged, but for future extension I let them in a single if-clause
					(sourceMeas.ParameterList[EMeasurementParameterNames.Detector] is CLLookupParameter) &&
					(((CLLookupParameter)(ParameterList[EMeasurementParameterNames.Detector])).LookupName != ((CLLookupParameter)(sourceMeas.ParameterList[EMeasurementParameterNames.Detector])).LookupName))
				{
					reason = "Paste Settings disabled: Source measurement detector is incompatible.";
					CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different Detector.LookupList", FullName, sourceMeas.FullName);
					return false;
				}
				// The displacement modes must come from the same lookup list; the check applies
				// only when both sides have a lookup DisplMode.
				if ((ParameterList[EPrimaryMeasurementParameterNames.DisplMode] is CLLookupParameter) &&
					(sourceMeas.ParameterList[EPrimaryMeasurementParameterNames.DisplMode] is CLLookupParameter) &&
					(((CLLookupParameter)(ParameterList[EPrimaryMeasurementParameterNames.DisplMode])).LookupName != ((CLLookupParameter)(sourceMeas.ParameterList[EPrimaryMeasurementParameterNames.DisplMode])).LookupName))
				{
					reason = "Paste Settings disabled: Source measurement displacement mode is incompatible.";
					CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different DisplMode.LookupList", FullName, sourceMeas.FullName);
					return false;
				}
				// Filter type compares the selected LookupId, which is stricter than the list-name
				// checks above.
				if ((ParameterList[EPrimaryMeasurementParameterNames.FilterType] is CLLookupParameter) &&
					(sourceMeas.ParameterList[EPrimaryMeasurementParameterNames.FilterType] is CLLookupParameter) &&
					(((CLLookupParameter)(ParameterList[EPrimaryMeasurementParameterNames.FilterType])).LookupId != ((CLLookupParameter)(sourceMeas.ParameterList[EPrimaryMeasurementParameterNames.FilterType])).LookupId))
				{
					reason = "Paste Settings disabled: Source measurement filter type is incompatible.";
					CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different FilterType.LookupId", FullName, sourceMeas.FullName);
					return false;
				}
				if (unitMe != null && unitTemplate != null && 
					unitMe.LookupName != unitTemplate.LookupName && unitMe.LookupName == "TGP Sensor Unit" && unitMe.LookupId != unitTemplate.LookupId) // checking only if set to "TGP Sensor Unit", but not checking loosely
				{
					reason = "Paste Settings disabled: Source has a different temperature unit.";
					CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different Temperature Unit", FullName, sourceMeas.FullName);
					return false;
				}
			}

			// base checks e.g. flag check and Owner index check... skipping owner index check if template
			return base.CanCopy(source, out reason);
		}

		public override void CopyFrom(CLMemberBase source)
		{
			// Before the base copy, the source's monitor enables are applied through monitor
			// commands. When a command refuses, its message is shown and those enables are set to
			// false on the source object itself, before base.CopyFrom runs.
			var sourceMeas = source as CLPrimaryMeasurement;
			if (MeasurementFlags(EMeasurementFlags.IsDualMeasurement) && sourceMeas != null)
			{
				if (MeasurementFlags(EMeasurementFlags.IsMonitorEnableMeasurement | EMeasurementFlags.IsHighMonitorMeasurement))
				{
					var sourceAhEnable = CLDualMonitorHandler.GetMoving_AH_Enable(sourceMeas);
					var sourceDhEnable = CLDualMonitorHandler.GetMoving_DH_Enable(sourceMeas);
					var command = new CLControlDualMonitorCommand(this);
					if (sourceAhEnable != null && sourceDhEnable != null)
					{
						// The high monitor is requested on when either the AH or the DH enable of
						// the source is set: for example, AH true and DH false requests true.
						if (command.SetHighMonitor(sourceAhEnable.B || sourceDhEnable.B) == false)
						{
							ShowMessage(command.Message);
							sourceAhEnable.B = false;
							sourceDhEnable.B = false;
						}
					}
				}

				if (MeasurementFlags(EMeasurementFlags.IsMonitorEnableMeasurement | EMeasurementFlags.IsLowMonitorMeasurement))
				{
					var sourceAlEnable = CLDualMonitorHandler.GetMoving_AL_Enable(sourceMeas);
					var sourceDlEnable = CLDualMonitorHandler.GetMoving_DL_Enable(sourceMeas);
					var command = new CLControlDualMonitorCommand(this);
					if (sourceAlEnable != null && sourceDlEnable != null)
					{
						// The low monitor is requested on when either the AL or the DL enable of
						// the source is set, and both must exist for the command to run.
						if (command.SetLowMonitor(sourceAlEnable.B || sourceDlEnable.B) == false)
						{
							ShowMessage(command.Message);
							sourceAlEnable.B = false;
							sourceDlEnable.B = false;
						}
					}
				}
			}
			if (MeasurementFlags(EMeasurementFlags.IsSingleMeasurement) && sourceMeas != null)
			{
				// TM1 and then TM2 are applied through the same single-monitor command; a missing
				// enable is skipped without touching the command.
				var sourceTmEnable = CLSingleMonitorHandler.GetMoving_TM1_Enable(sourceMeas);
				var command = new CLControlSingleMonitorCommand(this);
				if (sourceTmEnable != null && command.SetTM1Monitor(sourceTmEnable.B) == false)
				{
					ShowMessage(command.Message);
					sourceTmEnable.B = false;
				}
				sourceTmEnable = CLSingleMonitorHandler.GetMoving_TM2_Enable(sourceMeas);
				if (sourceTmEnable != null && command.SetTM2Monitor(sourceTmEnable.B) == false)
				{
					ShowMessage(command.Message);
					sourceTmEnable.B = false;
				}
			}
			// The base copy runs last, after any refused enables have been cleared on the source.
			base.CopyFrom(source);
		}

		protected void ShowMessage(string text)
		{
			// Shows a modal error box owned by the active form, with the title taken from the text
			// repository.
			MessageBox.Show(Form.ActiveForm, text, 
				CLTextRepository.Instance.GetText("MessageBox.Error.Title"), 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Error);
		}

		public void TriggerOnChanged()
		{
			// Public entry point for raising OnChanged from outside the class.
			OnChanged();
		}

		public override IMember Navigate(CLNavigationPath path)
		{
			// A null path throws before the try block, so only errors during navigation are turned
			// into null.
			if (path == null) throw new ArgumentNullException("path");

			IMember result = this;
			try
			{
				// An empty path returns this measurement itself.
				if (path.Count > 0)
				{
					// A leading parent marker is removed before the rest of the path is handed to
					// the base navigation.
					if (path.Peek is CLNavigationPath.ParentMarker)
					{
						path.Pop();
						result = base.Navigate(path);
					}
					else
					{
						result = base.Navigate(path);
					}
				}
			}
			catch
			{
				// Any exception during navigation yields null instead of propagating to the
				// caller.
				result = null;
			}
			return result;
		}

		#endregion Public methods

		#endregion Compass specific

		#region Fail Safe

		/// <summary>
		/// Built once and cached: index i holds the MS(i+1) Failsafe_High parameter and mirrors bit
		/// i of MS_FailSafeBits, so there are 8 entries covering bits 0 to 7.
		/// </summary>
		private IList<CLParameterBase> FailSafeParameters
		{
			get
			{
				if (failSafeParameters == null)
				{
					failSafeParameters = new List<CLParameterBase>();
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS1_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS2_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS3_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS4_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS5_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS6_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS7_Failsafe_High]);
					failSafeParameters.Add(ParameterList[EMachineStateParameterNames.MS8_Failsafe_High]);
				}
				return failSafeParameters;
			}
		}

		private int GetFailSafeIndex(CLParameterBase parameter)
		{
			// A parameter that is not in the list throws; FailsafeChanged relies on being
			// subscribed only to list members.
			if (failSafeParameters.Contains(parameter))
			{
				return failSafeParameters.IndexOf(parameter);
			}
			throw new Exception("Not a fail safe parameter.");
		}

		/// <summary>
		/// Reads and writes single bits of a 16-bit value that is handled as a low byte (bits 0 to
		/// 7) and a high byte (bits 8 to 15).
		/// </summary>
		private static class BitHelper
		{
			private const int LowBitMask = 0x00FF;
			private const int HighBitMask = 0xFF00;
			private const int BitMaskLength = 8;

			public static bool IsBitSet(int bits, int index)
			{
				// Tests bit index: for example, bits 5 (binary 101) gives true for indices 0 and 2
				// and false for index 1.
				return (bits & GetBitMasker(index)) != 0;
			}

			public static void SetBit(ref int bits, int index, bool enable)
			{
				// Splits bits into the byte containing index and all other bits, changes only the
				// target bit inside that byte, and merges the two parts again. For example, bits
				// 0x0102, index 8 and enable false give mask 0xFF00, active 0x0100 and idle
				// 0x0002; clearing 0x0100 leaves 0, so the result is 0x0002.
				int mask = GetBitMask(index);
				int activeBits = bits & mask;		// trim bits considering the 8 bits before and after the part to set
				int idleBits = bits & ~mask;

				activeBits = enable ? (activeBits | GetBitMasker(index)) : (activeBits & GetInvertedBitMasker(index));

				bits = idleBits | activeBits;		// merge cleaned bits with trimmed bits
			}

			private static int GetBitMask(int index)
			{
				// Indices 0 to 7 select the low-byte mask, and every larger index selects the
				// high-byte mask.
				if (index < BitMaskLength) return LowBitMask;
				return HighBitMask;
			}

			private static int GetInvertedBitMasker(int index)
			{
				return ~GetBitMasker(index);
			}

			private static int GetBitMasker(int index)
			{
				// 2 raised to index, cast to int: for example, index 9 gives 512 (0x0200).
				return (int)Math.Pow(2, index);
			}
		}

		#endregion Fail Safe

		/// <summary>
		/// Compares MS_FailSafeBits, mapping each bit to the fail-safe boolean at the same index.
		/// </summary>
		public class FailsafeBitDeviceComparer : BitDeviceComparer
		{
			protected override IList<CLParameterBase> GetUiParameters(CLPrimaryMeasurement measurement)
			{
				return measurement.FailSafeParameters;
			}
		}

		#region Enable moni

		/// <summary>
		/// Built once and cached with 16 entries: indices 0 to 7 are the MS1 to MS8 AH enables and
		/// indices 8 to 15 the MS1 to MS8 DH enables, one per bit of MS_EnableBits.
		/// </summary>
		private IList<CLParameterBase> EnableMoniParameters
		{
			get
			{
				if (enableMoniParameters == null)
				{
					enableMoniParameters = new List<CLParameterBase>();

					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS1_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS2_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS3_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS4_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS5_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS6_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS7_AH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS8_AH_Enable]);

					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS1_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS2_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS3_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS4_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS5_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS6_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS7_DH_Enable]);
					enableMoniParameters.Add(ParameterList[EMachineStateParameterNames.MS8_DH_Enable]);
				}
				return enableMoniParameters;
			}
		}

		private int GetEnableMoniIndex(CLParameterBase parameter)
		{
			// A parameter that is not in the list throws; EnableMoniChanged is subscribed only to
			// list members.
			if (enableMoniParameters.Contains(parameter))
			{
				return enableMoniParameters.IndexOf(parameter);
			}
			throw new Exception("Not a fail safe parameter.");
		}

		private void FailSafeBitsChanged(object sender, EventArgs e)
		{
			// Runs when MS_FailSafeBits changes and copies the new bits into the booleans.
			UpdateFailSafeInUi();
		}

		private void UpdateFailSafeInUi()
		{
			// Skipped while FailsafeChanged is writing the bits, because the booleans already hold
			// the new state.
			if (_IsFailSafeUiChangeOngoing) return;
			_IsFailSafeBitChangeOngoing = true;

			int bits = ParameterList[EMachineStateParameterNames.MS_FailSafeBits].I;
			for (int i = 0; i < FailSafeParameters.Count; i++)
			{
				// Setting each boolean raises its ValueChanged event, which FailsafeChanged
				// ignores while the bit-change flag is set.
				FailSafeParameters[i].B = BitHelper.IsBitSet(bits, i);
			}

			_IsFailSafeBitChangeOngoing = false;
		}

		private void FailsafeChanged(object sender, EventArgs e)
		{
			var parameter = sender as CLParameterBase;
			if (parameter == null) return;

			// Ignored while UpdateFailSafeInUi is pushing bits into the booleans, which avoids
			// writing back what was just read.
			if (_IsFailSafeBitChangeOngoing) return;
			_IsFailSafeUiChangeOngoing = true;

			int bits = ParameterList[EMachineStateParameterNames.MS_FailSafeBits].I;
			BitHelper.SetBit(ref bits, GetFailSafeIndex(parameter), parameter.B);
			ParameterList[EMachineStateParameterNames.MS_FailSafeBits].I = bits;

			_IsFailSafeUiChangeOngoing = false;
		}

		private void EnableMoniBitsChanged(object sender, EventArgs e)
		{
			// Runs when MS_EnableBits changes and copies the new bits into the AH and DH enable
			// booleans.
			UpdateEnableMoniInUi();
		}

		private void UpdateEnableMoniInUi()
		{
			// Skipped while EnableMoniChanged is writing the bits, with the same re-entry guard as
			// the fail-safe side.
			if (_IsEnableMoniUiChangeOngoing) return;
			_IsEnableMoniBitChangeOngoing = true;

			int bits = ParameterList[EMachineStateParameterNames.MS_EnableBits].I;
			for (int i = 0; i < EnableMoniParameters.Count; i++)
			{
				EnableMoniParameters[i].B = BitHelper.IsBitSet(bits, i);
			}

			_IsEnableMoniBitChangeOngoing = false;
		}

		private void EnableMoniChanged(object sender, EventArgs e)
		{
			var parameter = sender as CLParameterBase;
			if (parameter == null) return;

			// Ignored while UpdateEnableMoniInUi is filling the booleans.
			if (_IsEnableMoniBitChangeOngoing) return;
			_IsEnableMoniUiChangeOngoing = true;

			// Updates only the changed enable's bit: for example, the MS1 DH enable is index 8, so
			// it sets or clears bit 8 in the high byte.
			int bits = ParameterList[EMachineStateParameterNames.MS_EnableBits].I;
			BitHelper.SetBit(ref bits, GetEnableMoniIndex(parameter), parameter.B);
			ParameterList[EMachineStateParameterNames.MS_EnableBits].I = bits;

			_IsEnableMoniUiChangeOngoing = false;
		}

		#endregion Enable moni

		#region Bit Comparers
		
		/// <summary>
		/// Comparer class of a measurements "MS_enablebits" or "MS_Failsafebits" parameter.
		/// Converts the bit value into a display of the corresponding nodes to which the bits are resolved.
		/// E.g. for enablebits "ON, ON, OFF, OFF, OFF, OFF, ON, OFF" would be converted to "Alert A, Danger A, Danger X, Danger Y, Alert X, Alert Y"
		/// </summary>
		public abstract class BitDeviceComparer : BaseDeviceComparer
		{
			/// <summary>
			/// Supplies the boolean parameters whose list index matches the bit index in the
			/// compared value.
			/// </summary>
			protected abstract IList<CLParameterBase> GetUiParameters(CLPrimaryMeasurement measurement);

			public override ComparisonResult[] GetOpcDifferences(CLParameterBase bitParameter)
			{
				// The device side is the parameter's current integer value, and the OPC side is
				// parsed from OPCVal.
				int deviceBits = bitParameter.I;
				int opcBits = 0;
				bool hasParsingError = false;
				try
				{
					opcBits = Convert.ToInt32(bitParameter.OPCVal);
				}
				catch (Exception)
				{
					hasParsingError = true;
				}
				// An OPC value that cannot be converted to an int is logged and reported as one
				// whole-parameter difference instead of per-bit results.
				if (hasParsingError)
				{
					ErrorHandler.GetInstance().Debug(new BaseException(string.Format("Invalid OPC value : {0}", bitParameter.OPCVal)));
					return new[] { new ComparisonResult(bitParameter, GetDefaultMessage(bitParameter.Val, bitParameter.OPCVal)) };
				}

				var measurement = bitParameter.Owner as CLPrimaryMeasurement;
				// A bit parameter not owned by a primary measurement cannot be mapped to its
				// booleans, so it also falls back to one whole-parameter difference.
				if (measurement == null)
				{
					ErrorHandler.GetInstance().Debug(new BaseException(string.Format("Parameter {0} was expected to have a primary measurement as owner.", bitParameter.FullName)));
					return new[] { new ComparisonResult(bitParameter, GetDefaultMessage(bitParameter.Val, bitParameter.OPCVal)) };
				}

				var ret = new List<ComparisonResult>();

				var uiParams = GetUiParameters(measurement);
				// Only bits covered by the UI list are compared, and each differing bit is
				// reported against its own boolean parameter. For example, device 5 and OPC 4
				// differ at bit 0 only, giving one result for uiParams[0] with "Yes" against "No".
				for (int i = 0; i < uiParams.Count; i++)
				{
					bool deviceBit = BitHelper.IsBitSet(deviceBits, i);
					bool opcBit = BitHelper.IsBitSet(opcBits, i);
					if (deviceBit != opcBit)
					{
						ret.Add(new ComparisonResult(uiParams[i], GetDefaultMessage(BitToLookupItem(deviceBit), BitToLookupItem(opcBit))));
					}
				}

				return ret.ToArray();
			}

			private static string BitToLookupItem(bool bit)
			{
				// Renders a bit as the "Yes" or "No" text used in the difference message.
				return bit ? "Yes" : "No";
			}
		}

		public class EnableBitDeviceComparer : BitDeviceComparer
		{
			protected override IList<CLParameterBase> GetUiParameters(CLPrimaryMeasurement measurement)
			{
				// Compares MS_EnableBits against the 16 AH and DH enable booleans.
				return measurement.EnableMoniParameters;
			}
		}
		#endregion Bit Comparers
	}
}
