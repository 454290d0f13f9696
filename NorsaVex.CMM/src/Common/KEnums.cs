/*
 * Enums whose XmlEnum names fix the text each member takes in XML configuration, plus a
 * native-callable logging delegate.
 */
using System.Xml.Serialization;


namespace NorsaVex.CMM.Common
{
  public enum EDimensions
  {
#pragma warning disable 1591
    /// <summary>
    /// Unknown maps to an empty XML value, so an empty attribute reads back as Unknown.
    /// </summary>
    [XmlEnum(Name = @"")]
Unknown
    ,
[XmlEnum (Name = @"s")]
Displacement
    ,
[XmlEnum (Name = @"v")]
Velocity
    ,
[XmlEnum (Name = @"v8")]
Velocity8Hz
    ,
[XmlEnum (Name = @"v15")]
Velocity15Hz
    ,
[XmlEnum (Name = @"a")]
Acceleration
    ,
[XmlEnum (Name = @"t")]
Time
#pragma warning restore 1591
  }

  //--------------------------------------------------------
  public enum ESensorType
  {
#pragma warning disable 1591
    /// <summary>
    /// Sensor types serialize under names that differ from the member names, for example Velocity
    /// is written as VSnEQSensor.
    /// </summary>
    [XmlEnum(Name = "ProcessSensor")]
Process
    ,
[XmlEnum (Name = "DisplacementSensor")]
Displacement
    ,
[XmlEnum (Name = "VSnEQSensor")]
Velocity
    ,
[XmlEnum (Name = "VS-8HzEQSensor")]
Velocity8Hz
    ,
[XmlEnum (Name = "VS-15HzEQSensor")]
Velocity15Hz
    ,
[XmlEnum (Name = "ACSensor")]
Acceleration
    ,
[XmlEnum (Name = "AC/DCSensor")]
Generic
    ,
[XmlEnum (Name = "TachoSensor")]
Tachometer
    ,
[XmlEnum (Name = "TachoDisplacementSensor")]
TachoDispl
#pragma warning restore 1591
  }
  #region delegates
  /// <summary>
  /// The cdecl attribute lets this delegate be passed to native code as a function pointer that
  /// receives a level and a message.
  /// </summary>
  [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
  public delegate void    SamLogCallback (int LogLevel, string logMessage);
  #endregion delegates
}
