/*
 * Exercises the setup editor's storage paths end to end. These are a local save and reload, a
 * packet file unpacked under another database name, a server commit, a machine paste and a CMM
 * configuration. StorageFixture starts a server host and a local setup service on free ports and
 * points the global settings and SetupModel at them. It also replaces the remaining SetupModel
 * services with Moq objects. xUnit builds the fixture once for the class and disposes it
 * afterwards. Each test runs on an STA thread whose timer closes modal dialogs and collects their
 * texts, so a test can assert that none appeared or that a given message was shown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CompassServer;
using Moq;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.CMMConnection;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.Controller.DatabaseConnection;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using Xunit;

/// <summary>The backend stand-in and the setup service of this PC, which the setup editor's saves go to.</summary>
public sealed class StorageFixture : IDisposable
{
	public readonly CompassServerHost Server;
	public readonly InternalAspServer Local;
	/// <summary>
	/// A fresh folder per fixture holds the server and local service data and the test output
	/// files; Dispose deletes it.
	/// </summary>
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "setup002-" + Guid.NewGuid().ToString("N"));

	public StorageFixture()
	{
		// Forces the ControllerTests static constructor, so the plug-in is loaded and the client
		// configuration kept before any server starts; the runtime runs a class constructor at
		// most once.
		System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ControllerTests).TypeHandle);
		Server = new CompassServerHost(0, Path.Combine(Dir, "server"));
		Server.Start();
		GlobalSettings.ServerName = Server.ServerName;
		// Listening on port 0 lets the operating system choose a free loopback port, which is read
		// and released again so the local service can bind it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
		probe.Stop();
		Local = new InternalAspServer(Path.Combine(Dir, "local"), port, SetupMainPlugin.VirtualSetupService);
		GlobalSettings.SetupServicePortString = Local.Start();
		SetupModel.Instance.FileHandler.StorageDirectory = Local.DataDirectory;
		SetupModel.Instance.ConnectionService = Mock.Of<IConnectionService>(c => c.IsSafetySystem == false);
		SetupModel.Instance.WindowService = Mock.Of<IWindowService>();
		SetupModel.Instance.StatusBarService = Mock.Of<IStatusBarService>();
		SetupModel.Instance.NodeService = Mock.Of<INodeService>(n => n.GetMachineStateDefinitions(It.IsAny<string>()) == new MachineStateDefinition[0]);
		SetupModel.Instance.CompassSetupServiceInstance = new CompassSetupService();
	}

	/// <summary>
	/// Set on the first call, so the configuration system is captured and restored only once per
	/// process.
	/// </summary>
	private static bool clientConfiguration;

	/// <summary>
	/// Mono's first SOAP client installs System.Web's configuration system, which does not read the test's App.config:
	/// the client configuration system is put back. Called before any SOAP client is made.
	/// </summary>
	public static void KeepClientConfiguration()
	{
		if (clientConfiguration)
			return;
		clientConfiguration = true;
		// Reads the configuration manager's private static configSystem field by reflection; if
		// the field is absent, nothing is captured or restored.
		FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
		// The current system is captured only when it can see the App.config's BackendSubdirKey
		// setting, so a system that does not read App.config is never put back.
		object client = ConfigurationManager.AppSettings[GlobalSettings.BackendSubdirKey] != null && system != null ? system.GetValue(null) : null;
		// Creating a SetupServer here makes it the first SOAP client, which installs the other
		// configuration system that the next line replaces.
		new SetupServer();
		if (client != null) system.SetValue(null, client);
	}

	public void Dispose()
	{
		Local.Stop();
		Server.Dispose();
		// An IOException from the delete is swallowed so that leftover files do not fail the run,
		// while other exceptions still propagate.
		try { Directory.Delete(Dir, true); } catch (IOException) { }
	}
}

// The setup editor's saves: to this PC, to a packet file and to the server; and the paste of a machine.
public class SetupStorageTests : IClassFixture<StorageFixture>
{
	private readonly StorageFixture f;

	public SetupStorageTests(StorageFixture fixture)
	{
		f = fixture;
	}

	private static CLController Ctrl { get { return CLController.Instance; } }

	/// <summary>Runs action on an STA thread, closing each message box it shows; returns their texts.</summary>
	private static List<string> Sta(Action action)
	{
		List<string> texts = new List<string>();
		Exception error = null;
		Thread thread = new Thread(() =>
		{
			// A WinForms timer created on this thread ticks only while the thread pumps messages,
			// as it does while a modal dialog is open, so every 200 ms it closes whatever modal
			// form blocks the action.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				// ToList copies the open forms first, because closing a form changes
				// Application.OpenForms during the loop.
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
				{
					FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					// A form with a private msgbox_text field reports that text; any other modal
					// form reports its window title.
					texts.Add(text != null ? (string)text.GetValue(form) : form.Text);
					form.Close();
				}
			};
			timer.Start();
			try { action(); } catch (Exception ex) { error = ex; }
			finally { timer.Dispose(); }
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		thread.Join();
		if (error != null)
			throw new Exception("STA", error);
		return texts;
	}

	/// <summary>A plant with a rack, an SMM with two channels on a machine, a speed and a spectrum.</summary>
	private static CLPlant MonitoredPlant(string database)
	{
		// The editor holds one plant at a time: the model's other plants (their element names) are closed.
		foreach (CLPlant open in Ctrl.DataModel.ElementList.OfType<CLPlant>().ToList())
			Ctrl.DataModel.Remove(open);
		// The same string names both the plant and its database.
		CLNewPlantCommand plantCmd = new CLNewPlantCommand(database, database);
		Ctrl.Commander.ExecuteCommand(plantCmd);
		CLPlant plant = plantCmd.CreatedPlant;
		CLCreateOPCServerCommand opc = new CLCreateOPCServerCommand(plant, "OPC 1", "127.0.0.1");
		Ctrl.Commander.ExecuteCommand(opc);
		Ctrl.Commander.ExecuteCommand(new CLCreateVC6000Command(opc.CreatedOPCServer, "Rack 1", "CI1", "127.0.0.1"));
		CLVC6000 rack = opc.CreatedOPCServer.ElementList.OfType<CLVC6000>().Single();
		// Slot 1 here is what the CMM configuration test later reads back as SmmSlot, next to the
		// rack's CI1.
		Ctrl.Commander.ExecuteCommand(new CLCreateSMMCommand(rack, "SMM 1", 1, "SM-610-A01", "SM1"));
		CLCreateMachineCommand machine = new CLCreateMachineCommand(plant, "Pump");
		Ctrl.Commander.ExecuteCommand(machine);
		CLChannel[] channels = rack.ElementList.OfType<CLSMM>().Single().ElementList.OfType<CLChannel>().ToArray();
		// Every channel of the SMM is moved onto the machine, which is why the pasted-machine test
		// expects two channels on the original.
		foreach (CLChannel channel in channels)
			Ctrl.Commander.ExecuteCommand(new CLMoveElementCommand(channel, machine.CreatedMachine, true, true));
		// Both adapted measurements go on the first channel, and the spectrum is created first, so
		// the validation test gets it when it takes the first one.
		Ctrl.Commander.ExecuteCommand(new CLCreateAdaptedMeasurementCommand(channels[0], 0, "Autospectrum", 1));
		Ctrl.Commander.ExecuteCommand(new CLCreateAdaptedMeasurementCommand(channels[0], 0, "RotationalSpeed", 2));
		return plant;
	}

	private static string[] Describe(CLElementBase element)
	{
		// Each entry is the type name and node name, such as "CLMachine Pump"; Distinct and
		// OrderBy make comparisons independent of tree order and of repeated names.
		return element.FindElementsByType(typeof(CLElementBase), false).Cast<CLElementBase>()
			.Select(e => e.GetType().Name + " " + e.NodeName).Distinct().OrderBy(s => s).ToArray();
	}

	private static CLPlant Reload(NodeKey key)
	{
		// Single throws unless exactly one plant in the model has the key's database, which is why
		// callers remove the saved plant first and MonitoredPlant closes other plants.
		new CLDatabaseConnection().LoadPlant(key, false);
		return Ctrl.DataModel.ElementList.OfType<CLPlant>().Single(p => p.GetNodeKey().Database == key.Database);
	}

	[Fact]
	public void PlantSavedLocallyLoadsBack()
	{
		List<string> shown = Sta(() =>
		{
			CLPlant plant = MonitoredPlant("locplant");
			CLCreateResourceGroupCommand group = new CLCreateResourceGroupCommand(plant, "Group 1");
			Ctrl.Commander.ExecuteCommand(group);
			CLCreateVimCommand vim = new CLCreateVimCommand(group.CreatedResourceGroup, "VIM 1", "127.0.0.1");
			Ctrl.Commander.ExecuteCommand(vim);
			// The VIM's inputs: a vibration input and a speed (tacho) input that measures RPM.
			CLChannel[] inputs = vim.CreatedVim.ElementList.OfType<CLChannel>().ToArray();
			Assert.Equal(new[] { false, true }, inputs.Select(c => c.ChannelFlags(EChannelFlags.TachoTask)));
			Assert.Equal(EPrimaryMeasurementType.RPM, inputs[1].ElementList.OfType<CLPrimaryMeasurement>().Single().MeasurementType);
			foreach (CLChannel input in inputs)
				Ctrl.Commander.ExecuteCommand(new CLMoveElementCommand(input, plant.ElementList.OfType<CLMachine>().Single(), true, true));
			// The snapshot is taken before saving, so the reload is compared against what was
			// saved, including the VIM inputs just moved onto the machine.
			string[] saved = Describe(plant);
			Assert.Contains("CLAdaptedMeasurement 2 RotationalSpeed", saved);
			Assert.True(new CLDatabaseConnection().SavePlantLocally(plant));
			Ctrl.DataModel.Remove(plant);

			Assert.Equal(saved, Describe(Reload(plant.GetNodeKey())));
		});
		Assert.Empty(shown);
	}

	[Fact]
	public void PacketFileReloadsUnderAnotherName()
	{
		List<string> shown = Sta(() =>
		{
			CLPlant plant = MonitoredPlant("pktplant");
			string file = Path.Combine(f.Dir, "pktplant.zip");
			CLDatabaseConnection db = new CLDatabaseConnection();
			Assert.True(db.SavePlantLocally(plant, file));

			Ctrl.DataModel.Remove(plant);

			// Unpacking under "pktcopy" yields a new key; the removed plant can still be
			// described, and equal descriptions show that every element type and name survived the
			// renamed unpack.
			NodeKey copy = db.UnpackSetupFile(file, "pktcopy");
			Assert.Equal(Describe(plant), Describe(Reload(copy)));
		});
		Assert.Empty(shown);
	}

	[Fact]
	public void MachinePastedIntoAPlantIsAdded()
	{
		Sta(() =>
		{
			CLPlant plant = MonitoredPlant("pasteplant");
			CLMachine pump = plant.ElementList.OfType<CLMachine>().Single();

			Ctrl.Commander.ExecuteCommand(new CLCopyCommand(pump));
			// The paste must return 0, and the pasted machine is appended after the original.
			Assert.Equal(0, Ctrl.Commander.ExecuteCommand(new CLPasteCommand(plant, typeof(CLMachine))));
			// The SMM's two channels stay with the machine they were copied from.
			Assert.Equal(new[] { 2, 0 }, plant.ElementList.OfType<CLMachine>().Select(m => m.ElementList.OfType<CLChannel>().Count()));
		});
	}

	[Fact]
	public void CommitReachesTheServersLicenceRefusal()
	{
		// Starts as true, so the false asserted below can only come from SavePlantToServer.
		bool committed = true;
		string[] progress = null;
		List<string> shown = Sta(() =>
		{
			CLPlant plant = MonitoredPlant("srvplant");
			committed = new CLDatabaseConnection().SavePlantToServer(plant);
			// The timer closes only modal forms, and this progress window is still open after the
			// call, so its list items are read here and it is closed by hand.
			CommitProgress window = Application.OpenForms.OfType<CommitProgress>().Last();
			progress = window.Message.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
			window.Close();
		});
		Assert.False(committed);
		Assert.Contains(SetupTextRepository.Instance.GetText("Setup.InvalidLicense.Text"), progress);
		// The black box that the refusal opens shows the error logged for it.
		Assert.Contains(shown, text => text.Contains("ERROR: Commit failed: CVM License is insufficient or exceeded."));
	}

	[Fact]
	public void CmmConfigurationDescribesTheSmmItReads()
	{
		string file = Path.Combine(f.Dir, "CMM1.cmm");
		Sta(() =>
		{
			CLPlant plant = MonitoredPlant("cmmplant");
			Ctrl.Commander.ExecuteCommand(new CLCreateCMMCommand(plant, "CMM 1"));
			CLCMM cmm = plant.ElementList.OfType<CLCMM>().Single();
			// The machine carrying both SMM channels is assigned to the CMM, so that SMM appears
			// in the written configuration.
			plant.ElementList.OfType<CLMachine>().Single().CMM = cmm;
			CLCMMConnection connection = new CLCMMConnection();
			connection.OutputCMMConfig(cmm, file);
			Assert.Null(connection.ErrorList);
		});

		System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
		doc.Load(file);
		NorsaVex.CMM.Input.Devices.SmDescriptor smm = (NorsaVex.CMM.Input.Devices.SmDescriptor)new System.Xml.Serialization.XmlSerializer(typeof(NorsaVex.CMM.Input.Devices.SmDescriptor))
			.Deserialize(new System.Xml.XmlNodeReader(doc.GetElementsByTagName("SMDescriptor")[0]));
		Assert.Equal("http://127.0.0.1:8080/OPC/DA", smm.OpcServerUrl);
		Assert.Equal(1, smm.SmmSlot);
		Assert.Equal("CI1", smm.CI_EquipmentID);
		// The module's equipment id, under which the CMM reads its setup version and logbook tags.
		Assert.Equal("SM1", smm.SM_EquipmentID);
	}

	[Fact]
	public void MeasurementInAMachineStateWithoutLimitsIsValidatedWithItsText()
	{
		string[] messages = null;
		Sta(() =>
		{
			CLAdaptedMeasurement spectrum = MonitoredPlant("stateplant").FindElementsByType(typeof(CLAdaptedMeasurement), false).Cast<CLAdaptedMeasurement>().First();
			messages = spectrum.Verify().Select(m => m.MessageString).ToArray();
		});
		// The machine has no controlling measurement, so the state of its measurements is empty (and unnamed: the node service names none).
		Assert.Contains("Machine state ??? is empty: no controlling measurement sets its limits.", messages);
	}
}
