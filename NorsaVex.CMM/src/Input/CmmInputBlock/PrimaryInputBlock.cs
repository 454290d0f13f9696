/*
 * Turns raw float samples from a device into scaled scalar values and alarm values for one input
 * block. UpdateData drops duplicates by device timestamp and quality, scales good samples with
 * ScalingFactor and Offset, runs each KPrimaryLimit in Alarms, and publishes each alarm change
 * under that limit's ID. The scalar itself is published when quality changes, an alarm fires,
 * PriorityFlag is set, or a good value moves past Deadband after UpdateSpan. Configure must run
 * before UpdateData so UpdateSpan reflects DeviceUpdateRate. Activate resets the last value and
 * quality so the next sample counts as a change.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using NorsaVex.CMM.Values;
using NorsaVex.CMM.Input.FastPrimaries;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
  [XmlRoot("PrimaryInputBlock", Namespace = "", IsNullable = false)]
  public class PrimaryInputBlock : CmmBaseInputBlock
  {
    /// <summary>
    /// LastDeviceTimestamp is used for duplicate detection; LastTimestamp and UpdateSpan decide
    /// when the deadband is checked.
    /// </summary>
    protected Common.KTimestamp LastDeviceTimestamp = (Common.KTimestamp)new DateTime();
    protected Common.KTimestamp LastTimestamp = (Common.KTimestamp)new DateTime();
    protected TimeSpan UpdateSpan = new TimeSpan();

    public PrimaryInputBlock()
    {
      // Sentinel far from any reading, so the first good value always moves past the deadband.
      this.LastData = -1e37f;
      this.LastQuality = EValueCode.Deactivated;
      this.Alarms = new List<KPrimaryLimit>();
    }

    protected float LastData
    {
      get;
      set;
    }

    protected EValueCode LastQuality
    {
      get;
      set;
    }

    [XmlElement("PacketPosition")]
    public int PacketPosition
    {
      get;
      set;
    }

    [XmlElement("Offset")]
    public double Offset = 0.0;
    [XmlElement("Scaling")]
    public double ScalingFactor = 1.0;

    [XmlElement("Alarm")]
    public List<KPrimaryLimit> Alarms { get; set; }

    /// <summary>
    /// Set when an alarm fires and copied into the next published scalar's Priority; cleared once
    /// that scalar is published.
    /// </summary>
    public bool PriorityFlag = false;

    #region Methods

    public override bool Configure(Common.ILoggable owner)
    {
      bool retValue = base.Configure(owner);
      if (!retValue)
        return false;

      // DeviceUpdateRate is read as milliseconds, so 500 gives a half-second UpdateSpan.
      this.UpdateSpan = new TimeSpan(0, 0, 0, 0, this.DeviceUpdateRate);

      return EndConfigure(this.Configured);
    }

    public override bool Activate(Common.KTimestamp activateTime)
    {
      if (!base.Activate(activateTime))
        return false;

      this.LastData = -1e37f;
      this.LastQuality = EValueCode.Deactivated;

      return this.Active;
    }

    public virtual bool UpdateData(float data, ushort qual, DateTime deviceTimestamp)
    {
      // A raw quality word with bit value 128 set is rejected before it is mapped to an
      // EValueCode.
      if ((qual & 128) != 0)
        return false;

      EValueCode quality = FastScalarsBase.ValueCodeFromHowMuch(qual);
      return UpdateData(data, quality, deviceTimestamp);
    }

    public virtual bool UpdateData(float data, EValueCode quality, DateTime deviceTimestamp)
    {
      // Only the same device timestamp with the same quality counts as a duplicate; a quality
      // change at the same timestamp still passes.
      if (deviceTimestamp == (DateTime)LastDeviceTimestamp && quality == LastQuality)
      {
        Logger.DebugFormat("Dropped duplicate ScalarData: BlockId: {0}, Data: {1}, Dev-TS: {2}, Quality: {3} (Prio is {4})",
                          this.ID,
                          data,
                          new Common.KTimestamp(deviceTimestamp),
                          quality,
                          PriorityFlag.ToString());
        return false;
      }
      LastDeviceTimestamp = new Common.KTimestamp(deviceTimestamp);

      bool retValue = false;
      // With SoEActive the device timestamp is used; otherwise the local receipt time is.
      Common.KTimestamp targetTS = (CmmApplication.SoEActive ? Common.KTimestamp.FromUtcDateTime(deviceTimestamp) : Common.KTimestamp.UtcNow);

      Logger.DebugFormat("New ScalarData: BlockId: {0}, Data: {1}, Dev-TS: {2}, Quality: {3} (Prio is {4})",
                        this.ID,
                        data,
                        new Common.KTimestamp(deviceTimestamp),
                        quality,
                        PriorityFlag.ToString());

      if (PriorityFlag)
      {
        retValue = true;
      }

      if (quality != LastQuality)
      { 
        retValue = true;
        LastQuality = quality;
      }

      if (quality != EValueCode.OPCGood)
      {
        // Bad quality swaps in the -1e37 sentinel, which drives Low limits into alarm and High
        // limits out of it; alarms raised here are published with NumericValue 0, and the
        // published scalar carries the sentinel.
        data = -1e37f;
        for (int i = 0; i < this.Alarms.Count; i++)
        {
          if (this.Alarms[i].CheckLimit(data, (DateTime)targetTS, quality) == true)
          {
            this.PriorityFlag = true;
            KScalarValue alarm = this.Alarms[i].GetValue();
            alarm.Timestamp = targetTS;
            alarm.NumericValue = 0;
            Logger.DebugFormat("Adding ScalarAlarm: BlockID: {0}, Value: {1}", ID, alarm.DumpString());
            ProcessValue(alarm, this.Alarms[i].ID);
          }
        }
      }
      else
      {
        // Raw 2.5 with ScalingFactor 4 and Offset -1 gives 9.
        data = (float)(data * ScalingFactor + Offset);
        for (int i = 0; i < this.Alarms.Count; i++)
        {
          if (this.Alarms[i].CheckLimit(data, (DateTime)targetTS, quality) == true)
          {
            this.PriorityFlag = true;
            retValue = true;
            // An alarm change moves the deadband baseline to the current value.
            LastData = data;

            KScalarValue alarm = this.Alarms[i].GetValue();
            alarm.Timestamp = targetTS;

            Logger.DebugFormat("Adding ScalarAlarm: BlockID: {0}, Value: {1}", ID, alarm.DumpString());
            ProcessValue(alarm, this.Alarms[i].ID);
          }
        }
        // The deadband is checked only after UpdateSpan; LastTimestamp moves even when it is not
        // crossed, so the next check waits a full span. With LastData 10 and Deadband 0.5, 10.5 or
        // 9.5 publish and 10.3 does not.
        if (targetTS >= this.LastTimestamp + UpdateSpan)
        {
          this.LastTimestamp = targetTS;
          if (data >= this.LastData + this.Deadband ||
              data <= this.LastData - this.Deadband)
          {
            retValue = true;
            LastData = data;
          }
        }
      }
      if (retValue)
      {
        // Every publish restarts the UpdateSpan wait.
        this.LastTimestamp = targetTS;
        KScalarValue sValue = new KScalarValue() { SystemInputBlockID = ID, Timestamp = targetTS, NumericValue = data, ValueCode = quality, Priority = PriorityFlag };
        Logger.InfoFormat("Adding ScalarData: BlockID: {0}, Value: {1}", ID, sValue.DumpString());
        ProcessValue(sValue);
        // The priority is used up by this publish, so later scalars are not flagged until another
        // alarm fires.
        this.PriorityFlag = false;
      }

      return retValue;
    } //End Update

    #endregion Methods

    #region overriden
    [XmlIgnore]
    public override string LoggerPrefix { get { return "PIB"; } }
    #endregion overriden
  }
}
