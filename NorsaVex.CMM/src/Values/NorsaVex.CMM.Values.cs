/*
 * Alarm levels and alarm changes, each member paired with a backend web-service value and a short
 * display text.
 */
namespace NorsaVex.CMM.Values {
    using System;
    using System.Xml.Serialization;
    using NorsaVex.CMM.Common;

    /// <summary>
    /// Level bits combine: DangerLow 1, AlertLow 2, AlertHigh 16, DangerHigh 32, so AlertHigh |
    /// DangerHigh is 48.
    /// </summary>
    [Flags]
    public enum EAlarmLevel {
        [BackendEnum(cvmWebService.PlantAlarmEnum.CPANoAlarm)]
        [EnumText("")]
        None = 0,
        [BackendEnum(cvmWebService.PlantAlarmEnum.CPADangerHigh)]
        [EnumText("DH")]
        [XmlEnum("DH")]
        DangerHigh = 32,
        [BackendEnum(cvmWebService.PlantAlarmEnum.CPAAlertHigh)]
        [EnumText("AH")]
        [XmlEnum("AH")]
        AlertHigh = 16,
        [BackendEnum(cvmWebService.PlantAlarmEnum.CPAAlertLow)]
        [EnumText("AL")]
        [XmlEnum("AL")]
        AlertLow = 2,
        [BackendEnum(cvmWebService.PlantAlarmEnum.CPADangerLow)]
        [EnumText("DL")]
        [XmlEnum("DL")]
        DangerLow = 1,
        /// <summary>
        /// Combines all four bits: 32 + 16 + 2 + 1 = 51.
        /// </summary>
        [BackendEnum(cvmWebService.PlantAlarmEnum.CPADangerLow)]
        [EnumText("ALL")]
        All = DangerHigh | AlertHigh | AlertLow | DangerLow
    };

    /// <summary>
    /// Values are exclusive, not flags, so Cleared (3) is not Set | Clear.
    /// </summary>
    public enum EAlarmChange {
        [BackendEnum(cvmWebService.AlarmSetEnum.CASNOTUSED)]
        [EnumText("")]
        None = 0,
        [BackendEnum(cvmWebService.AlarmSetEnum.CASSET)]
        [EnumText("+")]
        Set = 1,
        [BackendEnum(cvmWebService.AlarmSetEnum.CASCLEAR)]
        [EnumText("-")]
        Clear = 2,
        /// <summary>
        /// Not sent: marks a limit found inactive (see KAlarmLimit.Active).
        /// </summary>
        Cleared = 3
    };
}
