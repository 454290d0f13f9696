using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EMachineStateParameterNames ---

	/// <summary>
	/// Member names serve as parameter names. The per-state groups each run from MS1 to MS8, and
	/// the inputs from MS_Input1 to MS_Input10.
	/// </summary>
	[CLEnum]
	public enum EMachineStateParameterNames
	{
    CVMCompatible,
    DetectionDelay, 
    MS_Input1, 
    MS_Input2, 
    MS_Input3,
    MS_Input4,
    MS_Input5, 
    MS_Input6, 
    MS_Input7,
    MS_Input8,
    MS_Input9, 
    MS_Input10, 
    MS_EnableBits, 
    MS_FailSafeBits, 
    MS_State, 
    MS1_Name,
    MS2_Name, 
    MS3_Name, 
    MS4_Name,
    MS5_Name, 
    MS6_Name,
    MS7_Name,
    MS8_Name, 
    MS1_StateBits, 
    MS2_StateBits, 
    MS3_StateBits,
    MS4_StateBits, 
    MS5_StateBits,
    MS6_StateBits,
    MS7_StateBits,
    MS8_StateBits,
    MS1_Enable, 
    MS2_Enable, 
    MS3_Enable,
    MS4_Enable,
    MS5_Enable,
    MS6_Enable,
    MS7_Enable, 
    MS8_Enable,
    MS1_AH_Enable, 
    MS2_AH_Enable,
    MS3_AH_Enable,
    MS4_AH_Enable, 
    MS5_AH_Enable, 
    MS6_AH_Enable,
    MS7_AH_Enable,
    MS8_AH_Enable,
    MS1_AH_LimitValue, 
    MS2_AH_LimitValue, 
    MS3_AH_LimitValue,
    MS4_AH_LimitValue,
    MS5_AH_LimitValue, 
    MS6_AH_LimitValue,
    MS7_AH_LimitValue,
    MS8_AH_LimitValue,
    MS1_DH_Enable, 
    MS2_DH_Enable,
    MS3_DH_Enable,
    MS4_DH_Enable,
    MS5_DH_Enable,
    MS6_DH_Enable, 
    MS7_DH_Enable,
    MS8_DH_Enable, 
    MS1_DH_LimitValue, 
    MS2_DH_LimitValue, 
    MS3_DH_LimitValue, 
    MS4_DH_LimitValue,
    MS5_DH_LimitValue, 
    MS6_DH_LimitValue, 
    MS7_DH_LimitValue,
    MS8_DH_LimitValue,
    MS1_Failsafe_High, 
    MS2_Failsafe_High, 
    MS3_Failsafe_High, 
    MS4_Failsafe_High,
    MS5_Failsafe_High, 
    MS6_Failsafe_High, 
    MS7_Failsafe_High, 
    MS8_Failsafe_High
	}
  #endregion
}
