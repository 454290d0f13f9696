/*
 * Alarm levels: None is the zero default, followed by alert and danger, each low and high.
 */
namespace NorsaVex.CMM.Values
{
    public enum EAlarmState
    {
        None,
        AlertLow,
        AlertHigh,
        DangerLow,
        DangerHigh
    }
}
