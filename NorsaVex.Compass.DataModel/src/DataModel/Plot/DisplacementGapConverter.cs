/*
 * Computes a factor that turns a gap voltage into a displacement in the channel's unit. The
 * constructor rejects null physicals. For primary DC measurements only, it builds a UnitPair from
 * the parsed sensitivity-unit denominator and the channel-unit string. GetConversionFactor looks
 * that pair up in a fixed table and divides the table factor by the sensitivity, scaled by 1000.
 * It returns 1 when gap voltage is not in channel units, no pair was built, the pair is not
 * listed, or the sensitivity is within Single.Epsilon of zero.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using log4net;

namespace NorsaVex.Compass.DataModel.Plot
{
  /// <summary>
  /// This class is used to convert the displacement unit from V to one of the follwing:
  /// um, mm, inch, mil
  /// </summary>
  public class DisplacementGapConverter
  {
    #region private static members

    static ILog log = LogManager.GetLogger(typeof (DisplacementGapConverter));

    /// <summary>
    /// Each value converts one unit of the sensitivity denominator into the channel unit; for
    /// example, mm to µm is 1000. The comparer is needed because UnitPair does not override Equals,
    /// so a freshly built key would otherwise never match.
    /// </summary>
    static Dictionary<UnitPair, float> unitFactors = new Dictionary<UnitPair, float>(
      new UnitPairEqualityComparer())
      {
        {new UnitPair(SensitivityUnitDenominator.µm, ChannelUnit.µm), 1},
        {new UnitPair(SensitivityUnitDenominator.µm, ChannelUnit.mils), 0.03937008f},
        {new UnitPair(SensitivityUnitDenominator.µm, ChannelUnit.mm), 0.001f},
        {new UnitPair(SensitivityUnitDenominator.µm, ChannelUnit.inch), 0.00003937008f},

        {new UnitPair(SensitivityUnitDenominator.mm, ChannelUnit.µm), 1000},
        {new UnitPair(SensitivityUnitDenominator.mm, ChannelUnit.mils), 39.37008f},
        {new UnitPair(SensitivityUnitDenominator.mm, ChannelUnit.mm), 1},
        {new UnitPair(SensitivityUnitDenominator.mm, ChannelUnit.inch), 0.03937008f},

        {new UnitPair(SensitivityUnitDenominator.mil, ChannelUnit.µm), 25.4f},
        {new UnitPair(SensitivityUnitDenominator.mil, ChannelUnit.mils), 1},
        {new UnitPair(SensitivityUnitDenominator.mil, ChannelUnit.mm), 0.0254f},
        {new UnitPair(SensitivityUnitDenominator.mil, ChannelUnit.inch), 0.001f},
      };

    /// <summary>
    /// The indexer lookup in Init throws KeyNotFoundException for any other string; inches are
    /// keyed as "in".
    /// </summary>
    static Dictionary<string, ChannelUnit> channelUnits = new Dictionary<string, ChannelUnit>
    {
      { "µm", ChannelUnit.µm },
      { "mils", ChannelUnit.mils },
      { "mm", ChannelUnit.mm },
      { "in", ChannelUnit.inch }
    };

    enum ChannelUnit
    {
      µm, mils, mm, inch
    }

    // Defines the unit of the sensitivity multiplier 
    // (µm/V[p-p], mm/V[p-p] or mil/V[p-p] )
    enum SensitivityUnitDenominator
    {
      /// <summary>
      /// Enum.Parse in Init matches these names case-sensitively against SensitivityUnitDenom and
      /// throws ArgumentException on anything else.
      /// </summary>
      µm, mm, mil
    } 

    class UnitPair
    {
      public SensitivityUnitDenominator SensitivityUnitDenominator { get; private set; }
      public ChannelUnit ChannelUnit { get; private set; }

      public UnitPair(SensitivityUnitDenominator sensitivityUnit, ChannelUnit channelUnit)
      {
        this.SensitivityUnitDenominator = sensitivityUnit;
        this.ChannelUnit = channelUnit;
      }
    }

    class UnitPairEqualityComparer : IEqualityComparer<UnitPair>
    {
      #region IEqualityComparer<UnitPair> Members

      public bool Equals(UnitPair u1, UnitPair u2)
      {
        return u1.ChannelUnit == u2.ChannelUnit && u1.SensitivityUnitDenominator == u2.SensitivityUnitDenominator;
      }

      public int GetHashCode(UnitPair up)
      {
        // Different pairs can share a hash; for example, (µm, mils) and (mm, µm) both give 1.
        // Equals tells them apart.
        return ((int) up.ChannelUnit ^ (int) up.SensitivityUnitDenominator).GetHashCode();
      }

      #endregion
    }
    #endregion

    /// <summary>
    /// Stays null for measurements that are not primary DC, which makes GetConversionFactor return
    /// 1.
    /// </summary>
    DisplacementGapConverter.UnitPair unitPair;
    NorsaVex.Compass.DataModel.Plot.SensitivityUnit sensUnit;
    IMeasurementPhysicalsEx physicals;

    public DisplacementGapConverter(IMeasurementPhysicalsEx physicals)
    {
      this.physicals = physicals;

      Init();
    }

    /// <summary>
    /// Returns the conversion factor
    /// </summary>
    /// <returns>Conversion factor</returns>
    public float GetConversionFactor()
    {
      float conversion = 1.0f;
      if (physicals.UseChannelUnitGapVoltage
        && unitPair != null)
      {
        if(unitFactors.ContainsKey(unitPair))
          conversion = Math.Abs((float)physicals.Sensitivity) > Single.Epsilon ? 
            (1.0f / (float)physicals.Sensitivity * unitFactors[unitPair] * 1000) : 1;       
      }
      return conversion;
    }

    private void Init()
   {
      if (this.physicals == null)
        throw new ArgumentNullException("physicals");

      if (!physicals.IsPrimaryDCMeasurement)
        return;

      this.sensUnit = new SensitivityUnit(physicals.SensitivityUnit);
      SensitivityUnitDenominator sensDenom = (SensitivityUnitDenominator)Enum.Parse(typeof(SensitivityUnitDenominator),
        sensUnit.SensitivityUnitDenom);
      ChannelUnit channelUnit = channelUnits[physicals.ChannelUnit];
      unitPair = new UnitPair(sensDenom, channelUnit);
    }
  }
}
