/*
 * Holds one setup parameter: a string value with optional unit, limits and quantity, its link to a
 * device OPC tag, its display layouts, and its XML form. The setters for Val, Min, Max, Quantity
 * and OPCVal recompute the shared error code through the overridable CheckValue and then raise
 * change events. BeginUpdate and EndUpdate can hold these events back and replay them once. Values
 * coming from the device wait in OPCVal until TransferOPCValue accepts or discards them.
 * ReadFromXmlClass and SaveToXml handle largely the same XML elements. GetOpcDifferences passes
 * the parameter to a comparer that is created by reflection from a class name and cached for all
 * instances.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CLParameterBase : CLOwnerBase, ILayouts, IValues, IRefer
    {
        /// <summary>
        /// Error codes from this value up to, but not including, EndRangeErrorCode form the
        /// range-error band. The OPCVal setter includes this lower bound and TransferOPCValue
        /// excludes it.
        /// </summary>
        private const int FirstRangeErrorCode = -100;
        private const int EndRangeErrorCode = -82;

        protected bool _IsEnabled = true;
        /// <summary>
        /// When true, the Val setter still stores and checks the value but does not raise
        /// ValueChanged. No other setter reads this flag.
        /// </summary>
        protected bool _IgnoreChangeEvent = false;
        protected string _Name;
        protected CLNodeTabs _NodeTabs;
        protected string _MovableTarget;
        protected CLMovablePairs _MovableTargets = new CLMovablePairs();
        private CLOPCTag _OPCTag;
        protected string _DependsOn;
        protected bool _ReadOnly = false;
        /// <summary>
        /// Single tab number read from and written to the NodeTab XML element. Only values above
        /// zero are read or saved.
        /// </summary>
        protected int _NodeTab = 0;
        protected bool _DontCopy = false;
        private bool _ShowsUpInValidation = true;
        /// <summary>
        /// Both rackbenches are copied into the OPC tag when the tag is created or replaced, and
        /// whenever they change.
        /// </summary>
        protected CLRackbench _CIRackbench = new CLRackbench();
        protected CLRackbench _SMRackbench = new CLRackbench();
        protected bool _IsDisplayed = true;
        protected string _Val = "";
        protected string _Unit = null;
        protected string _Min = null;
        protected string _Max = null;
        protected string _Quantity = null;
        protected string _OPCVal = "";
        /// <summary>
        /// Last error the device side reported through SetOPCError. It is kept apart from the error
        /// code that CheckValue computes and does not affect IsValid.
        /// </summary>
        protected System.Enum _OPCErrorCode = null;
        protected EParameterPrivileges _Privilege;
        /// <summary>
        /// Nesting depth of BeginUpdate calls. While it is above zero, change notifications are
        /// recorded in the two deferred flags instead of being raised.
        /// </summary>
        protected int _Updatecounter = 0;
        /// <summary>
        /// Set by OnChanged and by OnLayoutChanged while an update is open. EndUpdate replays it as
        /// a single OnChanged call.
        /// </summary>
        protected bool _DeferredUpdates = false;
        protected bool _DeferredValueUpdates = false; // Nur Max, Min oder Val geändert.
        protected CLLayoutList _Layouts;
        protected string _ActionClassName = null;
        /// <summary>
        /// Set only when the XML Storage element says Generic. Reading never resets it to false.
        /// </summary>
        private bool _GenericStorage = false;
        /// <summary>
        /// Comparers keyed by class name and shared by every parameter of every subclass, so each
        /// comparer class that can be created is instantiated once.
        /// </summary>
        private static readonly System.Collections.Hashtable _ComparerTable = new Hashtable();
        /// <summary>
        /// Resolved by CreateDeviceComparer against the namespace of the runtime type. It starts as
        /// DefaultComparerName and may be replaced from XML or by the fallback in
        /// GetDeviceComparer.
        /// </summary>
        protected string _ComparisonClassName = String.Empty;

        /// <summary>
        /// Fallback comparer. It always returns exactly one result, built from the setup value and
        /// the device value.
        /// </summary>
        private class DefaultDeviceComparer : BaseDeviceComparer
        {
            public override ComparisonResult[] GetOpcDifferences(CLParameterBase parameter)
            {
                return new ComparisonResult[] { new ComparisonResult(parameter, GetDefaultMessage(parameter.Val, parameter.OPCVal)) };
            }
        }
        /// <summary>
        /// Uses the '+' nested-type notation, so once CreateDeviceComparer prefixes the namespace
        /// it names DefaultDeviceComparer for reflection. Subclasses can override it to choose a
        /// different default.
        /// </summary>
        protected virtual string DefaultComparerName
        {
            get { return "CLParameterBase+" + typeof(DefaultDeviceComparer).Name; }
        }
        public CLParameterBase() { Initialize(); }
        public CLParameterBase(string name) { Initialize(name); }
        public CLParameterBase(System.Enum name) { Initialize(name); }

        private void Initialize()
        {
            Initialize((string)null);
        }

        private void Initialize(System.Enum name)
        {
            // An enum name is stored as its identifier text, the same string that ToString gives
            // for that enum value.
            Initialize(name.ToString());
        }

        /// <summary>
        /// Name is assigned before the layout list exists. The list is then created and watched, so
        /// every layout added later gets a Changed handler. The comparer name comes from the
        /// virtual DefaultComparerName, so a subclass override runs here, before the subclass
        /// constructor body.
        /// </summary>
        private void Initialize(string name)
        {
            Name = name;
            _Layouts = new CLLayoutList(this);
            _Layouts.CollectionChanged += new ExtendedCollectionChangeEventHandler(_LayoutsChanged);
            _NodeTabs = new CLNodeTabs();
            _ComparisonClassName = DefaultComparerName;
        }

        #region Plant integrity

        // Methods and Properties related to Plant Integrity required because the current
        // method of OPC updates does not support queuing and so updates are disallowed if
        // there is an OPC update in progress
        #region Method & Properties
        /// <summary>
        /// Gets the setup module of which this parameter is a child
        /// </summary>
        public override CLModule Module
        {
            // Null when the parameter has no owner; otherwise the owner's module is returned.
            get { return this.Owner == null ? null : this.Owner.Module; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter can be changed (depends on the state of the module)
        /// </summary>
        public virtual bool IsInteractive
        {
            // The setter writes through to the module, so every parameter under that module reads
            // the new value. Without a module the set is ignored and the getter returns false.
            get { return this.Module != null && this.Module.IsInteractive; }
            set { if (this.Module != null) { this.Module.IsInteractive = value; } }
        }
        #endregion Methods & Properties

        #endregion Plant integrity

        #region Common Attributes
        #region IgnoreChangeEvent Property
        public bool IgnoreChangeEvent
        {
            get { return _IgnoreChangeEvent; }
            set { _IgnoreChangeEvent = value; }
        }
        #endregion IgnoreChangeEvent Property

        #region Name Property
        public string Name
        {
            get { return _Name; }
            set 
            {
                // Only a real change marks the parameter modified and raises the node-name
                // notification. Setting the same name does nothing.
                if (_Name != value)
                {
                    _Name = value;
                    this._ModifiedFlag = true;
                    this.OnNodeNameChanged();
                }
            }
        }
        #endregion

        #region FullName Property
        public virtual string FullName
        {
            get
            {
                // Joins channel, owner and caption with backslashes. For example, a parameter
                // captioned Speed whose owner node is Drive inside channel Ch1 gives
                // "Ch1\Drive\Speed"; with no owner the result is just "Speed". The owner is cast
                // to CLElementBase for both lookups.
                string fullname = "";
                if (Owner != null)
                {
                    CLChannel channel = (Owner as CLElementBase).Owner as CLChannel;
                    if (channel != null)
                        fullname += channel.NodeName + "\\";
                }
                if (Owner != null)
                {
                    fullname += ((Owner as CLElementBase)).NodeName + "\\";
                }
                fullname += Caption;
                return fullname;
            }
        }
        #endregion FullName Property

        #region Caption Property
        public string Caption
        {
            get
            {
                // Takes the first non-empty caption from the SMM, property and view layouts, in
                // that order. It then falls back to the name, and finally to an empty string.
                if (this.SMMLayout != null && this.SMMLayout.Caption != null && this.SMMLayout.Caption.Length > 0)
                    return this.SMMLayout.Caption;
                if (this.PropertyLayout != null && this.PropertyLayout.Caption != null && this.PropertyLayout.Caption.Length > 0)
                    return this.PropertyLayout.Caption;
                if (this.ViewLayout != null && this.ViewLayout.Caption != null && this.ViewLayout.Caption.Length > 0)
                    return this.ViewLayout.Caption;
                if (this.Name != null && this.Name.Length > 0)
                    return Name;
                return string.Empty;
            }
        }
        #endregion Caption Property

        #region ToString method
        public override string ToString()
        {
            // Prefixes the name with the owner's full name, or with "-" when the owner is absent
            // or not a CLElementBase, for example "-\Speed". The last part is Name, not Caption as
            // FullName uses.
            return string.Format("{0}\\{1}", (this._Owner as CLElementBase)?.FullName ?? "-", this.Name);
        }
        #endregion

        #endregion

        #region NodeTabs Methods and Properties
        public CLNodeTabs NodeTabs
        {
            get {return _NodeTabs;}
            set {_NodeTabs = value;}
        }
        public bool IsSelectable(int nodeTab)
        {
            // A tab counts as selectable only when its stored index is positive. ReadFromXmlClass
            // fills these entries from the NodeTabs element.
            return _NodeTabs[nodeTab] > 0;
        }
        #endregion

        #region OPCsuport
        //----------------------------------
        public string MovableTarget
        {
            set { _MovableTarget = value; }
            get { return _MovableTarget; }
        }

        public CLMovablePairs MovableTargets
        {
            get { return _MovableTargets; }
            set { _MovableTargets = value; }
        }

        public bool OPCMovable
        {
            // True as soon as any alternative target is registered, whether or not one has been
            // chosen.
            get { return _MovableTargets.Count != 0; }
        }

        public bool OPCMoved
        {
            // A chosen target means the parameter has been moved. While moved, OPCRead, OPCWrite
            // and OPCCompare all read false.
            get { return _MovableTarget != null && !String.IsNullOrEmpty(_MovableTarget); }
        }

        public CLOPCTag OPCTag
        {
            get
            {
                // The tag is created on first access with the current rackbenches and a Changed
                // handler. Because of this, every OPC pass-through property below creates the tag
                // if it is missing.
                if (null == _OPCTag)
                {
                    _OPCTag = new CLOPCTag();
                    _OPCTag.SMRackbench = SMRackbench;
                    _OPCTag.CIRackbench = CIRackbench;
                    _OPCTag.Changed += new EventHandler(_OPCTagChanged);
                }
                return _OPCTag;
            }
            set
            {
                // The handler is detached from the old tag before the swap, so a discarded tag no
                // longer marks this parameter modified. Assigning null just drops the tag, and the
                // next read creates a new one.
                if (_OPCTag != null)
                {
                    _OPCTag.Changed -= new EventHandler(_OPCTagChanged);
                }
                _OPCTag = value;
                if (_OPCTag != null)
                {
                    _OPCTag.SMRackbench = SMRackbench;
                    _OPCTag.CIRackbench = CIRackbench;
                    _OPCTag.Changed += new EventHandler(_OPCTagChanged);
                }
            }
        }

        public String OPCUrl
        {
            get { return OPCTag.OPCUrl; }
            set { OPCTag.OPCUrl = value; }
        }
        public String BlockName
        {
            get { return OPCTag.BlockName; }
            set { OPCTag.BlockName = value; }
        }
        public String BlockNumber
        {
            get { return OPCTag.BlockNumber; }
            set { OPCTag.BlockNumber = value; }
        }
        public String OPCParam
        {
            get { return OPCTag.OPCParam; }
            set { OPCTag.OPCParam = value; }
        }
        public virtual int MetafileIndex
        {
            get { return OPCTag.MetafileIndex; }
            set { this.OPCTag.MetafileIndex = value; }
        }

        public bool ValidOPCUrl
        {
            get
            {
                // A URL is unusable when it is null, empty, or the placeholder "-".
                if (OPCUrl == null || OPCUrl.Length == 0 || OPCUrl == "-")
                    return false;
                return true;
            }
        }

        public virtual bool OPCRead
        {
            // The tag's own flag counts only while the parameter is not moved; the setter always
            // writes the tag.
            get { return !OPCMoved && OPCTag.OPCRead; }
            set { OPCTag.OPCRead = value; }
        }
        public virtual bool OPCWrite
        {
            get { return !OPCMoved && OPCTag.OPCWrite; }
            set { OPCTag.OPCWrite = value; }
        }
        public virtual bool OPCCompare
        {
            get { return !OPCMoved && OPCTag.OPCCompare; }
            set { OPCTag.OPCCompare = value; }
        }
        #endregion

        #region Enabled-Setter, Enabled-Getter
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                // Only a real change is logged and raises OnChanged. The value and error code are
                // not touched.
                if (_IsEnabled != value)
                {
                    ShowParameterInfo("Enabled-Setter to '{2}', current value '{1}'", ToString(), _IsEnabled, value);
                    _IsEnabled = value;
                    this.OnChanged();
                }
            }
        }
        #endregion

        #region DependsOn-Setter, DependsOn-Getter
        public string DependsOn
        {
            set
            {
                if (_DependsOn != value)
                {
                    // DependsOn, ReadOnly and DontCopy changes all mark the parameter modified and
                    // count as layout changes. They are deferred while an update is open.
                    _DependsOn = value;
                    this._ModifiedFlag = true;
                    OnLayoutChanged();
                }
            }
            get { return _DependsOn;}
        }

        public void SetAllLayoutsEnable(bool enable)
        {
            // Sets ValueEnabled on each layout directly. This parameter raises no event of its own
            // for it.
            foreach (CLLayoutBase l in this.Layouts)
                l.ValueEnabled = enable;
        }

        public bool ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
            set
            {
                if (_ReadOnly != value)
                {
                    _ReadOnly = value;
                    this._ModifiedFlag = true;
                    OnLayoutChanged();
                }
            }
        }
        #endregion

        #region NodeTab-Setter, NodeTab-Getter
        /// <summary>
        /// Default for plain parameters; subclasses that carry a min/max pair override it.
        /// </summary>
        public virtual bool IsMinMax { get { return false; } }

        public int NodeTab
        {
            get
            {
                return _NodeTab;
            }
            set
            {
                // Plain assignment, with no modified flag and no event.
                _NodeTab = value;
            }
        }
        #endregion

        #region DontCopy-Setter, IsCopyable-Getter
        public bool DontCopy
        {
            get { return _DontCopy; }
            set
            {
                if (_DontCopy != value)
                {
                    _DontCopy = value;
                    this._ModifiedFlag = true;
                    OnLayoutChanged();
                }
            }
        }
        #endregion

        #region ShowsUpInValidation-Setter, ShowsUpInValidation-Getter
        public bool ShowsUpInValidation
        {
            get { return _ShowsUpInValidation; }
            set { _ShowsUpInValidation = value; }
        }
        #endregion

        #region CIRackbench Property
        public CLRackbench CIRackbench
        {
            get { return _CIRackbench; }
            set
            {
                // Only a rackbench that differs by IsEqual is stored and pushed into the OPC tag,
                // which creates the tag if needed.
                if (!_CIRackbench.IsEqual(value))
                {
                    _CIRackbench = value;
                    OPCTag.CIRackbench = _CIRackbench;
                }
            }
        }
        #endregion CIRackbench Property

        #region SMRackbench Property
        public virtual CLRackbench SMRackbench
        {
            get { return _SMRackbench; }
            set
            {
                // Virtual, but subclasses that keep this setter get the same IsEqual check and tag
                // update as CIRackbench.
                if (!_SMRackbench.IsEqual(value))
                {
                    _SMRackbench = value;
                    OPCTag.SMRackbench = _SMRackbench;
                }
            }
        }
        #endregion SMRackbench Property

        #region IsDisplayed Property

        public bool IsDisplayed
        {
            // Both this flag and the tag's flag must be true, so setting true here does not
            // guarantee that the getter returns true.
            get { return _IsDisplayed && OPCTag.IsDisplayed; }
            set
            {
                if (_IsDisplayed != value)
                {
                    ShowParameterInfo("IsDisplayed-Setter to '{2}', current value '{1}'", ToString(), _IsDisplayed, value);
                    _IsDisplayed = value;
                    OnChanged();
                }
            }
        }
        #endregion IsDisplayed Property

        #region IsTransferred Property
        public bool IsTransferred
        {
            get { return OPCTag.IsTransferred; }
        }
        #endregion

        #region Val Property, S, B, I, D, F
        public virtual string Val
        {
            set
            {
                string oldval = (_Val != null ? _Val : "<null>");
                // The event decision is taken before the assignment. The error code is recomputed
                // even when the value is unchanged, which is why "Val = Val" elsewhere rechecks
                // the value without raising ValueChanged.
                bool sendEvent = ((_Val != value) && !IgnoreChangeEvent);
                _Val = value;
                _ErrorCode = CheckValue(_Val);
                this.ShowParameterInfo("Val-Setter: old Val '{1}', Value '{2}', new Val '{3}', ErrorCode {4}",
                    ToString(), oldval, value, Val, ErrorCode.ToString());

                if (sendEvent)
                {
                    OnValueChanged();
                }
            }
            get { return _Val; }
        }

        public virtual string S
        {
            set
            {
                Val = value;
            }
            get
            {
                return Val;
            }
        }

        public virtual bool B
        {
            get
            {
                bool result = false;
                // bool.TryParse accepts "true" or "false" in any letter case. Anything else,
                // including null, gives false.
                if (bool.TryParse(Val, out result))
                {
                    return result;
                }

                return false;
            }
            set
            {
                try
                {
                    // Convert.ToString of a bool gives "True" or "False", which the getter parses
                    // back.
                    Val = Convert.ToString(value);
                }

                catch
                {
                    Val = "";
                }
            }
        }

        public virtual int I
        {
            get
            {
                // Non-numeric text yields 0 instead of throwing. For example, "42" gives 42, while
                // "abc" or "" gives 0.
                return CLNumberFormatter.IsNeutralInteger(Val) ? Convert.ToInt32(Val) : 0;
            }
            set { Val = value.ToString(); }
        }

        public virtual double D
        {
            // Parsing and formatting both go through CLNumberFormatter's neutral methods. Text
            // that does not parse reads as 0.
            get { return CLNumberFormatter.IsNeutralDouble(Val) ? CLNumberFormatter.ToNeutralDouble(Val) : 0; }
            set { Val = CLNumberFormatter.ToNeutralString(value); }
        }

        public virtual float F
        {
            // Same conversion as D, narrowed to float, so precision beyond float is lost on read.
            get { return CLNumberFormatter.IsNeutralDouble(Val) ? Convert.ToSingle(CLNumberFormatter.ToNeutralDouble(Val)) : 0; }
            set { Val = CLNumberFormatter.ToNeutralString((double)value); }
        }
        #endregion

        #region Unit Property, Min, Max, Quantity, P1, R1, <> IsValid
        public virtual string Unit
        {
            get { return _Unit; }
            set
            {
                // A unit change counts as a general change, not a value change, so ValueChanged is
                // not raised.
                if (_Unit != value)
                {
                    _Unit = value;
                    OnChanged();
                }
            }
        }

        public virtual string Min
        {
            get { return _Min; }
            set
            {
                if (_Min == value) return;

                string oldval = (_Min != null ? _Min : "<null>");

                _Min = value;

                // The new limit is checked first, and the current Val is rechecked only if the
                // limit passes, so an invalid limit's error wins over a value error. ValueChanged
                // is raised on every real change regardless of IgnoreChangeEvent.
                _ErrorCode = CheckValue(_Min);
                if (_ErrorCode == EParameterErrors.OK)
                    _ErrorCode = CheckValue(Val);

                this.ShowParameterInfo("Min-Setter: old Min {1}, Value {2}, new Min {3}, ErrorCode {4}",
                    ToString(), oldval, value ?? "<null>", _Min, ErrorCode.ToString());

                OnValueChanged();
            }
        }

        internal double MinD
        {
            // Internal numeric view; an unset or unparsable limit reads as 0.
            get { return CLNumberFormatter.IsNeutralDouble(Min) ? CLNumberFormatter.ToNeutralDouble(Min) : 0; }
            set { Min = CLNumberFormatter.ToNeutralString(value); }
        }

        public virtual string Max
        {
            get { return _Max; }
            set
            {
                if (_Max == value) return;

                string oldval = (_Max != null ? _Max : "<null>");

                _Max = value;

                // Same order as the Min setter: the limit first, then Val.
                _ErrorCode = CheckValue(_Max);
                if (_ErrorCode == EParameterErrors.OK)
                    _ErrorCode = CheckValue(Val);

                this.ShowParameterInfo("Max-Setter: old Max {1}, Value {2}, new Max {3}, ErrorCode {4}",
                    ToString(), oldval, value ?? "<null>", _Max, ErrorCode.ToString());

                OnValueChanged();
            }
        }

        internal double MaxD
        {
            get { return CLNumberFormatter.IsNeutralDouble(Max) ? CLNumberFormatter.ToNeutralDouble(Max) : 0; }
            set { Max = CLNumberFormatter.ToNeutralString(value); }
        }

        public virtual string Quantity
        {
            get { return _Quantity; }
            set
            {
                if (_Quantity == value) return;

                string oldval = (Val != null ? Val : "<null>");

                _Quantity = value;

                // When the quantity passes, the self-assignment reruns CheckValue on the unchanged
                // value. It raises no event of its own, so only the call below notifies listeners.
                _ErrorCode = CheckValue(_Quantity);
                if (_ErrorCode == EParameterErrors.OK)
                    Val = Val; // Force check for new Qty range

                this.ShowParameterInfo("Qty-Setter: old Qty {1}, Value {2}, new Qty {3}, ErrorCode {4}",
                    ToString(), oldval, value ?? "<null>", _Quantity, ErrorCode.ToString());

                OnValueChanged();
            }
        }

        internal double QuantityD
        {
            // An unset or unparsable quantity reads as 0.
            get { return CLNumberFormatter.IsNeutralDouble(Quantity) ? CLNumberFormatter.ToNeutralDouble(Quantity) : 0; }
            set { Quantity = CLNumberFormatter.ToNeutralString(value); }
        }
        #endregion

        #region OPCVal Property, GetOPCValue, SetOPCValue
        public virtual string OPCVal
        {
            get { return _OPCVal; }
            set
            {
                string oldval = (Val != null ? Val : "<null>");
                _OPCVal = value;
                // With comparison enabled, a device value that differs from Val sets
                // NOT_TRANSFERRED. Matching values, or both null or empty, clear only that flag
                // and leave other errors alone. For example, Val "5" with OPCVal "7" gives
                // NOT_TRANSFERRED; OPCVal "5" afterwards resets it to OK.
                if (OPCCompare)
                {
                    if ((OPCVal == null || OPCVal.Length == 0) && (Val == null || Val.Length == 0))
                    {
                        if (_ErrorCode == EParameterErrors.NOT_TRANSFERRED)
                            _ErrorCode = EParameterErrors.OK;
                    }
                    else
                        if (OPCVal != Val)
                        _ErrorCode = EParameterErrors.NOT_TRANSFERRED;
                    else
                        if (_ErrorCode == EParameterErrors.NOT_TRANSFERRED)
                            _ErrorCode = EParameterErrors.OK;
                }

                EParameterErrors opcErrorCode = EParameterErrors.OK;
                // Unless the value is marked untransferred, the device value is checked. An
                // invalid result replaces the error code, and a valid result replaces an existing
                // error from the range band.
                if (_ErrorCode != EParameterErrors.NOT_TRANSFERRED)
                    opcErrorCode = this.CheckValue(_OPCVal);

                if (opcErrorCode < EParameterErrors.OK)
                    _ErrorCode = opcErrorCode;
                else if (FirstRangeErrorCode <= (int)_ErrorCode && (int)_ErrorCode < EndRangeErrorCode)
                    _ErrorCode = opcErrorCode;

                this.ShowParameterInfo("OPCVal-Setter: current Val '{1}', value '{2}', new OPCVal '{3}', ErrorCode {4}",
                    ToString(), oldval, value, OPCVal, ErrorCode.ToString());
            }
        }

        public virtual string GetOPCValue()
        {
            // Base returns Val unchanged.
            return Val;
        }

        public virtual void SetOPCValue(string opcUrl, string opcValue, System.Enum opcError)
        {
            // The overloads funnel down. This one passes codePage -1. The four-argument form
            // stores the value and then the error. The three-argument form drops codePage and
            // calls the two-argument form, which sets OPCVal.
            this.SetOPCValue(opcUrl, -1, opcValue, opcError);
        }
        public virtual void SetOPCValue(string opcUrl, int codePage, string opcValue, System.Enum opcError)
        {
            this.SetOPCValue(opcUrl, codePage, opcValue);
            this.SetOPCError(opcError);
        }
        public virtual void SetOPCValue(string opcUrl, int codePage, string opcValue)
        {
            this.SetOPCValue(opcUrl, opcValue);
        }


        public virtual void SetOPCValue(string opcUrl, string opcValue)
        {
            this.ShowParameterInfo("SetOPCValue to '{2}', current Val '{1}', Tag {3}", ToString(), Val, opcValue, opcUrl);

            // Goes through the OPCVal setter, so the error code is recomputed. Val itself stays
            // untouched until TransferOPCValue runs.
            OPCVal = opcValue;
        }

        public System.Enum OPCErrorCode
        {
            get { return _OPCErrorCode; }
            set { _OPCErrorCode = value; }
        }

        public void SetOPCError(System.Enum opcError)
        {
            // Stores the device-side error only; ErrorCode and IsValid are unaffected.
            this.OPCErrorCode = opcError;
        }
        #endregion

        #region Privilege Property, TransferOPCValue
        public virtual void TransferOPCValue(bool accept)
        {
            string oldval = (Val != null ? Val : "<null>");
            string oldOpcVal = (_OPCVal != null ? _OPCVal : "<null>");

            if (accept)
            {
                // Accepting copies the pending device value into Val. An empty device value is
                // copied only for parameters whose name starts with "NTPServer", and a null value
                // never is.
                if (_OPCVal != null && (_OPCVal.Length != 0 || Name.StartsWith("NTPServer")))
                {
                    Val = _OPCVal; // This may change the Error Code to a given range error.
                    // If the check passed but Val still differs from OPCVal after the assignment,
                    // the parameter stays NOT_TRANSFERRED. The pending value is cleared only on
                    // OK, so a failed or mismatched transfer remains pending.
                    if (_ErrorCode == EParameterErrors.OK)
                    {
                        if (OPCVal != Val)
                        {
                            _ErrorCode = EParameterErrors.NOT_TRANSFERRED;
                        }
                    }

                    if (_ErrorCode == EParameterErrors.OK)
                    {
                        _OPCVal = "";
                    }
                }

                this.ShowParameterInfo("TransferOPCValue: old Val '{1}', OPCVal '{2}', new Val '{3}', ErrorCode {4}",
                    ToString(), oldval, oldOpcVal, Val, ErrorCode.ToString());
            }
            else
            {
                this.ShowParameterInfo("TransferOPCValue: old Val '{1}', OPCVal '{2}' was discarded, ErrorCode {3}",
                    ToString(), oldval, oldOpcVal, ErrorCode.ToString());

                // Reset error state.
                if (ErrorCode == EParameterErrors.NOT_TRANSFERRED || (FirstRangeErrorCode < (int)ErrorCode && (int)ErrorCode < EndRangeErrorCode))
                {
                    // Only NOT_TRANSFERRED and codes strictly inside the range band are cleared
                    // here. Other errors stay until the recheck below.
                    _ErrorCode = EParameterErrors.OK;
                }
                Val = Val;     // Update ErrorCode (check against current value limits).

                // Discarding always empties the pending device value, whatever the error code.
                _OPCVal = "";
            }
        }

        public virtual EParameterPrivileges Privilege
        {
            get { return _Privilege; }
            set
            {
                // Only a real change marks the parameter modified and counts as a layout change.
                bool notify = (_Privilege != value);
                _Privilege = value;
                if (notify)
                {
                    this._ModifiedFlag = true;
                    OnLayoutChanged();
                }
            }
        }
        #endregion

        #region GetDBValue, SetDBValue, GetGenValue, SetGenValue, Empty, IsEmpty, IsValid
        public virtual string GetDBValue()
        {
            // The database and generator forms both default to the raw Val.
            return Val;
        }

        public virtual void SetDBValue(string dbValue)
        {
            this.ShowParameterInfo("SetDBValue: old '{2}' new '{3}', current Val '{1}'", ToString(), Val, GetDBValue(), dbValue);

            Val = dbValue;
        }

        public virtual string GetGenValue()
        {
            return GetDBValue();
        }

        public virtual void SetGenValue(string dbValue)
        {
            // Routes through SetDBValue, so an override of the database pair also covers generated
            // values.
            SetDBValue(dbValue);
        }

        public bool Empty()
        {
            // Always returns true. Clearing goes through the Val setter, so ValueChanged fires
            // when the value was not already empty.
            Val = "";
            return true;
        }

        public bool IsEmpty
        {
            get { return String.IsNullOrEmpty(Val); }
        }

        public bool IsValid
        {
            // Error codes below OK count as invalid; OK and anything above it count as valid.
            get { return _ErrorCode >= EParameterErrors.OK; }
        }
        #endregion


        #region Protected Members
        protected virtual EParameterErrors CheckValue(String str)
        {
            // The base check ignores str and reports EMPTY only when the current Val is null or
            // empty. Every argument therefore gives the same result here, and checks for limits or
            // quantity need an override.
            EParameterErrors err = EParameterErrors.OK;

            if (IsEmpty)
                err = EParameterErrors.EMPTY;

            return err;
        }
        #endregion

        #region Private Members
        private void _OPCTagChanged(Object sender, EventArgs args)
        {
            // Any change to the OPC tag marks the parameter modified and raises both the general
            // and the layout notification.
            this._ModifiedFlag = true;
            OnChanged();
            OnLayoutChanged();
        }
        #endregion Private Members


        #region Event Handling
        public event System.EventHandler ValueChanged;

        protected override void OnChanged()
        {
            // While an update is open the change is only recorded. Otherwise the parameter is
            // marked modified before the base notification.
            if (_Updatecounter > 0)
            {
                _DeferredUpdates = true;
                return;
            }
            this._ModifiedFlag = true;
            base.OnChanged();
        }

        protected virtual void OnLayoutChanged()
        {
            // Shares _DeferredUpdates with OnChanged, and EndUpdate replays that flag only as
            // OnChanged. A layout change made during an update therefore does not raise
            // LayoutChanged afterwards.
            if (_Updatecounter > 0)
            {
                _DeferredUpdates = true;
                return;
            }
            this._LayoutModifiedFlag = true;
            OnLayoutChanged(null);
            base.OnChanged();
        }

        protected virtual void OnValueChanged()
        {
            // Deferral uses its own flag, so EndUpdate can revalidate before it notifies.
            if (_Updatecounter > 0)
            {
                _DeferredValueUpdates = true;
                return;
            }
            this._ModifiedFlag = true;

            if ((OPCParam != null) && (OPCParam.Length > 0)) // Do not compare pointer (could be remnant)
            {
                // Only parameters mapped to a device parameter mark the device as modified.
                // Reading OPCParam creates the OPC tag if it is missing.
                this._DeviceModifiedFlag = true;
            }

            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        public virtual void BeginUpdate()
        {
            // Calls nest, and every BeginUpdate needs a matching EndUpdate before deferred
            // notifications go out.
            _Updatecounter++;
        }

        public virtual void EndUpdate()
        {
            // Extra unbalanced calls are ignored instead of driving the counter negative.
            if (_Updatecounter <= 0)
                return;

            _Updatecounter--;
            if (_Updatecounter == 0)
            {
                // General changes are replayed first, then value changes.
                if (_DeferredUpdates)
                {
                    _DeferredUpdates = false;
                    OnChanged();
                }
                if (_DeferredValueUpdates)
                {
                    // Rechecks Val, then a non-empty Max, then a non-empty Min, stopping at the
                    // first invalid result. If all give OK, Val is checked once more.
                    _ErrorCode = CheckValue(Val);
                    if (_ErrorCode >= EParameterErrors.OK)
                        if (Max != null && Max.Length > 0)
                            _ErrorCode = CheckValue(Max);
                    if (_ErrorCode >= EParameterErrors.OK)
                        if (Min != null && Min.Length > 0)
                            _ErrorCode = CheckValue(Min);

                    _DeferredValueUpdates = false;

                    if (_ErrorCode == EParameterErrors.OK)
                        _ErrorCode = CheckValue(Val);

                    // One ValueChanged covers all value-related setters called during the update.
                    OnValueChanged();
                }
            }
        }
        #endregion

        #region CLErrorMember Members
        public override EParameterErrors ErrorCode
        {
            get
            {
                return _ErrorCode;
            }
            set
            {
                // Only an actual change raises OnValueChanged. The setters above write _ErrorCode
                // directly and so bypass this notification.
                if (_ErrorCode != value)
                {
                    _ErrorCode = value;
                    OnValueChanged();
                }
            }
        }
        #endregion

        #region CLErrorMember Members
        /// <summary>
        /// Does nothing for parameters.
        /// </summary>
        public override void Clear()
        {
        }
        #endregion

        #region ISetup Members
        public override void ReadFromXmlClass(XLSetupBase member)
        {
            // Elements that are not parameter elements are ignored.
            if (!(member is XLParameterBase))
                return;

            // Any exception, such as an unknown privilege name in Enum.Parse, is logged and ends
            // reading at that point, skipping the later steps including the base read.
            try
            {
                XLParameterBase xmlParameter = member as XLParameterBase;

                if (xmlParameter.Name != null)
                    Name = xmlParameter.Name;

                if (xmlParameter.ComparisonClass != null && xmlParameter.ComparisonClass.Name != null)
                {
                    _ComparisonClassName = xmlParameter.ComparisonClass.Name;
                }

                if (xmlParameter.OPCTag != null)
                    OPCTag.ReadFromXmlClass(xmlParameter.OPCTag);


                if (xmlParameter.OPCMovable != null)
                {
                    if (xmlParameter.OPCMovable.Target != null && xmlParameter.OPCMovable.Target.Length > 0)
                        MovableTarget = xmlParameter.OPCMovable.Target.ToString();
                    // Existing targets are replaced, not merged. Each pair maps a target key to a
                    // name.
                    MovableTargets.Clear();
                    foreach (XTMovablePair pair in xmlParameter.OPCMovable.Targets)
                    {
                        MovableTargets[pair.Target.ToString()] = pair.Name;
                    }
                }

                if (xmlParameter.DependsOn != null && xmlParameter.DependsOn.Path != null)
                    DependsOn = xmlParameter.DependsOn.Path;

                // A missing or zero tab number keeps the current value.
                if (xmlParameter.NodeTab != null && xmlParameter.NodeTab.Number > 0)
                    _NodeTab = xmlParameter.NodeTab.Number;

                if (xmlParameter.NodeTabs != null && xmlParameter.NodeTabs.Length > 0)
                {
                    NodeTabs.Clear();
                    // An entry is stored only when both its number and index are positive; the
                    // number is the key and the index the value.
                    for (int i = xmlParameter.NodeTabs.Length, j = 0; j < i; j++)
                        if (xmlParameter.NodeTabs[j].Number > 0 && xmlParameter.NodeTabs[j].Index > 0)
                            NodeTabs[xmlParameter.NodeTabs[j].Number] = xmlParameter.NodeTabs[j].Index;
                }

                if (xmlParameter.Privileges != null)
                    _Privilege = (EParameterPrivileges)System.Enum.Parse(typeof(EParameterPrivileges), xmlParameter.Privileges.Required);

                if (xmlParameter.LayoutList != null && xmlParameter.LayoutList.Items != null)
                {
                    foreach (XLLayoutBase item in xmlParameter.LayoutList.Items)
                    {
                        if (item is XLSMMLayout)
                        {
                            // InitLayout is called for the matching layout type before that layout
                            // reads its XML element.
                            Layouts.InitLayout(typeof(CLSMMLayout));
                            Layouts.SMMLayout.ReadFromXmlClass(item);
                        }
                        else if (item is XLPropertyLayout)
                        {
                            Layouts.InitLayout(typeof(CLPropertyLayout));
                            Layouts.PropertyLayout.ReadFromXmlClass(item);
                        }
                        else if (item is XLViewLayout)
                        {
                            Layouts.InitLayout(typeof(CLViewLayout));
                            Layouts.ViewLayout.ReadFromXmlClass(item);
                        }
                    }
                }

                // The checked value goes through the Val setter, so it is validated and may raise
                // ValueChanged.
                if (xmlParameter.CheckedValue != null)
                    ReadCheckedValue(xmlParameter.CheckedValue);

                if (xmlParameter.ActionClass != null && xmlParameter.ActionClass.Name != String.Empty)
                    ActionClassName = xmlParameter.ActionClass.Name;

                if (xmlParameter.ControlClass != null && xmlParameter.ControlClass.Name != String.Empty) // Perhaps redundant as it's the same with CLMemberBase
                    ControlClassName = xmlParameter.ControlClass.Name;

                if (xmlParameter.Storage != null && xmlParameter.Storage.Type == EXLStorageType.Generic)
                    _GenericStorage = true;

                base.ReadFromXmlClass(member);
            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug(String.Format("Error reading layout in parameter '{0}'", Name), ex);
            }

            // Clears the modified flags that the setters above raise, so a freshly read parameter
            // starts unmodified. This also runs after a failed read.
            ClearModified();
        }
        #endregion

        #region CheckedValue read and memorize
        public virtual void ReadCheckedValue(XTCheckedValue xmlElement)
        {
            // A null element leaves both the value and the flags untouched.
            if (xmlElement == null)
                return;

            if (xmlElement.Value != null)
                Val = xmlElement.Value.Value;

            ReadCheckedValueFlags(xmlElement);
        }

        public virtual void ReadCheckedValueFlags(XTCheckedValue xmlElement)
        {
            if (xmlElement == null)
                return;

            // Both flags are reset to false first, so a flag absent from the XML means false. This
            // matches SaveCheckedValueFlags, which writes only flags that are true. The fields are
            // set directly, so no events are raised.
            _ReadOnly = false;
            _DontCopy = false;
            if (xmlElement.Flags != null)
            {
                if (xmlElement.Flags.ReadOnlySpecified)
                    _ReadOnly = Convert.ToBoolean(xmlElement.Flags.ReadOnly.ToString());
                if (xmlElement.Flags.DontCopySpecified)
                    _DontCopy = Convert.ToBoolean(xmlElement.Flags.DontCopy.ToString());
            }
        }

        public override void SaveToXml(CLXmlElement element)
        {
            CLXmlElement xmlParameter = null;

            // An element whose name already ends in "Parameter" is filled in place. Otherwise a
            // child with this type's XML name is created.
            if (!element.LocalName.EndsWith("Parameter"))
                xmlParameter = element.AppendChild(GetXmlName());
            else
                xmlParameter = element;

            if (_Name != null)
                xmlParameter.AppendAttribute("Name", _Name);

            OPCTag.SaveToXml(xmlParameter);

            if (MovableTargets.Count > 0)
            {
                CLXmlElement xmlOpcMovable = xmlParameter.AppendChild("OPCMovable");
                // This test has the same condition as the one above. Each key gets a Targets
                // child, but its attributes are written only when the mapped name is non-empty.
                if (OPCMovable)
                {
                    if (!String.IsNullOrEmpty(_MovableTarget))
                        xmlOpcMovable.AppendAttribute("Target", _MovableTarget);
                    foreach (string target in MovableTargets.Keys)
                    {
                        CLXmlElement xmlTargets = xmlOpcMovable.AppendChild("Targets");
                        if (!String.IsNullOrEmpty(_MovableTargets[target]))
                        {
                            xmlTargets.AppendAttribute("Target", target);
                            xmlTargets.AppendAttribute("Name", _MovableTargets[target]);
                        }
                    }
                }
            }

            if (!String.IsNullOrEmpty(DependsOn))
                xmlParameter.AppendChild("DependsOn").AppendAttribute("Path", DependsOn);

            if (NodeTab > 0)
                xmlParameter.AppendChild("NodeTab").AppendAttribute("Number", NodeTab.ToString());

            if (NodeTabs.Count > 0)
            {
                CLXmlElement xmlNodeTabs = xmlParameter.AppendChild("NodeTabs");
                // Index 0 is never written. ReadFromXmlClass also ignores tab number 0, so the two
                // stay in step.
                for (int i = 1; i < NodeTabs.Count; i++)
                {
                    if (NodeTabs[i] > 0)
                    {
                        CLXmlElement xmlNode = xmlNodeTabs.AppendChild("NodeTab");
                        xmlNode.AppendAttribute("Number", i.ToString());
                        xmlNode.AppendAttribute("Index", NodeTabs[i].ToString());
                    }
                }
            }

            // NONE is omitted from the XML.
            if (Privilege != EParameterPrivileges.NONE)
                xmlParameter.AppendChild("Privileges").AppendAttribute("Required", Privilege.ToString());

            // The checked value is written every time, even when it is empty.
            CLXmlElement xmlValue = xmlParameter.AppendChild("CheckedValue");
            SaveCheckedValue(xmlValue);

            if (!_Layouts.IsEmpty)
            {
                CLXmlElement xmlLayouts = xmlParameter.AppendChild("LayoutList");
                _Layouts.SaveToXml(xmlLayouts);
            }

            if (ActionClassName != null && ActionClassName != String.Empty)
                xmlParameter.AppendChild("ActionClass").AppendAttribute("Name", ActionClassName);

            if (ControlClassName != null && ControlClassName != String.Empty) // Perhaps redundant as it's the same with CLMemberBase
                xmlParameter.AppendChild("ControlClass").AppendAttribute("Name", ControlClassName);

            // The default comparer name is omitted, so on reading the name comes from
            // DefaultComparerName as set in Initialize.
            if (_ComparisonClassName != null && _ComparisonClassName != String.Empty && _ComparisonClassName != DefaultComparerName)
            {
                xmlParameter.AppendChild("ComparisonClass").AppendAttribute("Name", _ComparisonClassName);
            }

            if (GenericStorage)
                xmlParameter.AppendChild("Storage").AppendAttribute("Type", EXLStorageType.Generic.ToString());
        }

        public virtual void SaveCheckedValue(CLXmlElement myvalue)
        {
            // Writes the raw Val, not GetDBValue.
            myvalue.AppendChild("Value").AppendAttribute("Value", Val);
            SaveCheckedValueFlags(myvalue);
        }

        public virtual void SaveCheckedValueFlags(CLXmlElement myValue)
        {
            if (ReadOnly || DontCopy)
            {
                CLXmlElement xmlFlags = myValue.AppendChild("Flags");
                if (ReadOnly)
                    xmlFlags.AppendAttribute("ReadOnly", "True");
                if (DontCopy)
                    xmlFlags.AppendAttribute("DontCopy", "True");
            }
        }
        #endregion

        #region Copying and Cloning
        public override bool CanCopy(CLMemberBase source)
        {
            // Requires the exact same runtime type and name. A DontCopy parameter reports true
            // without the base check, and CopyFrom then leaves it unchanged.
            if (GetType() != source.GetType())
                return false;

            CLParameterBase par = source as CLParameterBase;
            if (par == null)
                return false;

            if (Name != par.Name)
                return false;

            if (DontCopy)
                return true;

            if (!base.CanCopy(source))
                return false;
            
            return true;
        }

        public override void CopyFrom(CLMemberBase source)
        {
            // A type mismatch throws here, whereas CanCopy returns false. The cast below relies on
            // this check.
            if (GetType() != source.GetType())
                throw new ArgumentException("Source element data type differs from target element");

            if (DontCopy)
                return;

            CLParameterBase par = source as CLParameterBase;
            // Unit is copied before Val, and both go through their setters, so change
            // notifications fire on the target.
            Unit = par.Unit;
            Val = par.Val;

            base.CopyFrom(source);
        }
        #endregion

        #region IList Members
        public override IList ListOf(IMember member)
        {
            // Layouts are the only children this parameter holds. Any other member type throws
            // NotImplementedException, here and in IndexOf, Add and Remove.
            if (member is CLLayoutBase)
                return _Layouts;

            throw new NotImplementedException("This class data type cannot be handled here.");
        }

        public override int IndexOf(IMember member)
        {
            if (member is CLLayoutBase)
                return _Layouts.IndexOf(member);

            throw new NotImplementedException("This class data type cannot be handled here.");
        }

        public override void Add(IMember member)
        {
            if (member is CLLayoutBase)
            {
                // Adding goes through the layout list, whose collection event lets _LayoutsChanged
                // attach the layout's Changed handler.
                _Layouts.Add(member);
                return;
            }

            throw new NotImplementedException("This class data type cannot be handled here.");
        }

        public override void Remove(IMember member)
        {
            if (member is CLLayoutBase)
            {
                // Removal likewise lets _LayoutsChanged detach that handler.
                _Layouts.Remove(member);
                return;
            }

            throw new NotImplementedException("This class data type cannot be handled here.");
        }
        #endregion

        #region ILayout Members
        public event LayoutChangedEventHandler LayoutChanged;

        /// <summary>
        /// React on what happens to layouts
        /// </summary>
        /// <param name="layout">Parameter not used</param>
        protected virtual void OnLayoutChanged(CLLayoutBase layout)
        {
            // Raised with null from the parameter-level OnLayoutChanged, and with the changed
            // layout from _LayoutChanged.
            if (LayoutChanged != null)
                LayoutChanged(this, layout);
        }

        public override bool IsLayoutModified
        {
            get
            {
                // Modified if either the layout list or the inherited state reports layout
                // changes.
                if (_Layouts.IsLayoutModified)
                    return true;

                return base.IsLayoutModified;
            }
        }

        public override void ClearLayoutModified()
        {
            // Clears both the layout list's flags and the inherited ones.
            _Layouts.ClearLayoutModified();
            base.ClearLayoutModified();
        }

        /// <summary>
        /// Register some typical layout events for parameters
        /// </summary>
        private void _LayoutsChanged(object sender, CLExtendedCollectionChangeEventArgs args)
        {
            if (args.Element is CLLayoutBase)
            {
                CLLayoutBase layout = args.Element as CLLayoutBase;

                // Subscribing on add and unsubscribing on remove stops a removed layout from still
                // notifying this parameter.
                if (args.Action == ECollectionChangeAction.Adding)
                    layout.Changed += new System.EventHandler(_LayoutChanged);
                else if (args.Action == ECollectionChangeAction.Removing)
                    layout.Changed -= new System.EventHandler(_LayoutChanged);
            }
        }

        private void _LayoutChanged(object sender, System.EventArgs args)
        {
            // Calls the event-raising overload directly, so layout edits are not held back by
            // BeginUpdate and do not set the layout-modified flag.
            if (sender is CLLayoutBase)
                OnLayoutChanged(sender as CLLayoutBase);
        }

        public CLLayoutList Layouts
        {
            get { return _Layouts; }
        }

        public virtual CLSMMLayout SMMLayout
        {
            get { return _Layouts.SMMLayout; }
        }

        public virtual CLPropertyLayout PropertyLayout
        {
            get { return _Layouts.PropertyLayout; }
        }

        public virtual CLViewLayout ViewLayout
        {
            get { return _Layouts.ViewLayout; }
        }
        #endregion

        #region CLMemberBase Members
        public string ActionClassName
        {
            get{return _ActionClassName;}
            set
            {
                // A real change counts as a layout change and is deferred while an update is open.
                if (_ActionClassName != value)
                {
                    _ActionClassName = value;
                    OnLayoutChanged();
                }
            }
        }

        public bool GenericStorage
        {
            get { return _GenericStorage; }
            // Plain assignment with no event. It only decides whether SaveToXml writes the Storage
            // element.
            set { _GenericStorage = value; }
        }
        #endregion

        #region IRefer
        /// <summary>
        /// Slot for QIIF (Quick Information)
        /// </summary>
        public virtual XLMessage[] ListReferrer(CLElementBase target)
        {
            // Base reports no referrers by returning null, not an empty array.
            return null;
        }


        /// <summary>
        /// Delete a referring expression or void the offending value.
        /// The method checkRefValues() should already have identified a reference back to the target
        /// and therefore set this element invalid.
        /// </summary>
        /// <returns>True if the referrer was successfully repaired or replaced.</returns>
        public virtual bool DropReference(CLElementBase Target)
        {
            // Base never repairs anything and reports false.
            return false;
        }
        #endregion

        #region Compare plant & setup

        public ComparisonResult[] GetOpcDifferences()
        {
            // Each call resolves the comparer by name through the shared cache.
            return DeviceComparer.GetOpcDifferences(this);
        }

        private IDeviceComparer DeviceComparer
        {
            get
            {
                return GetDeviceComparer(_ComparisonClassName);
            }
        }

        private IDeviceComparer GetDeviceComparer(string className)
        {
            // A name is created once and then cached. If creation fails, this parameter's comparer
            // name is switched to the default and resolved again, so a later SaveToXml no longer
            // writes the configured name. If even the default cannot be created, a new uncached
            // DefaultDeviceComparer is returned on each call.
            if (!_ComparerTable.ContainsKey(className))
            {
                IDeviceComparer comparer = CreateDeviceComparer(className);
                if (comparer != null)
                {
                    _ComparerTable[className] = comparer;
                }
                else
                {
                    string defaultName = "CLParameterBase+" + typeof(DefaultDeviceComparer).Name;
                    if (className == defaultName)
                        return new DefaultDeviceComparer();
                    _ComparisonClassName = defaultName;
                    return GetDeviceComparer(_ComparisonClassName);
                }
            }
            return _ComparerTable[className] as IDeviceComparer;
        }

        private IDeviceComparer CreateDeviceComparer(string comparerClassName)
        {
            // An empty name is logged and yields null, which sends GetDeviceComparer to the
            // default.
            if (comparerClassName == String.Empty)
            {
                ErrorHandler.GetInstance().Debug(new BaseException(String.Format("No comparison class specified for parameter {0}.", this)));
                return null;
            }
            Assembly assembly = Assembly.GetExecutingAssembly();

            object comparer;

            // The name is resolved in the executing assembly against the namespace of the runtime
            // type, so a subclass in another namespace is looked up there. For example,
            // "CLParameterBase+DefaultDeviceComparer" becomes "<that
            // namespace>.CLParameterBase+DefaultDeviceComparer".
            string classname = this.GetType().Namespace + "." + comparerClassName;
            try
            {
                System.Type type = assembly.GetType(classname);
                if (type == null)
                {
                    throw new BaseException(String.Format("Type {0} not found in assembly {1}", classname, assembly));
                }

                // Activator needs a parameterless constructor. Any failure here is logged and
                // yields null.
                comparer = System.Activator.CreateInstance(type);
            }

            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug(String.Format("Unable to create device comparer for parameter {0}", this), ex);
                return null;
            }

            // An object that does not implement IDeviceComparer is logged and comes back as null
            // from the cast below, which triggers the fallback.
            if (!(comparer is IDeviceComparer))
                ErrorHandler.GetInstance().Debug(new BaseException(String.Format("{0} does not implement {1}", classname, typeof(IDeviceComparer))));

            return comparer as IDeviceComparer;
        }

        #endregion

        #region Debugging Methods
        public void ShowParameterInfo(string format, params object[] list)
        {
            // Callers pass ToString() as the first argument, and the format strings in this class
            // begin at placeholder {1}.
            CLDebugger.ShowDebugInfo(this._Owner as CLElementBase, this, format, list);
        }
        #endregion Debugging Methods
    }
}
