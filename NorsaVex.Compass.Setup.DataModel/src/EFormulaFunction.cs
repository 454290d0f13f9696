using System.Xml.Serialization;


namespace NorsaVex.Compass.Setup.DataModel
{
  #region --- class Formula Functions ---

  /// <summary>
  /// This enumeration contains the tokens for all possible functions compute() is able to resolve.
  /// </summary>
  public enum EFormulaFunction
  {
    /// <summary>
    /// The names are lower case, so they can match the function names written in formulas.
    /// </summary>
    sin,
    cos,
    tan,
    exp,
    pow
  }
  #endregion
}
