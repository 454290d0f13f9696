using System.Xml.Serialization;


namespace NorsaVex.Compass.Setup.DataModel
{
  /// <summary>
  /// This enumeration contains the tokens to compute arithmetic expressions (e.g. formulas).
  /// </summary>
  public enum EFormulaToken
  {
    /// <summary>
    /// LB and RB are the brackets. INPUT, CONST, FUNC and PATH are operand tokens, while the rest
    /// are operators.
    /// </summary>
    NONE,
    ADD,
    SUB,
    MULT,
    DIV,
    MOD,
    POW,
    LB,
    RB,
    INPUT, 
    CONST,  
    FUNC,
    PATH
  }
}
