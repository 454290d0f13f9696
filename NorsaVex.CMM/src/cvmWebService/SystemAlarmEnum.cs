namespace NorsaVex.CMM.cvmWebService {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="http://norsavex.com/compass")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1064.2")]
    [System.SerializableAttribute()]
    public enum SystemAlarmEnum {
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-NoAlarm")]
        CSANoAlarm,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SystemAlarm")]
        CSASystemAlarm,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-GeneralAlarm")]
        CSAGeneralAlarm,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-Panic")]
        CSAPanic,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OutOfMemory")]
        CSAOutOfMemory,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-InputFIFOWarnLevelReached")]
        CSAInputFIFOWarnLevelReached,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-InputFIFOMaxLevelReached")]
        CSAInputFIFOMaxLevelReached,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OutputFIFWarnLevelReached")]
        CSAOutputFIFWarnLevelReached,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OutputFIFOMaxLevelReached")]
        CSAOutputFIFOMaxLevelReached,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCBad")]
        CSAOPCBad,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCConfigError")]
        CSAOPCConfigError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCNotConnected")]
        CSAOPCNotConnected,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCDeviceFailure")]
        CSAOPCDeviceFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCSensorFailure")]
        CSAOPCSensorFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCLastKnown")]
        CSAOPCLastKnown,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCCommFailure")]
        CSAOPCCommFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCOutOfService")]
        CSAOPCOutOfService,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCServerConnectionFailure")]
        CSAOPCServerConnectionFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCServerConnectionLost")]
        CSAOPCServerConnectionLost,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCSetHighLowEUFailure")]
        CSAOPCSetHighLowEUFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCAddGroupFailure")]
        CSAOPCAddGroupFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCAddItemFailure")]
        CSAOPCAddItemFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCAdviceCallbackFailure")]
        CSAOPCAdviceCallbackFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-OPCUnknownFailure")]
        CSAOPCUnknownFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-InvalidOpcValue")]
        CSAInvalidOpcValue,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-ArrayDimensionMismatch")]
        CSAArrayDimensionMismatch,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-ArrayLineCountMismatch")]
        CSAArrayLineCountMismatch,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-FormulaRangeOverflow")]
        CSAFormulaRangeOverflow,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-FormulaInvalid")]
        CSAFormulaInvalid,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorFailure")]
        CSASampleProcessorFailure,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSystemException")]
        CSASampleProcessorSystemException,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorOutOfMemory")]
        CSASampleProcessorOutOfMemory,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSampleTimeout")]
        CSASampleProcessorSampleTimeout,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSamplePacketCorrupt")]
        CSASampleProcessorSamplePacketCorrupt,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalEnumParam")]
        CSASampleProcessorIllegalEnumParam,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalCountParam")]
        CSASampleProcessorIllegalCountParam,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalFloatParam")]
        CSASampleProcessorIllegalFloatParam,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalParam")]
        CSASampleProcessorIllegalParam,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSoftwareError")]
        CSASampleProcessorSoftwareError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalSpeed")]
        CSASampleProcessorIllegalSpeed,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorExcessSpeedChange")]
        CSASampleProcessorExcessSpeedChange,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorUnsettled")]
        CSASampleProcessorUnsettled,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorReceiverError")]
        CSASampleProcessorReceiverError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorMaxICOMClients")]
        CSASampleProcessorMaxICOMClients,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorMaxStreams")]
        CSASampleProcessorMaxStreams,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorClientError")]
        CSASampleProcessorClientError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorConnectError")]
        CSASampleProcessorConnectError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorStreamStatusNOk")]
        CSASampleProcessorStreamStatusNOk,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorTriggerStatusNOk")]
        CSASampleProcessorTriggerStatusNOk,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSensorStatusNok")]
        CSASampleProcessorSensorStatusNok,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorBufferOverflow")]
        CSASampleProcessorBufferOverflow,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorDataLost")]
        CSASampleProcessorDataLost,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSyncLost")]
        CSASampleProcessorSyncLost,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorTriggerTimeout")]
        CSASampleProcessorTriggerTimeout,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalSensorType")]
        CSASampleProcessorIllegalSensorType,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorIllegalDimension")]
        CSASampleProcessorIllegalDimension,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorICOMRequestError")]
        CSASampleProcessorICOMRequestError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorICOMPacketError")]
        CSASampleProcessorICOMPacketError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorICOMOverrun")]
        CSASampleProcessorICOMOverrun,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorMissingSyncPulse")]
        CSASampleProcessorMissingSyncPulse,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SampleProcessorSMMTransmitError")]
        CSASampleProcessorSMMTransmitError,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-SetupInconsistentWithSM")]
        CSASetupInconsistentWithSM,
        
        /// <remarks/>
        [System.Xml.Serialization.SoapEnumAttribute("CSA-No-Of-SystemAlarms")]
        CSANoOfSystemAlarms,
    }
}
