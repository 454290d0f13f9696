/*
 * Builds a plant from the shipped layout templates and links the first channel of its SMM to a
 * machine. It writes the plant to an XML setup document and rebuilds it from that text. It then
 * checks that the rebuilt channel still references a machine, both by object and by name.
 */
using System.IO;
using System.Linq;
using System.Xml;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// A channel's link to its machine, as a setup file saves and loads it.
public class CLChannelTests
{
	private static readonly CLLayoutFileProvider Layouts = CLLayoutFileProvider.Instance;

	/// <summary>
	/// Lookup lists must be initialized before any element is created from a layout.
	/// </summary>
	static CLChannelTests()
	{
		CLLookupListProvider.Initialize();
	}

	private static CLChannel FirstChannel(CLPlant plant)
	{
		return plant.ElementList.OfType<CLOPCServer>().Single().ElementList.OfType<CLVC6000>().Single()
			.ElementList.OfType<CLSMM>().Single().ElementList.OfType<CLChannel>().First();
	}

	[Fact]
	public void MachineLinkSurvivesSaveAndLoad()
	{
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
		FirstChannel(plant).Machine = machine;

		XmlDocument document = new XmlDocument();
		// The root element name and the LayoutVersion attribute are set by hand before the plant
		// writes itself beneath the root.
		document.AppendChild(document.CreateElement(CLLayoutFileProvider.SetupFileRootElementName));
		document.DocumentElement.SetAttribute("LayoutVersion", "2.0");
		plant.SaveToXml(new CLXmlElement(document.DocumentElement));
		StringWriter text = new StringWriter();
		document.Save(text);
		XmlDocument loaded = new XmlDocument();
		loaded.LoadXml(text.ToString());
		CLPlant copy = Assert.IsType<CLPlant>(CLXmlSetup.CreateElement(loaded));

		CLChannel channel = FirstChannel(copy);
		// Machine must be resolved again on load, and MachineName must agree with it.
		Assert.NotNull(channel.Machine);
		Assert.Equal("Pump", channel.Machine.NodeName);
		Assert.Equal("Pump", channel.MachineName);
	}
}
