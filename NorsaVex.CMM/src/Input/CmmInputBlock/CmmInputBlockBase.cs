/*
 * Base for input blocks that hand measurement values to consumers through events. Configure takes
 * DeviceID from the owner when it is a DeviceDescriptor. ProcessValue stamps a value with a block
 * ID and raises NewMeasurementValue, warning when nobody subscribes. OnNewMeasurementValue raises
 * NewMeasurementValue and then EventMeasurementValue, stamping the value with this block's ID for
 * each event that has handlers.
 */
using System;
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;


namespace NorsaVex.CMM.Input.CmmInputBlock
{ 
  [XmlRoot("CmmBaseInputBlock", Namespace = "", IsNullable = false)]
  public class CmmBaseInputBlock : CmmBaseBlock
  { 
    #region configure

    public override bool Configure(ILoggable owner)
    {
      if (!base.Configure(owner))
      {
        return false;
      }

      if (owner is DeviceDescriptor)
      {
        // Any other owner leaves DeviceID unchanged.
        DeviceID = (owner as DeviceDescriptor).ID;
      }

      return true;
    }

    #endregion configure

    #region properties

    public string Alias
    {
      get;
      set;
    }
    [XmlAttribute("ID")]
    public int ID
    {
      get;
      set;
    }
    [XmlElement("Deadband")]
    public double Deadband
    {
      get;
      set;
    }

    [XmlElement("DeviceUpdateRate")]
    public Int32 DeviceUpdateRate
    {
      get;
      set;
    }

    public int DeviceID
    {
      get;
      set;
    }

    #endregion properties

    #region events

    public delegate void NewMeasurementValueEventHandler(KMeasurementValue measValue);
    public delegate void ValueEventHandler(KMeasurementValue measValue);

    public event NewMeasurementValueEventHandler NewMeasurementValue;
    public event ValueEventHandler EventMeasurementValue;

    protected virtual void OnEventMeasurementValue(KMeasurementValue measVal)
    {
      if (EventMeasurementValue != null)
      {
        // The ID is stamped only when a handler exists, because otherwise the value is not passed
        // on.
        measVal.SystemInputBlockID = ID;
        EventMeasurementValue(measVal);
      }
    }

    protected virtual void OnNewMeasurementValue(KMeasurementValue measVal)
    {
      if (NewMeasurementValue != null)
      {
        measVal.SystemInputBlockID = ID;
        NewMeasurementValue(measVal);
      }

      // EventMeasurementValue follows whether or not NewMeasurementValue had subscribers.
      OnEventMeasurementValue(measVal);
    }
    #endregion events

    #region methods

    public virtual void ProcessValue(KMeasurementValue measValue)
    {
      ProcessValue(measValue, ID);
    }

    /// <summary>
    /// target_ID replaces the block's own ID, letting a block publish values such as alarms under
    /// another ID; unlike OnNewMeasurementValue, this does not raise EventMeasurementValue.
    /// </summary>
    public virtual void ProcessValue(KMeasurementValue measValue, int target_ID)
    {
      measValue.SystemInputBlockID = target_ID;
      if (NewMeasurementValue != null)
      { 
        NewMeasurementValue(measValue);
      }
      else
      {
        Logger.WarnFormat("CmmBaseInputBlock::ProcessValue Block ID=[{0}] without consumers", target_ID);
      }
    }

    #endregion methods

    #region overriden

    [XmlIgnore]
    public override string LoggerPrefix { get { return "xIB"; } }
    [XmlIgnore]
    public override int LoggerIndex { get { return ID; } }

    #endregion overriden
  }

  /// <summary>
  /// Follows the XmlSerializer Specified pattern: when IDSpecified is false, the ID attribute is
  /// left out on write.
  /// </summary>
  public class TDeviceID
  {
    [XmlAttribute]
    public int ID;

    [XmlIgnore]
    public bool IDSpecified;
  }

}
