namespace NorsaVex.CMM.ControlPanel.ControlService {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    // Client side of the CMM control service (NorsaVex.CMM.ControlService.IControlService): the
    // data contracts carry the names and namespaces of the service's types.

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CmmMeasuringState", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CMM.ControlService")]
    public partial class CmmMeasuringState : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private NorsaVex.CMM.ControlPanel.ControlService.MeasStateType CurrentStateField;
        
        private NorsaVex.CMM.ControlPanel.ControlService.StateInitiator InitiatorField;
        
        private NorsaVex.CMM.ControlPanel.ControlService.MeasStateType TargetStateField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NorsaVex.CMM.ControlPanel.ControlService.MeasStateType CurrentState {
            get { return this.CurrentStateField; }
            set { this.CurrentStateField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NorsaVex.CMM.ControlPanel.ControlService.StateInitiator Initiator {
            get { return this.InitiatorField; }
            set { this.InitiatorField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NorsaVex.CMM.ControlPanel.ControlService.MeasStateType TargetState {
            get { return this.TargetStateField; }
            set { this.TargetStateField = value; }
        }

        public override string ToString() {
            return string.Format("Current State: {0} Target State: {1} Initiator: {2}", CurrentState, TargetState, Initiator);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EventStateData", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CMM.ControlService")]
    public partial class EventStateData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string ClientNameField;
        
        private NorsaVex.CMM.ControlPanel.ControlService.CmmMeasuringState MeasuringStateField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientName {
            get { return this.ClientNameField; }
            set { this.ClientNameField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public NorsaVex.CMM.ControlPanel.ControlService.CmmMeasuringState MeasuringState {
            get { return this.MeasuringStateField; }
            set { this.MeasuringStateField = value; }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MeasuremenetStatistics", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CMM.Common")]
    public partial class MeasuremenetStatistics : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong AcceptedDuration;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong AmplitudeTrigger;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Duration;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong IntervalTrigger;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong MoDTrigger;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong NumberOfAcceptedResults;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong NumberOfRejectedResults;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong NumberOfResults;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong SpeedTrigger;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Started;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Starts;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Stopped;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MeasurementStatisticsCollector.MachineStateValue", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CMM.Common")]
    [System.SerializableAttribute()]
    public partial class MeasurementStatisticsCollectorMachineStateValue : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public ulong ActiveInMilliseconds;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool IsActive;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string MachineName;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Name;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IControlServiceChannel : NorsaVex.CMM.ControlPanel.ControlService.IControlService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ControlServiceClient : System.ServiceModel.DuplexClientBase<NorsaVex.CMM.ControlPanel.ControlService.IControlService>, NorsaVex.CMM.ControlPanel.ControlService.IControlService {
        
        public ControlServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ControlServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ControlServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool RegisterClient(string identifier) {
            return base.Channel.RegisterClient(identifier);
        }
        
        public System.Threading.Tasks.Task<bool> RegisterClientAsync(string identifier) {
            return base.Channel.RegisterClientAsync(identifier);
        }
        
        public string ShowMeasStatus() {
            return base.Channel.ShowMeasStatus();
        }
        
        public NorsaVex.CMM.ControlPanel.ControlService.CmmMeasuringState GetMeasuringState() {
            return base.Channel.GetMeasuringState();
        }
        
        public void SetMeasuring(NorsaVex.CMM.ControlPanel.ControlService.CmmMeasuringState measuringState) {
            base.Channel.SetMeasuring(measuringState);
        }
        
        public void SetStatisticsCollection(bool active) {
            base.Channel.SetStatisticsCollection(active);
        }
        
        public bool GetStatisticsCollection() {
            return base.Channel.GetStatisticsCollection();
        }
        
        public NorsaVex.CMM.ControlPanel.ControlService.MeasurementStatisticsCollectorMachineStateValue[] GetMachineStateStatistics() {
            return base.Channel.GetMachineStateStatistics();
        }
        
        public NorsaVex.CMM.ControlPanel.ControlService.MeasuremenetStatistics[] GetStatistics() {
            return base.Channel.GetStatistics();
        }
    }
}
