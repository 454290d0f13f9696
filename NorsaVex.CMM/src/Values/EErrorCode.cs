/*
 * Lists the CMM error codes and uses a BackendEnum attribute on each member to pair it with a
 * SystemAlarmEnum value from the cvmWebService namespace, so each code has a matching backend
 * alarm. Every member value is set explicitly. Codes 0 through 57 run without gaps, ECInterface
 * sits at 0x0800 (2048) with no attribute, and codes 0x1000 (4096) through 0x1005 follow. Several
 * codes share one backend value, so a lookup from a backend alarm back to this enum cannot always
 * find a single code. Changing an attribute changes the backend alarm paired with that code.
 */
using NorsaVex.CMM.Common;
using NorsaVex.CMM.cvmWebService;
using System;

namespace NorsaVex.CMM.Values
{
    /// <summary>
    /// Enum that contains all possible CMM error codes
    /// </summary>
    public enum EErrorCode
    {
        /// <summary>
        /// Undefined, Valid, OPCGood and Deactivated (0, 1, 2 and 4) all pair with CSANoAlarm, so
        /// only the enum value itself tells these four states apart.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSANoAlarm)]
        Undefined = 0,
        [BackendEnum(SystemAlarmEnum.CSANoAlarm)]
        Valid = 1,
        [BackendEnum(SystemAlarmEnum.CSANoAlarm)]
        OPCGood = 2,
        /// <summary>
        /// OPCUncertain pairs with CSAOPCBad, the same value as OPCBad (6), so on the backend side
        /// an uncertain OPC quality looks the same as a bad one.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAOPCBad)]
        OPCUncertain = 3,
        [BackendEnum(SystemAlarmEnum.CSANoAlarm)]
        Deactivated = 4,
        /// <summary>
        /// System pairs with the generic CSASystemAlarm rather than with one of the specific OPC or
        /// sample processor alarms.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSASystemAlarm)]
        System = 5,
        [BackendEnum(SystemAlarmEnum.CSAOPCBad)]
        OPCBad = 6,
        [BackendEnum(SystemAlarmEnum.CSAOPCConfigError)]
        OPCConfigError = 7,
        /// <summary>
        /// OPCNotConnected pairs with CSAOPCLastKnown, the same value as OPCLastKnown (11), and not
        /// with a connection alarm; server connection failure and loss have their own codes, 14 and
        /// 15.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAOPCLastKnown)]
        OPCNotConnected = 8,
        [BackendEnum(SystemAlarmEnum.CSAOPCDeviceFailure)]
        OPCDeviceFailure = 9,
        [BackendEnum(SystemAlarmEnum.CSAOPCSensorFailure)]
        OPCSensorFailure = 10,
        [BackendEnum(SystemAlarmEnum.CSAOPCLastKnown)]
        OPCLastKnown = 11,
        [BackendEnum(SystemAlarmEnum.CSAOPCCommFailure)]
        OPCCommFailure = 12,
        [BackendEnum(SystemAlarmEnum.CSAOPCOutOfService)]
        OPCOutOfService = 13,
        [BackendEnum(SystemAlarmEnum.CSAOPCServerConnectionFailure)]
        OPCServerConnectionFailure = 14,
        [BackendEnum(SystemAlarmEnum.CSAOPCServerConnectionLost)]
        OPCServerConnectionLost = 15,
        /// <summary>
        /// The member name reads HighEULowEU while the backend value reads HighLowEU; the pairing
        /// comes from the attribute, not from matching names.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAOPCSetHighLowEUFailure)]
        OPCSetHighEULowEUFailure = 16,
        [BackendEnum(SystemAlarmEnum.CSAOPCAddGroupFailure)]
        OPCAddGroupFailure = 17,
        [BackendEnum(SystemAlarmEnum.CSAOPCAddItemFailure)]
        OPCAddItemFailure = 18,
        [BackendEnum(SystemAlarmEnum.CSAOPCAdviceCallbackFailure)]
        OPCAdviceOPCCallbackFailure = 19,
        [BackendEnum(SystemAlarmEnum.CSAOPCUnknownFailure)]
        OPCUnknownFailure = 20,
        [BackendEnum(SystemAlarmEnum.CSAInvalidOpcValue)]
        InvalidOpcValue = 21,
        /// <summary>
        /// This is the last code of the gapless block from 0 to 57. A new code numbered 58 stays
        /// below the ECInterface boundary at 0x0800.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAArrayDimensionMismatch)]
        DimensionMismatch = 22,
        [BackendEnum(SystemAlarmEnum.CSAArrayLineCountMismatch)]
        LineCountMismatch = 23,
        [BackendEnum(SystemAlarmEnum.CSAFormulaRangeOverflow)]
        FormulaRangeOverflow = 24,
        [BackendEnum(SystemAlarmEnum.CSAFormulaInvalid)]
        FormulaInvalid = 25,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorFailure)]
        SampleProcessorError = 26,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSystemException)]
        SampleProcessorSystemException = 27,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorOutOfMemory)]
        SampleProcessorOutOfMemory = 28,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSampleTimeout)]
        SampleProcessorSampleTimeout = 29,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSamplePacketCorrupt)]
        SampleProcessorSamplePacketCorrupt = 30,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalEnumParam)]
        SampleProcessorIllegalEnumParam = 31,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalCountParam)]
        SampleProcessorIllegalCountParam = 32,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalFloatParam)]
        SampleProcessorIllegalFloatParam = 33,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalParam)]
        SampleProcessorIllegalParam = 34,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSoftwareError)]
        SampleProcessorSoftwareError = 35,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalSpeed)]
        SampleProcessorIllegalSpeed = 36,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorExcessSpeedChange)]
        SampleProcessorExcessSpeedChange = 37,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorUnsettled)]
        SampleProcessorUnsettled = 38,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorReceiverError)]
        SampleProcessorReceiverError = 39,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorMaxICOMClients)]
        SampleProcessorMaxICOMClients = 40,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorMaxStreams)]
        SampleProcessorMaxStreams = 41,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorClientError)]
        SampleProcessorClientError = 42,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorConnectError)]
        SampleProcessorConnectError = 43,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorStreamStatusNOk)]
        SampleProcessorStreamStatusNOk = 44,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorTriggerStatusNOk)]
        SampleProcessorTriggerStatusNOk = 45,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSensorStatusNok)]
        SampleProcessorSensorStatusNok = 46,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorBufferOverflow)]
        SampleProcessorBufferOverflow = 47,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorDataLost)]
        SampleProcessorDataLost = 48,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSyncLost)]
        SampleProcessorSyncLost = 49,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorTriggerTimeout)]
        SampleProcessorTriggerTimeout = 50,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalSensorType)]
        SampleProcessorIllegalSensorType = 51,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorIllegalDimension)]
        SampleProcessorIllegalDimension = 52,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorICOMRequestError)]
        SampleProcessorICOMRequestError = 53,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorICOMPacketError)]
        SampleProcessorICOMPacketError = 54,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorICOMOverrun)]
        SampleProcessorICOMOverrun = 55,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorMissingSyncPulse)]
        SampleProcessorMissingSyncPulse = 56,
        [BackendEnum(SystemAlarmEnum.CSASampleProcessorSMMTransmitError)]
        SampleProcessorSMMTransmitError = 57,
        /// <summary>
        /// Boundary, not a code: codes at or above it are interface (system) alarms of the CMM
        /// itself.
        /// </summary>
        ECInterface = 0x0800,
        /// <summary>
        /// General (0x1000 = 4096) is the first code above the boundary and pairs with the generic
        /// CSAGeneralAlarm. No member uses the values 58 to 0x07FF or 0x0801 to 0x0FFF.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAGeneralAlarm)]
        General = 0x1000,
        /// <summary>
        /// Although its name says Overflow, this code pairs with the warn-level alarm of the input
        /// queue; the max-level case is InputFIFOMaxCountReached at 0x1002.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAInputFIFOWarnLevelReached)]
        InputFIFOOverflow = 0x1001,
        [BackendEnum(SystemAlarmEnum.CSAInputFIFOMaxLevelReached)]
        InputFIFOMaxCountReached = 0x1002,
        /// <summary>
        /// The output queue follows the same pattern: 0x1003 pairs with the warn-level alarm and
        /// 0x1004 with the max-level alarm.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSAOutputFIFWarnLevelReached)]
        OutputFIFOOverflow = 0x1003,
        [BackendEnum(SystemAlarmEnum.CSAOutputFIFOMaxLevelReached)]
        OutputFIFOMaxCountReached = 0x1004,
        /// <summary>
        /// This is the highest value in the enum (0x1005 = 4101), and it pairs with
        /// CSASetupInconsistentWithSM.
        /// </summary>
        [BackendEnum(SystemAlarmEnum.CSASetupInconsistentWithSM)]
        InconsistentSetupinSMxxxx = 0x1005
    }
}
