using System;
using System.Linq;
using System.Threading;
using System.Xml;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;

// Parameters written into the CMM configuration as attributes.
public class CmmConfigAttributeTests
{
	static CmmConfigAttributeTests()
	{
		// The controller plug-in, loaded as ControllerTests loads it.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ControllerTests).TypeHandle);
	}

	private static void Sta(Action action)
	{
		Exception error = null;
		Thread thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		thread.Join();
		if (error != null)
			throw new Exception("STA", error);
	}

	[Fact]
	public void AttributeKeepsTheParametersText()
	{
		string xml = null;
		Sta(() =>
		{
			CLNewPlantCommand plant = new CLNewPlantCommand("AttrPlant", "AttrPlantdb");
			CLController.Instance.Commander.ExecuteCommand(plant);
			CLController.Instance.Commander.ExecuteCommand(new CLCreateCMMCommand(plant.CreatedPlant, "CMM 1"));
			CLCMM cmm = plant.CreatedPlant.ElementList.OfType<CLCMM>().Single();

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
