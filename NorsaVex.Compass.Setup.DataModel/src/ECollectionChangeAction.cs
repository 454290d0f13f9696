/*
 * Five kinds of collection change, valued in declaration order, so Adding is 4.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
  public enum ECollectionChangeAction
  {
    Added,
    Removing,
    Removed, 
    Refresh,
    Adding
  }
}
