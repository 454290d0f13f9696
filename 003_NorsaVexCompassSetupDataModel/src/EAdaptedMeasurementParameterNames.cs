using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EAdaptedMeasurementParameters ---

	/// <summary>
	/// Member names serve as parameter names, so renaming a member changes the key it stands for.
	/// </summary>
	[CLEnum]
  public enum EAdaptedMeasurementParameterNames
  {
    Visible,
    Range_High,
    Range_Low,
    Formula, 
    LoggingInterval,
    LoggingTrigger,
    AmplitudeTrigger,
    Freq_Time_Mode,
    FreqSpan,
    OrderSpan,
    LowerEnvelope,
    UpperEnvelope,
    LowerBand,
    UpperBand,
    Span,
    Lines,
    NumberOfSamples,
    Overlap,
    Weighting,
    UsedTacho,
    GearMultiplier,
    GearDivider,
    XChannel,
    YChannel,
    YUnit,
    LowerOrderLimit,
    UpperOrderLimit,        
    LowerFreqLimit,
    UpperFreqLimit,
    AvgMode,
    TriggerDelay_Abs,
    TriggerDelay_Trk,
    Measurement,
    LowerRange,
    UpperRange,
    MachineStateIndex,
    TriggerEnable,
    ProbingInterval,
    LowerSpeed,
    DeltaSpeed,
    LowerAmplitude,
    DeltaAmplitude,
    Deadtime,
    MeasurementSubtype,
    Channels,
    PoleCount,
    FirstPoleAngle,
    PoleNumbering,
    RotDirection,
    RotDirInput,
    ExecutionTime
  }
  #endregion
}
