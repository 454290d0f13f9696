/*
 * Signature for handlers told that an object's active state changed.
 */
using System.Xml.Serialization;
using NorsaVex.Compass.Setup.DataModel.SetupRules;


namespace NorsaVex.Compass.Setup.DataModel
{
  public delegate void ActiveStateChangedEventHandler(object sender, bool state);
}
