using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EChannelParameterNames ---

	/// <summary>
	/// Member names serve as parameter names, so renaming a member changes its key. The ConnectedN
	/// and ConnectedNAlarm pairs run in sequence from 1 to 26.
	/// </summary>
	[CLEnum]
  public enum EChannelParameterNames
  {
    Name,
    MachineName,
    Enable,
    Visible,
    Number, 
    Socket,
    ModuleName,
    ChannelType,
    ChannelConf,
    Unit,
    OKUnit,
    OkHigh, 
    OkLow, 
    HWModule,
    SigOkHigh, 
    SigOkLow, 
    ComOkHigh, 
    ComOkLow, 
    OkLatching, 
    OkDelay,
    MeasuringRange,
    Sensitivity,
    SensitivityUnit, 
    TimeOut, 
    BandWidth, 
    DisplMode, 
    TachoTriggerMode, 
    TachoLevel, 
    TachoHysteresis, 
    TachoSignalSlope, 
    TriggerBlock, 
    MasterTriggerMode, 
    ReferenceMeasurement, 
    TriggerSource, 
    InputSource, 
    DCOutputRange, 
    DCOutputErrorMode, 
    DCOutputClampValue, 
    Transfer_NoOfPoints, 
    Transfer_Input1, 
    Transfer_Input2,
    Transfer_Input3,
    Transfer_Input4, 
    Transfer_Output1, 
    Transfer_Output2,
    Transfer_Output3,
    Transfer_Output4, 
    RelayLatching, 
    ALogicExpression, 
    ActiveSignal, 
    ACSignalRange,
    DCValue,
    Offset, 
    SensorType, 
    SensorTypeEx, 
    SensorSupply, 
    SensorModel,
    SensorAngle,
    SensorQuality,
    SensorWiring,
    MainChannelTask,
    SecChannelTask,
    AuxChannelTask,
    ConnectedChannel,
    ChannelTask,
    ScalingSI,
    OffsetSI,
    ScalingUU,
    OffsetUU,
    Connected1, Connected1Alarm,
    Connected2, Connected2Alarm,
    Connected3, Connected3Alarm,
    Connected4, Connected4Alarm,
    Connected5, Connected5Alarm,
    Connected6, Connected6Alarm,
    Connected7, Connected7Alarm,
    Connected8, Connected8Alarm,
    Connected9, Connected9Alarm,
    Connected10, Connected10Alarm,
    Connected11, Connected11Alarm,
    Connected12, Connected12Alarm,
    Connected13, Connected13Alarm,
    Connected14, Connected14Alarm,
    Connected15, Connected15Alarm,
    Connected16, Connected16Alarm,
    Connected17, Connected17Alarm,
    Connected18, Connected18Alarm,
    Connected19, Connected19Alarm,
    Connected20, Connected20Alarm,
    Connected21, Connected21Alarm,
    Connected22, Connected22Alarm,
    Connected23, Connected23Alarm,
    Connected24, Connected24Alarm,
    /// <summary>
    /// The member name breaks the sequence and is used as written, so the parameter key for 25 is
    /// this name, not Connected25.
    /// </summary>
    Connected245, Connected25Alarm,
    Connected26, Connected26Alarm,
  }
  #endregion
}
