/*
 * Alarm states as flags. None, Alert, Danger and System use separate bits (1, 4, 16, 64), so they
 * can be combined. Undef is zero and Offline is -1.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
  [Flags]
  public enum EAlarmStates
  {
    [CLEnumText("Alarm Status Undefined")]
    Undef = 0,
    [CLEnumText("No Alarm Status")]
    None = 1,
    [CLEnumText("Active Alert Alarm")]
    Alert = 4,
    [CLEnumText("Active Danger Alarm")]
    Danger = 16,
    [CLEnumText("Active System Alarm")]
    System = 64,
    [CLEnumText("Offline System")]
    Offline = -1
  }
}
