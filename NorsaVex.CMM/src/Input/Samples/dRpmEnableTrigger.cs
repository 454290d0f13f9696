namespace NorsaVex.CMM.Input.Samples
{
    /// <summary>
    /// Whether a dRpm measurement waits for its trigger channel.
    /// </summary>
    public enum dRpmEnableTrigger
    {
        No,
        Yes
    };
}
