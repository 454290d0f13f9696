/*
 * Turns one measurement node's configuration, held in a NodeDetailsEx3 record, into values ready
 * for display: unit and physical-parameter labels, detector text, relay and phase flags, digital
 * state labels and linked channels. Most members cast details to NodeDetailsEx2 and read it fresh
 * on each access. Unit and parameter names come from static tables indexed by transducer and
 * integration, then resolve to text through TextRepository. Several getters write back to the
 * shared details (its integration) and to the isDbUnit field, so a result can depend on which
 * properties were read before it. Linked reference, monitored, tacho and Y-channel elements come
 * from DataCollector's cache, with TreeElementProvider.SyncUpdate used when the cache has no
 * entry.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel.Plot {
    /// <summary>
    /// Holds two NodeDetailsEx3 references. details drives units, flags and channels, while
    /// svsdetails supplies the reference and monitored links. The first constructor points both at
    /// the same record.
    /// </summary>
    public class MeasurementPhysicalsEx : IModel, IMeasurementPhysicalsEx {
        /// <summary>
        /// Both constructors set this to true and nothing in this class clears it, so IsLoaded
        /// always reports true.
        /// </summary>
        private bool isLoaded;
        private string key;
        /// <summary>
        /// Cache key for this node's tree element. element is built from it, and
        /// GetTreeElementCacheKey returns this same instance.
        /// </summary>
        private CacheKey ckey;
        /// <summary>
        /// Provider for the node's tree element. MeasurementParameter and IsPrimaryDCMeasurement
        /// consult it only once its IsLoaded is true, and GetMeasurementParameter reads its element
        /// field directly.
        /// </summary>
        private ViewObjectTreeElementProvider element;
        internal NodeDetailsEx3 details;
        internal NodeDetailsEx3 svsdetails;

        /// <summary>
        /// Builds a node whose details and svsdetails are the same record. The cache key type
        /// depends on AppId: a match with GlobalSettings.SetupApplicationId selects
        /// IResourceSetupTreeElement, and any other value, null included, keeps ITreeElement.
        /// </summary>
        public MeasurementPhysicalsEx(NodeDetailsEx3 details, string key, string AppId) {
            this.details = details;
            svsdetails = details;
            isLoaded = true;
            this.key = key;
            ckey = new CacheKey(typeof(ITreeElement), key);
            // If the appid is setup, the TreeElements for setup view are
            // stored with type IResourceSetupTreeElement
            if (AppId == GlobalSettings.SetupApplicationId) {
                ckey = new CacheKey(typeof(IResourceSetupTreeElement), key);
            }
            // Created only after ckey has its final value, so the provider looks up the type
            // chosen above.
            element = new ViewObjectTreeElementProvider(ckey);
        }
        /// <summary>
        /// Combines two existing instances. Unit, flag and channel members come from mondetails'
        /// record, and reference and monitored members come from svsdetails' record. The key type
        /// here is always ITreeElement, because this constructor makes no AppId check.
        /// </summary>
        public MeasurementPhysicalsEx(MeasurementPhysicalsEx svsdetails, MeasurementPhysicalsEx mondetails,
                                      string key) {
            details = mondetails.details;
            this.svsdetails = svsdetails.details;
            isLoaded = true;
            this.key = key;
            ckey = new CacheKey(typeof(ITreeElement), key);
            element = new ViewObjectTreeElementProvider(ckey);

        }

        /// <summary>
        /// Returns a new NodeKey on every read, wrapping the string key that was passed to the
        /// constructor.
        /// </summary>
        public NodeKey NodeKey {
            get { return new NodeKey(key); }
        }
        public event EventHandler Changed;
        public bool IsLoaded { get { return isLoaded; } }
        /// <summary>
        /// Every unit property goes through GetAnyUnit, which can also refresh isDbUnit and rewrite
        /// details.integration as it works.
        /// </summary>
        public string Unit { get { return GetAnyUnit(); } }
        /// <summary>
        /// Joins the unit and the detector text with one space. When GetDetectorType returns an
        /// empty string, the result ends in a trailing space; for example, a unit of "mm/s" becomes
        /// "mm/s ".
        /// </summary>
        public string UnitExtended { get { return GetAnyUnit() + " " + GetDetectorType(); } }
        /// <summary>
        /// Both Svs properties read details, not svsdetails, so they always equal UnitExtended and
        /// Unit.
        /// </summary>
        public string SvsReferenceUnitExtended { get { return GetAnyUnit() + " " + GetDetectorType(); } }
        public string PhysicalParameter { get { return GetAnyPhysParam(); } }
        /// <summary>
        /// Calls GetAnyUnit only for its side effect on isDbUnit and discards the returned string.
        /// The gap-voltage path and the MACHINERYDRIVESTARTTIME phase path do not touch isDbUnit,
        /// so it keeps its previous value there (false if it was never set).
        /// </summary>
        public bool IsDbUnit { get { GetAnyUnit(); return isDbUnit; } }
        public string SvsReferenceUnit { get { return GetAnyUnit(); } }
        public bool IsHanning { get { return ((NodeDetailsEx2)details).weighting == Weighting.CWeighting; } }

        /// <summary>
        /// P_WAVE and the two BKINTELLI node lines get fixed passive and active labels from
        /// GetSimsLogicStates. Every other node line gets transducer-based labels from
        /// GetDigitalStates.
        /// </summary>
        public DigitalStates DigitalInput {
            get {
                if (((NodeDetailsEx2)details).nodeLine == NodeLine.P_WAVE ||
                        ((NodeDetailsEx2)details).nodeLine == NodeLine.BKINTELLIetc ||
                        ((NodeDetailsEx2)details).nodeLine == NodeLine.DIGITAL_BKINTELLI)
                    return GetSimsLogicStates();
                else
                    return GetDigitalStates();
            }
        }
        public bool IsLogScale { get { return ((NodeDetailsEx2)details).scale == AmplitudeScale.LOGARITHMIC; } }
        /// <summary>
        /// Needs both nodeLine NONE and one of the three relay transducers. IsTripRelay and
        /// IsAlertRelay below test the transducer alone and ignore nodeLine.
        /// </summary>
        public bool IsCompassRelay {
            get {
                return ((NodeDetailsEx2)details).nodeLine == NodeLine.NONE &&
                       (((NodeDetailsEx2)details).transducer == Transducer.ENTITYRELAY ||
                        ((NodeDetailsEx2)details).transducer == Transducer.DANGERRELAY ||
                        ((NodeDetailsEx2)details).transducer == Transducer.ALERTRELAY);
            }
        }
        public bool IsTripRelay { get { return ((NodeDetailsEx2)details).transducer == Transducer.ENTITYRELAY ||
                                               ((NodeDetailsEx2)details).transducer == Transducer.DANGERRELAY; } }
        public bool IsAlertRelay { get { return ((NodeDetailsEx2)details).transducer == Transducer.ALERTRELAY; } }
        /// <summary>
        /// Accepts 13 measurement names. Besides this property, it decides in GetAnyUnit whether a
        /// MACHINERYDRIVESTARTTIME node shows the degree unit, and in GetDetectorType whether the
        /// detector suffix is left out.
        /// </summary>
        public bool IsPhaseMeasurement {
            get {
                switch (((NodeDetailsEx2)details).measName) {
                    case MeasName.PHASEACCYSIDEA:
                    case MeasName.PHASEACCYSIDEB:
                    case MeasName.PHASERADIALSIDEA:
                    case MeasName.PHASERADIALSIDEB:
                    case MeasName.PHASEVELYSIDEA:
                    case MeasName.PHASEVELYSIDEB:
                    case MeasName.PHASEAXIALIE:
                    case MeasName.PHASEAXIALSIDEA:
                    case MeasName.PHASEAXIALSIDEB:
                    case MeasName.OVERALLPHASEALERT:
                    case MeasName.ALERTDELTAPHASE:
                    case MeasName.BASEPHASE:
                    case MeasName.XPX1PH:
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// List.Contains uses ordinal, case-sensitive string equality, so a compUnit of "rpm"
        /// matches while "RPM" does not.
        /// </summary>
        public bool IsCalculatedRpm {
            get {
                return (((NodeDetailsEx2)details).measName == MeasName.ROTATIONALSPEED) &&
                        ((((List<String>)rpmUnits)).Contains(((NodeDetailsEx2)details).compUnit));
            }
        }

        /// <summary>
        /// When this is true, GetAnyUnit returns ChannelUnit before it checks any other rule.
        /// </summary>
        public bool UseChannelUnitGapVoltage {
            get {
                return IsPrimaryDCMeasurement && GlobalSettings.SensorGapInChannelUnit;
            }
        }
        /// <summary>
        /// All five conditions are computed before they are combined, so the SensitivityUnit is
        /// always parsed. True needs five things: a sensitivity denominator of µm, mm or mil; a
        /// PrimaryMeasurement class; a DIGITAL_BKINTELLI or BKINTELLIetc node line; measName
        /// POTENTIALNI; and compUnit exactly "V".
        /// </summary>
        public bool IsPrimaryDCMeasurement {
            get {
                bool validSensitivityUnitDenom;
                bool classIsPrimaryMeasurement;
                bool measIsOnYsideline;
                bool isOverallAmplitude;
                bool isPhysUnitVolt;
                SensitivityUnit unit = new SensitivityUnit(((NodeDetailsEx2)details).SensitivityUnit);
                validSensitivityUnitDenom = ((List<String>)sensitivityUnitDenom).Contains(unit.SensitivityUnitDenom);
                // The && skips GetMeasurementParameter while the provider is not loaded. For the
                // two BKINTELLI node lines, PrimaryMeasurement comes only from a tree element
                // whose measurement type is continuous.
                classIsPrimaryMeasurement = element.IsLoaded && GetMeasurementParameter() == ParameterClass.PrimaryMeasurement;
                // GetMeasurementParameter also returns PrimaryMeasurement for P_WAVE, but this
                // condition leaves that node line out.
                measIsOnYsideline = ((NodeDetailsEx2)details).nodeLine == NodeLine.DIGITAL_BKINTELLI || ((NodeDetailsEx2)details).nodeLine == NodeLine.BKINTELLIetc;
                isOverallAmplitude = ((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI;
                isPhysUnitVolt = ((NodeDetailsEx2)details).compUnit == voltUnit;

                return (classIsPrimaryMeasurement && validSensitivityUnitDenom
                    && measIsOnYsideline && isOverallAmplitude && isPhysUnitVolt);
            }
        }
        /// <summary>
        /// Returns None until the tree element provider has loaded, and after that the
        /// classification from GetMeasurementParameter.
        /// </summary>
        public ParameterClass MeasurementParameter {
            get {
                if (element.IsLoaded)
                    return GetMeasurementParameter();
                else
                    return ParameterClass.None;
            }
        }

        public CacheKey GetTreeElementCacheKey() {
            return ckey;
        }
        public bool IsOnActive { get { return ((NodeDetailsEx2)details).onActive; } }
        /// <summary>
        /// Looks up the reference element by svsdetails' SlashSrefKey in DataCollector's cache, and
        /// falls back to TreeElementProvider.SyncUpdate with the same key. A null key returns null
        /// without touching the cache.
        /// </summary>
        public ITreeElement ReferenceMeasurement {
            get {
                if (((NodeDetailsEx2)svsdetails).SlashSrefKey != null) {
                    // The as cast gives null both for a cache miss and for an entry of another
                    // type, and either case leads to SyncUpdate.
                    ITreeElement element = DataCollector.DataCollector.DataCache.Get(TreeElement.CreateCacheKey(((NodeDetailsEx2)svsdetails).SlashSrefKey)) as ITreeElement;
                    if (element == null)
                        element = TreeElementProvider.SyncUpdate(TreeElement.CreateCacheKey(((NodeDetailsEx2)svsdetails).SlashSrefKey));
                    return element;
                } else
                    return null;
            }
        }
        /// <summary>
        /// The reference and monitored keys and limits read svsdetails, which in the two-instance
        /// constructor belongs to the other node.
        /// </summary>
        public NodeKey ReferenceKey { get { return new NodeKey(((NodeDetailsEx2)svsdetails).SlashSrefKey); } }
        public double ReferenceMax { get { return ((NodeDetailsEx2)svsdetails).SlashSrefMax; } }
        public double ReferenceMin { get { return ((NodeDetailsEx2)svsdetails).SlashSrefMin; } }

        public int LinesOfSpectrum { get { return ((NodeDetailsEx2)details).SpectrumLines; } }
        public bool IsSpectrumTracking { get { return ((NodeDetailsEx2)details).SpectrumTracking; } }

        public MeasName MonitoredMeasName { get { return ((NodeDetailsEx2)svsdetails).SlashSmonMeas; } }
        public NodeKey MonitoredKey { get { return new NodeKey(((NodeDetailsEx2)svsdetails).SlashSmonKey); } }
        /// <summary>
        /// Uses the same cache-then-SyncUpdate lookup as ReferenceMeasurement, keyed by svsdetails'
        /// SlashSmonKey.
        /// </summary>
        public ITreeElement MonitoredMeasurement {
            get {
                if (((NodeDetailsEx2)svsdetails).SlashSmonKey != null) {
                    ITreeElement element = DataCollector.DataCollector.DataCache.Get(TreeElement.CreateCacheKey(((NodeDetailsEx2)svsdetails).SlashSmonKey)) as ITreeElement;
                    if (element == null)
                        element = TreeElementProvider.SyncUpdate(TreeElement.CreateCacheKey(((NodeDetailsEx2)svsdetails).SlashSmonKey));
                    return element;
                } else
                    return null;
            }
        }

        /// <summary>
        /// Uses the same lookup keyed by details' TachoChannelKey. Unlike YChannel, this getter
        /// only checks the key for null and does not check its format.
        /// </summary>
        public ITreeElement TachoChannel {
            get {
                if (((NodeDetailsEx2)details).TachoChannelKey != null) {
                    CacheKey key = TreeElement.CreateCacheKey(((NodeDetailsEx2)details).TachoChannelKey);
                    ITreeElement element = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                    if (element == null)
                        element = TreeElementProvider.SyncUpdate(key);
                    return element;
                } else
                    return null;
            }
        }
        public NodeKey TachoChannelKey { get { return new NodeKey(((NodeDetailsEx2)details).TachoChannelKey); } }

        /// <summary>
        /// Uses the validated YChannelKey property as its guard, so a malformed key gives null. The
        /// cache key itself is then built from the raw string in details.
        /// </summary>
        public ITreeElement YChannel {
            get {
                if (YChannelKey != null) {
                    CacheKey key = TreeElement.CreateCacheKey(((NodeDetailsEx2)details).YChannelKey);
                    ITreeElement element = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                    if (element == null)
                        element = TreeElementProvider.SyncUpdate(key);
                    return element;
                } else
                    return null;
            }
        }
        /// <summary>
        /// Accepts only keys with exactly three '/'-separated segments whose last segment is a
        /// positive integer: "1/2/7" yields a NodeKey, while "1/2/0" or "1/2" yield null. A null
        /// details or a null YChannelKey gives null through the ?. chain. A last segment that is
        /// not numeric makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public NodeKey YChannelKey {
            get {
                string[] keys = (((NodeDetailsEx2)details)?.YChannelKey?.Split('/'));
                if ((keys != null) && (keys.Length == 3) && System.Convert.ToInt32(keys[2]) > 0)
                    return new NodeKey(((NodeDetailsEx2)details).YChannelKey);
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns an array the same length as SensorNodeKeys and checks each entry the same way
        /// YChannelKey does. Invalid entries become null instead of being removed, so each index
        /// still matches the source array; for example, {"1/2/3", "1/2/0"} gives {NodeKey, null}.
        /// Every entry must be non-null, or Split fails.
        /// </summary>
        public NodeKey[] SensorKeys {
            get {
                if (details.SensorNodeKeys != null) {
                    NodeKey[] keys = new NodeKey[details.SensorNodeKeys.Length];
                    for (int i = 0; i < keys.Length; i++) {
                        string[] strKeys = details.SensorNodeKeys[i].Split('/');
                        if ((strKeys.Length == 3) && System.Convert.ToInt32(strKeys[2]) > 0)
                            keys[i] = new NodeKey(details.SensorNodeKeys[i]);
                        else
                            keys[i] = null;
                    }
                    return keys;
                } else
                    return null;
            }
        }
        public double SensorAngle { get { return ((NodeDetailsEx2)details).SensorAngle; } }
        public double Sensitivity { get { return ((NodeDetailsEx2)details).Sensitivity; } }
        public double Offset { get { return ((NodeDetailsEx2)details).DCOffset; } }
        public string SensitivityUnit { get { return ((NodeDetailsEx2)details).SensitivityUnit; } }
        public string ChannelUnit { get { return ((NodeDetailsEx2)details).ChannelUnit; } }
        /// <summary>
        /// A direct cast with no range check: a number outside the defined members becomes an
        /// unnamed RotationDirection value.
        /// </summary>
        public RotationDirection PoleNumberDirection { get { return (RotationDirection)details.PoleNumberDirection; } }
        public int PoleCount { get { return (int)details.PoleCount; } }

        private void Notify() {
            Changed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Chooses the parameter name in this order: empty for null details; compPhysParam for
        /// BKINTELLI and P_WAVE lines; user text for the five user transducers; compPhysParam for
        /// RATIO; empty for CUSTOM; otherwise the physParamTable name resolved through
        /// TextRepository.
        /// </summary>
        private string GetAnyPhysParam() {
            if (details == null)
                return string.Empty;
            if (((NodeDetailsEx2)details).nodeLine == NodeLine.DIGITAL_BKINTELLI ||
                ((NodeDetailsEx2)details).nodeLine == NodeLine.BKINTELLIetc)
                return GetCompPhysParam();
            if (((NodeDetailsEx2)details).nodeLine == NodeLine.P_WAVE)
                return GetCompPhysParam();
            // Writes to the shared details record. A POTENTIALNI node has its integration reset to
            // the default, so every later read sees INTEGRATION_DEFAULT, and GetPhysParam then
            // uses column 1.
            if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI)
                ((NodeDetailsEx2)details).integration = Integration.INTEGRATION_DEFAULT;
            switch (((NodeDetailsEx2)details).transducer) {
                case Transducer.KEYPHASOR_V:
                case Transducer.MACHINERYDRIVESTARTTIME:
                case Transducer.PROCESS1:
                case Transducer.INTERNALEXT1:
                case Transducer.INTERNALEXT2:
                    return GetUserPhysParam();
                case Transducer.RATIO:
                    return GetCompPhysParam();
                case Transducer.CUSTOM:
                    return "";
            }
            return GetPhysParam();
        }
        private string GetCompPhysParam() {
            if (((NodeDetailsEx2)details).compPhysParam == null)
                return "";
            else
                return ((NodeDetailsEx2)details).compPhysParam;
        }
        /// <summary>
        /// Picks userPhysParam0, 1 or 2 for single, double or triple integration, and userPhysParam
        /// for any other value, returning "" in place of null.
        /// </summary>
        private string GetUserPhysParam() {
            switch (((NodeDetailsEx2)details).integration) {
                case Integration.SINGLE_INTEGRATION:
                    if (((NodeDetailsEx2)details).userPhysParam0 == null)
                        return "";
                    else
                        return ((NodeDetailsEx2)details).userPhysParam0;
                case Integration.DOUBLE_INTEGRATION:
                    if (((NodeDetailsEx2)details).userPhysParam1 == null)
                        return "";
                    else
                        return ((NodeDetailsEx2)details).userPhysParam1;
                case Integration.TRIPPLE_INTEGRATION:
                    if (((NodeDetailsEx2)details).userPhysParam2 == null)
                        return "";
                    else
                        return ((NodeDetailsEx2)details).userPhysParam2;
                default:
                    if (((NodeDetailsEx2)details).userPhysParam == null)
                        return "";
                    else
                        return ((NodeDetailsEx2)details).userPhysParam;
            }
        }
        /// <summary>
        /// Chooses the column: a non-default integration uses its own enum number, the default with
        /// POTENTIALNI uses 1, and the default otherwise uses 0. The row is (int)transducer. Both
        /// must stay inside the 28×3 table, or the array access throws IndexOutOfRangeException.
        /// For example, row 0 with column 1 resolves the text key "PhysParam.PP_RADIAL_VEL.Text",
        /// because an enum's ToString gives the member name.
        /// </summary>
        private string GetPhysParam() {
            int index;
            if (((NodeDetailsEx2)details).integration != Integration.INTEGRATION_DEFAULT)
                index = (int)((NodeDetailsEx2)details).integration;
            else if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI)
                index = 1;
            else
                index = 0;
            return TextRepository.Instance.GetText(
                               "PhysParam." + physParamTable[(int)((NodeDetailsEx2)details).transducer, index].ToString() +
                               ".Text");
        }
        /// <summary>
        /// Besides returning the unit label, this sets isDbUnit on every path except the
        /// gap-voltage return and the MACHINERYDRIVESTARTTIME phase return. It may also rewrite
        /// details.integration, so later reads of Unit, IsDbUnit and PhysicalParameter can see a
        /// changed record.
        /// </summary>
        private string GetAnyUnit() {
            if (UseChannelUnitGapVoltage)
                return GetGapVoltUnit();
            if (((NodeDetailsEx2)details).nodeLine == NodeLine.DIGITAL_BKINTELLI ||
                ((NodeDetailsEx2)details).nodeLine == NodeLine.BKINTELLIetc)
                return GetCompUnit();
            if (((NodeDetailsEx2)details).nodeLine == NodeLine.P_WAVE)
                return GetCompUnit();
            if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI)
                ((NodeDetailsEx2)details).integration = Integration.INTEGRATION_DEFAULT;
            switch (((NodeDetailsEx2)details).transducer) {
                case Transducer.RATIO:
                    return GetCompUnit();
                // Forces SINGLE_INTEGRATION on the shared record before choosing a unit, so
                // GetUserUnit reads userUnit0. The change stays in the record, so
                // PhysicalParameter read afterwards picks userPhysParam0 as well.
                case Transducer.MACHINERYDRIVESTARTTIME:
                    ((NodeDetailsEx2)details).integration = Integration.SINGLE_INTEGRATION;
                    if (IsPhaseMeasurement)
                        return TextRepository.Instance.GetText("PhysUnit.UNIT_DEGREE.Text");
                    else
                        return GetUserUnit();
                case Transducer.CUSTOM:
                    isDbUnit = false;
                    return "";
            }
            // userUnitDefined checks the same integration-selected slot that GetUserUnit reads. A
            // user unit set in that slot therefore overrides the table-derived unit for every
            // transducer that reaches this point.
            if (userUnitDefined())
                return GetUserUnit();
            else
                return GetUnit();
        }
        /// <summary>
        /// Units for computed measurements never count as dB, and a null compUnit becomes "".
        /// </summary>
        private string GetCompUnit() {
            isDbUnit = false;
            if (((NodeDetailsEx2)details).compUnit == null)
                return "";
            else
                return ((NodeDetailsEx2)details).compUnit;
        }
        private string GetGapVoltUnit() {
            return ((NodeDetailsEx2)details).ChannelUnit;
        }
        /// <summary>
        /// Chooses the user unit slot the same way GetUserPhysParam chooses the parameter slot,
        /// with "" when the slot is null.
        /// </summary>
        private string GetUserUnit() {
            string unitStr = "";
            switch (((NodeDetailsEx2)details).integration) {
                case Integration.SINGLE_INTEGRATION:
                    if (((NodeDetailsEx2)details).userUnit0 != null)
                        unitStr = ((NodeDetailsEx2)details).userUnit0;
                    break;
                case Integration.DOUBLE_INTEGRATION:
                    if (((NodeDetailsEx2)details).userUnit1 != null)
                        unitStr = ((NodeDetailsEx2)details).userUnit1;
                    break;
                case Integration.TRIPPLE_INTEGRATION:
                    if (((NodeDetailsEx2)details).userUnit2 != null)
                        unitStr = ((NodeDetailsEx2)details).userUnit2;
                    break;
                default:
                    if (((NodeDetailsEx2)details).userUnit != null)
                        unitStr = ((NodeDetailsEx2)details).userUnit;
                    break;
            }
            // Detector decoration applies to every measName except POTENTIALNI. CREST clears the
            // unit. SQUARE wraps it, so "mm/s" becomes "(mm/s)²". SQUAREDSECONDORDER gives
            // "(mm/s)²s²".
            if (((NodeDetailsEx2)details).measName != MeasName.POTENTIALNI) {
                if (((NodeDetailsEx2)details).detector == Detector.CREST)
                    unitStr = "";
                else if (((NodeDetailsEx2)details).detector == Detector.SQUARE)
                    unitStr = "(" + unitStr + ")²";
                else if (((NodeDetailsEx2)details).detector == Detector.SQUAREDSECONDORDER)
                    unitStr = "(" + unitStr + ")²" + "s²";
            }
            // Here isDbUnit follows measUnitTable only: the first entry with the node's measName
            // decides. Only PEAKTOPEAK and RMS map to UNIT_DB in that table, so any other name
            // leaves the flag false.
            isDbUnit = false;
            for (int i = 0; i < measUnitTable.Length; i++) {
                if (((NodeDetailsEx2)details).measName == measUnitTable[i].measName) {
                    isDbUnit = measUnitTable[i].unitNo == PhysUnit.UNIT_DB;
                    break;
                }
            }
            return unitStr;
        }
        /// <summary>
        /// Uses the same column rule as GetPhysParam, so the unit and the parameter name come from
        /// matching table cells.
        /// </summary>
        private string GetUnit() {
            PhysParamClass physParam;
            PhysUnit unitNo;
            int index;
            if (((NodeDetailsEx2)details).integration != Integration.INTEGRATION_DEFAULT)
                index = (int)((NodeDetailsEx2)details).integration;
            else if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI)
                index = 1;
            else
                index = 0;
            // Takes the class from the same row and column as GetPhysParam. A logarithmic scale
            // then swaps the linear acceleration and velocity classes for their LOG variants and
            // leaves all other classes unchanged.
            physParam = physParamClassTable[(int)((NodeDetailsEx2)details).transducer, index];
            if (((NodeDetailsEx2)details).scale == AmplitudeScale.LOGARITHMIC) {
                if (physParam == PhysParamClass.PP_CL_ACC_LIN)
                    physParam = PhysParamClass.PP_CL_ACC_LOG;
                else if (physParam == PhysParamClass.PP_CL_VEL_LIN)
                    physParam = PhysParamClass.PP_CL_VEL_LOG;
            }
            // The class number indexes the 12-entry unit arrays, and the detector picks the array.
            // POTENTIALNI, or a detector with no special rule, uses the plain units. SQUARE uses
            // the squared units, SQUAREDSECONDORDER uses the squared-times-s² units, and CREST
            // gives UNIT_NONE.
            if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI) {
                unitNo = currentUnit[(int)physParam];
            } else if (((NodeDetailsEx2)details).detector == Detector.CREST) {
                unitNo = PhysUnit.UNIT_NONE;
            } else if (((NodeDetailsEx2)details).detector == Detector.SQUARE) {
                unitNo = currentUnitSq[(int)physParam];
            } else if (((NodeDetailsEx2)details).detector == Detector.SQUAREDSECONDORDER) {
                unitNo = currentUnitSqS2[(int)physParam];
            } else{ unitNo = currentUnit[(int)physParam]; }

            // A measUnitTable entry overrides the detector result. For example, measName RMS
            // always ends as UNIT_DB whatever the detector is, which sets isDbUnit and resolves
            // "PhysUnit.UNIT_DB.Text".
            for (int i = 0; i < measUnitTable.Length; i++) {
                if (((NodeDetailsEx2)details).measName == measUnitTable[i].measName) {
                    unitNo = measUnitTable[i].unitNo;
                    break;
                }
            }
            // Three dB variants count here, whereas GetUserUnit recognises only UNIT_DB.
            isDbUnit = unitNo == PhysUnit.UNIT_DB || unitNo == PhysUnit.UNIT_DB_ISO || unitNo == PhysUnit.UNIT_DB_USA;
            return TextRepository.Instance.GetText("PhysUnit." + unitNo + ".Text");
        }
        /// <summary>
        /// For BKINTELLI node lines, the result comes from the loaded tree element. It is None if
        /// the element or its measurement type is missing, CmmComputedMeasurement for
        /// ROTATIONALSPEED, and otherwise Adapted or Primary by the type's IsContinuous flag. These
        /// branches cover every case, so such nodes never reach the rules below.
        /// </summary>
        private ParameterClass GetMeasurementParameter() {
            if (((NodeDetailsEx2)details).nodeLine == NodeLine.DIGITAL_BKINTELLI ||
                ((NodeDetailsEx2)details).nodeLine == NodeLine.BKINTELLIetc) {
                if (element.element == null || element.element.Id?.Measurement?.Type == null) {
                    return ParameterClass.None;
                } else if (((NodeDetailsEx2)details).measName == MeasName.ROTATIONALSPEED) {
                    return ParameterClass.CmmComputedMeasurement;
                } else if (!element.element.Id.Measurement.Type.IsContinuous) {
                    return ParameterClass.AdaptedMeasurement;
                } else if (element.element.Id.Measurement.Type.IsContinuous) {
                    return ParameterClass.PrimaryMeasurement;
                }
            }
            if (((NodeDetailsEx2)details).nodeLine == NodeLine.P_WAVE) {
                return ParameterClass.PrimaryMeasurement;
            }
            // The same integration reset as in GetAnyPhysParam and GetAnyUnit, so the column
            // chosen below agrees with theirs.
            if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI)
                ((NodeDetailsEx2)details).integration = Integration.INTEGRATION_DEFAULT;
            // Phase is decided by the degree entries in measUnitTable, which cover 11 names.
            // IsPhaseMeasurement also accepts ALERTDELTAPHASE and BASEPHASE, which the table does
            // not list, so those two go on to the transducer rules here.
            for (int i = 0; i < measUnitTable.Length; i++) {
                if ((((NodeDetailsEx2)details).measName == measUnitTable[i].measName) && (measUnitTable[i].unitNo == PhysUnit.UNIT_DEGREE))
                    return ParameterClass.Phase;
            }
            // The transducer cases match the ones in GetAnyPhysParam: the user-text transducers
            // give UserText, RATIO gives ComputedMeasurement and CUSTOM gives None.
            switch (((NodeDetailsEx2)details).transducer) {
                case Transducer.KEYPHASOR_V:
                case Transducer.MACHINERYDRIVESTARTTIME:
                case Transducer.PROCESS1:
                case Transducer.INTERNALEXT1:
                case Transducer.INTERNALEXT2:
                    return ParameterClass.UserText;
                case Transducer.RATIO:
                    return ParameterClass.ComputedMeasurement;
                case Transducer.CUSTOM:
                    return ParameterClass.None;
            }
            int index;
            if (((NodeDetailsEx2)details).integration != Integration.INTEGRATION_DEFAULT)
                index = (int)((NodeDetailsEx2)details).integration;
            else if (((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI)
                index = 1;
            else
                index = 0;
            // Maps the table class to a ParameterClass, with LIN and LOG variants giving the same
            // result. PP_CL_NONE, PP_CL_UNDEFINED and any unlisted class fall through to None.
            switch (physParamClassTable[(int)((NodeDetailsEx2)details).transducer, index]) {
                case PhysParamClass.PP_CL_ACC_LIN:
                case PhysParamClass.PP_CL_ACC_LOG:
                    return ParameterClass.Acceleration;
                case PhysParamClass.PP_CL_VEL_LIN:
                case PhysParamClass.PP_CL_VEL_LOG:
                    return ParameterClass.Velocity;
                case PhysParamClass.PP_CL_DISPL:
                    return ParameterClass.Displacement;
                case PhysParamClass.PP_CL_POS:
                    return ParameterClass.Position;
                case PhysParamClass.PP_CL_VIB:
                    return ParameterClass.Vibration;
                case PhysParamClass.PP_CL_TEMP:
                    return ParameterClass.Temperature;
                case PhysParamClass.PP_CL_PRESS:
                    return ParameterClass.Pressure;
                case PhysParamClass.PP_CL_ROT:
                    return ParameterClass.RotationalSpeed;
            }
            return ParameterClass.None;
        }

        /// <summary>
        /// Three display labels in passive, delayed, active order, the same order as the
        /// constructor's arguments.
        /// </summary>
        public struct DigitalStates {
            public DigitalStates(string passive, string delayed, string active) {
                Passive = passive;
                Delayed = delayed;
                Active = active;
            }
            public string Passive;
            public string Delayed;
            public string Active;
        }
        /// <summary>
        /// For RELAY and INTERNALEC, the On and Off labels swap with onActive. True gives
        /// Passive=Off and Active=On, false gives Passive=On and Active=Off, and the delayed label
        /// sits in the middle either way. PROCESS1 passes the user's texts through as they are,
        /// nulls included. Every other transducer gets three empty strings.
        /// </summary>
        private DigitalStates GetDigitalStates() {
            string on;
            string active;
            string delayed;
            switch (((NodeDetailsEx2)details).transducer) {
                case Transducer.RELAY:
                case Transducer.INTERNALEC:
                    on = TextRepository.Instance.GetText("DigitalState.On.Text");
                    // The variable named active holds the Off label; the onActive check below
                    // decides which field receives it.
                    active = TextRepository.Instance.GetText("DigitalState.Off.Text");
                    delayed = TextRepository.Instance.GetText("DigitalState.Delayed.Text");
                    if (((NodeDetailsEx2)details).onActive)
                        return new DigitalStates(active, delayed, on);
                    else
                        return new DigitalStates(on, delayed, active);
                case Transducer.PROCESS1:
                    return new DigitalStates(((NodeDetailsEx2)details).passiveText,
                                             ((NodeDetailsEx2)details).delayedText,
                                             ((NodeDetailsEx2)details).activeText);
                default:
                    return new DigitalStates("", "", "");
            }
        }
        /// <summary>
        /// Fixed labels with an empty delayed state. The active text comes from a shared
        /// _Client.Common key instead of a DigitalState key.
        /// </summary>
        private DigitalStates GetSimsLogicStates() {
            return new DigitalStates(TextRepository.Instance.GetText("DigitalState.Passive.Text"), "",
                                     TextRepository.Instance.GetText("_Client.Common.Active.Text"));
        }
        /// <summary>
        /// Phase measurements and the listed status, alarm, relay and binary names get no detector
        /// suffix. Otherwise the detector maps to a text key: DC and CW share the peak label, and
        /// PEAK and AC share the peak-to-peak label. Any unlisted detector gives "".
        /// </summary>
        private string GetDetectorType() {
            if (IsPhaseMeasurement ||
                ((NodeDetailsEx2)details).measName == MeasName.PEAKTOPEAK ||
                ((NodeDetailsEx2)details).measName == MeasName.RMS ||
                ((NodeDetailsEx2)details).measName == MeasName.KOMPLEXC ||
                ((NodeDetailsEx2)details).measName == MeasName.FALSE ||
                ((NodeDetailsEx2)details).measName == MeasName.POSITION ||
                ((NodeDetailsEx2)details).measName == MeasName.POTENTIALNI ||
                ((NodeDetailsEx2)details).measName == MeasName.DANGERSTART ||
                ((NodeDetailsEx2)details).measName == MeasName.DANGERPLUS ||
                ((NodeDetailsEx2)details).measName == MeasName.DANGERMINUS ||
                ((NodeDetailsEx2)details).measName == MeasName.DANGERTIMERMAX ||
                ((NodeDetailsEx2)details).measName == MeasName.ALERTSTART ||
                ((NodeDetailsEx2)details).measName == MeasName.ALERTPLUS ||
                ((NodeDetailsEx2)details).measName == MeasName.ALERTMINUS ||
                ((NodeDetailsEx2)details).measName == MeasName.ALERTTIMERMAX ||
                ((NodeDetailsEx2)details).measName == MeasName.RELAYPOSITION ||
                ((NodeDetailsEx2)details).measName == MeasName.BINARY ||
                ((NodeDetailsEx2)details).measName == MeasName.BINSTATUS ||
                ((NodeDetailsEx2)details).measName == MeasName.BINENABLED ||
                ((NodeDetailsEx2)details).measName == MeasName.SIMSSTATUS ||
                ((NodeDetailsEx2)details).measName == MeasName.TESTWARNING ||
                ((NodeDetailsEx2)details).measName == MeasName.TESTDANGER ||
                ((NodeDetailsEx2)details).measName == MeasName.TESTRELAY ||
                ((NodeDetailsEx2)details).measName == MeasName.ALARMSTATUS ||
                ((NodeDetailsEx2)details).measName == MeasName.AMPLALERTMODE ||
                ((NodeDetailsEx2)details).measName == MeasName.RATIONORMALIZED ||
                ((NodeDetailsEx2)details).measName == MeasName.SIMSQSTATUS)
                return "";
            else
                switch (((NodeDetailsEx2)details).detector) {
                    case Detector.RMS:
                        return TextRepository.Instance.GetText("Detector.RMS.Text");
                    case Detector.DC:
                    case Detector.CW:
                        return TextRepository.Instance.GetText("Detector.Peak.Text");
                    case Detector.PEAK:
                    case Detector.AC:
                        return TextRepository.Instance.GetText("Detector.PeakPeak.Text");
                    case Detector.KOMPLEX:
                        return TextRepository.Instance.GetText("Detector.Smax.Text");
                    case Detector.MAXXY:
                        return TextRepository.Instance.GetText("Detector.Maxxyp.Text");
                    case Detector.MAXXYPP:
                        return TextRepository.Instance.GetText("Detector.Maxxypp.Text");
                    case Detector.MAXXY1:
                        return TextRepository.Instance.GetText("Detector.Maxxyrms.Text");
                    case Detector.CREST:
                        return TextRepository.Instance.GetText("Detector.CrestFactor.Text");
                    default:
                        return "";
                }
        }
        /// <summary>
        /// Must select the same slot as the switch in GetUserUnit; otherwise GetAnyUnit could send
        /// a node to GetUserUnit and get back "".
        /// </summary>
        private bool userUnitDefined() {
            switch (((NodeDetailsEx2)details).integration) {
                case Integration.SINGLE_INTEGRATION:
                    return ((NodeDetailsEx2)details).userUnit0 != null;
                case Integration.DOUBLE_INTEGRATION:
                    return ((NodeDetailsEx2)details).userUnit1 != null;
                case Integration.TRIPPLE_INTEGRATION:
                    return ((NodeDetailsEx2)details).userUnit2 != null;
                default:
                    return ((NodeDetailsEx2)details).userUnit != null;
            }

        }

        /// <summary>
        /// Compared exactly, and case-sensitively, with compUnit in IsCalculatedRpm.
        /// </summary>
        private static readonly List<string> rpmUnits = new List<string>() { "rpm", "cpm", "Hz", "s", "ms" };
        /// <summary>
        /// The allowed denominators of the parsed sensitivity unit for IsPrimaryDCMeasurement.
        /// </summary>
        private static readonly List<string> sensitivityUnitDenom = new List<string>() { "µm", "mm", "mil" };

        /// <summary>
        /// The row is (int)transducer and the column is the integration position chosen in
        /// GetPhysParam. Each entry supplies the name inside the PhysParam.&lt;name&gt;.Text
        /// resource key, and PP_UNDEFINED marks combinations that have no name.
        /// </summary>
        private static PhysParam[,] physParamTable = new PhysParam[28, 3]
        {{PhysParam.PP_RADIAL_ACC, PhysParam.PP_RADIAL_VEL, PhysParam.PP_RADIAL_DISP},
         {PhysParam.PP_AXIAL_ACC, PhysParam.PP_AXIAL_VEL, PhysParam.PP_AXIAL_DISP},
         {PhysParam.PP_X_ACC, PhysParam.PP_X_VEL, PhysParam.PP_X_DISP},
         {PhysParam.PP_Y_ACC, PhysParam.PP_Y_VEL, PhysParam.PP_Y_DISP},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_RADIAL_VIB, PhysParam.PP_RADIAL_POS, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_AXIAL_VIB, PhysParam.PP_AXIAL_POS, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_X_VIB, PhysParam.PP_X_POS, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_Y_VIB, PhysParam.PP_Y_POS, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_ROTATIONAL_SPEED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_AXIAL_VIB, PhysParam.PP_AXIAL_POS, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_TEMPERATURE, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_MACHINE_DRIVE, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_TURNING_DRIVE, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_DANGER_RELAY_POS, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_ALERT_RELAY_POS, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_MA_ST_RELAY_POS, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_TRIP_RELAY_POS, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_PRESSURE, PhysParam.PP_PRESSURE, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED},
         {PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED, PhysParam.PP_UNDEFINED}
         };

        /// <summary>
        /// Uses the same 28×3 indexing as physParamTable. Its class picks the slot in the unit
        /// arrays in GetUnit and the ParameterClass in GetMeasurementParameter. Its rows do not
        /// mirror physParamTable cell for cell: row 15, column 0 is PP_CL_TEMP here but
        /// PP_UNDEFINED there.
        /// </summary>
        private static PhysParamClass[,] physParamClassTable = new PhysParamClass[28, 3]{
            {PhysParamClass.PP_CL_ACC_LIN, PhysParamClass.PP_CL_VEL_LIN, PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_ACC_LIN, PhysParamClass.PP_CL_VEL_LIN, PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_ACC_LIN, PhysParamClass.PP_CL_VEL_LIN, PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_ACC_LIN, PhysParamClass.PP_CL_VEL_LIN, PhysParamClass.PP_CL_DISPL},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB, PhysParamClass.PP_CL_POS, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB, PhysParamClass.PP_CL_POS, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB, PhysParamClass.PP_CL_POS, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB, PhysParamClass.PP_CL_POS, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_ROT, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_VIB, PhysParamClass.PP_CL_POS, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_TEMP, PhysParamClass.PP_CL_TEMP, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_NONE, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_PRESS, PhysParamClass.PP_CL_PRESS, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED},
            {PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED, PhysParamClass.PP_CL_UNDEFINED}
            };
        /// <summary>
        /// Written as a side effect of the unit helpers and read by IsDbUnit. It holds the outcome
        /// of the most recent unit computation, not a fixed property of the node.
        /// </summary>
        private bool isDbUnit;
        /// <summary>
        /// Compared with compUnit by exact string equality in IsPrimaryDCMeasurement.
        /// </summary>
        private const String voltUnit = "V";

        /// <summary>
        /// The values GetMeasurementParameter can return. None covers a missing tree element or
        /// measurement type, the CUSTOM transducer, and table classes that have no mapping.
        /// </summary>
        public enum ParameterClass {
            None,
            Acceleration,
            Velocity,
            Displacement,
            Vibration,
            Position,
            Phase,
            Temperature,
            Pressure,
            RotationalSpeed,
            UserText,
            ComputedMeasurement,
            PrimaryMeasurement,
            AdaptedMeasurement,
            CmmComputedMeasurement
        }
        /// <summary>
        /// Pairs a measurement name with a fixed unit that takes precedence over the unit derived
        /// from the tables.
        /// </summary>
        private struct MeasUnit {
            public MeasName measName;
            public PhysUnit unitNo;
            public MeasUnit(MeasName measName, PhysUnit unitNo) {
                this.measName = measName;
                this.unitNo = unitNo;
            }
        }
        /// <summary>
        /// Scanned in order, with the first match winning, and each name appears once. It supplies
        /// the degree-based Phase class, the dB flag and the unit overrides.
        /// </summary>
        private static MeasUnit[] measUnitTable =
            {new MeasUnit(MeasName.PHASEACCYSIDEA, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASEAXIALSIDEA, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASERADIALSIDEA, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASEVELYSIDEA, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASEAXIALIE, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASEACCYSIDEB, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASEAXIALSIDEB, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASERADIALSIDEB, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PHASEVELYSIDEB, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.OVERALLPHASEALERT, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.XPX1PH, PhysUnit.UNIT_DEGREE),
            new MeasUnit(MeasName.PEAKTOPEAK, PhysUnit.UNIT_DB),
            new MeasUnit(MeasName.RMS, PhysUnit.UNIT_DB),
            new MeasUnit(MeasName.KOMPLEXC, PhysUnit.UNIT_NONE),
            new MeasUnit(MeasName.FALSE, PhysUnit.UNIT_NONE)};
        /// <summary>
        /// Indexed by (int)PhysParamClass. The three arrays share positions; for example, position
        /// 1 holds UNIT_METER_S2, UNIT_METER_S2_2 and UNIT_METER_S2_2_S2. A new class therefore
        /// needs an entry at the same place in all three.
        /// </summary>
        private static PhysUnit[] currentUnit =
            {PhysUnit.UNIT_NONE, PhysUnit.UNIT_METER_S2, PhysUnit.UNIT_METER_S2, PhysUnit.UNIT_METER_S,
             PhysUnit.UNIT_METER_S, PhysUnit.UNIT_METER, PhysUnit.UNIT_METER, PhysUnit.UNIT_METER,
             PhysUnit.UNIT_CELCIUS, PhysUnit.UNIT_PASCAL, PhysUnit.UNIT_RPM, PhysUnit.UNIT_NONE};
        private static PhysUnit[] currentUnitSq =
            {PhysUnit.UNIT_NONE, PhysUnit.UNIT_METER_S2_2, PhysUnit.UNIT_METER_S2_2, PhysUnit.UNIT_METER_S_2,
             PhysUnit.UNIT_METER_S_2, PhysUnit.UNIT_METER_2, PhysUnit.UNIT_METER_2, PhysUnit.UNIT_METER_2,
             PhysUnit.UNIT_CELCIUS_2, PhysUnit.UNIT_PASCAL_2, PhysUnit.UNIT_RPM_2, PhysUnit.UNIT_NONE};
        private static PhysUnit[] currentUnitSqS2 =
            {PhysUnit.UNIT_NONE, PhysUnit.UNIT_METER_S2_2_S2, PhysUnit.UNIT_METER_S2_2_S2,
             PhysUnit.UNIT_METER_S_2_S2, PhysUnit.UNIT_METER_S_2_S2, PhysUnit.UNIT_METER_2_S2, PhysUnit.UNIT_METER_2_S2,
             PhysUnit.UNIT_METER_2_S2, PhysUnit.UNIT_CELCIUS_2_S2, PhysUnit.UNIT_PASCAL_2_S2, PhysUnit.UNIT_RPM_2_S2,
             PhysUnit.UNIT_NONE};

    }
}
