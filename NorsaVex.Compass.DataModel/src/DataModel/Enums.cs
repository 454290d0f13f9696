/*
 * Enumerations for filter time-span units, load progress, tree node state and alarm kind, each
 * member given an explicit integer so its value stays fixed even if members are reordered.
 */
namespace NorsaVex.Compass.DataModel
{
    public enum FilterBackTimeSpanUnitEnum
    {
        seconds = 0,
        minutes = 1,
        hours = 2,
        days = 3,
        weeks = 4,
        months = 5,
        years = 6,
    }

    public enum LoadStatus
    {
        NotLoaded = 0,
        PartiallyLoaded = 1,
        FullyLoaded = 2,
    }

    public enum NodeStateEnum
    {
        Inaccessible = 0,
        Disabled = 1,
        System = 2,
        Danger = 3,
        Alert = 4,
        Ok = 5,
        Undefined = 6,
    }

    public enum UIAlarmKind
    {
        AllAlarm = 0,
        PlantAlarm = 1,
        SystemAlarm = 2,
    }
}
