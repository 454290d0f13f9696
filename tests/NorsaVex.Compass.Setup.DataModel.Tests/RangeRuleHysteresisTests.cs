/*
 * Builds a plant with an OPC server, a VC6000 rack and an SM-610-A01 module, then picks the
 * module's measurement whose unit is degC. The test references and activates the temperature range
 * rule on it, overwrites both hysteresis values, and then switches the channel task to make the
 * rule run again.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.DataModel.SetupRules;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// The temperature range rule on the SM-610-A01 temperature measurement: the hysteresis gets its
// value 1 when the rule is activated, and an entered value stays when a later change runs the rule.
public class RangeRuleHysteresisTests
{
	/// <summary>
	/// Runs once before any test in the class, so the lookup lists are loaded before lookup
	/// parameters are created or read.
	/// </summary>
	static RangeRuleHysteresisTests()
	{
		CLLookupListProvider.Initialize();
	}

	private static IEnumerable<CLElementBase> Tree(CLElementBase element)
	{
		// Parent first, then each child depth-first; children that are not CLElementBase are
		// skipped, together with everything below them.
		return new[] { element }.Concat(element.ElementList.OfType<CLElementBase>().SelectMany(Tree));
	}

	private static CLPrimaryMeasurement TemperatureMeasurement()
	{
		CLLayoutFileProvider layouts = CLLayoutFileProvider.Instance;
		CLPlant plant = new CLPlant("Plant 1", false);
		new CLDataModel(false).Add(plant);
		CLOPCServer opc = (CLOPCServer)CLXmlSetup.CreateElement(layouts.GetLayoutByType(typeof(XLOPCServer)));
		plant.Add(opc);
		CLVC6000 rack = (CLVC6000)CLXmlSetup.CreateElement(layouts.GetLayoutByType(typeof(XLVC6000)));
		opc.Add(rack);
		rack.Add(CLXmlSetup.CreateElement(layouts.GetSMMLayout("SM-610-A01")));
		// First throws if no measurement has the unit id degC, and the cast assumes every
		// measurement's Unit is a lookup parameter.
		return Tree(plant).OfType<CLPrimaryMeasurement>().First(m => ((CLLookupParameter)m.ParameterList["Unit"]).LookupId == "degC");
	}

	[Fact]
	public void EnteredHysteresisStaysWhenTheChannelTaskChanges()
	{
		CLPrimaryMeasurement measurement = TemperatureMeasurement();
		CLLookupParameter task = new CLLookupParameter("ChannelTask");
		measurement.Channel.ParameterList.Add(task);
		task.LookupName = "VimChannelTask";
		task.LookupId = "EmptyChannel";
		// Both hysteresis parameters start empty and are added before CreateReferences is called,
		// so the later asserts can only pass if activation writes them.
		measurement.ParameterList.Add(new CLPhysicalParameter("Hysteresis_High"));
		measurement.ParameterList.Add(new CLPhysicalParameter("Hysteresis_Low"));

		XLTemperatureMonitorRangeRule rule = new XLTemperatureMonitorRangeRule();
		rule.CreateReferences(measurement);
		rule.ActivateRule();
		Assert.Equal(1, measurement.ParameterList["Hysteresis_High"].D);
		Assert.Equal(1, measurement.ParameterList["Hysteresis_Low"].D);

		measurement.ParameterList["Hysteresis_High"].D = 5;
		measurement.ParameterList["Hysteresis_Low"].D = 3;
		// Changing the task id is what runs the rule again; the asserts below expect the 5 and 3
		// to be kept rather than reset to 1.
		task.LookupId = "ProcessInput";

		Assert.Equal(5, measurement.ParameterList["Hysteresis_High"].D);
		Assert.Equal(3, measurement.ParameterList["Hysteresis_Low"].D);
	}
}
