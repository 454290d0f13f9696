/*
 * Parameter names for a machine state setup, with implicit values 0 to 6, so inserting a member
 * renumbers every member after it.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EMachineStateSetupNames ---

	[CLEnum]
	public enum EMachineStateSetupNames
	{
    ControllingMeasurementCounter,
    ControllingMeasurement,
    ControllingMeasurementUnit,
    Active,
    UpperLimit, 
    LowerLimit,
    LogicState,
	}
  #endregion
}
