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
    CMMScheduledTime
  }
  #endregion
}
