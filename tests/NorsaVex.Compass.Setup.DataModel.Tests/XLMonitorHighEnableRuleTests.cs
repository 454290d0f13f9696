/*
 * Checks that XLMonitorHighEnableRule, once bound to a measurement and activated, enables or
 * disables the alert limit as the alert enable lookup changes. The measurement comes from an SMM
 * layout, with no machine and no rack name. Both of its high enable parameters are removed, and
 * the alert one is replaced by a lookup parameter.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.DataModel.SetupRules;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// The high enable rule on a measurement whose only high enable is the alert one, a lookup on the
// shipped LogicState list (Inside is on, Outside is off).
public class XLMonitorHighEnableRuleTests
{
	static XLMonitorHighEnableRuleTests()
	{
		CLLookupListProvider.Initialize();
	}

	private static IEnumerable<CLElementBase> Tree(CLElementBase element)
	{
		return new[] { element }.Concat(element.ElementList.OfType<CLElementBase>().SelectMany(Tree));
	}

	private static CLPrimaryMeasurement Measurement()
	{
		CLLayoutFileProvider layouts = CLLayoutFileProvider.Instance;
		CLPlant plant = new CLPlant("Plant 1", false);
		new CLDataModel(false).Add(plant);
		CLOPCServer opc = (CLOPCServer)CLXmlSetup.CreateElement(layouts.GetLayoutByType(typeof(XLOPCServer)));
		plant.Add(opc);
		CLVC6000 rack = (CLVC6000)CLXmlSetup.CreateElement(layouts.GetLayoutByType(typeof(XLVC6000)));
		opc.Add(rack);
		rack.Add(CLXmlSetup.CreateElement(layouts.GetSMMLayout("SM-610-A01")));
		return Tree(plant).OfType<CLPrimaryMeasurement>().First();
	}

	[Fact]
	public void AlertEnableWithoutDangerEnableSwitchesTheAlertLimit()
	{
		CLPrimaryMeasurement measurement = Measurement();
		// Removing DH_Enable leaves the alert enable as the only high enable the rule can find.
		measurement.ParameterList.Remove(measurement.ParameterList["DH_Enable"]);
		measurement.ParameterList.Remove(measurement.ParameterList["AH_Enable"]);
		CLLookupParameter alertEnable = new CLLookupParameter("AH_Enable");
		measurement.ParameterList.Add(alertEnable);
		alertEnable.LookupName = "LogicState";
		alertEnable.LookupId = "Inside";

		XLMonitorHighEnableRule rule = new XLMonitorHighEnableRule();
		rule.CreateReferences(measurement);
		rule.ActivateRule();
		// The change comes after ActivateRule, so the rule must react to later changes and not
		// only to the state it was activated with.
		alertEnable.LookupId = "Outside";

		Assert.False(measurement.ParameterList["AH_LimitValue"].IsEnabled);
		alertEnable.LookupId = "Inside";
		Assert.True(measurement.ParameterList["AH_LimitValue"].IsEnabled);
	}
}
