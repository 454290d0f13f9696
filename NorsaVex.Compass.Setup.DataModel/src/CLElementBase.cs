/*
 * Forms the shared base for nodes of the setup tree: each node owns lists of child elements,
 * parameters, layouts and setup rules, and keeps a node id, keys, a name, an enable flag and an
 * alarm status. Parameter edits are mapped onto properties through CLParameterNameAttribute, with
 * the "Name" parameter validated before it renames the node, and parameter value changes are
 * passed up the owner chain. Setting Owner ties a node into the tree: detaching releases
 * references and deactivates rules, and attaching creates and updates references and activates
 * rules. XML load and save, copying, path navigation, name and key lookups and a Modbus layout
 * export and import all walk the same child lists recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;



namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Holds a node's child elements, parameters, layouts and setup rules, and routes change
	/// notifications, references and rule activation through those lists in a fixed order.
	/// </summary>
	public class CLElementBase :
		CLOwnerBase,
		ILayouts,
		IRefer
	{
		/// <summary>
		/// Quoted OPC parameter names. GetModbusLayout wraps a parameter's OPCParam in single
		/// quotes and skips it when that quoted text occurs anywhere in this string.
		/// </summary>
		private const string NonModbussableOPCParams = "'Release no.','Application ID','Logic Expression', 'Equipment ID''Channel ID','Channel ID A','Channel ID B','Setup info','Channel unit''Text_1','Text_2','Text_3','Text_4','Text_5','Text_6','Text_7','Text_8'";

		public CLElementBase ()
		{
			// Creates all four member lists and hooks their change events, so every list is
			// non-null from construction on.
			Initialize ();
		}

		void Initialize ()
		{
			this._NodeName = null;
			this._ElementList = new CLElementList (this);
			this._ParameterList = new CLParameterList (this);
			// Adding, refreshing or removing a parameter must subscribe it to the property mapping
			// or unsubscribe it; see _ParameterListChanged.
			this._ParameterList.CollectionChanged += new ExtendedCollectionChangeEventHandler (this._ParameterListChanged);
			// Value changes of any parameter are forwarded up the owner chain by
			// Parameter_ValueChanged.
			this._ParameterList.ParameterValueChanged += new ParameterValueChangedEventHandler (this.Parameter_ValueChanged);
			this._Layouts = new CLLayoutList (this);
			this._Layouts.CollectionChanged += new ExtendedCollectionChangeEventHandler (this._LayoutListChanged);
			this._NodeTabs = new CLNodeTabs ();
			this._SetupRuleList = new CLSetupRuleList (this);
			this._SetupRuleList.CollectionChanged += new ExtendedCollectionChangeEventHandler (this._SetupRuleListChanged);
		}


		/// <summary>
		/// Starts at -1; SaveToXml writes the Id attribute only when the id is positive.
		/// </summary>
		protected int _NodeId = -1;
		protected string _NodeKey;
		protected string _LocalKey;
		protected string _NodeName;

        protected bool _Active = true;
		protected EAlarmStates _AlarmStatus;

		protected CLNodeTabs _NodeTabs;
		protected bool _HasValidated;
		/// <summary>
		/// The first name this node received; FilterNodeName uses it to tell generated names apart.
		/// </summary>
		protected string _InitialNodeName;

		protected CLLayoutList _Layouts;
		protected CLElementList _ElementList;
		protected CLParameterList _ParameterList;
		protected CLSetupRuleList _SetupRuleList;

		public override string ToString ()
		{
			return FullName;
		}

		#region NodeId -----------------------------------------------------------------------------
		public virtual int NodeId {
			get { return _NodeId; }
			set {
				// Changing the id rebuilds both keys, because each of them ends with NodeId.
				if (_NodeId != value) {
					this._NodeId = value;
					_ModifiedFlag = true;
					UpdateNodeKey (this, EventArgs.Empty);
					OnNodeIdChanged ();
				}
			}
		}

		public virtual CLElementBase FindNodeById (int id)
		{
			if (Plant == null)
				return null;

			return Plant.FindNodeById (id);
		}
 
		public virtual string NodeKey {
			get { return this._NodeKey; }
		}

		public virtual string LocalKey {
			get { return this._LocalKey; }
		}

        protected virtual void UpdateNodeKey (object sender, EventArgs args)
        {
			// Example: data model "DM", database "Db1" and id 7 give NodeKey "DM/Db1/7" and
			// LocalKey "//7"; a missing data model or plant leaves that part empty, as in "//7"
			// followed by nothing for the prefix, giving "//Db1/7" style keys.
			this._NodeKey = string.Format ("{0}/{1}/{2}", DataModel != null ? DataModel.NodeName : "", Plant != null ? Plant.DatabaseName : "", NodeId);
			this._LocalKey = string.Format ("//{0}", NodeId);
		}

		/// <summary>
		/// Rebuilds this node's keys and then those of every descendant, for use after the data
		/// model or plant name changes.
		/// </summary>
		public virtual void UpdateAllNodeKey()
		{
			UpdateNodeKey (this, EventArgs.Empty);

			foreach (CLElementBase element in ElementList) {
				if (element != null) {
					element.UpdateAllNodeKey ();
				}
			}
		}


		/// <summary>
		/// Turns a full key into the local form by blanking its first two segments. Example:
		/// "DM/Db1/42" splits into ["DM","Db1","42"], becomes ["","","42"] and joins to "//42",
		/// which matches LocalKey. Keys already starting with "//", null keys and keys with fewer
		/// than three segments are returned unchanged.
		/// </summary>
		public virtual string FormatLocalKey(string key)
		{
			if (key != null && !key.StartsWith("//"))
			{
				string[] splittedKey = key.Split("/".ToCharArray());
				if (splittedKey.Length >= 3)
				{
					splittedKey[0] = string.Empty;
					splittedKey[1] = string.Empty;
					key = string.Join("/", splittedKey);
				}
			}

			return key;
		}

        public virtual NodeKey GetNodeKey()
        {
            return GetNodeKey(GlobalSettings.SetupApplicationId);
        }

        public NodeKey GetNodeKey(string AppId)
        {
            // Machine-related nodes always get the machine setup application id and the plant
            // always gets the setup id; only other node types use the AppId passed in.
            if (this is CLMachine || this is CLMachineGroup || this is CLMachineState || this is CLAdaptedMeasurement)
            {
                return new NodeKey(GlobalSettings.MachineSetupApplicationId, this.NodeKey);
            }
            else if(this is CLPlant)
            {
                return new NodeKey(GlobalSettings.SetupApplicationId, this.NodeKey);
            }
            else
            {
                // this may be zero for unknown nodes. All other cases should have an id..
                return new NodeKey(AppId, this.NodeKey);
            }
        }

		public virtual CLElementBase FindNodeByKey (NodeKey key)
		{
			return FindNodeByKey (key.ToString ());
		}

		/// <summary>
		/// For plant parameters this method is overridden in CLPlant.cs  to find elements
		/// over all datamodels.
		/// </summary>
		public virtual CLElementBase FindNodeByKey (string key)
		{
			// With a real data model the lookup is delegated so it covers the whole model; only
			// without one, or with a dummy, is the key searched locally under this node.
			if (DataModel != null && DataModel.IsDummy != true)
			{
				return DataModel.FindNodeByKey(key);
			}
			else
			{
				CLElementBase element;
				string localKey = this.FormatLocalKey(key);

				// Compares in local form, so a full key and a local key both match this node.
				if (localKey == this.LocalKey)
				{
					element = this;
				}
				else
				{
					element = this._ElementList.FindNodeByKey(localKey);
				}

				return element;
			}
		}

		public virtual ArrayList FindElementsByType(Type elementType, bool nonRecursive = false)
		{
			return ElementList.FindElementsByType(elementType, nonRecursive);
		}

		/// <summary>
		/// Returns the first parameter whose NodeTabs entry for the given tab equals idx, checking
		/// this node's own parameters before descending into the child elements.
		/// </summary>
		public virtual CLParameterBase FindParameterByLogicIndex(int nodetab, int idx)
		{
			// self
			foreach (CLParameterBase _parameter in _ParameterList)
			{
				if (_parameter != null && _parameter.NodeTabs[nodetab] == idx)
				{
					return _parameter;
				}
			}

			// element list
			return _ElementList.FindParameterByLogicIndex(nodetab, idx);
		}

		#endregion
		#region NodeName ---------------------------------------------------------------------------

		/// <summary>
		/// Collects every parameter of this node and all descendants into one list, own parameters
		/// first.
		/// </summary>
		public virtual ArrayList RecursiveParameters ()
		{
			ArrayList parameters = new ArrayList ();

			RecursiveParameters (ref parameters);

			return parameters;
		}

		internal virtual void RecursiveParameters (ref ArrayList parameters)
		{
			// The same list is passed down by reference so each level appends to it rather than
			// building and merging new lists.
			_ParameterList.RecursiveParameters (ref parameters);
			_ElementList.RecursiveParameters (ref parameters);
		}

		/// <summary>
		/// Inverse of GetModbusLayout. It fills the caption, measurement and channel names of
		/// the first nNumNodes layout entries by matching "block/param" URLs, with every "/" inside
		/// a part turned into "_". Layout must hold at least nNumNodes entries.
		/// </summary>
		public void GetNodeNamesByTag (int nNumNodes, MODBUSLAYOUT [] Layout)
		{
			// Fills in names for Modbus layout entries, reversing GetModbusLayout.
			ArrayList parameters = RecursiveParameters ();

			if (parameters == null || parameters.Count == 0) {
				return;
			}

			ArrayList fparams = new ArrayList ();
			ArrayList fparamsurl = new ArrayList ();

			// Keeps only the first parameter for each non-empty OPC URL, so at most one parameter
			// can match a layout entry.
			foreach (CLParameterBase param in parameters) {
				if (param.OPCUrl != null && param.OPCUrl.Length > 0) {
					if (!fparamsurl.Contains (param.OPCUrl)) {
						fparams.Add (param);
						fparamsurl.Add (param.OPCUrl);
					}
				}
			}

			parameters.Clear ();

			// Entries without both a block name and a parameter name are left untouched.
			for (int i = 0; i < nNumNodes; i++) {
				if (Layout [i].sOPCBlockName != null && Layout [i].sOPCBlockName.Length > 0 &&
                    Layout [i].sOPCParameterName != null && Layout [i].sOPCParameterName.Length > 0) {

					// Example: block "AI/3" and parameter "Gain/Lo" give the URL "AI_3/Gain_Lo",
					// which is compared with each parameter's OPCUrl.
					string block = Layout [i].sOPCBlockName.Replace ("/", "_");
					string paramname = Layout [i].sOPCParameterName;
					paramname = paramname.Replace ("/", "_");
					string url = block + "/" + paramname;
					foreach (CLParameterBase param in fparams) {
						if (param.OPCUrl == url) {
							Layout [i].sParameter = param.Caption;
							// A measurement parameter gives the measurement name and, when its
							// owner is a channel, the channel name; names that are null or empty
							// never overwrite what the entry already holds.
							if (param.Owner is CLPrimaryMeasurement) {
								if ((param.Owner as CLElementBase).NodeName != null &&
									(param.Owner as CLElementBase).NodeName.Length > 0) {
									Layout [i].sMeasurement = (param.Owner as CLElementBase).NodeName;
								}
								if (param.Owner.Owner is CLChannel && (param.Owner.Owner as CLElementBase).NodeName != null &&
									(param.Owner.Owner as CLElementBase).NodeName.Length > 0) {
									Layout [i].sChannel = (param.Owner.Owner as CLElementBase).NodeName;
								}
							}
							if (param.Owner is CLChannel && (param.Owner as CLElementBase).NodeName != null &&
								(param.Owner as CLElementBase).NodeName.Length > 0) {
								Layout [i].sChannel = (param.Owner as CLElementBase).NodeName;
							}
						}
					}
				}
			}
		}

		#endregion
		#region ModbusLayout

		/// <summary>
		/// Builds one Modbus layout entry per eligible parameter of this subtree, in
		/// RecursiveParameters order. Layout is null and nNumNodes 0 when the subtree has no
		/// parameters; otherwise Layout is an array of length nNumNodes, possibly zero.
		/// </summary>
		public void GetModbusLayout (out int nNumNodes, out MODBUSLAYOUT [] Layout)
		{
			Layout = null;
			nNumNodes = 0;

			ArrayList parameters = RecursiveParameters ();

			if (parameters == null || parameters.Count == 0) {
				return;
			}

			ArrayList tmplayout = new ArrayList ();

			ArrayList paramurls = new ArrayList ();

			foreach (CLParameterBase param in parameters) {
                // Parameters of hidden channels and of measurements with ResVisible off are
                // dropped before any other test.
                if (param.Owner is CLChannel && !(param.Owner as CLChannel).Visible)
                    continue;

                if (param.Owner is CLPrimaryMeasurement && !(param.Owner as CLPrimaryMeasurement).ResVisible)
                    continue;

				// Only parameters with a valid OPC URL that are transferred are considered.
				if (param.ValidOPCUrl && param.IsTransferred) {
					string oparam = string.Format ("'{0}'", param.OPCParam);

					if (!NonModbussableOPCParams.Contains (oparam)) {
						if (param.OPCParam == "DC Value" && param.Owner is CLChannel)
							continue;
						if (param.OPCParam == "M.-trigger mode" && param.Owner is CLChannel)
							continue;
						// The URL is recorded before the type checks below, so a URL whose first
						// parameter is skipped by those checks is also skipped for any later
						// parameter that shares it.
						if (!paramurls.Contains (param.OPCUrl)) {

							paramurls.Add (param.OPCUrl);

                            // Value-pair parameters and parameters belonging to analog basic
                            // channels, directly or through a measurement, produce no entry; the
                            // `?? new object()` keeps the `is` test working when the measurement
                            // has no owner.
                            if (param is CLValuePairParameter)
                                continue;
                            else if (param.Owner is CLPrimaryMeasurement
                                    && (param.Owner.Owner ?? new object()) is CLChannel
                                    && ((param.Owner.Owner as CLChannel).ChannelFlags(EChannelFlags.AnalogBasicChannel)))
                                   continue;
                            else if (param.Owner is CLChannel
                                    && (param.Owner as CLChannel).ChannelFlags(EChannelFlags.AnalogBasicChannel))
                                    continue;
                            else if (param.Owner is CLPrimaryMeasurement
                                    && (param.Owner as CLPrimaryMeasurement).ResVisible == false)
                                continue;
                            else if (param.Owner is CLPrimaryMeasurement
                                    && (param.Owner.Owner ?? new object()) is CLChannel &&
                                    (param.Owner.Owner as CLChannel).Visible == false)
                                continue;
                            else if (param.Owner is CLChannel
                                    && (param.Owner as CLChannel).Visible == false)
                                continue;

                            MODBUSLAYOUT mod = new MODBUSLAYOUT ();
                            string block = param.BlockName;
                            // "(A_B)" is turned back into "(A/B)" only when it occurs after the
                            // first character of the block name.
                            if (block != null && block.IndexOf ("(A_B)") > 0)
                            {
                                block = block.Replace ("(A_B)", "(A/B)");
                            }
                            // The block number is appended directly to the block name, e.g. block
                            // "AI" with number 3 gives "AI3".
                            mod.sOPCBlockName = block + param.BlockNumber;
                            mod.sOPCParameterName = param.OPCParam;
                            mod.sParameter = param.Caption;

                            // Measurement and channel names are filled in the same way as in
                            // GetNodeNamesByTag, so both methods agree on the fields.
                            if (param.Owner is CLPrimaryMeasurement)
                            {
                                if ((param.Owner as CLElementBase).NodeName != null &&
                                    (param.Owner as CLElementBase).NodeName.Length > 0)
                                {
                                    mod.sMeasurement = (param.Owner as CLElementBase).NodeName;
                                }
                                if (param.Owner.Owner is CLChannel && (param.Owner.Owner as CLElementBase).NodeName != null &&
                                    (param.Owner.Owner as CLElementBase).NodeName.Length > 0)
                                {
                                    mod.sChannel = (param.Owner.Owner as CLElementBase).NodeName;
                                }
                            }
                            if (param.Owner is CLChannel && (param.Owner as CLElementBase).NodeName != null &&
                                (param.Owner as CLElementBase).NodeName.Length > 0)
                            {
                                mod.sChannel = (param.Owner as CLElementBase).NodeName;
                            }

                            tmplayout.Add(mod);


						}
					}
				}
			}

			// Copies the collected entries into a typed array; nNumNodes always equals its length.
			Layout = new MODBUSLAYOUT [tmplayout.Count];

			for (int i = 0; i < tmplayout.Count; i++) {
				Layout [i] = (MODBUSLAYOUT)tmplayout [i];
			}

			nNumNodes = tmplayout.Count;
		}

		#endregion

		#region Name

		/// <summary>
		/// Accepts 1 to 25 characters, none of them a square bracket, double quote, tab, backslash,
		/// curly brace, dollar sign, percent sign or slash.
		/// </summary>
		static Regex patternRegex = new Regex(@"^[^]""\t\\{}$%/[]{1,25}$", RegexOptions.Compiled);

		/// <summary>
		/// Checks a name without changing it. Null or empty gives NameEmpty; leading or trailing
		/// whitespace or a forbidden character gives MalformedName; more than 25 characters gives
		/// NameTooLong. Example: " Pump" gives MalformedName, "Pump 1" gives NameOK.
		/// </summary>
		public static EParameterErrors CheckNodeName (string name)
		{
			if (name != null && name.Length > 0) {
				if (name.Trim ().Length != name.Length) {
					return EParameterErrors.MalformedName;
				}
				else if (name.Length > 25) {
					return EParameterErrors.NameTooLong;
				}

                if (!patternRegex.IsMatch(name))
                return EParameterErrors.MalformedName;
			}
			else {
				return EParameterErrors.NameEmpty;
			}

			// Only reached with a non-empty name that passed every check, so this yields NameOK.
			return (name == null || name.Length == 0) ? EParameterErrors.NameEmpty : EParameterErrors.NameOK;
		}

		/// <summary>
		/// Normalizes a user-entered name before checking it: it trims whitespace, cuts it to 25
		/// characters, and restores prev on any error other than NameEmpty. Example: "  Tank  "
		/// becomes "Tank" and returns NameOK, or NameIdentical if prev was "Tank"; "A/B" is reset
		/// to prev and returns MalformedName.
		/// </summary>
		public static EParameterErrors CheckNodeName (ref string name, string prev)
		{
			if (name != null && name.Length > 0) {
				name = name.Trim ();
			}
			if (name != null && name.Length > 25) {
				name = name.Substring (0, 25);
			}

			EParameterErrors code = CheckNodeName(name);

			if (code != EParameterErrors.NameOK && code != EParameterErrors.NameEmpty) {
				name = prev;
			}
			if (code == EParameterErrors.NameOK && name == prev) {
				code = EParameterErrors.NameIdentical;
			}
			return code;
		}

		[CLParameterName ("Name")]
		public virtual string NodeName {
			get { return _NodeName; }
			set {
				// _NodeName is set before the "Name" parameter is updated, so when
				// _ParameterChanged compares that parameter against _NodeName it sees the new
				// name.
				if (_NodeName != value) {
					_NodeName = value;
					_ModifiedFlag = true;
					// Only the first non-null name is recorded as the initial name; later renames
					// keep it.
					if (_InitialNodeName == null) {
						_InitialNodeName = value;
					}

					// Keeps the "Name" parameter in step with the property when one exists.
					CLParameterBase paramName = _ParameterList["Name"];
					if (paramName != null) {
						paramName.Val = _NodeName;
					}
					OnNodeNameChanged ();
				}
			}
		}

		public virtual string FullName {
			get { return _NodeName; }
		}

		public virtual CLElementBase FindNodeByName (string name)
		{
			return FindNodeByName (null, name);
		}

		/// <summary>
		/// Exact, case-sensitive match on FullName, checking this node before its descendants; skip
		/// excludes one node, for example the one being renamed, from the match.
		/// </summary>
		public virtual CLElementBase FindNodeByName (CLElementBase skip, string name)
		{
			if (this != skip && FullName != null && FullName.Length > 0) {
				if (name == FullName) {
					return this;
				}
			}

			return _ElementList.FindNodeByName (skip, name);
		}

        public IEnumerable<CLElementBase> SearchNodeByName(string searchString)
        {
            return SearchNodeByName(null, searchString);
        }

        /// <summary>
        /// Case-insensitive substring search that returns this node first and then every matching
        /// descendant, in list order.
        /// </summary>
        public IEnumerable<CLElementBase> SearchNodeByName(CLElementBase skip, string name)
        {
            List<CLElementBase> result = new List<CLElementBase>();
            if (this != skip && !String.IsNullOrEmpty(FullName) && NodeName.ToUpper().Contains(name.ToUpper()))
            {
                result.Add(this);
            }

            result.AddRange(_ElementList.SearchNodeByName(skip, name));
            return result;
        }

        public bool IsDefault { get; set; }

        #endregion
        #region Active

        [CLParameterName("Enable")]
        public virtual bool Active
        {
            get { return _Active; }
            set
            {
                // Changing the flag pushes it into the parameter mapped to Active through
                // CLParameterNameAttribute.
                if (_Active != value)
                {
                    _Active = value;
                    _ModifiedFlag = true;
                    CLParameterNameAttribute.SetParameterOf(this, "Active");
                    OnChanged();
                }
            }
        }

        #endregion
        #region AlarmStatus ------------------------------------------------------------------------

        public virtual EAlarmStates AlarmStatus
        {
            get { return _AlarmStatus; }
            set
            {
                // Each change notifies listeners and then makes the owner recompute its own
                // status. That goes up the tree until an owner's computed status is the same as
                // its current one.
                if (_AlarmStatus != value)
                {
                    _AlarmStatus = value;
                    OnStatusChanged();
                    if (Owner != null)
                    {
                        ((CLElementBase)Owner).RefreshStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the whole subtree offline, children before this node. It writes the field
        /// directly, so owners are not asked to refresh their status.
        /// </summary>
        protected virtual void SetStatusToOffline()
        {
            foreach (CLElementBase element in _ElementList)
            {
                if (element != null)
                {
                    element.SetStatusToOffline();
                }
            }
            if (_AlarmStatus != EAlarmStates.Offline)
            {
                _AlarmStatus = EAlarmStates.Offline;
                OnStatusChanged();
            }
        }

        #endregion
        #region StatusChanged ----------------------------------------------------------------------

        public event StatusChangedEventHandler StatusChanged;

        protected virtual void OnStatusChanged()
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, AlarmStatus);
            }
        }

        #endregion
        #region AlarmStatus::Refresh ---------------------------------------------------------------

        /// <summary>
        /// Sets the highest alarmstatus of own or subnodes alarmstatus
        /// </summary>
        public void RefreshStatus()
        {
            // Assigning through the property raises StatusChanged and passes the refresh on to the
            // owner only if the status actually changes.
            AlarmStatus = GetHighestAlarmStates();
        }

        private EAlarmStates GetHighestAlarmStates()
        {

            // A disabled node reports None, whatever its children report.
            if (!Active)
            {
                return EAlarmStates.None;
            }

            // Special case for primary channel nodes.  The alarm status
            // for these nodes is entirely determined by the driver, and does
            // not depend on any subnodes (which don't exist for basic channels).
            if (this is CLChannel && (this as CLChannel).ChannelFlags(EChannelFlags.AnalogBasicChannel))
            {
                return AlarmStatus;
            }
            else
            {
                // For every other node the status comes from the child element list.
                return ElementList.AlarmStatus;
            }
        }

        #endregion
        #region NodeTabs ---------------------------------------------------------------------------

        public CLNodeTabs NodeTabs {
			get { return _NodeTabs; }
			set { this._NodeTabs = value; }
		}

		#endregion
		#region HasValidated -----------------------------------------------------------------------

		public bool HasValidated {
			get { return this._HasValidated; }
			set { this._HasValidated = value; }
		}
		#endregion
		#region Owner ------------------------------------------------------------------------------

		/// <summary>
		/// Moving a node between owners detaches it fully before attaching it to the new one.
		/// </summary>
		public override IOwner Owner {
			get { return base.Owner; }
			set {
				if (base.Owner != value) {
				    if (base.Owner != null) {
                        // Rules are deactivated and references released before base.Owner changes,
                        // so they still act on the node as attached to the old owner.
                        DeactivateRules();
						ReleaseReferences ();
					}

					base.Owner = value;

					// In this class the NodeName getter returns _NodeName, so this assignment
					// changes nothing; it only has an effect where an override of NodeName
					// computes a name that differs from the stored one.
					if (this.HasGeneratedNodeName()) {
						NodeName = NodeName;
					}

					if (value != null) {
						// Creating references registers the node and its subtree before the rules
						// that may depend on them are activated; references are then updated
						// across the subtree.
						CreateReferences ();
					    ActivateRules();
                        UpdateReferences();
                    }
				}
			}
		}

		#endregion
		#region Refer ------------------------------------------------------------------------------

		public override void CreateReferences ()
		{
			// Without a plant nothing is registered, unless in designer mode; in designer mode the
			// node gets its references and keys but is never registered with a plant.
			if (Plant == null && !DesignerMode) {
				return;
			}

			base.CreateReferences ();

			CLParameterNameAttribute.SetParameterOf (this, "Index");

			// Keys are rebuilt before registration, because they depend on the plant and data
			// model that are now reachable.
			UpdateNodeKey (null, EventArgs.Empty);
			if (!DesignerMode) {
				Plant.RegisterElement (this);
			}

			_ElementList.CreateReferences ();
			_ParameterList.CreateReferences ();
			_SetupRuleList.CreateReferences ();
		}

		public override void UpdateReferences ()
		{
			base.UpdateReferences ();

			_ElementList.UpdateReferences ();
			_ParameterList.UpdateReferences ();
		}

		public override void ReleaseReferences ()
		{
			// Does nothing when no plant is reachable, the counterpart of the early return in
			// CreateReferences.
			if (Plant == null) {
				return;
			}

			// Releases in the reverse order of CreateReferences: rules, parameters, child
			// elements, then this node's plant registration.
			_SetupRuleList.ReleaseReferences ();
			_ParameterList.ReleaseReferences ();
			_ElementList.ReleaseReferences ();

			Plant.UnregisterElement (this);

			base.ReleaseReferences ();

			// Listeners are told that the node's identity may have changed now that it is no
			// longer registered.
			OnNodeIdChanged ();
		}

        /// <summary>
        /// Own rules are activated before the children's; DeactivateRules below reverses that
        /// order.
        /// </summary>
        internal virtual void ActivateRules()
        {
            _SetupRuleList.ActivateRules();
            _ElementList.ActivateRules();
        }

        internal virtual void DeactivateRules()
        {
            _ElementList.DeactivateRules();
            _SetupRuleList.DeactivateRules();
        }


        #endregion
		#region Index ------------------------------------------------------------------------------

		public override int Index {
			get { return base.Index; }
			set {
				// Without an owner there is no list position, so the assignment is ignored.
				if (Owner == null)
				    return;

				if (Index != value) {
					_ModifiedFlag = true;
					base.Index = value;
				}

				if (HasGeneratedNodeName ()) {
					NodeName = NodeName;
				}

				CLParameterNameAttribute.SetParameterOf (this, "Index");

				// _ModifiedFlag may already be set by earlier changes, so OnChanged can fire even
				// when the index itself did not change.
				if (_ModifiedFlag) {
					OnChanged ();
				}
			}
		}

		#endregion
		#region ErrorCode --------------------------------------------------------------------------

		public override EParameterErrors ErrorCode {
			// code tracks the lowest and err the highest of NameOK and the two child list codes.
			// If the lowest is negative it wins; otherwise the highest is returned.
			get {
				EParameterErrors code = EParameterErrors.NameOK;
				EParameterErrors err = EParameterErrors.NameOK;
				EParameterErrors tmp = EParameterErrors.NameOK;

				tmp = _ElementList.ErrorCode;
				if (code > tmp) {
					code = tmp;
				}
				if (err < tmp) {
					err = tmp;
				}
				tmp = _ParameterList.ErrorCode;
				if (code > tmp) {
					code = tmp;
				}
				if (err < tmp) {
					err = tmp;
				}

				return (code < 0) ? code : err;
			}
		}

		#endregion
		#region Change Processing ------------------------------------------------------------------

		/// <summary>
		/// A node counts as modified if its child elements, its parameters or its own base state
		/// are modified.
		/// </summary>
		public override bool IsModified {
			get {
				if (_ElementList.IsModified) {
					return true;
				}
				if (_ParameterList.IsModified) {
					return true;
				}

				return base.IsModified;
			}
		}

		public override void ClearModified ()
		{
			base.ClearModified ();
			_ElementList.ClearModified ();
			_ParameterList.ClearModified ();
		}

		public override bool IsDeviceModified {
			get {
				if (_ElementList.IsDeviceModified) {
					return true;
				}
				if (_ParameterList.IsDeviceModified) {
					return true;
				}

				return base.IsDeviceModified;
			}
		}

		public override void ClearDeviceModified ()
		{
			base.ClearDeviceModified ();
			_ElementList.ClearDeviceModified ();
			_ParameterList.ClearDeviceModified ();
		}

		/// <summary>
		/// Layout changes also count the layout list, which the other modified checks leave out.
		/// </summary>
		public override bool IsLayoutModified {
			get {
				if (_ElementList.IsLayoutModified) {
					return true;
				}
				if (_ParameterList.IsLayoutModified) {
					return true;
				}
				if (_Layouts.IsLayoutModified) {
					return true;
				}

				return base.IsLayoutModified;
			}
		}

		public override void ClearLayoutModified ()
		{
			base.ClearLayoutModified ();
			_ElementList.ClearLayoutModified ();
			_ParameterList.ClearLayoutModified ();
			_Layouts.ClearLayoutModified ();
		}

		public override void Clear ()
		{
			_Layouts.Clear ();
			_ParameterList.Clear ();
			_ElementList.Clear ();

			base.Clear ();
		}

		/// <summary>
		/// Loads the node from its XML form in a fixed order: id, position, name, enable flag,
		/// child elements, parameters, layouts, setup rules, and finally base data. Members that
		/// are not XLElementBase are ignored.
		/// </summary>
		public override void ReadFromXmlClass (XLSetupBase member)
		{
			if (!(member is XLElementBase)) {
				return;
			}

			XLElementBase element = member as XLElementBase;

			this.TemplateFile = element.Template;

			if (element.IdSpecified) {
				NodeId = element.Id;
			}

			if (element.IndexSpecified && Owner != null) {
				// Moves the node within its current owner's list; skipped when the node has no
				// owner yet.
				Owner.Move (this, element.Index);
			}

			if (element.Name != null) {
				NodeName = element.Name;
				// Set explicitly because the NodeName setter only records the initial name when
				// none exists yet; the name from XML always becomes the initial one.
				_InitialNodeName = element.Name;
			}

			if (element.Inactive != null) {
				// The mere presence of an Inactive element disables the node; its content is not
				// read.
				Active = false;
			}

			if (element.ElementList != null) {
				if (element.ElementList.Items != null) {
					foreach (XLElementBase child in element.ElementList.Items) {
						// Child elements are created from their XML class; items that do not
						// produce a CLElementBase are skipped.
						CLElementBase elementNode = CLXmlSetup.CreateElement (child) as CLElementBase;
						if (elementNode != null) {
							if (child.IndexSpecified) {
								Insert (child.Index, elementNode);
							}
							else {
								Add (elementNode);
							}

							// to force node key refresh
							elementNode.NodeName = elementNode.NodeName;
						}
					}
				}
			}

			if (element.ParameterList != null) {
				if (element.ParameterList.Items != null) {
					foreach (XLParameterBase parameter in element.ParameterList.Items) {
						CLParameterBase paramNode = null;
						string param_name = parameter.Name;
						if (param_name != null && param_name.Length > 0) {
							// A parameter that already exists under the same name is updated in
							// place, so parameters created by the constructor or a template are
							// reused rather than duplicated.
							paramNode = ParameterList[param_name];
						}
						if (paramNode == null) {
							paramNode = CLXmlSetup.CreateElement (parameter) as CLParameterBase;
							if (paramNode != null) {
								ParameterList.Add (paramNode);
							}
						}
						else {
							paramNode.ReadFromXmlClass (parameter);
						}
					}
				}
			}

			if (element.LayoutList != null) {
				if (element.LayoutList.Items != null) {
					foreach (XLLayoutBase layout in element.LayoutList.Items) {
						// Each layout kind is created on demand and then filled; the other layout
						// item types are ignored.
						if (layout is XLSMMLayout) {
							Layouts.InitLayout (typeof (CLSMMLayout));
							Layouts.SMMLayout.ReadFromXmlClass (layout);
						}
						else
							if (layout is XLPropertyLayout) {
							Layouts.InitLayout (typeof (CLPropertyLayout));
							Layouts.PropertyLayout.ReadFromXmlClass (layout);
						}
						else
							if (layout is XLViewLayout) {
							Layouts.InitLayout (typeof (CLViewLayout));
							Layouts.ViewLayout.ReadFromXmlClass (layout);
						}
					}
				}
			}

			if (element.SetupRuleList != null) {
				if (element.SetupRuleList.Items != null) {
					foreach (XLElementBase child in element.SetupRuleList.Items) {
						CLSetupRule setuprule = CLXmlSetup.CreateElement (child) as CLSetupRule;
						if (setuprule != null) {
							SetupRuleList.Add (setuprule);
						}
					}
				}
			}

			base.ReadFromXmlClass (member);
		}

		public override void SaveToXml (CLXmlElement myself)
		{
			// Writes only what differs from the defaults: the Id only for nodes with a unique id
			// and a positive NodeId, the Name only for uniquely named nodes, Inactive only when
			// disabled, and each list only when it is non-empty.
			if (HasUniqueId () && _NodeId > 0) {
				myself.AppendAttribute ("Id", _NodeId.ToString ());
			}
			if (Index >= 0) {
				int index = Index;
				myself.AppendAttribute ("Index", index.ToString ());
			}
			if (HasUniqueName () && !string.IsNullOrEmpty (NodeName)) {
				myself.AppendAttribute ("Name", _NodeName);
			}
			if (!_Active) {
				myself.AppendChild ("Inactive");
			}
			if (!string.IsNullOrEmpty (TemplateFile)) {
				myself.AppendAttribute ("Template", TemplateFile);
			}

			if (_ElementList.Count > 0) {
				CLXmlElement elelist = myself.AppendChild ("ElementList");
				_ElementList.SaveToXml (elelist);
			}
			if (_ParameterList.Count > 0) {
				CLXmlElement paramlist = myself.AppendChild ("ParameterList");
				_ParameterList.SaveToXml (paramlist);
			}
			if (_Layouts.Count > 0) {
				CLXmlElement laylist = myself.AppendChild ("LayoutList");
				_Layouts.SaveToXml (laylist);
			}
			if (_SetupRuleList.Count > 0) {
				CLXmlElement rulelist = myself.AppendChild("SetupRuleList");
				_SetupRuleList.SaveToXml(rulelist);
			}
		}

		#endregion
		#region Copy -------------------------------------------------------------------------------

		/// <summary>
		/// Copying requires the exact same runtime type, then compatible parameter and element
		/// lists, then base compatibility; the first failure supplies the reason.
		/// </summary>
		public override bool CanCopy (CLMemberBase source, out string reason)
		{
			reason = null;

			if (source == null || GetType () != source.GetType ()) {
				reason = "Paste Settings disabled: Source element has a different type.";
				return false;
			}

			CLElementBase elemsrc = source as CLElementBase;

			if (!ParameterList.CanCopy (elemsrc.ParameterList, out reason)) {
				return false;
			}
			if (!ElementList.CanCopy (elemsrc.ElementList, out reason)) {
				return false;
			}


			return base.CanCopy (source, out reason);
		}

		/// <summary>
		/// Callers are expected to check CanCopy first, since elemsrc is used without a null check.
		/// </summary>
		public override void CopyFrom (CLMemberBase source)
		{
			CLElementBase elemsrc = source as CLElementBase;

			base.CopyFrom (source);

			ParameterList.CopyFrom (elemsrc.ParameterList);
			ElementList.CopyFrom (elemsrc.ElementList);

			this._ModifiedFlag = true;

			OnChanged ();
		}

		#endregion
		#region Initial Node Name Processing -------------------------------------------------------

		/// <summary>
		/// Records the initial name only if none has been set yet.
		/// </summary>
		public void InitializeNodeName (string name)
		{
			if (_InitialNodeName == null) {
				_InitialNodeName = name;
			}
		}

		/// <summary>
		/// Determines whether a name string is allowed as a generated node name
		/// </summary>
		public bool FilterNodeName (string name)
		{
			// Before any name is known every candidate is allowed. Example: with initial name
			// "Channel" and current name "Channel 1", the candidate "Channel 2" is rejected and
			// "Sensor" is allowed.
			if (_InitialNodeName == null) {
				return true;
			}
			if (name == null || name.Length == 0) {    // empty string
				return false;
			}

			if (name.StartsWith (_InitialNodeName) && NodeName != null && NodeName.StartsWith (_InitialNodeName)) {
				return false;
			}

			return true;
		}

		#endregion
		#region Container --------------------------------------------------------------------------

		/// <summary>
		/// Tells generic container code which of this node's lists holds a given member; setup
		/// rules and unknown member types give null.
		/// </summary>
		public override IList ListOf (IMember member)
		{
			if (member is CLElementBase) {
				return _ElementList;
			}
			if (member is CLParameterBase) {
				return _ParameterList;
			}
			if (member is CLLayoutBase) {
				return _Layouts;
			}

			return null;
		}

		public virtual CLLayoutList Layouts {
			get { return this._Layouts; }
		}

		public virtual CLSMMLayout SMMLayout {
			get { return _Layouts.SMMLayout; }
		}

		public virtual CLPropertyLayout PropertyLayout {
			get { return _Layouts.PropertyLayout; }
		}

		public virtual CLViewLayout ViewLayout {
			get { return _Layouts.ViewLayout; }
		}

		public virtual CLElementList ElementList {
			get { return this._ElementList; }
		}

		public virtual CLParameterList ParameterList {
			get { return this._ParameterList; }
		}

		public virtual void RemoveParameter (IMember member)
		{
			if (member == null)
				return;
			
			_ParameterList.Remove (member);
		}

		#endregion
		#region Parameter Processing ---------------------------------------------------------------

		/// <summary>
		/// Ties parameters to properties through CLParameterNameAttribute. On Adding, only
		/// parameters that map to a property receive the property's value and a ValueChanged
		/// subscription.
		/// </summary>
		protected virtual void _ParameterListChanged (object sender, CLExtendedCollectionChangeEventArgs args)
		{
			if (args.Element is CLParameterBase) {
				CLParameterBase paramSource = args.Element as CLParameterBase;

				if (args.Action == ECollectionChangeAction.Adding) {
					string property = CLParameterNameAttribute.PropertyOf (this, paramSource);
					if (!string.IsNullOrEmpty (property)) {
						CLParameterNameAttribute.SetParameterOf (this, property);
						paramSource.ValueChanged += new EventHandler (this._ParameterChanged);
					}
				}
				else
					if (args.Action == ECollectionChangeAction.Refresh) {
					paramSource.ValueChanged -= new EventHandler (this._ParameterChanged);
					if (CLParameterNameAttribute.SetPropertyOf (this, paramSource)) {
						paramSource.ValueChanged += new EventHandler (this._ParameterChanged);
					}
				}
				else
					if (args.Action == ECollectionChangeAction.Removing) {
					paramSource.ValueChanged -= new EventHandler (this._ParameterChanged);
				}
			}
		}

		/// <summary>
		/// Applies a parameter edit to this node. The "Name" parameter is validated and renames the
		/// node; any other parameter is written into its mapped property.
		/// </summary>
		protected virtual void _ParameterChanged (object sender, EventArgs args)
		{
			if (sender is CLParameterBase)
			{
				CLParameterBase parameter = sender as CLParameterBase;
				if (parameter.Name == "Name")
				{
                    string parameterStringValue = parameter.S;
					// The comparison with _NodeName stops the echo from the NodeName setter, which
					// itself writes into this parameter.
					if (parameterStringValue != null && parameterStringValue != this._NodeName)
					{

						EParameterErrors code = CheckNodeName(parameterStringValue);
						if (code == EParameterErrors.NameEmpty)
						{
							// An empty name clears NodeName and writes the cleared name back into
							// the parameter.
							NodeName = null;
							parameter.S = NodeName;
						}
						else if (code != EParameterErrors.NameOK)
						{
							// An invalid name leaves NodeName as it is. The rejected text and the
							// error code are stored on the parameter and its displayed value
							// reverts to the current name, all within one update.
							parameter.BeginUpdate ();
							parameter.OPCVal = parameterStringValue;
							parameter.ErrorCode = code;
							parameter.S = NodeName;
							parameter.EndUpdate ();
						}
						else
						{
							NodeName = parameterStringValue;
							parameter.S = NodeName;
						}
					}
				}
                else
                {
					CLParameterNameAttribute.SetPropertyOf (this, parameter);
				}
			}
		}

		public event ParameterValueChangedEventHandler ParameterValueChanged;

		protected virtual void OnParameterValueChanged (CLParameterBase param)
		{
			if (ParameterValueChanged != null) {
				ParameterValueChanged (Owner, param);
			}
		}

		/// <summary>
		/// Passes the change up to the owner before raising this node's own event, so ancestors
		/// raise ParameterValueChanged first and this node last; the event names Owner rather than
		/// this node as its sender.
		/// </summary>
		protected virtual void Parameter_ValueChanged (object sender, CLParameterBase param)
		{
			if (Owner != null) {
				((CLElementBase)Owner).Parameter_ValueChanged (sender, param);
			}
			OnParameterValueChanged (param);
		}

		#endregion
		#region Layout Processing ------------------------------------------------------------------

		public event LayoutChangedEventHandler LayoutChanged;

		protected virtual void OnLayoutChanged (CLLayoutBase layout)
		{
			if (LayoutChanged != null) {
				LayoutChanged (this, layout);
			}
		}

		/// <summary>
		/// Layouts are subscribed when added and unsubscribed when removed, so only layouts in the
		/// list forward their changes as LayoutChanged.
		/// </summary>
		private void _LayoutListChanged (object sender, CLExtendedCollectionChangeEventArgs args)
		{
			if (args.Element is CLLayoutBase) {
				if (args.Action == ECollectionChangeAction.Adding) {
					(args.Element as CLLayoutBase).Changed += new EventHandler (this._LayoutChanged);
				}
				else
					if (args.Action == ECollectionChangeAction.Removing) {
					(args.Element as CLLayoutBase).Changed -= new EventHandler (this._LayoutChanged);
				}
			}
		}

		private void _LayoutChanged (object sender, EventArgs args)
		{
			if (sender is CLLayoutBase) {
				OnLayoutChanged (sender as CLLayoutBase);
			}
		}

		#endregion

		public virtual CLSetupRuleList SetupRuleList
		{
			get { return _SetupRuleList; }
		}

		/// <summary>
		/// Any change to the setup rule list, whatever the action, marks the node as changed.
		/// </summary>
		private void _SetupRuleListChanged(object sender, CLExtendedCollectionChangeEventArgs args)
		{
			OnChanged();
		}

		#region Event Helper Functions -------------------------------------------------------------

		public event EventHandler NodeIdChanged;

		protected virtual void OnNodeIdChanged ()
		{
			if (NodeIdChanged != null) {
				NodeIdChanged (this, EventArgs.Empty);
			}
		}

		public event UIMessageBoxEventHandler UIMessageBox;

		/// <summary>
		/// Asks a subscriber, usually the UI, to show a message box; with no subscriber the result
		/// is Abort.
		/// </summary>
		protected DialogResult SendUIMessage (string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			if (UIMessageBox != null) {
				return UIMessageBox (this, text, caption, buttons, icon);
			}

			return DialogResult.Abort;
		}
		#endregion
		#region GUI Helper Functions ---------------------------------------------------------------

		/// <summary>
		/// Collects the messages that this node's parameters report about references to target;
		/// child elements are not searched, and the result is null when nothing was found.
		/// </summary>
		public virtual XLMessage[] ListReferrer (CLElementBase target)
		{
			ArrayList xm = new ArrayList ();
			XLMessage[] xmsg = null;

			foreach (CLParameterBase paramBase in this._ParameterList) {
				if (paramBase != null) {
					xmsg = paramBase.ListReferrer (target);
					if (xmsg != null) {
						xm.AddRange (xmsg);
					}
				}
			}

			return (xm.Count > 0) ? xm.ToArray (typeof (XLMessage)) as XLMessage[] : null;
		}

		/// <summary>
		/// Returns false here, meaning no reference was dropped; derived node types can override
		/// it.
		/// </summary>
		public virtual bool DropReference (CLElementBase Target)
		{
			return false;
		}

		#endregion
		#region Navigation -------------------------------------------------------------------------

		/// <summary>
		/// Follows a navigation path one marker at a time, each step popping a marker and passing
		/// the rest of the path on. An empty path returns this node, and any exception on the way
		/// gives null.
		/// </summary>
		public override IMember Navigate (CLNavigationPath path)
		{
			if (path == null) {
				throw new ArgumentNullException ("path");
			}

			IMember node = this;

			try {
				if (path.Count > 0) {
					CLNavigationPath.Marker marker = path.Peek;
					if (marker is CLNavigationPath.ChildMarker) {
						// Child markers count from 1, so marker index 1 selects ElementList[0].
						int index = ((CLNavigationPath.ChildMarker)path.Pop ()).Index - 1;

						if (index >= 0 && ElementList [index] is CLElementBase) {
							node = ElementList [index].Navigate (path);
						}
						else {
							node = null;
						}
					}
					else
						if (marker is CLNavigationPath.SiblingMarker) {
						CLNavigationPath.SiblingMarker sibling = (CLNavigationPath.SiblingMarker)path.Pop ();
						// Sibling offsets are relative to this node's index in its owner's list,
						// e.g. index 2 with offset -1 selects the owner's element 1.
						int Idx = Index + sibling.Offset;
						CLElementBase Owner = this.Owner as CLElementBase;

						if (Owner != null && Idx >= 0 && Owner.ElementList [Idx] != null) {
							node = Owner.ElementList [Idx].Navigate (path);
						}
						else {
							node = null;
						}
					}
					else
						if (marker is CLNavigationPath.ParameterMarker) {
						CLNavigationPath.ParameterMarker parameter = (CLNavigationPath.ParameterMarker)path.Pop ();

						if (ParameterList != null && ParameterList [parameter.ParameterName] != null) {
							node = ParameterList [parameter.ParameterName].Navigate (path);
						}
						else {
							node = null;
						}
					}
						else {
						// Markers not handled here are left to the base class.
						node = base.Navigate (path);
					}
				}
			}
			catch {
				node = null;
			}

			return node;
		}

		#endregion

		/// <summary>
		/// Maps supported version prefixes to true; it stays null while no SupportedVersions value
		/// is set.
		/// </summary>
		private Hashtable _supportsVersion;

		/// <summary>
		/// Checks a version string against the comma-separated "SupportedVersions" parameter, which
		/// is parsed once and cached. A trailing "_" followed by digits, "x" or "*" is cut off both
		/// entries and the queried version before comparing. Example: entry "ABC_DEF_1x" is stored
		/// as "ABC_DEF", so "ABC_DEF_12" is supported.
		/// </summary>
		protected virtual bool InternalSupportsVersion(string version)
		{
			Regex regEx = new Regex (@"^(.*?_.*?)_([x*0-9]+)$", RegexOptions.IgnoreCase);
			Match match = null;
			if (this._supportsVersion == null) {
				// While the parameter is missing or empty nothing is cached, so it is read again
				// on the next call.
				string SupportedVersions = ParameterList ["SupportedVersions"] == null? "" : ParameterList ["SupportedVersions"].Val;

				if (SupportedVersions != null && SupportedVersions.Length > 0) {
					this._supportsVersion = new Hashtable ();
					foreach (string sVersion in SupportedVersions.Split (new char[]{ ',' })) {
						string use = sVersion.Trim ();
						match = regEx.Match (use);
						if (match.Success && match.Groups.Count >= 3) {
							use = match.Groups [1].ToString ();
						}
						this._supportsVersion [use] = true;
					}
				}
			}

			version = version.Trim ();
			match = regEx.Match (version);
			if (match.Success  && match.Groups.Count >= 3) {
				version = match.Groups [1].ToString ();
			}

			// A node without a SupportedVersions list supports every version.
			return this._supportsVersion == null || ((this._supportsVersion.ContainsKey (version) && (bool)this._supportsVersion [version]) );
		}
	}
}
