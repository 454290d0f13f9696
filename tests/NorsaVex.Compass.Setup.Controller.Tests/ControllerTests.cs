/*
 * Drives the setup controller the way the editor's view does: commands run through
 * CLController.Instance's commander on STA threads, and the tests then check the data model. The
 * static constructor loads and starts the controller plug-in once. NewPlant and NewRackWithModule
 * build a plant, then an OPC server, rack and module, all through commands. The tests cover copy,
 * paste and rename with undo and redo, parameter validation and its undo, a plant saved to a setup
 * file and loaded back, and a CMM configuration that the CMM application reads and configures
 * from.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using NorsaVex.CMM;
using NorsaVex.CMM.Common;
using NorsaVex.Common.Util;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.Controller.Validation;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using Xunit;

// The setup editor's jobs as its view would make them: commands through CLController's commander.
public class ControllerTests
{
	// Loaded as the Compass host loads it, once per process.
	static ControllerTests()
	{
		StorageFixture.KeepClientConfiguration();
		// The Compass exe's log4net settings (its assembly names Log4Net.config beside it).
		log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log4Net.config")));
		// What the Compass shell gives its plug-ins: the control through which threads reach the UI thread.
		GlobalSettings.ThreadTransferChannel = new System.Windows.Forms.Control();
		// The plug-in is loaded, then started. After that, every test here reaches the controller
		// only through CLController.Instance.
		CLControllerPlugin plugin = new CLControllerPlugin();
		plugin.OnLoad();
		plugin.Start();
	}

	private static CLController Ctrl
	{
		get { return CLController.Instance; }
	}

	// Clipboard and WinForms calls need a single-threaded apartment.
	internal static void Sta(Action action)
	{
		// An exception in the action is caught on the STA thread and rethrown here as the inner
		// exception. A failed assertion therefore fails the calling test, instead of ending the
		// process as an unhandled thread exception would.
		Exception error = null;
		Thread thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		thread.Join();
		if (error != null)
			throw new Exception("STA", error);
	}

	private static CLPlant NewPlant(string name)
	{
		// The database name is the plant name plus "db": "Edit" gives "Editdb".
		CLNewPlantCommand cmd = new CLNewPlantCommand(name, name + "db");
		Assert.Equal(0, Ctrl.Commander.ExecuteCommand(cmd));
		return cmd.CreatedPlant;
	}

	/// <summary>
	/// Builds server "OPC 1", rack "Rack 1" (CI1) and module "SMM 1" in slot 0 with application
	/// SM-610-A01. The Single calls throw if the new server holds more than one rack, or the rack
	/// more than one module.
	/// </summary>
	private static CLSMM NewRackWithModule(CLPlant plant)
	{
		CLCreateOPCServerCommand opc = new CLCreateOPCServerCommand(plant, "OPC 1", "127.0.0.1");
		Ctrl.Commander.ExecuteCommand(opc);
		CLCreateVC6000Command rack = new CLCreateVC6000Command(opc.CreatedOPCServer, "Rack 1", "CI1", "127.0.0.1");
		Ctrl.Commander.ExecuteCommand(rack);
		CLVC6000 vc = opc.CreatedOPCServer.ElementList.OfType<CLVC6000>().Single();
		Ctrl.Commander.ExecuteCommand(new CLCreateSMMCommand(vc, "SMM 1", 0, "SM-610-A01", "SM1"));
		return vc.ElementList.OfType<CLSMM>().Single();
	}

	[Fact]
	public void CreatePasteUndoRedoLeavesTheModelAsExpected()
	{
		Sta(() =>
		{
			CLPlant plant = NewPlant("Edit");
			// The module's Plant leads back to the plant, whose only OPC server is the one just
			// made.
			CLOPCServer opc = NewRackWithModule(plant).Plant.ElementList.OfType<CLOPCServer>().Single();
			CLVC6000 rack = opc.ElementList.OfType<CLVC6000>().Single();

			Ctrl.Commander.ExecuteCommand(new CLCopyCommand(rack));
			Ctrl.Commander.ExecuteCommand(new CLPasteCommand(opc, typeof(CLVC6000)));
			CLVC6000 pasted = opc.ElementList.OfType<CLVC6000>().Last();
			Assert.NotSame(rack, pasted);
			Assert.Equal("SM-610-A01", pasted.ElementList.OfType<CLSMM>().Single().ApplicationId);

			// Undoing the rename must restore the pasted rack's own name. Redoing it then gives
			// the order Rack 1, Spare.
			string pastedName = pasted.NodeName;
			Ctrl.Commander.ExecuteCommand(new CLChangeNodeNameCommand(pasted, "Spare"));
			Ctrl.Commander.Undo();
			Assert.Equal(pastedName, pasted.NodeName);
			Ctrl.Commander.Redo();
			Assert.Equal(new[] { "Rack 1", "Spare" }, opc.ElementList.OfType<CLVC6000>().Select(r => r.NodeName));
		});
	}

	[Fact]
	public void ValueOutOfRangeFailsValidationUntilUndone()
	{
		Sta(() =>
		{
			CLPlant plant = NewPlant("Check");
			CLSMM smm = NewRackWithModule(plant);
			CLPrimaryMeasurement measurement = smm.ElementList.OfType<CLChannel>().First().ElementList.OfType<CLPrimaryMeasurement>().First();
			Assert.True(CLValidator.ValidateWithoutMessage(measurement));
			CLParameterBase deadband = measurement.ParameterList["Deadband"];

			// The value is set as text. -5 gives the error VALUE_TOO_SMALL, so the measurement
			// fails validation.
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(deadband, "-5"));
			Assert.Equal(EParameterErrors.VALUE_TOO_SMALL, deadband.ErrorCode);
			Assert.False(CLValidator.ValidateWithoutMessage(measurement));

			// Undo restores the previous value, and with it a passing validation.
			Ctrl.Commander.Undo();
			Assert.True(CLValidator.ValidateWithoutMessage(measurement));
		});
	}

	[Fact]
	public void PlantSavedToASetupFileLoadsBack()
	{
		Sta(() =>
		{
			CLPlant plant = NewPlant("Saved");
			NewRackWithModule(plant);
			Ctrl.Commander.ExecuteCommand(new CLCreateMachineCommand(plant, "Pump"));

			XmlDocument doc = Ctrl.XmlHandler.CreateXmlDocument();
			plant.SaveToXml(new CLXmlElement(doc.DocumentElement));
			// A fresh GUID in "N" form (32 hex digits) names the temporary file, so runs do not
			// collide.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			doc.Save(file);

			XmlDocument read = new XmlDocument();
			read.Load(file);
			// Zero means the document read back passed validation. Its first child must then be a
			// plant, which CreateElement rebuilds with its machine and module.
			Assert.Equal(0, Ctrl.XmlHandler.ValidateXmlDocument(read));
			Assert.Equal(typeof(CLPlant), Ctrl.XmlHandler.GetFirstChildType(read));
			CLPlant loaded = (CLPlant)CLDataModel.CreateElement(Ctrl.XmlHandler.GetFirstChild(read));
			Assert.Equal("Saved", loaded.NodeName);
			Assert.Equal("Pump", loaded.ElementList.OfType<CLMachine>().Single().NodeName);
			Assert.Equal("SM-610-A01", loaded.FindElementsByType(typeof(CLSMM), false).Cast<CLSMM>().Single().ApplicationId);
		});
	}

	[Fact]
	public void CmmConfigurationIsReadAndConfiguredByTheCmm()
	{
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cmm");
		CLCMMConnection connection = new CLCMMConnection();
		Sta(() =>
		{
			CLPlant plant = NewPlant("Monitored");
			Ctrl.Commander.ExecuteCommand(new CLCreateCMMCommand(plant, "CMM 1"));
			CLCMM cmm = plant.ElementList.OfType<CLCMM>().Single();
			CLCreateMachineCommand machine = new CLCreateMachineCommand(plant, "Pump");
			Ctrl.Commander.ExecuteCommand(machine);
			// The machine is assigned to the CMM directly, not by command. The configuration
			// written then holds the one machine monitor asserted below.
			machine.CreatedMachine.CMM = cmm;
			connection.OutputCMMConfig(cmm, file);
			Assert.Null(connection.ErrorList);
		});

		// The CMM reads its settings folder from the registry (file-backed on Mono).
		string dir = Path.Combine(Path.GetTempPath(), "cmm" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// This is set before the first Registry access, so the CMM's key lands in a registry kept
		// under the temporary folder.
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KApplicationHelper.REG_CMM))
			key.SetValue(KApplicationHelper.REG_APPDATA_PATH, dir);
		// The CMM's app config is written into the folder that the registry value names.
		File.WriteAllText(Path.Combine(dir, "CMMApp.config"),
			"<configuration><appSettings><add key='StatisticsCollection' value='false'/><add key='DataGeneratorMode' value='true'/></appSettings></configuration>");
		KResManager.AddResourceAssembly(typeof(CmmApplication).Assembly, "NorsaVex.CMM.Resources");
		string error;
		KApplicationHelper.GetAbsoluteAppConfigFilename("CMMApp.config", out error);

		XmlDocument doc = new XmlDocument();
		doc.Load(file);
		// Only the CMM element is deserialized, and SetupFilename is set before Configure runs.
		CmmApplication cmmApp = (CmmApplication)new XmlSerializer(typeof(CmmApplication)).Deserialize(new XmlNodeReader(doc.GetElementsByTagName("CMM")[0]));
		cmmApp.SetupFilename = file;
		Assert.Equal(1, cmmApp.SetupVersion);
		Assert.Single(cmmApp.MachineMonitors);
		Assert.True(cmmApp.Configure());
	}
}
