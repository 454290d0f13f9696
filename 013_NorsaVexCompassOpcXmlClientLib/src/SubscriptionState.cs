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
        Unsubscribed = Stopped,
        initial = Init,
        updated = Running,
        failed = ConnectionBroken
    }
}
