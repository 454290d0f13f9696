/*
 * Splits a sensitivity unit string at '/' into a numerator and a denominator. The numerator is
 * kept privately and the denominator is exposed.
 */
using System;

namespace NorsaVex.Compass.DataModel.Plot
{
  public class SensitivityUnit
  {
    const Char Separator = '/';
    private string SensitivityUnitNumerator { get; set; }
    public string SensitivityUnitDenom { get; private set; }

    public SensitivityUnit(string sensitvityUnit)
    {
      SensitivityUnitNumerator = string.Empty;
      SensitivityUnitDenom = string.Empty;
      ParseSensitivityUnit(sensitvityUnit);
    }

    private void ParseSensitivityUnit(string sensitvityUnitToParse)
    {
      if (null == sensitvityUnitToParse)
      {
        return;
      }

      // "mm/s" gives "mm" and "s"; "g" gives "g" and an empty denominator; "a/b/c" gives "a" and
      // "b" and ignores the rest. Null leaves both empty.
      string[] stringparts = sensitvityUnitToParse.Split(Separator);
      SensitivityUnitNumerator = (0 != stringparts.Length) ? stringparts[0] : string.Empty;
      SensitivityUnitDenom = (1 < stringparts.Length) ? stringparts[1] : string.Empty;
    }

  }
}
