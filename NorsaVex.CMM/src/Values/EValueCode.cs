/*
 * Value quality codes grouped into numeric bands by explicit anchors: Valid at 16 with the OPC
 * good and uncertain codes after it, Deactivated at 1008, System at 1024 starting the failure
 * codes including every SampleProcessor one, and General at 4096 for FIFO and setup codes. Members
 * between anchors count up implicitly, so inserting one shifts the rest of its band.
 */
namespace NorsaVex.CMM.Values
{
    public enum EValueCode
    {
        Undefined = 0,
        Valid = 16,
        OPCGood,
        OPCUncertain,
        /// <summary>
        /// 992 + 16 is 1008, which places Deactivated below System and outside the codes from 1024
        /// upward.
        /// </summary>
        Deactivated = 992 + 16,
        System = 1024,
        OPCBad,
        OPCConfigError,
        OPCNotConnected,
        OPCDeviceFailure,
        OPCSensorFailure,
        OPCLastKnown,
        OPCCommFailure,
        OPCOutOfService,
        OPCServerConnectionFailure,
        OPCServerConnectionLost,
        OPCSetHighEULowEUFailure,
        OPCAddGroupFailure,
        OPCAddItemFailure,
        OPCAdviceOPCCallbackFailure,
        OPCUnknownFailure,
        InvalidOpcValue,
        DimensionMismatch,
        LineCountMismatch,
        FormulaRangeOverflow,
        FormulaInvalid,
        /// <summary>
        /// Counting from System, SampleProcessorError is 1045, and the SampleProcessor codes run to
        /// SampleProcessorSMMTransmitError at 1076, well below General.
        /// </summary>
        SampleProcessorError,
        SampleProcessorSystemException,
        SampleProcessorOutOfMemory,
        SampleProcessorSampleTimeout,
        SampleProcessorSamplePacketCorrupt,
        SampleProcessorIllegalEnumParam,
        SampleProcessorIllegalCountParam,
        SampleProcessorIllegalFloatParam,
        SampleProcessorIllegalParam,
        SampleProcessorSoftwareError,
        SampleProcessorIllegalSpeed,
        SampleProcessorExcessSpeedChange,
        SampleProcessorUnsettled,
        SampleProcessorReceiverError,
        SampleProcessorMaxICOMClients,
        SampleProcessorMaxStreams,
        SampleProcessorClientError,
        SampleProcessorConnectError,
        SampleProcessorStreamStatusNOk,
        SampleProcessorTriggerStatusNOk,
        SampleProcessorSensorStatusNok,
        SampleProcessorBufferOverflow,
        SampleProcessorDataLost,
        SampleProcessorSyncLost,
        SampleProcessorTriggerTimeout,
        SampleProcessorIllegalSensorType,
        SampleProcessorIllegalDimension,
        SampleProcessorICOMRequestError,
        SampleProcessorICOMPacketError,
        SampleProcessorICOMOverrun,
        SampleProcessorMissingSyncPulse,
        SampleProcessorSMMTransmitError,
        General = 4096,
        InputFIFOOverflow,
        InputFIFOMaxCountReached,
        OutputFIFOOverflow,
        OutputFIFOMaxCountReached,
        InconsistentSetupinSMxxxx
    }
}
