/*
 * Alarm limit state machine for a primary input: each sample is compared with Limit in the given
 * Direction, and Hysteresis and Delay decide when the alarm switches. After construction or
 * ResetLimit, the first CheckLimit sets the state directly and reports a change. After that, a
 * violation moves Inactive to Armed, a violation lasting Delay milliseconds moves Armed to Active,
 * and leaving the hysteresis band moves Active to Inactive. CheckLimit returns true only when the
 * alarm value changed or a reset was used up, and GetValue turns the state into a scalar 0 or 1.
 */
using System;
using System.Xml.Serialization;
using NorsaVex.CMM.Input;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.Input.CmmInputBlock
{
  public enum TDirection { Low, High }
  public enum AlarmStates { Inactive, Armed, Active }

  public class KPrimaryLimit
  {
    /// <summary>
    /// While true, the next CheckLimit sets the state at once, with no delay.
    /// </summary>
    bool reset = true;
    [XmlAttribute]
    public int ID;
    [XmlElement]
    public TDirection Direction;
    [XmlElement]
    public float Limit;
    [XmlElement]
    public float Hysteresis;
    [XmlElement]
    public int Delay;
    private float alarmValue;
    private AlarmStates state;
    private DateTime violationTimestamp;

    public void ResetLimit()
    {
      this.state = AlarmStates.Inactive;
      this.alarmValue = 0;
      this.reset = true;
    }

    public bool CheckLimit(double data, DateTime ts, EValueCode quality)
    {
      bool retValue = false;
      // High limit 80 with hysteresis 5: 80 and above is in alarm, 75 and above keeps the alarm,
      // so an active alarm clears only below 75.
      bool inAlarm = false;
      bool inReset = false;
      if (this.Direction == TDirection.Low)
      {
        if (data <= this.Limit)
          inAlarm = true;
        if (data <= this.Limit + this.Hysteresis)
          inReset = true;
      }
      else if (this.Direction == TDirection.High)
      {
        if (data >= this.Limit)
          inAlarm = true;
        if (data >= this.Limit - this.Hysteresis)
          inReset = true;
      }

      // Handle reset
      if (reset == true)
      {
        retValue = true;
        this.reset = false;
        if (inAlarm)
        {
          this.alarmValue = 1.0f;
          this.state = AlarmStates.Active;
          this.violationTimestamp = ts;
        }
        else
        {
          this.alarmValue = 0.0f;
          this.state = AlarmStates.Inactive;
        }

        return retValue;
      }

      switch (state)
      {
        case AlarmStates.Inactive:
          {
            // Even with Delay 0, activation needs a second violating sample, since this step only
            // arms.
            if (inAlarm)
            {
              this.violationTimestamp = ts;
              this.state = AlarmStates.Armed;
            }
          }
          break;

        case AlarmStates.Armed:
          {

            TimeSpan duration = ts - this.violationTimestamp;
            if (inAlarm == true)
            {
              // Delay is in milliseconds, measured between the timestamps passed in, not
              // wall-clock time.
              if (duration.TotalMilliseconds >= this.Delay)
              {
                this.state = AlarmStates.Active;
                this.alarmValue = 1.0f;
                retValue = true;
              }
            }
            else
            {
              // Any sample that does not violate the limit disarms, so the delay restarts with the
              // next violation.
              this.state = AlarmStates.Inactive;
            }
            break;
          }
        case AlarmStates.Active:
          {
            // Only leaving the hysteresis band clears an active alarm.
            if (inReset == false)
            {
              this.state = AlarmStates.Inactive;
              this.alarmValue = 0.0f;
              retValue = true;
            }
            break;
          }
      }

      return retValue;
    }

    public KScalarValue GetValue()
    {
      // Clearing reset here means a GetValue after ResetLimit sends the next CheckLimit through
      // the normal Inactive path instead of setting the state at once.
      this.reset = false;
      return new KScalarValue() { SystemInputBlockID = ID, NumericValue = alarmValue, ValueCode = EValueCode.OPCGood };
    }
  }
}
