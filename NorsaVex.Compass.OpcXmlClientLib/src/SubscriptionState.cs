namespace NorsaVex.Compass.OpcXmlClientLib
{
    /// <summary>
    /// State of a group subscription, reported by Subscribtion.StateChanged.
    /// </summary>
    public enum SubscriptionState
    {
        Init,
        Running,
        Stopped,
        ConnectionBroken,
        Unsubscribed,
        // Another version's names of the same states, which the CMM reads.
        initial = Init,
        updated = Running,
        failed = ConnectionBroken
    }
}
