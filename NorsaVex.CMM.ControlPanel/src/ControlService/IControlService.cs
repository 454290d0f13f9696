namespace NorsaVex.CMM.ControlPanel.ControlService {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ControlService.IControlService", CallbackContract=typeof(IControlServiceCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IControlService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/RegisterClient", ReplyAction="http://tempuri.org/IControlService/RegisterClientResponse")]
        bool RegisterClient(string identifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/RegisterClient", ReplyAction="http://tempuri.org/IControlService/RegisterClientResponse")]
        System.Threading.Tasks.Task<bool> RegisterClientAsync(string identifier);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/ShowMeasStatus", ReplyAction="http://tempuri.org/IControlService/ShowMeasStatusResponse")]
        string ShowMeasStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/GetMeasuringState", ReplyAction="http://tempuri.org/IControlService/GetMeasuringStateResponse")]
        NorsaVex.CMM.ControlPanel.ControlService.CmmMeasuringState GetMeasuringState();

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IControlService/SetMeasuring")]
        void SetMeasuring(NorsaVex.CMM.ControlPanel.ControlService.CmmMeasuringState measuringState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/SetStatisticsCollection", ReplyAction="http://tempuri.org/IControlService/SetStatisticsCollectionResponse")]
        void SetStatisticsCollection(bool active);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/GetStatisticsCollection", ReplyAction="http://tempuri.org/IControlService/GetStatisticsCollectionResponse")]
        bool GetStatisticsCollection();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/GetMachineStateStatistics", ReplyAction="http://tempuri.org/IControlService/GetMachineStateStatisticsResponse")]
        NorsaVex.CMM.ControlPanel.ControlService.MeasurementStatisticsCollectorMachineStateValue[] GetMachineStateStatistics();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/GetStatistics", ReplyAction="http://tempuri.org/IControlService/GetStatisticsResponse")]
        NorsaVex.CMM.ControlPanel.ControlService.MeasuremenetStatistics[] GetStatistics();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IControlServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/SendMessage", ReplyAction="http://tempuri.org/IControlService/SendMessageResponse")]
        bool SendMessage(string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IControlService/AliveRequest", ReplyAction="http://tempuri.org/IControlService/AliveRequestResponse")]
        void AliveRequest();

        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IControlService/BroadcastToClient")]
        void BroadcastToClient(NorsaVex.CMM.ControlPanel.ControlService.EventStateData eventStateData);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MeasStateType", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CMM")]
    public enum MeasStateType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = -2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Stopped = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceStarted = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceRestarting = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JustRestarting = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pending = 100,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="StateInitiator", Namespace="http://schemas.datacontract.org/2004/07/NorsaVex.CMM.ControlService")]
    public enum StateInitiator : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmService = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmPanel = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CmmApp = 3,
    }
}
