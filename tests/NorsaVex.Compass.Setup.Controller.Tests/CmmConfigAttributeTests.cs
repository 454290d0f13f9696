/*
 * Checks that AddParameter writes a parameter's value as an attribute named by its last argument,
 * on an element named by its third. The CMM is made through the commander inside the STA thread.
 * The XML text is carried out of that thread and parsed on the test thread.
 */
using System.Linq;
using System.Xml;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

// Parameters written into the CMM configuration as attributes.
public class CmmConfigAttributeTests
{
	[Fact]
	public void AttributeKeepsTheParametersText()
	{
		string xml = null;
		// Loads the controller plug-in first, as ControllerTests loads it.
		ControllerTests.Sta(() =>
		{
			CLNewPlantCommand plant = new CLNewPlantCommand("AttrPlant", "AttrPlantdb");
			CLController.Instance.Commander.ExecuteCommand(plant);
			CLController.Instance.Commander.ExecuteCommand(new CLCreateCMMCommand(plant.CreatedPlant, "CMM 1"));
			CLCMM cmm = plant.CreatedPlant.ElementList.OfType<CLCMM>().Single();

			// The calls run in this order: open the stream, start the CMM output, add the
			// parameters, end the output, take the text, close the stream.
			CLCMMConfig config = new CLCMMConfig();
			config.OpenStream();
			config.StartCMMOutput();
			config.AddParameter(cmm, "AlarmRecordsFIFO", "Fifo", "Level");
			config.AddParameter(cmm, "CMMIPAddress", "Server", "Address");
			config.EndCMMOutput();
			xml = config.GetAsString();
			config.CloseStream();
		});

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		Assert.Equal("0.8", ((XmlElement)doc.GetElementsByTagName("Fifo")[0]).GetAttribute("Level"));
		Assert.Equal("127.0.0.1", ((XmlElement)doc.GetElementsByTagName("Server")[0]).GetAttribute("Address"));
	}
}
