/*
 * Signature for handlers that receive a sender and CLChangingEventArgs.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
  public delegate void ChangingEventHandler(object sender, CLChangingEventArgs e);
}
