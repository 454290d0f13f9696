/*
 * Lists CMM-related parameter names as an enum whose members have no explicit values, so they
 * number from zero in declaration order: CMMIPAddress is 0 and CMMScheduledTime is 19. The setup
 * controller's names follow from 20 onward, so adding to the end of the list leaves earlier values
 * unchanged.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum ECMMParameters ---

	/// <summary>
	/// Member names serve as parameter names. Renaming or reordering them changes the keys and the
	/// underlying values.
	/// </summary>
	[CLEnum]
  public enum ECMMParameterNames
	{
    CMMIPAddress,
    CMMPort,
    CMMKeepAliveInterval,
    CMMStorageInterval,
    CMMScalarValuesPerRequest,
    CMMAlarmValuesPerRequest,
    CMMArrayValuesPerRequest,
    CMMInputBufferSize,
    CMMInputBufferAlarmLimit,
    CMMOutputBufferSize,
    CMMOutputBufferAlarmLimit,
    CMMWebserviceURL,
    CMMWebserviceTimeout,
    SupportedVersions,
    SetupVersion,
    MoDPollInterval,
    CVMTimestampResolution,
    CVMTimestampAccuracy,
    CMMScheduledEnable,
    CMMScheduledTime,
    // Parameter names used by the setup controller (002).
    ALARM_VALUE_REQUEST,
    ARRAY_VALUE_REQUEST,
    AlarmBufferLevel,
    AlarmRecordsFIFO,
    CMM_VERSION,
    CompassVibrationMonitoringBackendEndpoint,
    FifoSize,
    INPUT_BUFFER_ALARM_LIMIT,
    INPUT_BUFFER_SIZE,
    KEEP_ALIVE_INTERVAL,
    /// <summary>
    /// Enum names are case-sensitive, so KEEP_ALIVE_INTERVAL (29) and this member (30) are distinct
    /// keys.
    /// </summary>
    KeepAliveInterval,
    MaxAlarmSaveCount,
    MaxRecordsFIFO,
    MaxTrendSaveCount,
    MaxWaveformSaveCount,
    OUTPUT_BUFFER_ALARM_LIMIT,
    OUTPUT_BUFFER_SIZE,
    PollInterval,
    SCALAR_VALUE_REQUEST,
    STORAGE_INTERVAL,
    ScheduledExecution,
    SessionStateTimeout,
    TimeAccuracy,
    TimeResolution,
    TrackingPeriodRaw,
    WEBSERVICE_TIMEOUT,
    /// <summary>
    /// The last member is 46; WEBSERVICE_TIMEOUT (45) and CMMWebserviceTimeout (12) are separate
    /// keys.
    /// </summary>
    WebServiceTimeout,
  }
  #endregion
}
