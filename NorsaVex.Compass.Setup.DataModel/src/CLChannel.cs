/*
 * Models one measurement-module channel in the setup tree. It holds its measurements in the
 * inherited element list and keeps a separate list of machine states, links itself to a machine by
 * name, and derives its behaviour flags from its channel type, task references and sensor
 * parameters. ComposeSensorModel builds a sensor-model string from the sensor, task, filter and
 * wiring parameters. DecomposeSensorModel splits that string back through the Strip helpers, which
 * write the pieces into parameters. The Update*ChannelType methods pick task lookup items from the
 * measurements' flags and the sensor type. Machine and machine-state references are resolved in
 * CreateReferences and dropped in ReleaseReferences.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.DataModel.SetupRules;
using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// class of a channel of a measurement module
	/// the appartment channel contains all measurements of a channel class
	/// </summary>
	[CLXmlNodeName("Channel")]
    public class CLChannel : CLElementBase, IVerifiable
	{
        #region Local variables
		/// <summary>
		/// Holds the machine states of this channel, apart from the measurements kept in the
		/// inherited element list. It is created in Initialize with this channel as owner and is
		/// merged into the modified-flag queries, the clears, the reference passes and the node
		/// searches below.
		/// </summary>
		protected CLElementList               _MachineStateList  = null;
        /// <summary>
        /// Written to XML by SaveToXml and SaveAdaptedToXml only when it is not Undef. The
        /// ChannelNumber property neither reads nor sets it; that property computes its value from
        /// the socket parameter instead.
        /// </summary>
        protected EChannelNumber              _ChannelNumber     = EChannelNumber.Undef;
        /// <summary>
        /// Backing store for MachineName. The Machine setter and the name-change handler keep it
        /// equal to the linked machine's NodeName, and SaveToXml writes it as the Machine element
        /// when it is non-empty.
        /// </summary>
        protected string                      _MachineName       = null;
        /// <summary>
        /// The machine this channel is registered with. Change it only through the Machine
        /// property, so that list membership, event subscriptions and MachineName stay in step.
        /// </summary>
        protected CLMachine                   _Machine           = null;
        /// <summary>
        /// Raw channel type as read from XML or set through the setter. The ChannelType getter may
        /// report Torsio instead, but SaveToXml and SaveAdaptedToXml write this stored value.
        /// </summary>
        protected EChannelType                _ChannelType       = EChannelType.UNKNOWN;
        protected bool                        _Visible           = true;
        protected string                      _OrgTemplateFile   = null;
        /// <summary>
        /// Machine name captured by ReleaseReferences before the machine is detached.
        /// CreateReferences prefers it over SavedMachineName, the name read from XML, when it
        /// relinks the channel.
        /// </summary>
        protected string                      _SavedMachineName  = null;
        #endregion

        #region Constructors
		public CLChannel() 
		{
			Initialize();
		}

		private void Initialize()
		{
            // The state list is owned by this channel, and ListOf routes CLMachineState members to
            // it.
            _MachineStateList = new CLElementList(this);
		}

        #endregion

        #region Overwrite
        public override string GetXmlName()
        {
            // Matches the Channel element name used by the class attribute and written by
            // SaveToXml.
            return "Channel";
        }

        public override bool HasUniqueId()
        {
            return true;
        }
        
        public override bool HasUniqueName()
        {
            return true;
        }
        #endregion

        #region Compass.Setup Specific
        public bool VC6000Only
        {
            // True only when a plant is reachable and that plant is marked VC6000Only; a channel
            // without a plant reports false.
            get { return (Plant != null && Plant.VC6000Only); }
        }

        public bool IsImexChannel
        {
            // Goes through the ChannelType getter, so a channel whose type is overridden to Torsio
            // does not count here even if its stored type is FilteredProcessVariable.
            get { return (this.ChannelType == EChannelType.FilteredProcessVariable); }
        }

        public override CLChannel Channel
        {
            // Lets channel-relative lookups made on this element resolve to the channel itself.
            get { return this; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// returns a list of machine states of this channel
        /// </summary>
        public virtual CLElementList MachineStateList
        {
            get { return _MachineStateList; }
        }

        /// <summary>
        /// Overridden only to attach the Number parameter mapping; reads and writes go straight to
        /// the base index.
        /// </summary>
        [CLParameterName("Number", IndexOffset = true)]
        public override int Index
        {
            get
            {
                return base.Index;
            }
            set
            {
                base.Index = value;
            }
        }

        /// <summary>
        /// Set from the Module element in ReadFromXmlClass.
        /// </summary>
        public string SavedModuleName { get; set; }

        [CLParameterName("MachineName")]
        public string MachineName
        {
            get { return _MachineName; }
            set
            {
                // Writing only on change keeps an unchanged name from reaching the parameter
                // mapping. SetParameterOf then notifies the mapping declared by this property's
                // CLParameterName attribute.
                if (_MachineName != value)
                {
                    _MachineName = value;
                    CLParameterNameAttribute.SetParameterOf(this, "MachineName");
                }
            }
        }

        /// <summary>
        /// Machine name read from the Machine element in ReadFromXmlClass. CreateReferences falls
        /// back to it when ReleaseReferences has not captured a name.
        /// </summary>
        public string SavedMachineName { get; set; }
        #endregion
        #region Image specific foo
        /// <summary>
        /// searchs and returns the machine with a specifc name if available. otherwise null is returned
        /// </summary>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public CLMachine FindMachine(string machineName)
        {
            // A null or empty name resolves to no machine. Otherwise the whole plant is searched
            // by node name, and a node of another type that carries the name also yields null
            // through the as cast.
            if (string.IsNullOrEmpty(machineName))
            {
                return null;
            }
            if (this.Plant != null)
            {
                if (!string.IsNullOrEmpty(machineName))
                {
                    return this.Plant.FindNodeByName(machineName) as CLMachine;
                }
            }
            return null;
        }

        /// <summary>
        /// Raised by the Machine setter before the channel is removed from its old machine.
        /// </summary>
        public event EventHandler MachineRemoving;
        /// <summary>
        /// Raised after the channel has been added to a new machine and subscribed to its name
        /// changes.
        /// </summary>
        public event EventHandler MachineAdded;
        #endregion

        public CLMachine Machine
        {
            get 
            {
                return _Machine;
            }
            set
            {
                // Switching machines runs in a fixed order. First the name-change handler is
                // detached, MachineRemoving is raised and the channel is removed from the old
                // machine. Then the new machine is assigned, the channel is added to it, the
                // handler is subscribed and MachineAdded is raised. Assigning the machine that is
                // already linked does nothing at all.
                if (_Machine != value)
                {
                    if (_Machine != null)
                    {
                        _Machine.NodeNameChanged -= this._MachineChangedName;
                        if (MachineRemoving != null)
                        {
                            this.MachineRemoving(this, EventArgs.Empty);
                        }
                        // The old machine may already have dropped this channel, so the removal is
                        // guarded by IndexOf.
                        if (_Machine.IndexOf(this) >= 0)
                        {
                            _Machine.Remove(this);
                        }
                    }
                    _Machine = value;
                    if (_Machine != null)
                    {
                        _Machine.Add(this);
                        _Machine.NodeNameChanged += this._MachineChangedName;
                        if(MachineAdded != null)
                        {
                            this.MachineAdded(this, EventArgs.Empty);
                        }
                    }
                    // MachineName follows the link. For example, linking to a machine named Pump1
                    // sets it to Pump1, and setting null sets the empty string, which SaveToXml
                    // then leaves out.
                    MachineName = (Machine != null) ? Machine.NodeName : String.Empty;
                }
            }
        }

        private void _MachineChangedName(object sender, EventArgs args)
        {
            // Only name changes of the machine that is linked now are mirrored; events from a
            // machine that has since been swapped out are ignored.
            if ((sender is CLMachine) && (sender == _Machine))
            {
                MachineName = (Machine != null) ? Machine.NodeName : String.Empty;
            }
        }

        public EChannelType ChannelType
        {
            get
            {
				//Torsio Channel Change
                if (this.Module != null && this.Module.ApplicationId == "SM-610-A07")
                {
                    // For a module with the ApplicationId tested above, the type is derived. If
                    // ConnectedChannel references a channel whose MainChannelTask lookup is
                    // ProcessVariable, Torsio is reported whatever _ChannelType holds. The check
                    // runs on every read, so the result follows later changes on the connected
                    // channel, and _ChannelFlags picks it up too.
                    CLReferenceParameter connectedChan = ParameterList[EChannelParameterNames.ConnectedChannel] as CLReferenceParameter;
                    if (connectedChan != null && connectedChan.Reference != null)
                    {
                        CLChannelTaskReferenceParameter mainChannelTask = connectedChan.Reference.ParameterList[EChannelParameterNames.MainChannelTask] as CLChannelTaskReferenceParameter;
                        if (mainChannelTask != null && mainChannelTask.LookupId == "ProcessVariable")
                        {
                            return EChannelType.Torsio;
                        }
                    }
                }
                return _ChannelType;
            }
            set
            {
                // Stores only the raw type; the Torsio override in the getter still applies after
                // the value is set.
                _ChannelType = value;
            }
        }

        public string ComposeSensorModel(XLLookupItem item)
        {
            // Builds the string as the sensor OPC value, then a configuration section, then a
            // wiring suffix. Example: OPCValue SD081, main task Single_Shaft_ISO at index 3
            // without a reference, secondary task Single_Case_Var at index 4, no aux task, and a
            // wiring parameter with no selected item. This gives SD081 plus =D03 plus G04 plus +X,
            // which is SD081=D03G04+X. A null item contributes an empty prefix.
            string sm = item?.OPCValue; if (sm == null) sm = string.Empty;
            string cs = string.Empty;

            // The configuration section is built only when a ChannelConf parameter exists. Without
            // it, only GenericSignals channels get a section, and that section is the =V form.
            CLStringParameter channelConfiguration = ParameterList["ChannelConf"] as CLStringParameter;
            CLLookupParameter sensorTypeParameter = ParameterList[EChannelParameterNames.SensorType] as CLLookupParameter;

            if (channelConfiguration != null)
            {
                CLChannelTaskReferenceParameter channelTask = null;
                CLIndexReferenceParameter filterTask = null;

                channelTask = ParameterList[EChannelParameterNames.MainChannelTask] as CLChannelTaskReferenceParameter;
                if (channelTask != null)
                {
                    cs += "=";
                    // Only the main task passes the sensor type, so only the main letter can turn
                    // into a lowercase process-sensor letter such as a or m.
                    cs += GetConfigurationCode(channelTask.LookupItem?.ItemID, sensorTypeParameter?.LookupItem?.ItemID);
                    // Indexes are zero-padded to two digits. Index 3 becomes 03, while 123 stays
                    // 123 and widens the string.
                    cs += channelTask.I.ToString("00");
                    //Long range needs extra configuration
                    if (channelTask.Reference != null)
                    {
                        // When the main task references something, the filter task of the first
                        // measurement is appended if its index is positive. For example, filter
                        // index 5 turns =D03 into =D0305. Index 0, or a missing measurement or
                        // filter parameter, appends nothing.
                        CLElementBase measurement = ElementList[0] as CLElementBase;
                        if (measurement != null)
                        {
                            filterTask = measurement.ParameterList[EPrimaryMeasurementParameterNames.FilterTask] as CLIndexReferenceParameter;
                            if (filterTask != null && filterTask.I > 0)
                            {
                                cs += filterTask.I.ToString("00");
                            }
                        }
                    }


                    channelTask = ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
                    if (channelTask != null)
                    {
                        cs += GetConfigurationCode(channelTask.LookupItem?.ItemID);
                        cs += channelTask.I.ToString("00");
                        //Long range needs extra configuration
                        if (channelTask.Reference != null)
                        {
                            // The secondary task takes its filter from the third measurement
                            // (element 2) instead of the first.
                            CLElementBase measurement = ElementList[2] as CLElementBase;
                            if (measurement != null)
                            {
                                filterTask = measurement.ParameterList[EPrimaryMeasurementParameterNames.FilterTask] as CLIndexReferenceParameter;
                                if (filterTask != null && filterTask.I > 0)
                                {
                                    cs += filterTask.I.ToString("00");
                                }
                            }
                        }
                    }

                    // The aux task adds only its letter and index, never a filter.
                    channelTask = ParameterList[EChannelParameterNames.AuxChannelTask] as CLChannelTaskReferenceParameter;
                    if (channelTask != null)
                    {
                        cs += GetConfigurationCode(channelTask.LookupItem?.ItemID);
                        cs += channelTask.I.ToString("00");
                    }
                }
            }
            else
            {
                // Without ChannelConf, a GenericSignals channel is coded as a process input: =V,
                // or =a when the sensor type is AirGapSensor. Any other channel type gets no
                // section.
                if(this.ChannelType == EChannelType.GenericSignals)
                {
                    cs += "=";
                    cs += this.GetConfigurationCode("ProcessInput", sensorTypeParameter?.LookupItem?.ItemID);
                }
            }

            // A missing wiring parameter leaves the suffix off entirely. A wiring parameter with
            // no selected item adds +X, as GetSensorWiring shows.
            CLLookupParameter channelWiring = ParameterList["SensorWiring"] as CLLookupParameter;
            if (channelWiring != null)
            {
                cs += GetSensorWiring(channelWiring.LookupItem);
            }
            return sm+cs;
        }

        protected string GetConfigurationCode(string lookupId, string sensorId = null)
        {
            // Maps a task lookup ID to one configuration letter, and to X for null or unknown IDs.
            // The relative-expansion tasks depend on isLongRange: RelativeExpansionA yields Q with
            // the mV/mV unit and P otherwise, and B yields S or R. All three tacho variants share
            // T. Process tasks yield V, unless the sensor ID names one of four sensors; those give
            // lowercase letters that StripSensorType later turns back into sensor types.
            string cs = "X";
            if (lookupId == null)
                return cs;
            switch (lookupId)
            {
                case "AxialPosition":                                                   cs = "A"; break;
                case "RotorDynamics":                                                   cs = "B"; break;
                case "CyclicVib":                                                       cs = "C"; break;
                case "Single_Shaft_ISO":                                                cs = "D"; break;
                case "Single_Shaft_Var":                                                cs = "E"; break;
                case "Single_Case_ISO":                                                 cs = "F"; break;
                case "Single_Case_Var":                                                 cs = "G"; break;
                case "Dual_Shaft_ISO_A":                                                cs = "H"; break;
                case "Dual_Shaft_Var_A":                                                cs = "I"; break;
                case "Dual_Case_ISO_A":                                                 cs = "J"; break;
                case "Dual_Case_Var_A":                                                 cs = "K"; break;
                case "Dual_Shaft_ISO_B":                                                cs = "L"; break;
                case "Dual_Shaft_Var_B":                                                cs = "M"; break;
                case "Dual_Case_ISO_B":                                                 cs = "N"; break;
                case "Dual_Case_Var_B":                                                 cs = "O"; break;
                case "RelativeExpansionA":                         if (isLongRange()) { cs = "Q"; break; }
                                                                                        cs = "P"; break;
                case "RelativeExpansionB":                         if (isLongRange()) { cs = "S"; break; }
                                                                                        cs = "R"; break;
                case "TachoVariable":
                case "TachoVariableSL":
                case "TachoVariableMS":                                                 cs = "T"; break;
                case "TempDiff":                                                        cs = "U"; break;

                case "ProcessInput":
                case "ProcessVariable":
                    cs = "V";
                    if (sensorId != null)
                    {
                        switch (sensorId)
                        {
                            case "AirGapSensor":                                        cs = "a"; break;
                            case "MagneticFlux":                                        cs = "m"; break;
                            case "RotorTemp":                                           cs = "t"; break;
                            case "RunnerGap":                                           cs = "g"; break;
                            default:                                                    break;
                        }
                    }
                    break;
                default:                                                                break;
            }
            return cs;
        }

        protected string GetSensorWiring(XLLookupItem item)
        {
            // A null item gives +X, and any other item gives + followed by its OPC value.
            // StripSensorWiring reads back only one uppercase letter after the +, so only single
            // uppercase letters survive a round trip.
            string sw = "X";
            if (item == null)
                return "+"+sw;
            else return "+" + item.OPCValue;
        }

        public void DecomposeSensorModel(ref string model)
        {
            // Reverses ComposeSensorModel in place. The model is cut down to its sensor part, the
            // remainder passes through the wiring step and then the sensor-type step, and what is
            // left is stored in ChannelConf. Example: SD081=a05+T leaves the model SD081, sets
            // wiring T, sets sensor type AirGapSensor and stores =V05. Finally
            // CorrectSensorModelString may rewrite SD081 to SD08x.
            string combined = StripSensorModel(ref model);
            combined = StripSensorWiring(combined);
            combined = StripSensorType(combined);
            CLStringParameter channelConfiguration = ParameterList["ChannelConf"] as CLStringParameter;
            // The remainder is stored even when nothing in it was recognized. A model with no
            // configuration at all, such as SD081, stores the empty string.
            if(channelConfiguration != null)
                channelConfiguration.SetOPCValue(null, combined);
            this.CorrectSensorModelString(ref model);
        }

        public bool CorrectSensorModelString(ref string model)
        {
            // Normalizes a sensor model string. An empty model becomes GENERIC. When the OPC
            // lookup finds nothing, a user-interface label is replaced by its OPC value. Family
            // members are then collapsed to a family name, so SD083 becomes SD08x. Returns true
            // only when such a collapse happened. Without the SensorModel Vibration list it
            // returns false and leaves the model untouched.
            XLLookupList sensorList = CLLookupListProvider.GetLookupList("SensorModel Vibration");
            if (sensorList == null)
            {
                return false;
            }
            if(string.IsNullOrEmpty(model))
            {
                model = "GENERIC";
            }
            else
            {
                XLLookupItem item = sensorList.GetItem(model, "OPCValue");
                if (item == null)
                {
                    item = sensorList.GetItem(model, "UserInterface");
                    if (item != null)
                    {
                        model = item.OPCValue;
                    }
                }
            }
            // The family switch compares exact, case-sensitive strings after the lookup step, so a
            // model that is already in family form, such as SD08x, returns false.
            switch (model)
            {
                case "SD051":
                case "SD052":
                case "SD053":
                case "SD054":
                    model = "SD05x";
                    return true;
                case "SD081":
                case "SD083":
                case "SD084":
                case "SD087":
                case "SD088":
                case "SD089":
                    model = "SD08x";
                    return true;
                case "SDH151":
                case "SDH154":
                    model = "SDH15x";
                    return true;
                case "SD161":
                case "SD164":
                    model = "SD16x";
                    return true;
                case "DS82130":
                case "DS82230":
                case "DS821x":
                case "DS822x":
                    model = "DS82x3";
                    return true;
                case "DS1051":
                case "DS1052":
                case "DS1053":
                case "DS1054":
                    model = "DS105x";
                    return true;
                case "IN081":
                case "IN083":
                case "IN084":
                case "IN085":
                    model = "IN08x";
                    return true;
                default: return false;
            }
        }

        public static string StripSensorModel(ref string model)
        {
            // Splits the string at the first character that is not a letter, digit, parenthesis or
            // hyphen. The leading run stays in model and the rest is returned. IgnoreCase keeps
            // lowercase letters in the model part. Example: SD081=D03+X leaves the model SD081 and
            // returns =D03+X; a model with no such character returns the empty string. A null
            // model makes Regex.Match throw ArgumentNullException.
            string wiring = string.Empty;
            Regex regex = new Regex(@"^([A-Z0-9()-]*)(.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match match = regex.Match(model);
            if (match.Success)
            {
                if (match.Groups.Count > 2)
                {
                    model = match.Groups[1].ToString();
                    wiring = match.Groups[2].ToString();
                }
            }
            return wiring;
        }

        public string StripSensorWiring(string combined)
        {
            // Removes the first + that is followed by an uppercase letter and writes that letter
            // to SensorWiring; the text after the letter is kept. Example: =D03G04+T becomes
            // =D03G04 with wiring T. Without a match, such as =D03+x under this case-sensitive
            // pattern, SensorWiring is set to the empty string and the text is returned unchanged.
            string wiring = string.Empty;
            Regex regex = new Regex(@"^(.*?)\+([A-Z])(.*)", RegexOptions.Compiled);
            Match match = regex.Match(combined);
            if (match.Success)
            {
                if (match.Groups.Count > 3)
                {
                    combined = match.Groups[1].ToString() + match.Groups[3].ToString();
                    wiring = match.Groups[2].ToString();
                }
            }
            CLLookupParameter channelWiring = ParameterList["SensorWiring"] as CLLookupParameter;
            if (channelWiring != null)
            {
                channelWiring.SetOPCValue(null, wiring);
            }
            return combined;
        }

        public void StripSensorAngle(ref string combined)
        {
            // Takes the first < or > that is followed by digits as an angle in tenths. =D03<125
            // becomes =D03 and SensorAngle receives -12.5, while >125 gives 12.5. Nothing is
            // written when there is no match. A digit run beyond the int range makes
            // Convert.ToInt32 throw OverflowException.
            double angle = 0.0;
            Regex regex = new Regex(@"^(.*?)([<>])([0-9]+)(.*)", RegexOptions.Compiled);
            Match match = regex.Match(combined);
            if (match.Success)
            {
                if (match.Groups.Count > 4)
                {
                    combined = match.Groups[1].ToString() + match.Groups[4].ToString();
                    angle = Convert.ToInt32(match.Groups[3].ToString()) / 10.0;
                    if (match.Groups[2].ToString() == "<")
                    {
                        angle = -angle;
                    }
                    CLPhysicalParameter sensorAngle = ParameterList["SensorAngle"] as CLPhysicalParameter;
                    if (sensorAngle != null)
                    {
                        sensorAngle.SetOPCValue(null, angle.ToString());
                    }
                }
            }
        }
        
        public string PrepareSensorType(XLLookupItem item)
        {
            // Returns the display text for a sensor type item. On a CLSMM owner the five
            // process-style sensor IDs all show as Displ. sensor. Other IDs and other owners use
            // the item's OPC value, and a null item gives the empty string.
            if (item == null)
                return string.Empty;
            if ((this.Owner as CLSMM) != null)
            {
                switch (item.ItemID)
                {
                    case "ProcessSensor":
                    case "AirGapSensor":
                    case "MagneticFlux":
                    case "RotorTemp":
                    case "RunnerGap": 
                        return "Displ. sensor";
                    default: break;
                }
            }
            return item.OPCValue;
        }

        public string StripSensorType(string combined)
        {
            // Looks for the first = that is followed by V, a, m, t or g. In the returned text that
            // letter becomes V, and it is translated to a sensor-type ID that is written to
            // SensorType. Example: =m07 returns =V07 and sets MagneticFlux. Text without such a
            // letter, such as =D03, comes back unchanged and SensorType is left alone, as it is
            // when the parameter is missing.
            CLLookupParameter sensorTypeParameter = ParameterList["SensorType"] as CLLookupParameter;
            if (sensorTypeParameter != null)
            {
                string sindex = string.Empty;
                Regex regex = new Regex(@"^(.*?)=([Vamtg])(.*)", RegexOptions.Compiled);
                Match match = regex.Match(combined);
                if (match.Success )
				{
					if(match.Groups.Count > 3 )
					{
						// From here on the configuration carries V in place of a, m, t or g, and
						// the uppercase-only letter groups of SplitChannelConfiguration accept it.
						combined = match.Groups[1].ToString() + "=V" + match.Groups[3].ToString();
                        switch(match.Groups[2].ToString())
						{
							case "V": sindex = "ProcessSensor"; break;
							case "a": sindex = "AirGapSensor"; break;
							case "m": sindex = "MagneticFlux"; break;
							case "t": sindex = "RotorTemp"; break;
							case "g": sindex = "RunnerGap"; break;
							default: break;
						}
						sensorTypeParameter.SetOPCValue(null, sindex);
					}
				}
				else
				{
					return combined;
				}
			}
			return combined;
		}

        public static bool SplitChannelConfiguration(string conf
            , out string mainDetails, out int mainIndex, out int mainFilter
            , out string secDetails, out int secIndex, out int secFilter
            , out string auxDetails, out int auxIndex)
        {
            // Parses a configuration in which each task is a letter followed by an optional
            // two-digit index and an optional two-digit filter. The pattern is not anchored, so
            // text before the = is ignored. Example: SD081=D0305G04 gives main D, 3, 5, secondary
            // G, 4, 0, and aux X, 0. An index written with three digits, such as =D123, is read as
            // 12. Without = followed by an uppercase letter the method returns false.
            mainDetails = "X";
            mainIndex = 0;
            mainFilter = 0;
            secDetails = "X";
            secIndex = 0;
            secFilter = 0;
            auxDetails = "X";
            auxIndex = 0;
            int auxFilter = 0;
            Regex regex = new Regex(@"=(([A-Z])(\d\d)?(\d\d)?)(([A-Z])?(\d\d)?(\d\d)?)(([A-Z])?(\d\d)?(\d\d)?)", RegexOptions.Compiled);
            Match match = regex.Match(conf);
            if (!match.Success)
            {
                return false;
            }
            // The main block sits at group offset 1, the secondary at 5 and the aux at 9.
            // splitTaskConfiguration reads the letter, index and filter at offset+1, offset+2 and
            // offset+3.
            splitTaskConfiguration(match, 1, out mainDetails, out mainIndex, out mainFilter);
            if (match.Groups.Count > 10)
            {
                splitTaskConfiguration(match, 5, out secDetails, out secIndex, out secFilter);
                splitTaskConfiguration(match, 9, out auxDetails, out auxIndex, out auxFilter);
            }
            else
            {
                splitTaskConfiguration(match, 5, out auxDetails, out auxIndex, out auxFilter);
            }
            return true;
        }

        /// <summary>
        /// Convenience overload that returns only the three task indexes; the letters and filters
        /// are discarded.
        /// </summary>
        public static bool SplitChannelConfiguration(string conf, out int mainIndex, out int secIndex, out int auxIndex)
        {
            string mainDetails;
            int mainFilter;
            string secDetails;
            int secFilter;
            string auxDetails;
            return SplitChannelConfiguration(conf, out mainDetails, out mainIndex, out mainFilter,
                out secDetails, out secIndex, out secFilter, out auxDetails, out auxIndex);
        }

        public static bool CorrectSensorTypeString(CLChannel channel, ref string sensor)
        {
            // Rewrites a displacement sensor name to ProcessInput only when the channel carries
            // the ProcessInput flag, which comes from a process-style sensor type, a Vim Process
            // or ProcessInput task, or a GenericSignals or Torsio type. Returns whether it rewrote
            // the name.
            if (sensor == "DisplacementSensor"
                || sensor == "Displacement")
            {
                if (channel.ChannelFlags(EChannelFlags.ProcessInput))
                {
                    sensor = "ProcessInput";
                    return true;
                }
            }
            return false;
        }
        
        private static bool splitTaskConfiguration(Match match, int offset, out string details, out int index, out int filter)
        {
            // A block counts only if both its letter and its index matched; otherwise the X and 0
            // defaults stay and false is returned. For example, a secondary block made of a bare G
            // with no digits is reported as X, 0.
            details = "X";
            index = 0;
            filter = 0;
            if ((!match.Groups[offset + 1].Success) || (!match.Groups[offset + 2].Success))
            {
                return false;
            }
            details = match.Groups[offset + 1].Value;
            int.TryParse(match.Groups[offset + 2].Value, out index);
            if (match.Groups[offset + 3].Success)
            {
                int.TryParse(match.Groups[offset + 3].Value, out filter);
            }
            return true;
        }

		/// <summary>
		/// Passes the accept decision to the wiring and sensor-type parameters, which the Strip
		/// methods fill through SetOPCValue. A channel that lacks either parameter skips that one.
		/// </summary>
		public void TransferSensorModel(bool accept)
		{
            (ParameterList["SensorWiring"] as CLLookupParameter)?.TransferOPCValue(accept);
            (ParameterList["SensorType"] as CLLookupParameter)?.TransferOPCValue(accept);
        }

        [CLParameterName("Visible")]
        public virtual bool Visible
        {
            get { return _Visible; }
            set
            {
                // A change marks the channel modified, notifies the Visible parameter mapping and
                // raises the changed notification. A hidden channel makes Verify return null.
                if (_Visible != value)
                {
                    _Visible = value;
                    _ModifiedFlag = true;
                    CLParameterNameAttribute.SetParameterOf(this, "Visible");
                    this.OnChanged();
                }
            }
        }

        /// <summary>
        /// check if this channel has a specific flag
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public bool ChannelFlags(EChannelFlags flags)
        {
            // Three flags are not stored bits but are checked against parameters. IsOrdinat needs
            // both harmonic X and Y parameters, IsMonitoring needs a TachoTriggerMode parameter,
            // and ContainsVim needs a Socket item whose UserInterface text is none. Any other
            // request is tested against the computed set and is true only if every requested bit
            // is present, so PortA combined with DualTask needs both.
            switch (flags)
            {
                case EChannelFlags.IsOrdinat:
                    {
                        CLParameterBase channelX = ParameterList[EMeasurementParameterNames.X_Harmonic];
                        CLParameterBase channelY = ParameterList[EMeasurementParameterNames.Y_Harmonic];
                        return (channelX != null) && (channelY != null);
                    }
                case EChannelFlags.IsMonitoring:
                    {
                        CLParameterBase monitoringEnable = ParameterList[EChannelParameterNames.TachoTriggerMode];
                        return (monitoringEnable != null);
                    }
                case EChannelFlags.ContainsVim:
                    {
                        CLLookupParameter vimSocket = ParameterList[EChannelParameterNames.Socket] as CLLookupParameter;
                        if (vimSocket != null && vimSocket.LookupItem != null && vimSocket.LookupItem.UserInterface == "none")
                            return true;
                        return false;
                    }
            }
            return (_ChannelFlags & flags) == flags;
        }

        private EChannelFlags _ChannelFlags
        {
            get
            {
                // Recomputed from the current parameters on every read; nothing is cached. The
                // passes run in order: type defaults, connected channel, main task, secondary
                // task, Vim task, secondary and aux references, sensor type, extended sensor, and
                // finally the analog or digital class. Flags are only ever added. Example:
                // SecVibrationA with a referenced main task Single_Case_Var gives
                // HasSecMeasurements, VibrationTask, PortA, SecMeasurements, HasMeasurements, Var,
                // Dynamic and Analog, plus any sensor-type flags.
                EChannelFlags currentFlags = EChannelFlags.None;
                switch (this.ChannelType)
                {
                    case EChannelType.ModuleSlot:
                        currentFlags |= EChannelFlags.HasComment | EChannelFlags.ReferenceChannel;
                        break;
                    case EChannelType.UNKNOWN:
                    case EChannelType.GenericSignals:
                    case EChannelType.DigitalInput:
                    case EChannelType.RelayChannel:
                    case EChannelType.RackSlot:
                    case EChannelType.VibrationAnalog:
                    case EChannelType.AnalogOutput:
                        currentFlags |= EChannelFlags.Standard;
                        break;
                    case EChannelType.TachoInput:
                        currentFlags |= EChannelFlags.Standard | EChannelFlags.TachoTask;
                        break;
                    case EChannelType.Switches:
                        currentFlags |= EChannelFlags.Standard;
                        CLLookupParameter socketsChannel = this.ParameterList[EChannelParameterNames.Socket] as CLLookupParameter;
                        if (socketsChannel != null)
                        {
                            // The last letter of the socket value selects the port, so 3A gives
                            // PortA. Values that end in any other letter add neither port.
                            if (socketsChannel.Val.EndsWith("A"))
                            {
                                currentFlags |= EChannelFlags.PortA;
                            }
                            else if (socketsChannel.Val.EndsWith("B"))
                            {
                                currentFlags |= EChannelFlags.PortB;
                            }
                        }
                        break;
                    case EChannelType.VimModuleInput:
                    case EChannelType.TemperatureInput:
                        currentFlags |= EChannelFlags.Setable;
                        break;
                    case EChannelType.BargraphA:
                        currentFlags |= EChannelFlags.Setable | EChannelFlags.PortA;
                        break;
                    case EChannelType.BargraphB:
                        currentFlags |= EChannelFlags.Setable | EChannelFlags.PortB;
                        break;
                    case EChannelType.Temperature:
                    case EChannelType.PressurePulsation:
                    case EChannelType.Torque:
                    case EChannelType.Thrust:
                    case EChannelType.Torsio:
                        currentFlags |= EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.Speed:
                        currentFlags |= EChannelFlags.HasMeasurements | EChannelFlags.TachoTask;
                        break;
                    case EChannelType.VibrationA:
                        currentFlags |= EChannelFlags.VibrationTask | EChannelFlags.PortA | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.VibrationB:
                        currentFlags |= EChannelFlags.VibrationTask | EChannelFlags.PortB | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.Vibration:
                        currentFlags |= EChannelFlags.VibrationTask | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.ExpansionA:
                        currentFlags |= EChannelFlags.PortA | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.ExpansionB:
                        currentFlags |= EChannelFlags.PortB | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.RotorDynamics:
                        currentFlags |= EChannelFlags.AuxMeasurements;
                        break;
                    case EChannelType.SecVibration:
                        currentFlags |= EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.SecMeasurements | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.SecVibrationA:
                        currentFlags |= EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.PortA | EChannelFlags.SecMeasurements | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.SecVibrationB:
                        currentFlags |= EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.PortB | EChannelFlags.SecMeasurements | EChannelFlags.HasMeasurements;
                        break;
                    case EChannelType.FilteredProcessVariable:
                        break;
                    default: 
                        // Unlisted types are logged through the debug handler and add no type
                        // flags; the computation goes on with the later passes.
                        ErrorHandler.GetInstance().Debug(new BaseException("Unknown ChannelType '" + this.ChannelType.ToString() + "' in ChannelType switch"));
                        break;
                }
                // Having a ConnectedChannel reference parameter at all marks a reference channel,
                // whether or not it points anywhere.
                if (this.ParameterList[EChannelParameterNames.ConnectedChannel] as CLReferenceParameter != null)
                {
                    currentFlags |= EChannelFlags.ReferenceChannel;
                }
                CLChannelTaskReferenceParameter mainChannelTask = this.ParameterList[EChannelParameterNames.MainChannelTask] as CLChannelTaskReferenceParameter;
                // The main task counts only once its Reference is set. It then adds
                // HasMeasurements, and its lookup ID adds the task-specific bits. For example,
                // Dual_Shaft_ISO_B adds Iso, HasSecMeasurements, VibrationTask, DualTask and
                // PortB, while the ids in the first group add nothing more.
                if (mainChannelTask != null && mainChannelTask.Reference != null)
                {
                    currentFlags |= EChannelFlags.HasMeasurements;
                    switch (mainChannelTask.LookupId)
                    {
                        case "":
                        case "EmptyChannel":
                        case "AxialPosition":
                        case "CyclicVib":
                        case "Eccentricity":
                        case "GenericDC":
                        case "ProcessVariable":
                        case "TempDiff":
                            break;
                        case "TachoVariable":
                        case "TachoVariableMS":
                        case "TachoVariableSL":
                            currentFlags |= EChannelFlags.TachoTask;
                            break;
                        case "RelativeExpansionA": currentFlags |= EChannelFlags.DualTask | EChannelFlags.PortA; break;
                        case "RelativeExpansionB": currentFlags |= EChannelFlags.DualTask | EChannelFlags.PortB; break;
                        case "RotorDynamics": currentFlags |= EChannelFlags.AuxMeasurements; break;

                        case "SingleVibration":
                            currentFlags |= EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask;
                            break;
                        case "Single_Case_ISO":
                        case "Single_Shaft_ISO":
                            currentFlags |= EChannelFlags.Iso | EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask;
                            break;
                        case "Single_Case_Var":
                        case "Single_Shaft_Var":
                            currentFlags |= EChannelFlags.Var | EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask;
                            break;

                        case "GenericVibrationA":
                            currentFlags |= EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.DualTask | EChannelFlags.PortA;
                            break;
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                            currentFlags |= EChannelFlags.Iso | EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.DualTask | EChannelFlags.PortA;
                            break;
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                            currentFlags |= EChannelFlags.Var | EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.DualTask | EChannelFlags.PortA;
                            break;
                        case "GenericVibrationB":
                            currentFlags |= EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.DualTask | EChannelFlags.PortB;
                            break;
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                            currentFlags |= EChannelFlags.Iso | EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.DualTask | EChannelFlags.PortB;
                            break;
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            currentFlags |= EChannelFlags.Var | EChannelFlags.HasSecMeasurements | EChannelFlags.VibrationTask | EChannelFlags.DualTask | EChannelFlags.PortB;
                            break;

                        default: 
                            ErrorHandler.GetInstance().Debug(new BaseException("Unknown ChannelTask '" + mainChannelTask.LookupId + "' in MainChannelTask Parameter")); break;
                    }
                }
                CLChannelTaskReferenceParameter secChannelTask = this.ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
                // The secondary task sets the Sec variants of the bits: Dual_Case_Var_A adds
                // SecVar, SecDualTask and PortA. The port bits are shared, so main and secondary
                // tasks on different sides leave both PortA and PortB set.
                if (secChannelTask != null && secChannelTask.Reference != null)
                {
                    currentFlags |= EChannelFlags.SecMeasurements;
                    switch (secChannelTask.LookupId)
                    {
                        case "":
                        case "EmptyChannel":
                        case "SingleVibration":
                            break;
                        case "Single_Case_ISO":
                        case "Single_Shaft_ISO":
                            currentFlags |= EChannelFlags.SecIso;
                            break;
                        case "Single_Case_Var":
                        case "Single_Shaft_Var":
                            currentFlags |= EChannelFlags.SecVar;
                            break;
                        case "GenericVibrationA":
                            currentFlags |= EChannelFlags.SecDualTask | EChannelFlags.PortA;
                            break;
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                            currentFlags |= EChannelFlags.SecIso | EChannelFlags.SecDualTask | EChannelFlags.PortA;
                            break;
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                            currentFlags |= EChannelFlags.SecVar | EChannelFlags.SecDualTask | EChannelFlags.PortA;
                            break;
                        case "GenericVibrationB":
                            currentFlags |= EChannelFlags.SecDualTask | EChannelFlags.PortB;
                            break;
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                            currentFlags |= EChannelFlags.SecIso | EChannelFlags.SecDualTask | EChannelFlags.PortB;
                            break;
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            currentFlags |= EChannelFlags.SecVar | EChannelFlags.SecDualTask | EChannelFlags.PortB;
                            break;

                        default:
                            ErrorHandler.GetInstance().Debug(new BaseException("Unknown ChannelTask '" + secChannelTask.LookupId + "' in SecChannelTask Parameter")); break;
                    }
                }
                CLLookupParameter mainChannelTaskLookupParameter = this.ParameterList[EChannelParameterNames.ChannelTask] as CLLookupParameter;
                // Only a channel owned by a CLVim reads the plain ChannelTask lookup. Process and
                // ProcessInput make it a process input, and TachoInput makes it a tacho task.
                if (this.Owner is CLVim && mainChannelTaskLookupParameter != null)
                {
                    switch (mainChannelTaskLookupParameter.LookupId)
                    {
                        case "":
                        case "EmptyChannel":
                        case "AxialPosition":
                        case "Single_Case":
                        case "Single_Shaft":
                            break;
                        case "Process":
                        case "ProcessInput":
                            currentFlags |= EChannelFlags.ProcessInput;
                            break;
                        case "TachoInput":
                            currentFlags |= EChannelFlags.TachoTask;
                            break;
                        default:
                            ErrorHandler.GetInstance().Debug(new BaseException("Unknown ChannelTask '" + mainChannelTaskLookupParameter.LookupId + "' in Vim ChannelTask Parameter")); break;
                    }
                }
                CLChannelTaskReferenceParameter auxChannelTask = this.ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
                if (auxChannelTask != null && auxChannelTask.Reference != null)
                {
                    currentFlags |= EChannelFlags.SecMeasurements;
                }
                // A referenced aux task adds AuxMeasurements.
                auxChannelTask = this.ParameterList[EChannelParameterNames.AuxChannelTask] as CLChannelTaskReferenceParameter;
                if (auxChannelTask != null && auxChannelTask.Reference != null)
                {
                    currentFlags |= EChannelFlags.AuxMeasurements;
                }
                // Displacement, tacho and AC/DC sensors add Static, and the five process-style
                // sensors add ProcessInput and Static. Other sensors, including case sensors such
                // as ACSensor, add nothing here.
                CLLookupParameter sensorTypeParm = this.ParameterList[EChannelParameterNames.SensorType] as CLLookupParameter;
                if (sensorTypeParm != null)
                {
                    switch (sensorTypeParm.LookupId)
                    {
                        case "DisplacementSensor":
                        case "TachoSensor":
                        case "TachoDisplacementSensor":
                        case "AC/DCSensor":
                            currentFlags |= EChannelFlags.Static;
                            break;
                        case "ProcessSensor":
                        case "AirGapSensor":
                        case "MagneticFlux":
                        case "RotorTemp":
                        case "RunnerGap":
                            currentFlags |= EChannelFlags.ProcessInput | EChannelFlags.Static;
                            break;
                    }
                }
                // The mere presence of a SensorTypeEx parameter sets SensorEx, whatever its value.
                CLLookupParameter sensorTypeExParm = this.ParameterList[EChannelParameterNames.SensorTypeEx] as CLLookupParameter;
                if (sensorTypeExParm != null)
                {
                    currentFlags |= (EChannelFlags.SensorEx);
                }
                // The last pass sorts the type into one of four groups: Dynamic and Analog, static
                // process Analog, plain Analog, or Digital. It uses the ChannelType getter, so the
                // Torsio override lands in the static process group.
                switch (this.ChannelType)
                {
                    case EChannelType.TachoInput:
                    case EChannelType.Switches:
                    case EChannelType.VibrationAnalog:
                    case EChannelType.VimModuleInput:
                    case EChannelType.BargraphA:
                    case EChannelType.BargraphB:
                    case EChannelType.PressurePulsation:
                    case EChannelType.ExpansionA:
                    case EChannelType.ExpansionB:
                    case EChannelType.RotorDynamics:
                    case EChannelType.Speed:
                    case EChannelType.Torque:
                    case EChannelType.SecVibration:
                    case EChannelType.SecVibrationA:
                    case EChannelType.SecVibrationB:
                        currentFlags |= (EChannelFlags.Dynamic | EChannelFlags.Analog);
                        break;
                    case EChannelType.GenericSignals:
                    case EChannelType.Torsio:
                        currentFlags |= (EChannelFlags.ProcessInput | EChannelFlags.Static | EChannelFlags.Analog);
                        break;
                    case EChannelType.Temperature:
                    case EChannelType.AnalogOutput:
                    case EChannelType.TemperatureInput:
                        currentFlags |= EChannelFlags.Analog;
                        break;
                    case EChannelType.DigitalInput:
                    case EChannelType.RelayChannel:
                        currentFlags |= EChannelFlags.Digital;
                        break;
                    case EChannelType.UNKNOWN:
                    case EChannelType.ModuleSlot:
                    case EChannelType.RackSlot:
                    case EChannelType.FilteredProcessVariable:
                        break;
                    default:
                        ErrorHandler.GetInstance().Debug(new BaseException("Unknown ChannelType '" + this.ChannelType.ToString() + "' in A/D switch")); break;
                }
                return currentFlags;
            }
        }

        public static bool ChannelFlags(XLLookupItem item, EChannelFlags flag)
        {
            // Classifies a task lookup item by its ID alone, with no channel involved. Each
            // supported flag has its own list of IDs; DualTask and SecDualTask share one, as do
            // Iso and SecIso, and Var and SecVar. For example, Dual_Case_ISO_B is true for PortB,
            // DualTask, HasSecMeasurements, VibrationTask and Iso. A null item gives false, and an
            // unsupported flag is logged and gives false.
            if (item == null)
            {
                return false;
            }
            switch (flag)
            {
                case EChannelFlags.PortA:
                    switch (item.ItemID)
                    {
                        case "RelativeExpansionA":
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                            return true;
                    }
                    return false;
                case EChannelFlags.PortB:
                    switch (item.ItemID)
                    {
                        case "RelativeExpansionB":
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            return true;
                    }
                    return false;
                case EChannelFlags.DualTask:
                case EChannelFlags.SecDualTask:
                    switch (item.ItemID)
                    {
                        case "RelativeExpansionA":
                        case "RelativeExpansionB":
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            return true;
                    }
                    return false;
                case EChannelFlags.HasSecMeasurements:
                    switch (item.ItemID)
                    {
                        case "SingleVibration":
                        case "Single_Case_ISO":
                        case "Single_Shaft_ISO":
                        case "Single_Case_Var":
                        case "Single_Shaft_Var":
                        case "GenericVibrationA":
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                        case "GenericVibrationB":
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            return true;
                    }
                    return false;
                case EChannelFlags.VibrationTask:
                    switch (item.ItemID)
                    {
                        case "SingleVibration":
                        case "Single_Case_ISO":
                        case "Single_Shaft_ISO":
                        case "Single_Case_Var":
                        case "Single_Shaft_Var":
                        case "GenericVibrationA":
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                        case "GenericVibrationB":
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            return true;
                    }
                    return false;
                case EChannelFlags.Iso:
                case EChannelFlags.SecIso:
                    switch (item.ItemID)
                    {
                        case "Single_Case_ISO":
                        case "Single_Shaft_ISO":
                        case "Dual_Case_ISO_A":
                        case "Dual_Shaft_ISO_A":
                        case "Dual_Case_ISO_B":
                        case "Dual_Shaft_ISO_B":
                            return true;
                    }
                    return false;
                case EChannelFlags.Var:
                case EChannelFlags.SecVar:
                    switch (item.ItemID)
                    {
                        case "Single_Case_Var":
                        case "Single_Shaft_Var":
                        case "Dual_Case_Var_A":
                        case "Dual_Shaft_Var_A":
                        case "Dual_Case_Var_B":
                        case "Dual_Shaft_Var_B":
                            return true;
                    }
                    return false;
                default:
                    ErrorHandler.GetInstance().Debug(new BaseException("Invalid ChannelFlag '" + flag.ToString() + "' in static ChannelFlags()")); break;
            }
            return false;
        }

        public void UpdateMainChannelType()
        {
            // Chooses the main task item from the list attached to the referenced channel's
            // ChannelType parameter. The item ID is built from this channel: isCase from the
            // sensor type, isISO1 and isDualA1 from the first measurement, isDualB1 from the
            // previous sibling. Example: GenericVibrationA_Tasks, ApplVar without Iso and ACSensor
            // give Dual_Case_Var_A. An unknown list uses its DefaultItem entry. The method returns
            // early if the parameter, the referenced channel or the list is missing.
            CLChannelTaskReferenceParameter channel = ParameterList[EChannelParameterNames.MainChannelTask] as CLChannelTaskReferenceParameter;
            if (channel == null)
            {
                return;
            }
            CLChannel msmChannel = channel.Reference as CLChannel;
            if (msmChannel == null)
            {
                return;
            }
            XLLookupList typeList = (msmChannel.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter).LookupList;
            if (typeList == null)
            {
                return;
            }
            string lookupValue = string.Empty;
            XLLookupItem newType = null;
            switch (typeList.ListID)
            {
                case "SingleVibration_Tasks":
                case "VarSingleVibration_Tasks":
                    lookupValue = "Single";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += isISO1() ? "_ISO" : "_Var";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "GenericVibrationA_Tasks":
                    bool isDualA1 = this.isDualA1();
                    lookupValue += isDualA1 ? "Dual" : "Single";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += isISO1() ? "_ISO" : "_Var";
                    lookupValue += isDualA1 ? "_A" : "";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "GenericVibrationB_Tasks":
                    bool isDualB1 = this.isDualB1();
                    lookupValue += isDualB1 ? "Dual" : "Single";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += isISO1() ? "_ISO" : "_Var";
                    lookupValue += isDualB1 ? "_B" : "";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "ISODual_A_Tasks":
                    lookupValue += "Dual";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += "_ISO_A";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "ISODual_B_Tasks":
                    lookupValue += "Dual";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += "_ISO_B";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "ISOSingleDual_A_Tasks":
                    bool isDualA2 = this.isDualA1();
                    lookupValue += isDualA2 ? "Dual" : "Single";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += "_ISO";
                    lookupValue += isDualA2 ? "_A" : "";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "ISOSingleDual_B_Tasks":
                    bool isDualB2 = this.isDualB1();
                    lookupValue += isDualB2 ? "Dual" : "Single";
                    lookupValue += isCase() ? "_Case" : "_Shaft";
                    lookupValue += "_ISO";
                    lookupValue += isDualB2 ? "_B" : "";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "GenericDC_Tasks":
                    newType = typeList.GetItem(isAxial() ? "AxialPosition" : "ProcessVariable");
                    break;
                default:
                    newType = typeList.GetItem(null, "DefaultItem");
                    break;
            }
            // A missing item is only logged; the task is still assigned the null result below.
            if (newType == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Could not find new ChannelType in CLChannel.UpdateMainChannelType())"));
            }
            // Main Channel Task (Measurement In-Line)
            channel.LookupItem = newType;
            // Sec Channel Task (Measurement Out-Line)
            CLChannelTaskReferenceParameter secChannel = ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
            // The secondary task's list follows the new main item. An item with secondary
            // measurements points it at ItemID plus _SecTasks, such as Single_Shaft_ISO_SecTasks,
            // and any other item points it at EmptyChannel_NoTasks. Nothing changes here when
            // newType is null.
            if (secChannel != null && newType != null)
            {
                if (ChannelFlags(newType, EChannelFlags.HasSecMeasurements))
                {
                    secChannel.LookupName = newType.ItemID + "_SecTasks";
                }
                else
                {
                    secChannel.LookupName = "EmptyChannel_NoTasks";
                }
            }
        }

        public void UpdateSecChannelType()
        {
            // Follows the same pattern for the secondary task, but the flags come from the third
            // measurement through isISO3, isDualA3 and isDualB3, and only three list IDs are told
            // apart. Example: GenericVibrationB_Tasks, with ApplVar on the previous channel's
            // third measurement, a DisplacementSensor and the Iso flag, gives Dual_Shaft_ISO_B.
            CLChannelTaskReferenceParameter channel = ParameterList[EChannelParameterNames.SecChannelTask] as CLChannelTaskReferenceParameter;
            if (channel == null)
            {
                return;
            }
            CLChannel msmChannel = channel.Reference as CLChannel;
            if (msmChannel == null)
            {
                return;
            }
            XLLookupList typeList = (msmChannel.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter).LookupList;
            if (typeList == null)
            {
                return;
            }
            string lookupValue = string.Empty;
            XLLookupItem newType = null;
            switch (typeList.ListID)
            {
                case "SingleVibration_Tasks":
                    lookupValue = "Single_";
                    lookupValue += (this.isCase()) ? "Case_" : "Shaft_";
                    lookupValue += isISO3() ? "ISO" : "Var";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "GenericVibrationA_Tasks":
                    bool isDualA3 = this.isDualA3();
                    lookupValue += (isDualA3) ? "Dual_" : "Single_";
                    lookupValue += (this.isCase()) ? "Case_" : "Shaft_";
                    lookupValue += isISO3() ? "ISO" : "Var";
                    lookupValue += (isDualA3) ? "_A" : "";
                    newType = typeList.GetItem(lookupValue);
                    break;
                case "GenericVibrationB_Tasks":
                    bool isDualB3 = this.isDualB3();
                    lookupValue += (isDualB3) ? "Dual_" : "Single_";
                    lookupValue += (this.isCase()) ? "Case_" : "Shaft_";
                    lookupValue += isISO3() ? "ISO" : "Var";
                    lookupValue += (isDualB3) ? "_B" : "";
                    newType = typeList.GetItem(lookupValue);
                    break;
                default:
                    newType = typeList.GetItem(null, "DefaultItem");
                    break;
            }
            if (newType == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Could not find new ChannelType in CLChannel.UpdateSecChannelType())"));
            }
            channel.LookupItem = newType;
        }

        public void UpdateAuxChannelType()
        {
            // The aux task always gets the RotorDynamics item of the referenced channel's type
            // list; a missing item is only logged.
            CLChannelTaskReferenceParameter channel = ParameterList[EChannelParameterNames.AuxChannelTask] as CLChannelTaskReferenceParameter;
            if (channel == null)
            {
                return;
            }
            CLChannel msmChannel = channel.Reference as CLChannel;
            if (msmChannel == null)
            {
                return;
            }
            XLLookupList typeList = (msmChannel.ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter).LookupList;
            if (typeList == null)
            {
                return;
            }
            XLLookupItem newType = null;
            newType = typeList.GetItem("RotorDynamics");
            if (newType == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Could not find new ChannelType in CLChannel.UpdateAuxChannelType())"));
            }
            channel.LookupItem = newType;
        }

        #region ChannelFlag Helpers
        /// <summary>
        /// determines if the current vibration channel uses Case or Shaft sensors
        /// </summary>
        /// <returns></returns>
        private bool isCase()
        {
            CLLookupParameter sensorTypeP = ParameterList[EChannelParameterNames.SensorType] as CLLookupParameter;
            if (sensorTypeP == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Sensor Parameter in CLChannel.isCase())"));
            }
            // Case sensors, meaning AC and the VS variants, give true; DisplacementSensor and
            // AC/DCSensor give false. An unknown ID is logged and then treated as a shaft sensor.
            switch (sensorTypeP.LookupId)
            {
                case "ACSensor":
                case "VS-8HzEQSensor":
                case "VS-15HzEQSensor":
                case "VSnEQSensor":
                    return true;
                case "DisplacementSensor":
                case "AC/DCSensor":
                    return false;
                default:
                    ErrorHandler.GetInstance().Debug(new BaseException("Unknown Sensor " + sensorTypeP.LookupId + " in CLChannel.isCase())"));
                    break;
            }
            return false;
        }

        private bool isDualA1()
        {
            // Dual mode on the A side is read from the ApplVar flag of the first measurement; a
            // missing measurement is logged and counts as single.
            CLPrimaryMeasurement channel0 = ElementList[0] as CLPrimaryMeasurement;
            if (channel0 == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Measurement in CLChannel.isDualA1())"));
                return false;
            }
            return (channel0.MeasurementFlags(EMeasurementFlags.ApplVar));
        }

        private bool isDualA3()
        {
            // Same test as isDualA1, but on the third measurement (element 2), which
            // UpdateSecChannelType uses.
            CLPrimaryMeasurement channel2 = ElementList[2] as CLPrimaryMeasurement;
            if (channel2 == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Measurement in CLChannel.isDualA3())"));
                return false;
            }
            return (channel2.MeasurementFlags(EMeasurementFlags.ApplVar));
        }

        private bool isDualB1()
        {
            // Dual mode on the B side is read from the channel one index lower in the owner's
            // element list. When that entry is not a channel or has no first measurement, false is
            // returned without any logging.
            CLChannel previus = (this.Owner as CLElementBase).ElementList[this.Index - 1] as CLChannel;
            if (previus == null)
            {
                return false;
            }
            CLPrimaryMeasurement channel0 = previus.ElementList[0] as CLPrimaryMeasurement;
            if (channel0 == null)
            {
                return false;
            }
            return (channel0.MeasurementFlags(EMeasurementFlags.ApplVar));
        }

        private bool isDualB3()
        {
            CLChannel previus = (this.Owner as CLElementBase).ElementList[this.Index - 1] as CLChannel;
            if (previus == null)
            {
                return false;
            }
            CLPrimaryMeasurement channel2 = previus.ElementList[2] as CLPrimaryMeasurement;
            if (channel2 == null)
            {
                return false;
            }
            return (channel2.MeasurementFlags(EMeasurementFlags.ApplVar));
        }

        private bool isISO1()
        {
            // ISO versus variable is read from the Iso flag of the first measurement, and isISO3
            // reads the third. A missing measurement is logged and counts as variable.
            CLPrimaryMeasurement channel0 = ElementList[0] as CLPrimaryMeasurement;
            if (channel0 == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Measurement in CLChannel.isISO1())"));
                return false;
            }
            return (channel0.MeasurementFlags(EMeasurementFlags.Iso));
        }

        private bool isISO3()
        {
            CLPrimaryMeasurement channel2 = ElementList[2] as CLPrimaryMeasurement;
            if (channel2 == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Measurement in CLChannel.isISO3())"));
                return false;
            }
            return (channel2.MeasurementFlags(EMeasurementFlags.Iso));
        }

        /// <summary>
        /// determines if the current tacho channel can trigger the other channels.
        /// </summary>
        /// <returns></returns>
        private bool isMaster()
        {
            // True when the first measurement's MasterTriggerMode lookup is Yes; isSlave below
            // tests the same parameter for Slave.
            CLPrimaryMeasurement measurement = ElementList[0] as CLPrimaryMeasurement;
            if (measurement == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Measurement in CLChannel.isMaster())"));
            }
            CLLookupParameter masterTriggerModeP = measurement.ParameterList[EChannelParameterNames.MasterTriggerMode] as CLLookupParameter;
            if (masterTriggerModeP == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable MasterTriggerMode Parameter in CLChannel.isMaster())"));
            }
            if (masterTriggerModeP.LookupId == "Yes")  
            {
                return true;
            }          
            return false;
        }

        private bool isSlave()
        {
            CLPrimaryMeasurement measurement = ElementList[0] as CLPrimaryMeasurement;
            if (measurement == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Measurement in CLChannel.isMaster())"));
            }
            CLLookupParameter masterTriggerModeP = measurement.ParameterList[EChannelParameterNames.MasterTriggerMode] as CLLookupParameter;
            if (masterTriggerModeP == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable MasterTriggerMode Parameter in CLChannel.isMaster())"));
            }
            if (masterTriggerModeP.LookupId == "Slave")  
            {
                return true;
            }          
            return false;
        }

        /// <summary>
        /// determines if the current relative expansion channel is simple or long range
        /// </summary>
        /// <returns></returns>
        private bool isLongRange()
        {
            // Long range is signalled by the Unit lookup mV/mV. GetConfigurationCode uses it to
            // switch the relative-expansion letters from P and R to Q and S.
            CLLookupParameter unitP = ParameterList[EChannelParameterNames.Unit] as CLLookupParameter;
            if (unitP == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable Unit Parameter in CLChannel.isLongRange())"));
            }
            if (unitP.LookupId == "mV/mV")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// determines if the current generic dc channel is "axial" or "geneic dc"
        /// </summary>
        /// <returns></returns>
        private bool isAxial()
        {
            // Any SensitivityUnit value other than mV/Unit selects AxialPosition in
            // UpdateMainChannelType, and mV/Unit selects ProcessVariable.
            CLLookupParameter sensitivityUnitP = ParameterList[EChannelParameterNames.SensitivityUnit] as CLLookupParameter;
            if (sensitivityUnitP == null)
            {
                ErrorHandler.GetInstance().Debug(new BaseException("Unavailable SensitivityUnit Parameter in CLChannel.isAxial())"));
            }
            if (sensitivityUnitP.Val != "mV/Unit")
            {
                return true;
            }
            return false;
        }
        #endregion


        public EChannelNumber ChannelNumber
        {
            get 
            {
                // Derived from the socket lookup ID, which comes in two spellings: number then
                // letter (1A to 6B), and A1 to A8, where consecutive A numbers form pairs. For
                // example, A3 gives Ch2A and A4 gives Ch2B. A missing socket parameter or an
                // unknown ID gives Undef.
                CLLookupParameter socketParm = ParameterList[EChannelParameterNames.Socket] as CLLookupParameter;
                if (socketParm == null)
                {
                    return EChannelNumber.Undef;
                }
                switch (socketParm.LookupId)
                {
                    case "1A": return EChannelNumber.Ch1A;
                    case "1B": return EChannelNumber.Ch1B;
                    case "2A": return EChannelNumber.Ch2A;
                    case "2B": return EChannelNumber.Ch2B;
                    case "3A": return EChannelNumber.Ch3A;
                    case "3B": return EChannelNumber.Ch3B;
                    case "4A": return EChannelNumber.Ch4A;
                    case "4B": return EChannelNumber.Ch4B;
                    case "5A": return EChannelNumber.Ch5A;
                    case "5B": return EChannelNumber.Ch5B;
                    case "6A": return EChannelNumber.Ch6A;
                    case "6B": return EChannelNumber.Ch6B;
                    case "A1": return EChannelNumber.Ch1A;
                    case "A2": return EChannelNumber.Ch1B;
                    case "A3": return EChannelNumber.Ch2A;
                    case "A4": return EChannelNumber.Ch2B;
                    case "A5": return EChannelNumber.Ch3A;
                    case "A6": return EChannelNumber.Ch3B;
                    case "A7": return EChannelNumber.Ch4A;
                    case "A8": return EChannelNumber.Ch4B;
                    default: break;
                }
                return EChannelNumber.Undef;
            }
        }

        public virtual string OrgTemplateFile
        {
            get
            {
                return _OrgTemplateFile;
            }
            set
            {
                _OrgTemplateFile = value;
            }
        }

        public bool IsEmptyChannel()
        {
            // A rack slot is empty when its reference measurement parameter has no value, and it
            // throws if that parameter is missing. A settable channel on an inactive CLSMM with a
            // dual task is never empty, and a settable channel without a first measurement always
            // is. Any other channel is empty exactly when none of its measurements is visible.
            if (this.ChannelType == EChannelType.RackSlot)
            {
                CLParameterBase refParm = ParameterList[EChannelParameterNames.ReferenceMeasurement];
                if (refParm == null)
                {
                    throw new Exception("No reference parameter for this channel: " + this.FullName);
                }
                return ((refParm == null) || (refParm.Val == null) || (refParm.Val == string.Empty));
            }
            if (this.ChannelFlags(EChannelFlags.Setable))
            {
                if (this.Owner is CLSMM && !(this.Owner as CLSMM).ActiveState && this.ChannelFlags(EChannelFlags.DualTask))
                {
                    return false;
                }
                if (this.ElementList[0] == null)
                {
                    return true;
                }
            }
            return !HasVisibleMeasurements();
        }

        public bool HasVisibleMeasurements()
        {
            // The foreach casts each entry to CLPrimaryMeasurement. Null slots are skipped, and
            // the first measurement with ResVisible set ends the scan.
            foreach (CLPrimaryMeasurement measurement in ElementList)
            {
                if (measurement != null && measurement.ResVisible)
                {
                    return true;
                }
            }
            return false;
        }

        public void TriggerOnChanged()
        {
            this.OnChanged();
        }

        #region State handling
        public override bool IsModified
        {
            get
            {
                // The channel counts as modified when either its machine states or the base
                // element data changed. The device and layout variants and all three Clear methods
                // treat both parts the same way.
                if (_MachineStateList.IsModified)
                {
                    return true;
                }
                return base.IsModified;
            }
        }

        public override void ClearModified()
        {
            base.ClearModified();
            _MachineStateList.ClearModified();
        }

        public override bool IsDeviceModified
        {
            get
            {
                if (_MachineStateList.IsDeviceModified)
                {
                    return true;
                }
                return base.IsDeviceModified;
            }
        }

        public override void ClearDeviceModified()
        {
            base.ClearDeviceModified();
            _MachineStateList.ClearDeviceModified();
        }

        public override bool IsLayoutModified
        {
            get
            {
                if (_MachineStateList.IsLayoutModified)
                {
                    return true;
                }
                return base.IsLayoutModified;
            }
        }

        public override void ClearLayoutModified()
        {
            base.ClearLayoutModified();
            _MachineStateList.ClearLayoutModified();
        }

        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                // After the base switch, each non-null measurement raises its own changed
                // notification, so observers that watch only measurements also see the switch.
                base.Active = value;
                foreach (CLPrimaryMeasurement measurement in _ElementList)
                {
                    if (measurement != null)
                    {
                        measurement.TriggerOnChanged();
                    }
                }
            }
        }
        #endregion

        #region Reference
        public override void UpdateAllNodeKey()
        {
            // Node keys of the base tree are refreshed first, then those of each machine state.
            base.UpdateAllNodeKey();
            foreach (CLElementBase machineState in _MachineStateList)
            {
                if (machineState != null)
                {
                    machineState.UpdateAllNodeKey();
                }
            }
        }

        public override void CreateReferences()
        {
            // The order matters here. Base references come first. The machine is then found by
            // name and linked through the Machine setter, with the name captured by
            // ReleaseReferences winning over the one read from XML. The machine states then
            // resolve their references, and only after that are their rules activated. A name that
            // matches no machine leaves Machine null.
            base.CreateReferences();
            Machine = FindMachine(_SavedMachineName ?? SavedMachineName);
            _MachineStateList.CreateReferences();
            _MachineStateList.ActivateRules();
        }

        public override void UpdateReferences()
        {
            base.UpdateReferences();
            _MachineStateList.UpdateReferences();
        }

        public override void ReleaseReferences()
        {
            // Runs in the reverse order of CreateReferences. Rules are deactivated before the
            // state references are released. The machine name is saved before Machine is cleared,
            // and clearing it removes the channel from the machine and raises MachineRemoving. The
            // base is released last.
            _MachineStateList.DeactivateRules();
            _MachineStateList.ReleaseReferences();
            _SavedMachineName = (Machine != null) ? Machine.NodeName : String.Empty;
            Machine = null;
            base.ReleaseReferences();
        }

        public override void Clear()
        {
            base.Clear();
            _MachineStateList.Clear();
        }
        #endregion

        #region XML
        public override void ReadFromXmlClass(XLSetupBase member)
        {
            // Only XLChannel input is read; any other type returns without touching the channel or
            // calling the base. The type is matched by enum name, so a type name that EChannelType
            // lacks becomes UNKNOWN. Machine and module are stored only as names, and the machine
            // link itself is made later in CreateReferences.
            if (!(member is XLChannel))
            {
                return;
            }
            XLChannel channel = member as XLChannel;
            if(channel.TypeSpecified)
            {
                try
                {
                    ChannelType = (EChannelType)Enum.Parse(typeof(EChannelType), channel.Type.ToString());
                }
                catch
                {
                    ChannelType = EChannelType.UNKNOWN;
                }
            }
            if (channel.Machine != null)
            {
                SavedMachineName = channel.Machine.Name;
            }
            if (channel.Module != null)
            {
                SavedModuleName = channel.Module.Name;
            }
            if (channel.MachineStateList != null && channel.MachineStateList.Items != null)
            {
                // Each machine state is created from its XML type and inserted at its stored index
                // when it has one, otherwise appended. The input order therefore decides where
                // unindexed states end up.
                foreach (XLElementBase machineState in channel.MachineStateList.Items)
                {
                    CLElementBase state = CLXmlSetup.CreateElement(machineState) as CLElementBase;
                    if (state != null)
                    {
                        if (machineState.IndexSpecified)
                        {
                            Insert(machineState.Index, state);
                        }
                        else
                        {
                            Add(state);
                        }
                        state.NodeName = state.NodeName;
                    }
                }
            }
            // The base part is read only after the type, the names and the machine states.
            base.ReadFromXmlClass(member);
        }

        public override void SaveToXml(CLXmlElement element)
        {
            // Writes a Channel element holding the base content first, then ChannelNumber, the
            // machine name and the owning module's name when each is set, and the stored type as
            // an attribute. An UNKNOWN type writes no Type attribute, so reading the element back
            // keeps the default.
            CLXmlElement parent = element.AppendChild("Channel");
            base.SaveToXml(parent);
            if (_ChannelNumber != EChannelNumber.Undef)
                parent.AppendChild("ChannelNumber").AppendAttribute("Value", _ChannelNumber.ToString());
            if (_MachineName != null && _MachineName.Length > 0)
                parent.AppendChild("Machine").AppendAttribute("Name", _MachineName);
            if (_Owner is CLElementBase && ((_Owner as CLElementBase).NodeName.Length > 0))
                parent.AppendChild("Module").AppendAttribute("Name", (_Owner as CLElementBase).NodeName);
            if (_ChannelType != EChannelType.UNKNOWN)
                parent.AppendAttribute("Type", _ChannelType.ToString());
        }
        
        public virtual void SaveAdaptedToXml(CLXmlElement element)
        {
            // Writes only the channel number, the machine states and the type, without the base
            // content. The machine states go into their own MachineStateList child.
            CLXmlElement parent = element.AppendChild("Channel");

            if (_ChannelNumber != EChannelNumber.Undef)
                parent.AppendChild("ChannelNumber").AppendAttribute("Value", _ChannelNumber.ToString());

            CLXmlElement childState = parent.AppendChild("MachineStateList");
            _MachineStateList.SaveToXml(childState);

            if (_ChannelType != EChannelType.UNKNOWN)
                parent.AppendAttribute("Type", _ChannelType.ToString());
        }
        #endregion

        public override bool CanCopy(CLMemberBase source, out string reason)
        {
            // The checks run in order, and the first one that fails returns false. The source must
            // be the same class, carry the same task for a settable channel or the same type
            // otherwise, and hold the same secondary task reference. A dual channel also needs the
            // same port, and a temperature channel with an ownerless source needs the same unit.
            // If all checks pass, the base check decides.
            reason = null;
            if ((source == null) || (this.GetType() != source.GetType()))
            {
                reason = "Paste Settings disabled: Source element has a different type.";
                return false;
            }
            CLChannel channel = source as CLChannel;
            CLParameterBase myMainChannelTaskP = null;
            CLParameterBase sourceChannelTypeP = null;
            if (this.ChannelFlags(EChannelFlags.Setable))
            {
                myMainChannelTaskP = ParameterList[EChannelParameterNames.MainChannelTask];
                if (myMainChannelTaskP == null)
                {
                    myMainChannelTaskP = ParameterList[EChannelParameterNames.ChannelTask];
                }
                // The source is read the same way, preferring MainChannelTask and falling back to
                // ChannelTask.
                sourceChannelTypeP = channel.ParameterList[EChannelParameterNames.MainChannelTask];
                if (sourceChannelTypeP == null)
                {
                    sourceChannelTypeP = channel.ParameterList[EChannelParameterNames.ChannelTask];
                }
            }
            if (this.ChannelFlags(EChannelFlags.Setable))
            {
                // Settable channels compare the task values as strings, and both tasks must exist
                // for the copy to be allowed.
                if (!((myMainChannelTaskP != null) && (sourceChannelTypeP != null) && (myMainChannelTaskP.Val == sourceChannelTypeP.Val)))
                {
                    reason = "Paste Settings disabled: Source channel type is different.";
                    return false;
                }
            }
            else if (this.ChannelType != channel.ChannelType)
            {
                reason = "Paste Settings disabled: Source channel type is different.";
                return false;
            }
            if (this.ChannelFlags(EChannelFlags.HasSecMeasurements))
            {
                CLReferenceParameter myRefChannel = ParameterList[EChannelParameterNames.SecChannelTask] as CLReferenceParameter;
                CLReferenceParameter sourceRefChannel = channel.ParameterList[EChannelParameterNames.SecChannelTask] as CLReferenceParameter;
                if ((myRefChannel != null) && (sourceRefChannel != null) && (myRefChannel.Val != sourceRefChannel.Val))
                {
                    return false;
                }
            }
            bool isDual = false;
            // Dual detection differs by kind. A settable channel looks for Dual in its task value,
            // and any other channel looks for one of the dual-style prefixes in its ChannelType
            // lookup ID. A dual channel on port A then accepts only sources that also have PortA,
            // and likewise for B.
            if (this.ChannelFlags(EChannelFlags.Setable))
            {
                if (myMainChannelTaskP != null && myMainChannelTaskP.Val.Contains("Dual"))
                {
                    isDual = true;
                }
            }
            else
            {
                CLLookupParameter myChannelTypeP = ParameterList[EChannelParameterNames.ChannelType] as CLLookupParameter;
                if (myChannelTypeP != null && (myChannelTypeP.LookupId.StartsWith("Vib.(ISO-Dual-") || 
                                               myChannelTypeP.LookupId.StartsWith("Vib.(Vec.-Dual-") || 
                                               myChannelTypeP.LookupId.StartsWith("Vib.(AS-Var-BP)") ||
                                               myChannelTypeP.LookupId.StartsWith("Dual Expansion")))
                {
                    isDual = true;
                }
            }
            if (isDual && ( (this.ChannelFlags(EChannelFlags.PortA) && !channel.ChannelFlags(EChannelFlags.PortA))
                         || (this.ChannelFlags(EChannelFlags.PortB) && !channel.ChannelFlags(EChannelFlags.PortB))))
            {
                reason = "Paste Settings disabled: Socket A can't be copied to Socket B and vice versa.";
                return false;
            }
            // Applies only when the source has no owner; the temperature units must then match by
            // lookup ID.
            if ((this.ChannelType == EChannelType.Temperature     ||
                this.ChannelType == EChannelType.TemperatureInput)     &&
                source.Owner == null)
            {
                CLLookupParameter tUnitMy, tUnitSource;
                tUnitMy = ParameterList[EChannelParameterNames.Unit] as CLLookupParameter;
                tUnitSource = channel.ParameterList[EChannelParameterNames.Unit] as CLLookupParameter;
                if (tUnitMy != null && tUnitSource != null && tUnitMy.LookupId != tUnitSource.LookupId)
                {
                    reason = "Paste Settings disabled: Source has a different temperature unit.";
                    CLDebugger.ShowDebugInfo(this, "{0}: Can't copy from \"{1}\": different Temperature Unit", this.FullName, channel.FullName);
                    return false;
                }
            }
            return base.CanCopy(source, out reason);
        }

        public override void CopyFrom(CLMemberBase source)
        {
            // Active is copied before the base copy. A channel owned by a CLVim then reapplies the
            // Vim measurement visibility rule once the values have arrived.
            CLChannel sourceChannel = source as CLChannel;
            if (sourceChannel == null)
            {
                return;
            }
            this.Active = sourceChannel.Active;
            base.CopyFrom(source);
            if (this.Owner is CLVim)
            {
                XLVimChannelDefaultRule.SetMeasurementVisibility(this);
            }
        }

        public override void Insert(int index, IMember member)
        {
            base.Insert(index, member);

            // Update oredering for virtual adapted
            UpdateVirtualAdaptedMeasurements(member, true);
        }

        public override void Remove(IMember member)
        {
            base.Remove(member);

            // Update oredering for virtual adapted
            UpdateVirtualAdaptedMeasurements(member, false);
        }

        private void UpdateVirtualAdaptedMeasurements(IMember member, bool insert)
        {
            // Only primary measurements flagged VirtualAdapted are handled. Inserting one
            // subscribes OnPrimaryChanged, removing one unsubscribes it, and either way a linked
            // non-default machine rebuilds its virtual adapted measurements for this channel.
            // Other members, such as machine states, pass through untouched.
            CLPrimaryMeasurement measurement = member as CLPrimaryMeasurement;
            if (measurement != null && measurement.MeasurementFlags(EMeasurementFlags.VirtualAdapted))
            {
                if (insert)
                {
                    measurement.Changed += OnPrimaryChanged;
                }
                else
                {
                    measurement.Changed -= OnPrimaryChanged;
                }
                if (Machine != null && !Machine.IsDefault)
                {
                    Machine.UpdateVirtualAdaptedMeasurements(this);
                }
            }
        }

        private void OnPrimaryChanged(object sender, EventArgs e)
        {
            // Each change of a subscribed measurement triggers the same machine update, which is
            // skipped when no machine or the default machine is linked.
            if (Machine != null && !Machine.IsDefault)
            {
                Machine.UpdateVirtualAdaptedMeasurements(this);
            }
        }

        #region Navigation Helpers
        public override CLElementBase FindNodeByKey(string key)
        {
            // Measurements and other base children are searched before the machine states, so a
            // key found in both resolves to the base child; FindNodeByName below works the same
            // way.
            CLElementBase node = base.FindNodeByKey(key);
            if (node == null)
            {
                node = _MachineStateList.FindNodeByKey(key);
            }
            return node;
        }

        public override CLElementBase FindNodeByName(CLElementBase skip, string name)
        {
            CLElementBase node = base.FindNodeByName(skip, name);
            if (node == null)
            {
                node = _MachineStateList.FindNodeByName(skip, name);
            }
            return node;
        }

        public override ArrayList FindElementsByType(Type elementType, bool nonRecursive = false)
        {
            // The base matches come first, followed by the matches from the machine states.
            ArrayList elements = base.FindElementsByType(elementType, nonRecursive);
            elements.AddRange(MachineStateList.FindElementsByType(elementType, nonRecursive));
            return elements;
        }

        /// <summary>
        /// Lists the element list of the given element type
        /// </summary>
        /// <param name="member">element for which the element list is to be found</param>
        /// <returns>element list for the given element type</returns>
        public override IList ListOf(IMember member)
        {
            // Each member is routed to the collection of its kind: measurements to the element
            // list and machine states to the state list. Anything else is left to the base.
            if (member is CLPrimaryMeasurement)
                return _ElementList;
            if (member is CLMachineState)
                return _MachineStateList;

            return base.ListOf(member);
        }

        /// <summary>
        /// Execute verify logic
        /// </summary>
        /// <remarks>
        /// Contains the relay channel check and the slave trigger check.
        /// </remarks>
        /// <returns>List of messages or NULL if no items to verify, otherwise message array</returns>
        public XLMessage[] Verify()
        {
            // Returns null for an inactive or hidden channel and for an owner that is missing, not
            // an element, or inactive. Otherwise the relay check runs only for relay channels and
            // the trigger check runs for all of them, and null is returned when neither added a
            // message.
            if (!this.Active || !this.Visible || !(this.Owner is CLElementBase) || !(this.Owner as CLElementBase).Active)
            {
                return null;
            }
            ArrayList list = new ArrayList();
            if (this.ChannelType == EChannelType.RelayChannel)
            {
                ValidateRelayChannel(list);
            }
            ValidateSlaveTriggers(list);
            if (list.Count > 0)
            {
                return (XLMessage[])list.ToArray(typeof(XLMessage));
            }
            return null;
        }

        /// <summary>
        /// Validate relay channel consistency and validity
        /// </summary>
        /// <param name="messages">Message array list to append messages</param>
        protected void ValidateRelayChannel(ArrayList messages)
        {
            string parmRelay = null;
            string parmAlarm = null;
            // Walks the relay slots Connected1 to Connected26, each paired with a ConnectedNAlarm
            // lookup that names the alarm level. For a slot referencing a measurement on a visible
            // channel, it warns when the channel is inactive. Otherwise, for a visible
            // measurement, it warns when the measurement is inactive or when an enable flag of the
            // chosen level is off. Slots without a reference, or on hidden sources, are skipped
            // silently.
            for (int i = 1; i <= 26; i++)
            {
                parmRelay = string.Format("Connected{0}", i);
                parmAlarm = string.Format("Connected{0}Alarm", i);
                
                CLReferenceParameter refMeas = ParameterList[parmRelay] as CLReferenceParameter;
                if (refMeas != null)
                {
                    CLPrimaryMeasurement meas = refMeas.Reference as CLPrimaryMeasurement;

                    if (meas != null)
                    {
                        CLChannel ch = meas.Owner as CLChannel;
                        if (ch != null && ch.Visible)
                        {
                            // Referenzsquelle nicht aktiviert?
                            if (!ch.Active)
                            {
                                messages.Add(
                                    new XLMessage(XTMessageType.Warning,
                                        CLTextRepository.Instance.GetTextFormatString("Validate.Reference.ChannelDisabled", meas.FullName)));
                            }
                            else if(meas.ResVisible)
                            {
                                // Referenzsquelle nicht aktiviert?
                                if (!meas.Active)
                                {
                                    messages.Add(
                                        new XLMessage(XTMessageType.Warning,
                                            CLTextRepository.Instance.GetTextFormatString("Validate.Reference.AlarmSourceDisabled", meas.FullName)));
                                }
                                else
                                {
                                    CLLookupParameter parm = ParameterList[parmAlarm] as CLLookupParameter;
                                    if (parm != null)
                                    {
                                        string looked = parm.LookupId;
                                        string alertLow = null;
                                        string alertHigh = null;
                                        CLLookupParameter alertLowParm = null;
                                        CLLookupParameter alertHighParm = null;
                                        // The alarm choice names which enable flags must be on. A
                                        // single level checks one flag, and a combined Alarms
                                        // choice checks both high and low; DangerAlarms, for
                                        // example, checks DH_Enable and DL_Enable and can add two
                                        // warnings. Any other choice checks nothing.
                                        switch (looked)
                                        {
                                            case "AlertHigh"  : alertHigh = EMeasurementParameterNames.AH_Enable.ToString(); break;
                                            case "AlertAlarms": alertHigh = EMeasurementParameterNames.AH_Enable.ToString(); alertLow = EMeasurementParameterNames.AL_Enable.ToString(); break;
                                            case "AlertLow"   : alertLow  = EMeasurementParameterNames.AL_Enable.ToString(); break;
                                            case "DangerHigh" : alertHigh = EMeasurementParameterNames.DH_Enable.ToString(); break;
                                            case "DangerAlarms": alertHigh = EMeasurementParameterNames.DH_Enable.ToString(); alertLow = EMeasurementParameterNames.DL_Enable.ToString(); break;
                                            case "DangerLow"  : alertLow  = EMeasurementParameterNames.DL_Enable.ToString(); break;
                                        }
                                        if (alertHigh != null)
                                        {
                                            alertHighParm = meas.ParameterList[alertHigh] as CLLookupParameter;
                                            if (alertHighParm != null && alertHighParm.B == false)
                                            {
                                                messages.Add(
                                                    new XLMessage(XTMessageType.Warning,
                                                        CLTextRepository.Instance.GetTextFormatString("Validate.Reference.AlarmSourceDisabled", refMeas.Reference.FullName)));
                                            }
                                        }
                                        if (alertLow != null)
                                        {
                                            alertLowParm = meas.ParameterList[alertLow] as CLLookupParameter;
                                            if (alertLowParm != null && alertLowParm.B == false)
                                            {
                                                messages.Add(
                                                    new XLMessage(XTMessageType.Warning,
                                                        CLTextRepository.Instance.GetTextFormatString("Validate.Reference.AlarmSourceDisabled", refMeas.Reference.FullName)));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        protected void ValidateSlaveTriggers(ArrayList messages)
        {
            // Only channels of a CLSMM module are checked. When the owner's owner, taken as
            // CLVC6000, counts no master triggers, the channel warns once if it contains a Vim and
            // has a first measurement. It also warns once for each PassVib or PassDC measurement
            // whose TriggerSource points at a channel that contains a Vim.
            if (!(this.Module is CLSMM))
                return;
            //optimized ... no search for channels, search for masters gives CLVC6000
            if ((this.Owner.Owner as CLVC6000).CountMasterTriggers() == 0)
			{
                if (this.ChannelFlags(EChannelFlags.ContainsVim) && this.ElementList[0] is CLElementBase)
                {
                    messages.Add(
                        new XLMessage(XTMessageType.Warning,
                            CLTextRepository.Instance.GetText("Validate.Trigger.NoMasterTrigger")));
                }

                // The foreach casts each entry to CLPrimaryMeasurement, and null entries are
                // skipped.
                foreach (CLPrimaryMeasurement meas in this.ElementList)
                {
                    if (meas == null)
                        continue;
                    if (meas.MeasurementType == EPrimaryMeasurementType.PassVib ||
                        meas.MeasurementType == EPrimaryMeasurementType.PassDC)
                    {
                        if (refersSlaveTrigger(meas, "TriggerSource"))
                        {
                            messages.Add(
                                new XLMessage(XTMessageType.Warning,
                                    CLTextRepository.Instance.GetText("Validate.Trigger.NoMasterTrigger")));
                        }
                    }
                }
			}
        }

        /// <summary>
        /// ckecks if an element refers to a slave trigger parameter
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private bool refersSlaveTrigger(CLElementBase elem, string param)
        {
            CLElementBase targetElem = null;

            // Resolves the index reference named by param. A measurement target is replaced by its
            // owning channel, and the result is true only when that channel contains a Vim. A
            // missing parameter or an empty reference gives false.
            CLIndexReferenceParameter refMeas = elem.ParameterList[param] as CLIndexReferenceParameter;
            if (refMeas == null)
                return false;

            targetElem = refMeas.Reference;

            if (targetElem == null)
                return false;

            if (targetElem is CLPrimaryMeasurement)
                targetElem = targetElem.Owner as CLElementBase;
            
            if ((targetElem as CLChannel).ChannelFlags(EChannelFlags.ContainsVim))
                return true;
            return false;
        }
        #endregion
        #region Navigation
        public override IMember Navigate(CLNavigationPath path)
        {
            // Consumes the path from its head. A position marker picks a machine state by
            // MachineStateIndex and a child marker by Index, with index 8 handed to base
            // navigation instead. A root marker M continues at the linked machine, and any other
            // marker goes to the base. A null path throws, while unknown indexes, a missing
            // machine or any exception give null.
            if (path == null)
                throw new ArgumentNullException("path");

            IMember target = this;

            try
            {
                // An empty path stops here and returns the channel itself.
                if (path.Count > 0)
                {
                    CLNavigationPath.Marker marker = path.Peek;

                    int index = -1;
                    if ((marker is CLNavigationPath.PositionMarker) || (marker is CLNavigationPath.ChildMarker))
                    {
                        if (marker is CLNavigationPath.PositionMarker)
                        {
                            index = (path.Pop() as CLNavigationPath.PositionMarker).MachineStateIndex;
                        }
                        else if (marker is CLNavigationPath.ChildMarker)
                        {
                            index = (path.Pop() as CLNavigationPath.ChildMarker).Index;
                        }
                        if (index == 8)
                        {
                            target = base.Navigate(path);
                        }
                        else if ((this.ElementList != null) && (index >= 0) && (this.MachineStateList[index] is CLElementBase))
                        {
                            target = (this.MachineStateList[index] as CLElementBase).Navigate(path);
                        }
                        else
                        {
                            target = null;
                        }
                    }
                    else if ((marker is CLNavigationPath.RootMarker) && ((marker as CLNavigationPath.RootMarker).Root == "M"))
                    {
                        if (Machine != null)
                        {
                            target = Machine.Navigate(path);
                        }
                        else
                        {
                            target = null;
                        }
                    }
                    else 
                    {
                        target = base.Navigate(path);
                    }
                }
            }
            catch
            {
                target = null;
            }
            return target;
        }
        #endregion
    }
}
