/*
 * Seven caption alignment choices, numbered 0 to 6 in declaration order.
 */
using System.Xml.Serialization;


namespace NorsaVex.Compass.Setup.DataModel
{
  public enum ECaptionAlignment
  {
    Top,
    Left,
    Bottom, 
    Right,
    Caption, 
    Value,
    Designer
  }
}
