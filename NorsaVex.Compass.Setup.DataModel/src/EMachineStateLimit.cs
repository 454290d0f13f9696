/*
 * Four limit settings for a machine state, valued 0 (Ignore) to 3 (Active).
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EMachineStateLimit ---

  public enum EMachineStateLimit
	{
    Ignore,
    DontCare,
    Inactive,
    Active
	}
  #endregion
}
