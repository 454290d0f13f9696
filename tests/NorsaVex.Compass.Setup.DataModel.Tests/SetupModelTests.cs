/*
 * Builds plants from the shipped layout templates without the controller and checks the data model
 * itself. The checks cover the element tree an SMM layout produces, a parameter's range check and
 * a setup rule that changes an entered value. They also cover a validation condition evaluated
 * against live parameters and an XML round trip that must keep every element and parameter. Tree
 * walks the model depth first, and Measurement takes the first primary measurement met in that
 * walk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// The setup model as the setup editor drives it: elements from the shipped layout templates, the
// rules and validations from the shipped setup files.
public class SetupModelTests
{
	private static readonly CLLayoutFileProvider Layouts = CLLayoutFileProvider.Instance;

	static SetupModelTests()
	{
		CLLookupListProvider.Initialize();
	}

	private static CLPlant BuildPlant()
	{
		// The plant is added to a fresh CLDataModel before anything is built beneath it.
		CLPlant plant = new CLPlant("Plant 1", false);
		new CLDataModel(false).Add(plant);
		CLOPCServer opc = (CLOPCServer)CLXmlSetup.CreateElement(Layouts.GetLayoutByType(typeof(XLOPCServer)));
		plant.Add(opc);
		CLVC6000 rack = (CLVC6000)CLXmlSetup.CreateElement(Layouts.GetLayoutByType(typeof(XLVC6000)));
		rack.NodeName = "Rack 1";
		opc.Add(rack);
		rack.Add(CLXmlSetup.CreateElement(Layouts.GetSMMLayout("SM-610-A01")));
		CLMachine machine = (CLMachine)CLXmlSetup.CreateElement(Layouts.GetLayoutByType(typeof(XLMachine)));
		machine.NodeName = "Pump";
		plant.Add(machine);
		return plant;
	}

	private static IEnumerable<CLElementBase> Tree(CLElementBase element)
	{
		// Pre-order: the element itself, then each child's subtree in list order; the sequence is
		// lazy, so each enumeration walks the model as it is at that moment.
		return new[] { element }.Concat(element.ElementList.OfType<CLElementBase>().SelectMany(Tree));
	}

	private static CLPrimaryMeasurement Measurement(CLPlant plant)
	{
		return Tree(plant).OfType<CLPrimaryMeasurement>().First();
	}

	[Fact]
	public void PlantGetsRackModuleChannelMeasurementAndMachine()
	{
		CLPlant plant = BuildPlant();
		CLVC6000 rack = plant.ElementList.OfType<CLOPCServer>().Single().ElementList.OfType<CLVC6000>().Single();
		CLSMM module = rack.ElementList.OfType<CLSMM>().Single();
		CLChannel channel = module.ElementList.OfType<CLChannel>().First();
		CLPrimaryMeasurement measurement = channel.ElementList.OfType<CLPrimaryMeasurement>().Single();

		Assert.Equal("Rack 1", rack.NodeName);
		Assert.Equal("SM-610-A01", module.ApplicationId);
		Assert.Equal("Channel 1A", channel.NodeName);
		Assert.Equal("mm/s", measurement.ParameterList["Unit"].Val);   // from the lookup list
		CLMachine machine = plant.ElementList.OfType<CLMachine>().Single();
		Assert.Equal("Pump", machine.NodeName);
		Assert.NotNull(machine.MachineStateSetup);
		// Comparing the element count with the count of distinct node-key strings proves that no
		// two elements of the plant share a key.
		Assert.Equal(Tree(plant).Count(), Tree(plant).Select(e => e.GetNodeKey().ToString()).Distinct().Count());
	}

	[Fact]
	public void RangeRejectsOutOfRangeValueAndAcceptsGoodOne()
	{
		CLParameterBase deadband = Measurement(BuildPlant()).ParameterList["Deadband"];
		// The value -5 is rejected with an error code, while 30 is accepted and kept as entered.
		deadband.Val = "-5";
		Assert.Equal(EParameterErrors.VALUE_TOO_SMALL, deadband.ErrorCode);
		deadband.Val = "30";
		Assert.Equal(EParameterErrors.OK, deadband.ErrorCode);
		Assert.Equal("30", deadband.Val);
	}

	[Fact]
	public void SetupRuleSetsDeadbandBackToItsLimit()
	{
		CLParameterBase deadband = Measurement(BuildPlant()).ParameterList["Deadband"];
		// Here the value itself changes: 80 is replaced by 50.
		deadband.Val = "80";
		Assert.Equal("50", deadband.Val);
	}

	[Fact]
	public void ValidationConditionFailsWithItsMessage()
	{
		CLPrimaryMeasurement measurement = Measurement(BuildPlant());
		measurement.ParameterList["AH_LimitValue"].Val = "7";
		measurement.ParameterList["DH_LimitValue"].Val = "5";
		// Single requires the measurement to have exactly one validation with exactly one
		// condition.
		XLValidation validation = CLValidationProvider.GetValidationList(measurement).Single();
		NorsaVex.Compass.Setup.DataModel.Validation.XLCondition condition = validation.ConditionSet.Condition.Single();
		// The validation condition holds only the formula text and the message; a setup-rule
		// condition built from that formula binds to the measurement's parameters and evaluates
		// it.
		var formula = new NorsaVex.Compass.Setup.DataModel.SetupRules.XLCondition { Formula = condition.Formula };
		formula.CreateReferences(null, measurement);

		Assert.False(formula.CurrentState());
		Assert.Equal("The alert limit must not be above the danger limit.", condition.Message.MessageString);
		// CurrentState is asked again without rebinding, so it reads the parameters' current
		// values: an alert limit of 7 against a danger limit of 9 now passes.
		measurement.ParameterList["DH_LimitValue"].Val = "9";
		Assert.True(formula.CurrentState());
	}

	[Fact]
	public void SaveAndLoadKeepsEveryElementAndParameter()
	{
		CLPlant plant = BuildPlant();
		Measurement(plant).ParameterList["AH_LimitValue"].Val = "7";
		XmlDocument document = new XmlDocument();
		document.AppendChild(document.CreateElement(CLLayoutFileProvider.SetupFileRootElementName));
		document.DocumentElement.SetAttribute("LayoutVersion", "2.0");
		plant.SaveToXml(new CLXmlElement(document.DocumentElement));
		StringWriter text = new StringWriter();
		document.Save(text);
		XmlDocument loaded = new XmlDocument();
		loaded.LoadXml(text.ToString());

		CLPlant copy = Assert.IsType<CLPlant>(CLXmlSetup.CreateElement(loaded));
		Assert.Equal(Describe(plant), Describe(copy));
	}

	private static string[] Describe(CLPlant plant)
	{
		// One line per element, followed by its parameters indented as name=value, kept in tree
		// order so that the comparison also checks element and parameter order.
		return Tree(plant).SelectMany(e => new[] { e.GetType().Name + " " + e.NodeName }
			.Concat(e.ParameterList.OfType<CLParameterBase>().Select(p => "  " + p.Name + "=" + p.Val))).ToArray();
	}
}
