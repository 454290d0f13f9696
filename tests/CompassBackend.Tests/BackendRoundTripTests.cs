using System;
using System.IO;
using System.Linq;
using CompassServer;
using NorsaVex.Compass.Setup.CompassSimulator;
using Xunit;
using Cmm = NorsaVex.CMM.cvmWebService;
using Log = NorsaVex.Compass.WebServiceDef.LogViewService;
using Plot = NorsaVex.Compass.WebServiceDef.PlotServer;

namespace CompassBackend.Tests
{
    /// <summary>
    /// The backend stand-in as the client's proxies use it: what the CMM imports through cmmServer comes
    /// back through PlotServer and LogViewServer, and a setup saved through ISetupServer loads back.
    /// </summary>
    public class BackendRoundTripTests : IDisposable
    {
        private const string CmmSetup = "<CMM><SetupVersion>3</SetupVersion><MachineMonitors><MachineMonitor ID='100'><Alias>Pump</Alias>" +
            "<MachineApplications><MachineApplication ID='101' MachineState='3'><ProcessingSequenceList><ProcessingSequence ID='102'><ProcessBlockList>" +
            "<ValueOutputBlock><OutputItem><SystemOutputBlockID>1</SystemOutputBlockID><OutputAddress>1/3/1</OutputAddress></OutputItem><ValueType>RMS</ValueType></ValueOutputBlock>" +
            "</ProcessBlockList></ProcessingSequence></ProcessingSequenceList></MachineApplication></MachineApplications></MachineMonitor></MachineMonitors>" +
            "<SystemOutputs><CompassOutput ID='1'><RequesterID>7</RequesterID></CompassOutput></SystemOutputs></CMM>";

        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "CompassBackend." + Guid.NewGuid().ToString("N"));
        private readonly CompassServerHost host;
        private readonly string services;

        public BackendRoundTripTests()
        {
            Directory.CreateDirectory(Path.Combine(dataDir, "Xplorer", "config", "cmm", "Plant1"));
            File.WriteAllText(Path.Combine(dataDir, "Xplorer", "config", "cmm", "Plant1", "Cmm1.cmm"), CmmSetup);
            CompassServerHost.Log = _ => { };
            host = new CompassServerHost(0, dataDir);
            host.Start();
            services = "http://" + host.ServerName + "/cgi-bin/compass_ie/3.6/";
        }

        public void Dispose()
        {
            host.Dispose();
            Directory.Delete(dataDir, true);
        }

        private static Cmm.MeasHeader Header() => new Cmm.MeasHeader { nodeKey = "1/3/1", kind = Cmm.MeasKindEnum.CMKRMSMEAS };

        private static string Ts(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ss.ff", System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void ImportedValuesComeBackThroughPlotAndLogView()
        {
            var t0 = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            var cmm = new Cmm.CmmServer { Url = services + "cmmServer" };
            var id = new Cmm.Id { database = "Plant1", requesterid = "7", SetupVs = 3, timeStamp = Ts(t0) };
            cmm.scalarimport(id, new[]
            {
                new Cmm.ScalarData { timeStamp = Ts(t0), measHeader = Header(), val = 1.5f },
                new Cmm.ScalarData { timeStamp = Ts(t0.AddSeconds(10)), measHeader = Header(), val = 2.5f },
            });
            cmm.alarmimport(id, new[] { new Cmm.Alarm { timeStamp = Ts(t0.AddSeconds(10)), measHeader = Header(), alarmFlag = Cmm.AlarmSetEnum.CASSET,
                alarmKind = Cmm.AlarmKindEnum.CAKPlantAlarmKind, plantAlarm = Cmm.PlantAlarmEnum.CPAAlertHigh, message = "high" } });

            string key = host.ServerName + "/Plant1/1/3/1";
            double start = (t0 - new DateTime(1970, 1, 1)).TotalSeconds;
            var plot = new Plot.PlotServer { Url = services + "plotServer" };
            Plot.Point[] points = plot.GetPlotData(key, start - 1, start + 60, Plot.Resolution.SOAPRESEVENT, 100, Plot.BufferAdjust.soapfromEnd,
                out _, out _, out _, out _, out _, out _, out _, out _);
            Assert.Equal(new[] { 1.5f, 2.5f }, points.Select(p => p.pVal));
            Assert.Equal(start + 10, points[1].pTime, 2);
            Assert.Equal(2.5f, plot.GetLastMeasurementSet(new[] { key }).Single().pVal);

            var log = new Log.LogViewServer { Url = services + "logViewServer" };
            Assert.Contains(log.GetTree(new[] { host.ServerName }, 3, 0), n => n.nodeKey == host.ServerName + "/Plant1/100" && n.nodeName == "Pump");
            Assert.Equal(Log.NodeAlarmState.XPBlink, log.GetTraffic(new[] { key }, 0, 0).Single().alertAlarm);
            Assert.Equal(Log.MachineState.XPRUNNING, log.GetMachineState(new[] { host.ServerName + "/Plant1/100" }).Single().machineState);

            Log.AlarmItem alarm = LogView(log, out _).Single();
            Assert.True(alarm.alarmActive);
            Assert.Equal(-1, alarm.acknowledgeTime);
            Assert.Equal(Log.AlarmCode.XPACOALERTHIGH, alarm.alarmCode);
            Assert.Equal(1, log.AcknowledgeAlarms(new[] { new Log.AcknFromOneDB { database = "Plant1", alarmNos = new[] { alarm.alarmNo } } }));
            Assert.Equal(1, log.ChangeNotes(new[] { new Log.ChangeNotesOneDB { database = "Plant1", changeNotes = new[] { new Log.OneChangeNote {
                action = Log.NoteChangeAction.NewAction,
                note = new Log.NoteItem { key = key, time = start, user = new Log.unidbchar { unichar = "me" }, note = new Log.unidbchar { unichar = "bearing checked" } } } } } }));

            Assert.True(LogView(log, out Log.NoteItem[] notes).Single().acknowledgeTime > 0);
            Assert.Equal("bearing checked", notes.Single().note.unichar);
            Assert.Equal(Log.NodeAlarmState.XPOn, log.GetTraffic(new[] { key }, 0, 0).Single().alertAlarm);
        }

        private static Log.AlarmItem[] LogView(Log.LogViewServer log, out Log.NoteItem[] notes)
        {
            Assert.True(log.GetLogViewData(null, true, true, true, new Log.Filters { databaseNames = new[] { "Plant1" }, timeSpec = new Log.TimeSpec() },
                out _, out Log.AlarmItem[] alarms, out _, out _, out _, out notes, out _));
            return alarms;
        }

        [Fact]
        public void SetupSavedThroughSetupServerLoadsBack()
        {
            var setup = new SetupServer { Url = "http://" + host.ServerName + "/Compass-6000-Setup/Setup.asmx" };
            var header = new ServerHeader { User = "me", Database = "Plant2", ClientId = "pc", TokenHandle = -1 };
            var channel = new ChannelSetupDataEx { ChannelId = 5, MachineId = 4, DisplayIndex = 2 };
            Assert.Equal(0, setup.SaveChannel(header, "Server/Plant2/5", channel).Single().ErrorCode);
            Assert.Equal(0, setup.SavePlantTree(header, "Server/Plant2", new ServerSetupNode[]
            {
                new PlantServerSetupNode { NodeKey = "Server/Plant2", NodeName = "Plant 2", NodeType = SetupNodeType.Plant, StringGuid = "g" },
                new MachineServerSetupNode { NodeKey = "Server/Plant2/4", ParentKey = "Server/Plant2", NodeId = 4, NodeName = "Fan", NodeType = SetupNodeType.Machine, Visible = true, Enabled = true },
            }).Single().ErrorCode);

            Assert.Equal(0, setup.LoadChannel(header, "Server/Plant2/5", out ChannelSetupDataEx loaded).Single().ErrorCode);
            Assert.Equal(new[] { 5, 4, 2 }, new[] { loaded.ChannelId, loaded.MachineId, loaded.DisplayIndex });
            setup.LoadPlantTree(header, "Server/Plant2", out ServerSetupNode[] nodes);
            Assert.Equal("g", Assert.IsType<PlantServerSetupNode>(nodes[0]).StringGuid);
            Assert.Equal("Fan", Assert.IsType<MachineServerSetupNode>(nodes[1]).NodeName);
            Assert.NotEqual(0, setup.LoadChannel(header, "Server/Plant2/6", out _).Single().ErrorCode);

            // The saved tree is the monitoring tree; the server holds no licence to open a save session.
            var log = new Log.LogViewServer { Url = services + "logViewServer" };
            Assert.Contains(log.GetTree(new[] { host.ServerName + "/Plant2" }, 1, 0), n => n.nodeName == "Fan" && n.kind == Log.NodeType.Machine);
            Assert.Equal(-2, setup.StartSave(header, out _).Single().ErrorCode);
        }
    }
}
