/*
 * TypeMask 0xF isolates the four type bits, and Relative 0x10 combines with one of them; for
 * example, Rounded|Relative is 0x14, which masks back to Rounded.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- Enum EConversionType ---

  [Flags]
	public enum EConversionType
	{
    // types
    None = 0x1,
    Exact = 0x2,
    Rounded = 0x4,
    Percent = 0x8,
    TypeMask = 0xF,
    
    Relative = 0x10,
	}
  #endregion
}
