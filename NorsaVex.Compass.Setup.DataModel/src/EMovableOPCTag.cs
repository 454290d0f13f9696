/*
 * Three OPC tag positions: none is 0, home is 1 and away is 2.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
  public enum EMovableOPCTag
  {
    none,
    home,
    away,
  }
}
