using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.Controller;
using NorsaVex.Compass.Setup.Controller.Commander.Commands;
using NorsaVex.Compass.Setup.Controller.OPCConnection;
using NorsaVex.Compass.Setup.Controller.VimConnection;
using NorsaVex.Common.OPCClient6000;
using NorsaVex.Compass.Setup.DataModel;
using Xunit;
using OpcServer = NorsaVex.Stubs.OpcXmlDaServer.OpcXmlDaServer;

// The setup editor's rack and VIM commands as its menu calls them on the controller's connectors, against the OPC XML-DA
// stand-in holding a rack (CI1 with the module SM1 in slot 1), in the editor's window.
public class DeviceOperationsTests
{
	// The controller is loaded once per process (ControllerTests); each command's editor gives it its window.
	static DeviceOperationsTests()
	{
		RuntimeHelpers.RunClassConstructor(typeof(ControllerTests).TypeHandle);
	}

	private static CLController Ctrl
	{
		get { return CLController.Instance; }
	}

	private const string Rack =
		"CI1/DEVICE INFO/Equipment ID=CI1\nCI1/DEVICE INFO/Application ID=VC6000\nCI1/DEVICE INFO/Release no.=RB010_00_01\n" +
		"CI1/LAN_A/IP_address=127.0.0.1\nCI1/LABEL01/Text_3=1252\nCI1/RACK_INFO/Slot1=SM1\nCI1/RACK_INFO/Slot2=\nCI1/RACK_INFO/Slot3=\nCI1/RACK_INFO/Slot4=\n" +
		"SM1/DEVICE INFO/Equipment ID=SM1\nSM1/DEVICE INFO/Application ID=SM-610-A01\nSM1/DEVICE INFO/Release no.=RB010_00_01\nSM1/LABEL01/Text_3=1252\n" +
		"SM1/Channel1A/Meas1/AlertHigh=0\nSM1/Channel1A/Meas1/DangerHigh=0\n";

	// The OPC XML-DA stand-in on a free port, holding the rack; the controller's OPC port setting points at it.
	private static OpcServer StartServer()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		OpcServer server = new OpcServer(port);
		string list = Path.GetTempFileName();
		File.WriteAllText(list, Rack);
		server.LoadItems(list);
		File.Delete(list);
		server.Start();
		typeof(CLController).GetProperty("OPCPort").SetValue(Ctrl, port);
		return server;
	}

	private static CLOPCServer NewOpcServer(string plantName)
	{
		CLNewPlantCommand plant = new CLNewPlantCommand(plantName, plantName + "db");
		Ctrl.Commander.ExecuteCommand(plant);
		CLCreateOPCServerCommand opc = new CLCreateOPCServerCommand(plant.CreatedPlant, "OPC 1", "127.0.0.1");
		Ctrl.Commander.ExecuteCommand(opc);
		return opc.CreatedOPCServer;
	}

	// The rack CI1 with the module SM1 in slot 1, as the editor's commands create it.
	private static CLSMM NewRack(string plantName)
	{
		CLOPCServer opc = NewOpcServer(plantName);
		Ctrl.Commander.ExecuteCommand(new CLCreateVC6000Command(opc, "Rack 1", "CI1", "127.0.0.1"));
		CLVC6000 rack = opc.ElementList.OfType<CLVC6000>().Single();
		Ctrl.Commander.ExecuteCommand(new CLCreateSMMCommand(rack, "SMM 1", 0, "SM-610-A01", "SM1", "RB010_00_01"));
		return rack.ElementList.OfType<CLSMM>().Single();
	}

	// One item as the device holds it, read through the rack's OPC client.
	private static object DeviceValue(OpcServer server, string item)
	{
		OPCItem6000Collection items = new OPCItem6000Collection();
		items.Add(new OPCItem6000(item));
		new OPCClient6000("http://127.0.0.1:" + server.Port).ReadItemlistSync(items, true);
		return items[0].ReadValue;
	}

	/// <summary>
	/// Runs the command on an editor's UI thread, as its menu does, with the editor's OPC connector; returns the
	/// texts of the message boxes and message lists it showed, once they are done (or after a minute; with none
	/// expected, after a second).
	/// </summary>
	private static List<string> InEditor(Action<CLOPCConnector> command, Func<List<string>, bool> done)
	{
		List<string> texts = null;
		Exception error = null;
		// The editor's window is the channel to its UI thread while it runs; the other tests keep theirs.
		Control channel = GlobalSettings.ThreadTransferChannel;
		Thread thread = new Thread(() =>
		{
			try
			{
				Editor editor = new Editor();
				command(new CLOPCConnector(null));
				for (int i = 0; done == null ? i < 20 : i < 1200 && !done(editor.Texts); i++)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				texts = editor.Texts;
				editor.Window.Dispose();
			}
			catch (Exception ex)
			{
				error = ex;
			}
			finally
			{
				GlobalSettings.ThreadTransferChannel = channel;
			}
		});
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		thread.Join();
		if (error != null)
			throw new Exception("editor", error);
		return texts;
	}

	[Fact]
	public void ScanFindsTheRackAndItsModule()
	{
		using (OpcServer server = StartServer())
		{
			CLOPCServer opc = NewOpcServer("Scanned");
			// The module found has no setup yet: the user is told so, then gets the read's result.
			InEditor(c => c.ScanElement(opc), t => t.Count == 2);

			CLVC6000 rack = opc.ElementList.OfType<CLVC6000>().Single();
			Assert.Equal("CI1", rack.EquipmentId);
			CLSMM smm = rack.ElementList.OfType<CLSMM>().Single();
			Assert.Equal("SM1", smm.EquipmentId);
			Assert.Equal("SM-610-A01", smm.ApplicationId);
		}
	}

	[Fact]
	public void ScanOfAnOpcServerThatIsNotThereIsReportedToTheUser()
	{
		OpcServer server = StartServer();
		server.Stop();
		CLOPCServer opc = NewOpcServer("Gone");
		List<string> texts = InEditor(c => c.ScanElement(opc), t => t.Count == 1);

		Assert.Empty(opc.ElementList.OfType<CLVC6000>());
		Assert.Equal(CLTextRepository.Instance.GetText("ErrorDialog.Title.Read"), texts.Single().Split('|')[0].Trim());
		Assert.Contains(CLTextRepository.Instance.GetEnumText(EnumOPCClientException.ServerNotAvailable), texts.Single());
	}

	[Fact]
	public void WriteDownloadsTheParameterListThatVerifyAndCompareReadBack()
	{
		using (OpcServer server = StartServer())
		{
			CLSMM smm = NewRack("Written");
			CLVC6000 rack = (CLVC6000)smm.Owner;
			// The rack's and the module's identification that no scan fills, as the user enters it.
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(rack.ParameterList["HardwareVersion"], "RB010_00_01"));
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(rack.ParameterList["CIAPPID"], "VC6000"));
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(rack.ParameterList["CISerial"], "1001"));
			// The rack's address and binary port: the binary protocol's stand-in refuses its binary mode, so the
			// parameters go through the OPC server, and the Modbus step there finds no gateway at that address.
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(rack.ParameterList["ci_ip_address"], "127.0.0.1"));
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(rack.ParameterList["ci_portB"], "5001"));
			CLParameterBase alert = smm.ElementList.OfType<CLChannel>().First().ElementList.OfType<CLPrimaryMeasurement>().First().ParameterList["AH_LimitValue"];
			Ctrl.Commander.ExecuteCommand(new CLSetParameterS(alert, "5"));

			// The user confirms the write, then gets its result.
			List<string> texts = InEditor(c => c.WriteElement(rack), t => t.Count == 2);
			string[] result = texts.Last().Split('|');
			Assert.Equal(CLTextRepository.Instance.GetText("ErrorDialog.Title.Write"), result[0].Trim());
			Assert.Equal(2, result.Length);
			Assert.Contains(";" + smm.NodeName + ";", result[1]);
			Assert.EndsWith(CLTextRepository.Instance.GetEnumText(EOPCXMLError.DeviceForModbusNotAvailable), result[1]);
			Assert.Equal(5.0, DeviceValue(server, "SM1/Channel1A/Meas1/AlertHigh"));
			Assert.Equal(2.0, DeviceValue(server, "SM1/DEVICE INFO/Setup version"));

			bool verified = false;
			Assert.Empty(InEditor(c => verified = c.VerifyElement(rack), null));
			Assert.True(verified);
			string same = CLTextRepository.Instance.GetTextFormatString("Difference.NoDifference.Text", rack.FullName);
			Assert.Equal(same, InEditor(c => c.CompareElement(rack), t => t.Contains(same)).Last());
		}
	}

	[Fact]
	public void SynchronizeDateTimeSetsTheModulesClock()
	{
		using (OpcServer server = StartServer())
		{
			CLSMM smm = NewRack("Clock");
			OPCItem6000Collection wrong = new OPCItem6000Collection();
			wrong.Add(new OPCItem6000("SM1/DATE & TIME/Set date", 10101));
			new OPCClient6000("http://127.0.0.1:" + server.Port).WriteItemlistSync(wrong, "1000");

			Assert.Empty(InEditor(c => c.SynchronizeDateTime(smm), null));
			Assert.Equal(int.Parse(DateTime.UtcNow.ToString("yyMMdd")), DeviceValue(server, "SM1/DATE & TIME/Set date"));
		}
	}

	[Fact]
	public void VimThatDoesNotAnswerIsReportedToTheUser()
	{
		CLNewPlantCommand plant = new CLNewPlantCommand("Vims", "Vimsdb");
		Ctrl.Commander.ExecuteCommand(plant);
		CLCreateResourceGroupCommand group = new CLCreateResourceGroupCommand(plant.CreatedPlant, "Group");
		Ctrl.Commander.ExecuteCommand(group);
		Ctrl.Commander.ExecuteCommand(new CLCreateVimCommand(group.CreatedResourceGroup, "VIM 1", "127.0.0.1"));
		CLVim vim = group.CreatedResourceGroup.ElementList.OfType<CLVim>().Single();

		bool read = true;
		string title = CLTextRepository.Instance.GetText("ErrorDialog.Title.Read");
		List<string> texts = InEditor(c => read = new CLVimConnector(vim).ReadElement(), t => t.Count == 1);
		Assert.Equal(title, texts.Single().Split('|')[0].Trim());
		Assert.Contains(CLTextRepository.Instance.GetText("VimConnection.Error.NoConnection"), texts.Single());
		Assert.False(read);
	}

	/// <summary>
	/// The Compass shell as the controller sees it: its host, giving the window the editor's dialogs belong to. The
	/// message boxes and message lists shown there are closed and their texts kept.
	/// </summary>
	private class Editor : IPluginHost, IWindowService
	{
		public readonly Form Window = new Form();
		public readonly List<string> Texts = new List<string>();

		public Editor()
		{
			IntPtr handle = Window.Handle;
			GlobalSettings.ThreadTransferChannel = Window;
			CLControllerPlugin.Instance.PluginHost = this;
			CLControllerPlugin.Instance.OnLoad();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => (f.Modal && !(f is WaitDialog)) || (f is CLMessageListDialog && f.Visible)).ToList())
				{
					var field = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
					string text = field != null ? (string)field.GetValue(f) : f.Text;
					foreach (DataGridView grid in f.Controls.Find("dataGridView", true).OfType<DataGridView>())
						foreach (DataGridViewRow row in grid.Rows)
							text += " | " + string.Join(";", row.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string));
					f.Close();
					Texts.Add(text);
				}
			};
			timer.Start();
		}

		public bool HasPluginService(string serviceType) => serviceType == typeof(IWindowService).FullName;
		public IPluginService GetPluginService(string serviceType) => HasPluginService(serviceType) ? this : null;
		public string Name => "Window";
		public string Description => Name;
		public string ServiceType => typeof(IWindowService).FullName;
		public Control ApplicationWindow => Window;
		public event CancelEventHandler Closing { add { } remove { } }
		public event EventHandler Closed { add { } remove { } }
		public event HelpEventHandler HelpRequested { add { } remove { } }
		public event EventHandler RestoreDefault { add { } remove { } }
		public event GlobalDelegates.RestoreWindowEventHandler RestoreWindow { add { } remove { } }
		public void CreateWindow(string title, Size prefferedSize, Control control, ImageList imageList) => throw new NotSupportedException();
		public void Dock(Control control, DockStyle dockStyle) => throw new NotSupportedException();
		public void Hide(Control control) => throw new NotSupportedException();
		public void Focus(Control control) => throw new NotSupportedException();
		public bool IsFocused(Control control) => false;
		public bool ToolWindowStillAlive(Control control) => false;
		public void UpdateTitle(Control control, string Title) => throw new NotSupportedException();
		public void UpdateIcon(Control control, int imageIndex) => throw new NotSupportedException();
		public void UpdateSize(Control control, Size newSize) => throw new NotSupportedException();
	}
}
