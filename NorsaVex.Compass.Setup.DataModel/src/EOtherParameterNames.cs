/*
 * Names of miscellaneous setup parameters; values are implicit, so each member's number depends on
 * its position, e.g. SMMId is 13.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EOtherParameters ---

	[CLEnum]
	public enum EOtherParameterNames
	{
    Name,
    CMMName,
    UpperLimit, 
    LowerLimit, 
    Active, 
    LogicState,
    MachineStateReference,
    MachineStateSetup,
    AdjustZero,
    ControllingSM,
    FollowingMachine,
    // Parameter names used by the setup controller (002).
    DataSelect,
    SM,
    SMMId,
	}
  #endregion
}
