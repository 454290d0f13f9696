using System.Xml.Serialization;


namespace NorsaVex.Compass.Setup.DataModel
{
  /// <summary>
  /// This enumeration contains the tokens to compute boolean expressions (e.g. logic translation).
  /// </summary>
  public enum ELogicToken
  {
    /// <summary>
    /// LB and RB are the brackets. INPUT is the only operand token.
    /// </summary>
    NONE,
    OR,
    AND,
    NOT,
    LB,
    RB,
    INPUT,
  }
}
