/*
 * Defines the status codes that a sample-processing measurement reports, and the callback that
 * hands one back. Each error member carries a KSampleProcessorErrorAttribue that names its
 * EValueCode. The conversion to a value code is therefore read from that attribute, not from the
 * number, because the two enums list their members in different orders. SamCallback receives a
 * measurement handle, a Status and a SamResult, and MeasParams stores one in its Callback field.
 */
using System;

using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Input.Samples
{
    public enum Status
    {
        /// <summary>
        /// Zero means success and, like MAX_ERROR_CODES, it carries no value-code attribute.
        /// </summary>
        STAT_OK = 0,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSystemException)]
        STAT_SYSTEM_EXCEPTION,	/* NT Exception */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorOutOfMemory)]
        STAT_OUT_OF_MEMORY,	/* NT Exception */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalEnumParam)]
        STAT_ILLEGAL_ENUM_PARAM,	/* CPP */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalCountParam)]
        STAT_ILLEGAL_COUNT_PARAM,	/* CPP */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalFloatParam)]
        STAT_ILLEGAL_FLOAT_PARAM,	/* CPP */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalParam)]
        STAT_ILLEGAL_PARAM,	/* CPP */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSoftwareError)]
        STAT_SOFTWARE_ERROR,	/* CPP */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalSpeed)]
        STAT_ILLEGAL_SPEED,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorExcessSpeedChange)]
        STAT_EXCESS_SPEED_CHANGE,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorUnsettled)]
        STAT_UNSETTLED,		/* !return! */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalSensorType)]
        STAT_ILLEGAL_SENSOR_TYPE,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorIllegalDimension)]
        STAT_ILLEGAL_DIMENSION,	/* SamStart */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorMissingSyncPulse)]
        STAT_MISSING_SYNCPULSE,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSMMTransmitError)]
        STAT_SMM_TRANSMIT_ERROR, /* SMM */
	//
	// 	"result"-status
	//
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorStreamStatusNOk)]
        STAT_STREAM_STATUS_NOK,
        /// <summary>
        /// Belongs to the result-status group, values 15 to 17, which covers stream, sensor and
        /// trigger status failures.
        /// </summary>
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSensorStatusNok)]
        STAT_SENSOR_STATUS_NOK,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorTriggerStatusNOk)]
        STAT_TRIGGER_STATUS_NOK,
	//
	//	End of "result"-status
	//
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorICOMRequestError)]
        STAT_ICOM_REQUEST_ERROR,	/* 18 */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorICOMPacketError)]
        STAT_ICOM_PACKET_ERROR,	/* 19 */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorICOMOverrun)]
        STAT_ICOM_OVERRUN,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorConnectError)]
        STAT_CONNECT_ERROR,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorClientError)]
        STAT_CLIENT_ERROR,	/* 22 */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorMaxICOMClients)]
        STAT_MAX_ICOM_CLIENTS,	/* 23 */
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorMaxStreams)]
        STAT_MAX_STREAMS,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorReceiverError)]
        STAT_RECEIVER_ERROR,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSamplePacketCorrupt)]
        STAT_SAMPLE_PACKET_CORRUPT,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorBufferOverflow)]
        STAT_BUFFER_OVERFLOW,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorDataLost)]
        STAT_DATA_LOST,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSyncLost)]
        STAT_SYNC_LOST,
        /// <summary>
        /// Value 30 maps to SampleProcessorSampleTimeout, which is only the fourth SampleProcessor
        /// code in EValueCode, so the mapping cannot follow position.
        /// </summary>
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorSampleTimeout)]
        STAT_SAMPLE_TIMEOUT,
        [KSampleProcessorErrorAttribue(EValueCode.SampleProcessorTriggerTimeout)]
        STAT_TRIGGER_TIMEOUT,
        /// <summary>
        /// Count sentinel equal to 32, one past the last error; having no attribute, it maps to no
        /// value code.
        /// </summary>
        MAX_ERROR_CODES
    };


    /// <summary>
    /// Stored in MeasParams.Callback; every handler must accept measId, status and result in this
    /// order.
    /// </summary>
    public delegate void SamCallback(IntPtr measId, Status status, SamResult result);
}
