/*
 * Plant parameter names; the only member is none, with value 0.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EPlantParameterNames ---

  [CLEnum]
	public enum EPlantParameterNames
	{
    none
	}
  #endregion
}
