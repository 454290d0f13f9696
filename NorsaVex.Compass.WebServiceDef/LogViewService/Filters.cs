namespace NorsaVex.Compass.WebServiceDef.LogViewService {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class Filters {
        
        private string[] databaseNamesField;
        
        private unidbchar nodeNameField;
        
        private bool relayExtraField;
        
        private MachineState[] machineStatesField;
        
        private bool onlineContinuousField;
        
        private bool onlineIntermittentField;
        
        private bool offlineField;
        
        private bool computedField;
        
        private bool simsPrimField;
        
        private bool cmmField;
        
        private bool primaryField;
        
        private bool vimPrimField;
        
        private bool vimCmmField;
        
        private bool undefinedField;
        
        private MeasName[] measNamesField;
        
        private AlarmKind alarmKindField;
        
        private AlarmCode alarmCodeField;
        
        private bool unackOrActiveField;
        
        private ActiveAlarm activeAlarmField;
        
        private Acknowledge acknowledgeField;
        
        private unidbchar userField;
        
        private unidbchar noteField;
        
        private bool lockField;
        
        private bool soundField;
        
        private TimeSpec timeSpecField;

        public Filters() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] databaseNames {
            get {
                return this.databaseNamesField;
            }
            set {
                this.databaseNamesField = value;
            }
        }
        
        /// <remarks/>
        public unidbchar nodeName {
            get {
                return this.nodeNameField;
            }
            set {
                this.nodeNameField = value;
            }
        }
        
        /// <remarks/>
        public bool relayExtra {
            get {
                return this.relayExtraField;
            }
            set {
                this.relayExtraField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public MachineState[] machineStates {
            get {
                return this.machineStatesField;
            }
            set {
                this.machineStatesField = value;
            }
        }
        
        /// <remarks/>
        public bool onlineContinuous {
            get {
                return this.onlineContinuousField;
            }
            set {
                this.onlineContinuousField = value;
            }
        }
        
        /// <remarks/>
        public bool onlineIntermittent {
            get {
                return this.onlineIntermittentField;
            }
            set {
                this.onlineIntermittentField = value;
            }
        }
        
        /// <remarks/>
        public bool offline {
            get {
                return this.offlineField;
            }
            set {
                this.offlineField = value;
            }
        }
        
        /// <remarks/>
        public bool computed {
            get {
                return this.computedField;
            }
            set {
                this.computedField = value;
            }
        }
        
        /// <remarks/>
        public bool simsPrim {
            get {
                return this.simsPrimField;
            }
            set {
                this.simsPrimField = value;
            }
        }
        
        /// <remarks/>
        public bool cmm {
            get {
                return this.cmmField;
            }
            set {
                this.cmmField = value;
            }
        }
        
        /// <remarks/>
        public bool primary {
            get {
                return this.primaryField;
            }
            set {
                this.primaryField = value;
            }
        }
        
        /// <remarks/>
        public bool vimPrim {
            get {
                return this.vimPrimField;
            }
            set {
                this.vimPrimField = value;
            }
        }
        
        /// <remarks/>
        public bool vimCmm {
            get {
                return this.vimCmmField;
            }
            set {
                this.vimCmmField = value;
            }
        }
        
        /// <remarks/>
        public bool undefined {
            get {
                return this.undefinedField;
            }
            set {
                this.undefinedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public MeasName[] measNames {
            get {
                return this.measNamesField;
            }
            set {
                this.measNamesField = value;
            }
        }
        
        /// <remarks/>
        public AlarmKind alarmKind {
            get {
                return this.alarmKindField;
            }
            set {
                this.alarmKindField = value;
            }
        }
        
        /// <remarks/>
        public AlarmCode alarmCode {
            get {
                return this.alarmCodeField;
            }
            set {
                this.alarmCodeField = value;
            }
        }
        
        /// <remarks/>
        public bool unackOrActive {
            get {
                return this.unackOrActiveField;
            }
            set {
                this.unackOrActiveField = value;
            }
        }
        
        /// <remarks/>
        public ActiveAlarm activeAlarm {
            get {
                return this.activeAlarmField;
            }
            set {
                this.activeAlarmField = value;
            }
        }
        
        /// <remarks/>
        public Acknowledge acknowledge {
            get {
                return this.acknowledgeField;
            }
            set {
                this.acknowledgeField = value;
            }
        }
        
        /// <remarks/>
        public unidbchar user {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
        
        /// <remarks/>
        public unidbchar note {
            get {
                return this.noteField;
            }
            set {
                this.noteField = value;
            }
        }
        
        /// <remarks/>
        public bool @lock {
            get {
                return this.lockField;
            }
            set {
                this.lockField = value;
            }
        }
        
        /// <remarks/>
        public bool sound {
            get {
                return this.soundField;
            }
            set {
                this.soundField = value;
            }
        }
        
        /// <remarks/>
        public TimeSpec timeSpec {
            get {
                return this.timeSpecField;
            }
            set {
                this.timeSpecField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class unidbchar {
        
        private string unicharField;
        
        private string dbcharField;

        public unidbchar() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string unichar {
            get {
                return this.unicharField;
            }
            set {
                this.unicharField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string dbchar {
            get {
                return this.dbcharField;
            }
            set {
                this.dbcharField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class CurMachineState {
        
        private string nodekeyField;
        
        private MachineState machineStateField;

        public CurMachineState() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string nodekey {
            get {
                return this.nodekeyField;
            }
            set {
                this.nodekeyField = value;
            }
        }
        
        /// <remarks/>
        public MachineState machineState {
            get {
                return this.machineStateField;
            }
            set {
                this.machineStateField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class TrafficChange {
        
        private string nodeKeyField;
        
        private NodeAlarmState alertAlarmField;
        
        private NodeAlarmState dangerAlarmField;
        
        private NodeAlarmState systemAlarmField;

        public TrafficChange() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string nodeKey {
            get {
                return this.nodeKeyField;
            }
            set {
                this.nodeKeyField = value;
            }
        }
        
        /// <remarks/>
        public NodeAlarmState alertAlarm {
            get {
                return this.alertAlarmField;
            }
            set {
                this.alertAlarmField = value;
            }
        }
        
        /// <remarks/>
        public NodeAlarmState dangerAlarm {
            get {
                return this.dangerAlarmField;
            }
            set {
                this.dangerAlarmField = value;
            }
        }
        
        /// <remarks/>
        public NodeAlarmState systemAlarm {
            get {
                return this.systemAlarmField;
            }
            set {
                this.systemAlarmField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class TrafficDelta {
        
        private DeltaStatus newDeltaStatusField;
        
        private TrafficChange[] trafficChangesField;

        public TrafficDelta() {
        }

        /// <remarks/>
        public DeltaStatus newDeltaStatus {
            get {
                return this.newDeltaStatusField;
            }
            set {
                this.newDeltaStatusField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public TrafficChange[] trafficChanges {
            get {
                return this.trafficChangesField;
            }
            set {
                this.trafficChangesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class DeltaStatus {
        
        private string databaseField;
        
        private bool initializeField;
        
        private bool plantEnableField;
        
        private double maxSetupDateField;
        
        private int mosCountField;
        
        private double maxAlarmDateField;
        
        private int maxAlarmNoField;
        
        private double maxAckTimeField;
        
        private int activeCountField;
        
        private int activeMinAlarmNoField;
        
        private int activeMaxAlarmNoField;

        public DeltaStatus() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string database {
            get {
                return this.databaseField;
            }
            set {
                this.databaseField = value;
            }
        }
        
        /// <remarks/>
        public bool initialize {
            get {
                return this.initializeField;
            }
            set {
                this.initializeField = value;
            }
        }
        
        /// <remarks/>
        public bool plantEnable {
            get {
                return this.plantEnableField;
            }
            set {
                this.plantEnableField = value;
            }
        }
        
        /// <remarks/>
        public double maxSetupDate {
            get {
                return this.maxSetupDateField;
            }
            set {
                this.maxSetupDateField = value;
            }
        }
        
        /// <remarks/>
        public int mosCount {
            get {
                return this.mosCountField;
            }
            set {
                this.mosCountField = value;
            }
        }
        
        /// <remarks/>
        public double maxAlarmDate {
            get {
                return this.maxAlarmDateField;
            }
            set {
                this.maxAlarmDateField = value;
            }
        }
        
        /// <remarks/>
        public int maxAlarmNo {
            get {
                return this.maxAlarmNoField;
            }
            set {
                this.maxAlarmNoField = value;
            }
        }
        
        /// <remarks/>
        public double maxAckTime {
            get {
                return this.maxAckTimeField;
            }
            set {
                this.maxAckTimeField = value;
            }
        }
        
        /// <remarks/>
        public int activeCount {
            get {
                return this.activeCountField;
            }
            set {
                this.activeCountField = value;
            }
        }
        
        /// <remarks/>
        public int activeMinAlarmNo {
            get {
                return this.activeMinAlarmNoField;
            }
            set {
                this.activeMinAlarmNoField = value;
            }
        }
        
        /// <remarks/>
        public int activeMaxAlarmNo {
            get {
                return this.activeMaxAlarmNoField;
            }
            set {
                this.activeMaxAlarmNoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class NodeState {
        
        private string nodeKeyField;
        
        private bool enableField;
        
        private NodeAlarmState alertAlarmField;
        
        private NodeAlarmState dangerAlarmField;
        
        private NodeAlarmState systemAlarmField;

        public NodeState() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string nodeKey {
            get {
                return this.nodeKeyField;
            }
            set {
                this.nodeKeyField = value;
            }
        }
        
        /// <remarks/>
        public bool enable {
            get {
                return this.enableField;
            }
            set {
                this.enableField = value;
            }
        }
        
        /// <remarks/>
        public NodeAlarmState alertAlarm {
            get {
                return this.alertAlarmField;
            }
            set {
                this.alertAlarmField = value;
            }
        }
        
        /// <remarks/>
        public NodeAlarmState dangerAlarm {
            get {
                return this.dangerAlarmField;
            }
            set {
                this.dangerAlarmField = value;
            }
        }
        
        /// <remarks/>
        public NodeAlarmState systemAlarm {
            get {
                return this.systemAlarmField;
            }
            set {
                this.systemAlarmField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class MeasurementNode {
        
        private MeasName measNameField;
        
        private MonExt monExtField;
        
        private bool continuousField;
        
        private NodeLine nodeLineField;
        
        private string physParField;

        public MeasurementNode() {
        }

        /// <remarks/>
        public MeasName measName {
            get {
                return this.measNameField;
            }
            set {
                this.measNameField = value;
            }
        }
        
        /// <remarks/>
        public MonExt monExt {
            get {
                return this.monExtField;
            }
            set {
                this.monExtField = value;
            }
        }
        
        /// <remarks/>
        public bool continuous {
            get {
                return this.continuousField;
            }
            set {
                this.continuousField = value;
            }
        }
        
        /// <remarks/>
        public NodeLine nodeLine {
            get {
                return this.nodeLineField;
            }
            set {
                this.nodeLineField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string physPar {
            get {
                return this.physParField;
            }
            set {
                this.physParField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class PlantNode {
        
        private bool passiveField;
        
        private bool disabledField;

        public PlantNode() {
        }

        /// <remarks/>
        public bool passive {
            get {
                return this.passiveField;
            }
            set {
                this.passiveField = value;
            }
        }
        
        /// <remarks/>
        public bool disabled {
            get {
                return this.disabledField;
            }
            set {
                this.disabledField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class PlantTreeNode {
        
        private string nodeNameField;
        
        private string[] upNodeNamesField;
        
        private string nodeKeyField;
        
        private string fatherKeyField;
        
        private NodeType kindField;
        
        private NodeLine nodeLineField;
        
        private bool visibleField;
        
        private PlantNode plantNodeField;
        
        private MeasurementNode measNodeField;

        public PlantTreeNode() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string nodeName {
            get {
                return this.nodeNameField;
            }
            set {
                this.nodeNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string[] upNodeNames {
            get {
                return this.upNodeNamesField;
            }
            set {
                this.upNodeNamesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string nodeKey {
            get {
                return this.nodeKeyField;
            }
            set {
                this.nodeKeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string fatherKey {
            get {
                return this.fatherKeyField;
            }
            set {
                this.fatherKeyField = value;
            }
        }
        
        /// <remarks/>
        public NodeType kind {
            get {
                return this.kindField;
            }
            set {
                this.kindField = value;
            }
        }
        
        /// <remarks/>
        public NodeLine nodeLine {
            get {
                return this.nodeLineField;
            }
            set {
                this.nodeLineField = value;
            }
        }
        
        /// <remarks/>
        public bool visible {
            get {
                return this.visibleField;
            }
            set {
                this.visibleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public PlantNode plantNode {
            get {
                return this.plantNodeField;
            }
            set {
                this.plantNodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public MeasurementNode measNode {
            get {
                return this.measNodeField;
            }
            set {
                this.measNodeField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class CandidateInfo {
        
        private string keyField;
        
        private MeasName measNameField;
        
        private MonExt monExtField;

        public CandidateInfo() {
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        public MeasName measName {
            get {
                return this.measNameField;
            }
            set {
                this.measNameField = value;
            }
        }
        
        /// <remarks/>
        public MonExt monExt {
            get {
                return this.monExtField;
            }
            set {
                this.monExtField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    public class NodeDetailsEx2 {
        
        private NodeLine nodeLineField;
        
        private Transducer transducerField;
        
        private MeasName measNameField;
        
        private Integration integrationField;
        
        private Detector detectorField;
        
        private AmplitudeScale scaleField;
        
        private Weighting weightingField;
        
        private string compPhysParamField;
        
        private string userPhysParamField;
        
        private string userPhysParam0Field;
        
        private string userPhysParam1Field;
        
        private string userPhysParam2Field;
        
        private string compUnitField;
        
        private string userUnitField;
        
        private string userUnit0Field;
        
        private string userUnit1Field;
        
        private string userUnit2Field;
        
        private string formulaDescriptionField;
        
        private bool onActiveField;
        
        private string activeTextField;
        
        private string passiveTextField;

        private string delayedTextField;

        private string slashSrefKeyField;

        private float slashSrefMinField;

        private float slashSrefMaxField;

        private int spectrumLinesField;

        private bool spectrumTrackingField;

        private MeasName slashSrefMeasField;

        private string slashSmonKeyField;

        private MeasName slashSmonMeasField;

        private string tachoChannelKeyField;

        private string yChannelKeyField;
        
        private float sensorAngleField;

        private float sensitivityField;

        private float dCOffsetField;

        private string sensitivityUnitField;

        private string channelUnitField;

        public NodeDetailsEx2() {
        }

        /// <remarks/>
        public NodeLine nodeLine {
            get {
                return this.nodeLineField;
            }
            set {
                this.nodeLineField = value;
            }
        }
        
        /// <remarks/>
        public Transducer transducer {
            get {
                return this.transducerField;
            }
            set {
                this.transducerField = value;
            }
        }
        
        /// <remarks/>
        public MeasName measName {
            get {
                return this.measNameField;
            }
            set {
                this.measNameField = value;
            }
        }
        
        /// <remarks/>
        public Integration integration {
            get {
                return this.integrationField;
            }
            set {
                this.integrationField = value;
            }
        }
        
        /// <remarks/>
        public Detector detector {
            get {
                return this.detectorField;
            }
            set {
                this.detectorField = value;
            }
        }
        
        /// <remarks/>
        public AmplitudeScale scale {
            get {
                return this.scaleField;
            }
            set {
                this.scaleField = value;
            }
        }
        
        /// <remarks/>
        public Weighting weighting {
            get {
                return this.weightingField;
            }
            set {
                this.weightingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string compPhysParam {
            get {
                return this.compPhysParamField;
            }
            set {
                this.compPhysParamField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userPhysParam {
            get {
                return this.userPhysParamField;
            }
            set {
                this.userPhysParamField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userPhysParam0 {
            get {
                return this.userPhysParam0Field;
            }
            set {
                this.userPhysParam0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userPhysParam1 {
            get {
                return this.userPhysParam1Field;
            }
            set {
                this.userPhysParam1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userPhysParam2 {
            get {
                return this.userPhysParam2Field;
            }
            set {
                this.userPhysParam2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string compUnit {
            get {
                return this.compUnitField;
            }
            set {
                this.compUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userUnit {
            get {
                return this.userUnitField;
            }
            set {
                this.userUnitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userUnit0 {
            get {
                return this.userUnit0Field;
            }
            set {
                this.userUnit0Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userUnit1 {
            get {
                return this.userUnit1Field;
            }
            set {
                this.userUnit1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string userUnit2 {
            get {
                return this.userUnit2Field;
            }
            set {
                this.userUnit2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string formulaDescription {
            get {
                return this.formulaDescriptionField;
            }
            set {
                this.formulaDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public bool onActive {
            get {
                return this.onActiveField;
            }
            set {
                this.onActiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string activeText {
            get {
                return this.activeTextField;
            }
            set {
                this.activeTextField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string passiveText {
            get {
                return this.passiveTextField;
            }
            set {
                this.passiveTextField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string delayedText {
            get {
                return this.delayedTextField;
            }
            set {
                this.delayedTextField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string SlashSrefKey {
            get {
                return this.slashSrefKeyField;
            }
            set {
                this.slashSrefKeyField = value;
            }
        }

        /// <remarks/>
        public float SlashSrefMin {
            get {
                return this.slashSrefMinField;
            }
            set {
                this.slashSrefMinField = value;
            }
        }

        /// <remarks/>
        public float SlashSrefMax {
            get {
                return this.slashSrefMaxField;
            }
            set {
                this.slashSrefMaxField = value;
            }
        }

        /// <remarks/>
        public int SpectrumLines {
            get {
                return this.spectrumLinesField;
            }
            set {
                this.spectrumLinesField = value;
            }
        }

        /// <remarks/>
        public bool SpectrumTracking {
            get {
                return this.spectrumTrackingField;
            }
            set {
                this.spectrumTrackingField = value;
            }
        }

        /// <remarks/>
        public MeasName SlashSrefMeas {
            get {
                return this.slashSrefMeasField;
            }
            set {
                this.slashSrefMeasField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string SlashSmonKey {
            get {
                return this.slashSmonKeyField;
            }
            set {
                this.slashSmonKeyField = value;
            }
        }

        /// <remarks/>
        public MeasName SlashSmonMeas {
            get {
                return this.slashSmonMeasField;
            }
            set {
                this.slashSmonMeasField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string TachoChannelKey {
            get {
                return this.tachoChannelKeyField;
            }
            set {
                this.tachoChannelKeyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string YChannelKey {
            get {
                return this.yChannelKeyField;
            }
            set {
                this.yChannelKeyField = value;
            }
        }
        
        /// <remarks/>
        public float SensorAngle {
            get {
                return this.sensorAngleField;
            }
            set {
                this.sensorAngleField = value;
            }
        }

        /// <remarks/>
        public float Sensitivity {
            get {
                return this.sensitivityField;
            }
            set {
                this.sensitivityField = value;
            }
        }

        /// <remarks/>
        public float DCOffset {
            get {
                return this.dCOffsetField;
            }
            set {
                this.dCOffsetField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string SensitivityUnit {
            get {
                return this.sensitivityUnitField;
            }
            set {
                this.sensitivityUnitField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.SoapElementAttribute(IsNullable=true)]
        public string ChannelUnit {
            get {
                return this.channelUnitField;
            }
            set {
                this.channelUnitField = value;
            }
        }
    }
}
