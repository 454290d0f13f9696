namespace NorsaVex.CMM.ControlService {
    using System;
    using System.ServiceModel;
    using System.Collections.Generic;


    /// <summary>
    /// Defines a contracts between a Control Service and a Control Service Client (Panel or App).
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required,
        CallbackContract = typeof(ISubscriberCallback))]
    public interface IControlService {
        /// <summary>
        /// A CLR event is not an operation contract, so WCF does not expose it to remote clients;
        /// it is seen only by in-process callers.
        /// </summary>
        event EventHandler<CmmMeasuringState> OnChangeMeasureingMode;

        /// <summary>
        /// The methods allows and Operator to register the client in the service
        /// after the a client is successfully registered if can call operation request on the service interface.
        /// </summary>
        /// <param name="identifier">An unique string assigned to the client</param>
        [OperationContract]
        bool RegisterClient(string identifier);

        /// <summary>
        /// Allows any client to display the current service status string and 
        /// take this string from the service MeasStatus property 
        /// </summary>
        [OperationContract]
        string ShowMeasStatus();

        /// <summary>
        /// Retrieves the CMM  measuring state from the control service.
        /// </summary>
        /// <returns>See <see cref="CmmMeasuringState"/> enum.</returns>
        [OperationContract]
        CmmMeasuringState GetMeasuringState();

        /// <summary>
        /// Changes a control service measuring mode.
        /// </summary>
        /// <param name="measuringState">A state to set.</param>
        [OperationContract(IsOneWay = true)]
        void SetMeasuring(CmmMeasuringState measuringState);

        /// <summary>
        /// De(Activate) statistics collection components
        /// </summary>
        [OperationContract]
        void SetStatisticsCollection(bool active);

        /// <summary>
        /// Returns whether statistics collection is currently active, as set through
        /// SetStatisticsCollection.
        /// </summary>
        [OperationContract]
        bool GetStatisticsCollection();

        [OperationContract]
        List<NorsaVex.CMM.Common.MeasurementStatisticsCollector.MachineStateValue> GetMachineStateStatistics();

        /// <summary>
        /// The type name is spelled MeasuremenetStatistics and must be used as written.
        /// </summary>
        [OperationContract]
        List<NorsaVex.CMM.Common.MeasuremenetStatistics> GetStatistics();   
    }

    /// <summary>
    /// Defines contracts between a Control Service and a subscribed client they require callback for.
    /// </summary>
    [ServiceContract]
    public interface ISubscriberCallback {
        /// <summary>
        /// A two-way callback, so the service waits for the client's reply to each message.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool SendMessage(string name);

        /// <summary>
        /// The methood allows a control service to check a registered client is still alive.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void AliveRequest();

        /// <summary>
        /// One-way, so the service gets no reply or fault from the client.
        /// </summary>
        [OperationContract(IsOneWay=true)]
        void BroadcastToClient(EventStateData eventStateData);
    }

    /// <summary>
    /// Identifies the party that caused a state change.
    /// </summary>
    public enum StateInitiator {
        Unknown,
        CmmService,
        CmmPanel,
        CmmApp
    }

}
