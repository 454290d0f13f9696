/*
 * Callback signatures taking a safety object, a tree element, or a sender with synchronization
 * event arguments.
 */
namespace NorsaVex.Compass.DataModel
{
    public delegate void DelegateForSafetyObject(SafetyObjectDataV2 data);

    public delegate void DelegateForTreeElement(ITreeElement node);

    public delegate void SynchronizationEventHandler(object sender, SynchronizationEventArgs e);
}
