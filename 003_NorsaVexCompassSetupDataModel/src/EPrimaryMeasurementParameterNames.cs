using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EPrimaryMeasurementParameterNames ---

	/// <summary>
	/// Member names serve as parameter names. The entries are grouped by the kind of measurement
	/// they belong to.
	/// </summary>
	[CLEnum]
	public enum EPrimaryMeasurementParameterNames
	{
    ResVisible,
    HierVisible,
    RiseTime,
    DecayTime,
    Multiplier,
    Divider,
    TimeOut,
    RodDropMode,
    RodDropPosition1,
    RodDropPosition2,
    Offset,
    UpperLimit,
    LowerLimit,
    BandWidth, 
    TriggerBlock,
    LogicType,
    UpdateRate,
    RelayNormalPosition, 
    RelayAlertDanger, 
    DisplCurve,
    DisplMode,
    DisplConeAngle,
    DisplDirection,
    DisplacementZeroOffset,
    ActiveState,
    DelayHigh,
    DelayLow,
    Function,
    // XTAdaptedTime only
    OriginalChannelTask,
    ConnectedChannel,
    ConnectedMeasurement,
    FilterType,
    FilterTask,
    // Rot Dir Analyser
    RDA_Selector,
    RDA_Harmonic,
    // Orbit (called input source since it selects XY/YX)
    InputSource,
    InvertDirection,
    DS_Acc_Thresh,
    DS_Acc_Delay,
    DS_Dec_Thresh,
    DS_Dec_Delay,
    DS_Accelerating,
    DS_Decelerating,
    DS_Forward,
    DS_Zerospeed,
    // Measurement state specific measurements
    StartAngle,
    MeasAngle,
    DCValue,
    SpeedValue,
    ZeroSpeed,
    RMSValue,
    PeakValue,
    PPValue,
    MaxXYRMS,
    MaxXYPeak,
    MaxXYPP,
    SmaxValue,
    LogicValue
	}
  #endregion
}
