/*
 * Base class for the alarm detector blocks. AlarmCheck hands the value to the limit's LimitCheck,
 * which updates the alarm through ref, and then logs each flag that is set. The profile and scalar
 * detectors call it, while the array and tracking detectors call LimitCheck directly.
 */
using System.Xml.Serialization;

using NorsaVex.CMM.Common;
using NorsaVex.CMM.Values;

namespace NorsaVex.CMM.AlarmDetector
{
  [XmlInclude(typeof(KAlarmDetectorBlock))]
  public class KAlarmDetectorBlock : Processing.KBaseProcessingBlock
  {
    public KAlarmDetectorBlock()
    { 
    }

    #region Virtual methods

    /// <summary>
    /// Check for Alarms. Parameter limit determines the current Alarm-limit. 
    /// </summary>
    /// <param name="nValue"></param>
    /// <param name="limit"></param>
    /// <param name="alarm"></param>
    /// <returns></returns>
    public bool AlarmCheck(double nValue, KAlarmLimit limit, ref KAlarmValue alarm)
    {
      // A null alarm or limit returns false without calling LimitCheck, so the alarm keeps
      // whatever fields the caller copied into it.
      if (alarm == null)
        return false;

      if (limit == null) 
        return false; 

      bool retValue = limit.LimitCheck(nValue, ref alarm);
      if (retValue)
      {
        // Each flag is tested on its own, so one call can log several messages.
        if (alarm.DangerHigh)
        {
          Logger.Debug("DangerHigh is exceeded.");
        }
        if (alarm.DangerLow)
        {
          Logger.Debug("DangerLow is exceeded.");
        }
        if (alarm.AlertHigh)
        {
          Logger.Debug("AlertHigh is exceeded.");
        }
        if (alarm.AlertLow)
        {
          Logger.Debug("AlertLow is exceeded.");
        }
      }

      return retValue;
    }
    #endregion Virtual methods

    #region overriden
    [XmlIgnore]
    public override string LoggerPrefix { get { return "ADB"; } }
    #endregion overriden
  }
}
