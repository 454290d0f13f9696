using NorsaVex.Compass.Setup.DataModel.SetupRules;
using Xunit;

// The default tables of the measurement rules: a definition's unit is the unit its limit values
// are written in.
public class XLMeasurementDefaultRulesTests
{
	private class Defaults : XLMeasurementDefaultRules
	{
		public static string UnitOf(string id)
		{
			return LimitDefinitions[id].Unit;
		}
	}

	[Theory]
	[InlineData("cm:AirGapSensor:in", "in")]
	[InlineData("cm:AirGapSensor:mm", "mm")]
	[InlineData("cm:AirGapSensor:mils", "mils")]
	[InlineData("cm:AirGapSensor:um", "um")]
	public void AirGapDefaultsTakeTheUnitOfTheirLimits(string id, string unit)
	{
		Assert.Equal(unit, Defaults.UnitOf(id));
	}
}
