namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    /// <summary>
    /// enums that define what properties are hidden
    /// </summary>
    public enum ERackbenchRangeDetail
    {
        None,
        MinCI,
        MaxCI,
        MinSM,
        MaxSM,
        DontHide
    }
}
