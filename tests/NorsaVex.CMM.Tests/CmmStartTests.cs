/*
 * Runs the CMM through CmmApplicationController against an in-process backend, each test in its
 * own temp AppData. Publish copies a shipped sample setup into the backend's data folder with its
 * output file and server rewritten. PublishWithOpcTags adds two OPC inputs bound to value
 * registers. The tests poll the output file or the live CmmApplication.Instance, checking measured
 * values, a restart on a new setup version, OPC loss and recovery, licence-refused retries, a
 * missing setup, and the Compass output's send path. Each test ends with StopCmm then Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CompassServer;
using log4net.Appender;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.ControlService;
using NorsaVex.CMM.Output;
using NorsaVex.CMM.Values;
using NorsaVex.Common.Util;
using Xunit;
using OpcServer = NorsaVex.Stubs.OpcXmlDaServer.OpcXmlDaServer;

// The CMM keeps process-wide state (registry AppData, CmmApplication.Instance, the sample manager).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaVex.CMM.Tests
{
    /// <summary>The CMM started as CMMApp starts it, against the backend stand-in and the sample processor stand-in.</summary>
    public class CmmStartTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test; the constructor and Dispose create and remove it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cmmstart" + Guid.NewGuid().ToString("N"));
        private readonly CompassServerHost backend;
        private readonly string configFile;

        public CmmStartTests()
        {
            Directory.CreateDirectory(dir);
            CmmEnvironment.UseAppData(dir);
            KResManager.AddResourceAssembly(typeof(CmmApplication).Assembly, "NorsaVex.CMM.Resources");
            CompassServerHost.Log = message => { };
            // Port 0 makes the backend choose its own port; ServerName then holds its address.
            backend = new CompassServerHost(0, Path.Combine(dir, "compass"));
            backend.Start();
            // The shipped config, pointed at this backend, without statistics files.
            configFile = Path.Combine(dir, "CMMApp.config");
            // The server address is replaced in the shipped config, and statistics collection is
            // set to false.
            File.WriteAllText(configFile, File.ReadAllText(Shipped("CMMApp", "CMMApp.config"))
                .Replace("\"ServerName\" value=\"127.0.0.1\"", "\"ServerName\" value=\"" + backend.ServerName + "\"")
                .Replace("\"StatisticsCollection\" value=\"true\"", "\"StatisticsCollection\" value=\"false\""));
            string error;
            // Checks that the bare file name resolves through the AppData set above to this very
            // config.
            Assert.Equal(configFile, KApplicationHelper.GetAbsoluteAppConfigFilename("CMMApp.config", out error));
        }

        public void Dispose()
        {
            backend.Dispose();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private static string Shipped(params string[] path)
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string file = Path.Combine(new[] { d.FullName, "NorsaVex.CMM" }.Concat(path).ToArray());
                if (File.Exists(file))
                    return file;
            }
            throw new FileNotFoundException(string.Join("/", path));
        }

        /// <summary>Publishes a shipped sample setup on the backend, its outputs pointed at this test.</summary>
        private void Publish(string cmm, string outputFile)
        {
            string folder = Path.Combine(backend.DataDir, "Xplorer", "config", "cmm", "Plant1");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, cmm + ".cmm"), File.ReadAllText(Shipped("Samples", cmm + ".cmm"))
                .Replace(cmm + "-output.txt", outputFile).Replace("<Server>127.0.0.1</Server>", "<Server>" + backend.ServerName + "</Server>"));
        }

        /// <summary>Publishes CMM1 with two OPC data tags of the device's OPC XML-DA server (registers 20 and 21) beside the speed.</summary>
        private void PublishWithOpcTags(string outputFile, int opcPort)
        {
            Publish("CMM1", outputFile);
            string setup = Path.Combine(backend.DataDir, "Xplorer", "config", "cmm", "Plant1", "CMM1.cmm");
            // One block per ID. ID 13 gets alias "OPC 13" and reads AI_13/Value from the OPC
            // server on opcPort, updating every 1000 ms; ID 14 does the same with AI_14.
            string blocks = string.Concat(new[] { 13, 14 }.Select(id => string.Format("<OPCInputBlock ID=\"{0}\"><Alias>OPC {0}</Alias><ValueType>rpm</ValueType>"
                + "<DeviceUpdateRate>1000</DeviceUpdateRate><URL>http://127.0.0.1:{1}/OPC/DA/SM1/AI_{0}/Value</URL></OPCInputBlock>", id, opcPort)));
            // Both the blocks and the register bindings are inserted before the closing tags,
            // mapping block 13 to register 20 and block 14 to register 21.
            File.WriteAllText(setup, File.ReadAllText(setup)
                .Replace("</SystemInputs>", blocks + "</SystemInputs>")
                .Replace("</RegisterTable>", "<IDItem BlockID=\"13\" RegisterID=\"20\"/><IDItem BlockID=\"14\" RegisterID=\"21\"/></RegisterTable>"));
        }

        private static int FreePort()
        {
            // Binding loopback port 0 lets the system hand out an unused port. The listener is
            // then stopped so the OPC server can bind that port.
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 200 ms. The last evaluation decides the result, so a condition that
            // turns true right at the deadline still passes.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
                Thread.Sleep(200);
            return condition();
        }

        private static string ReadShared(string file)
        {
            // A file not yet created reads as empty, so polling simply keeps failing until output
            // appears.
            if (!File.Exists(file))
                return string.Empty;
            // FileShare.ReadWrite allows reading while the CMM still holds the file open for
            // writing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void StartedCmmMeasuresFromTheStandInsAndWritesStateValueAndAlarm()
        {
            string output = Path.Combine(dir, "out.txt");
            Publish("CMM1", output);
            var controller = new CmmApplicationController(configFile, false);
            controller.Start();
            try
            {
                controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp });
                // 1500 rpm from the generator (with a little noise): machine state 3 ("Running"), 1.5 (scaled by 0.001)
                // above its alert limit 1.4.
                string[] expected = { "MS\t.*\t3 .*\tM1/STATE", "SC\t.*\t1\\.[45]\\d*\\s.*\tM1/SPEED", "AL\t.*\t\\+AH .*\tM1/SPEED" };
                var watch = Stopwatch.StartNew();
                // The whole file is re-read on every poll until all three patterns match or 10
                // seconds pass.
                while (!expected.All(e => System.Text.RegularExpressions.Regex.IsMatch(ReadShared(output), e)) && watch.Elapsed < TimeSpan.FromSeconds(10))
                    Thread.Sleep(200);
                string text = ReadShared(output);
                Assert.All(expected, e => Assert.Matches(e, text));
            }
            finally
            {
                controller.StopCmm();
                controller.Dispose();
            }
        }

        [Fact]
        public void NewSetupVersionOnTheBackendRestartsTheCmmWithIt()
        {
            Publish("CMM1", Path.Combine(dir, "out.txt"));
            var controller = new CmmApplicationController(configFile, false);
            controller.Start();
            try
            {
                // Create and Activate are called directly, so Instance is already active when they
                // return.
                Assert.True(controller.CreateCmmApplication(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp }));
                Assert.True(controller.ActivateCmmApplication());
                CmmApplication first = CmmApplication.Instance;
                string setup = Path.Combine(backend.DataDir, "Xplorer", "config", "cmm", "Plant1", "CMM1.cmm");
                // Bumps the published setup from version 1 to version 2.
                File.WriteAllText(setup, File.ReadAllText(setup).Replace("<SetupVersion>1</SetupVersion>", "<SetupVersion>2</SetupVersion>"));
                // What the Compass output raises when the backend's setup version differs; its own
                // check stays behind the licence refusal.
                typeof(KBaseOutputBlock).GetMethod("OnInvalidVersion", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(first.SystemOutputs[0], new object[] { EventArgs.Empty });
                var watch = Stopwatch.StartNew();
                // Waits for a different instance that is also active, meaning the old one was
                // replaced rather than reactivated.
                while (!(CmmApplication.Instance != first && CmmApplication.Instance.Active) && watch.Elapsed < TimeSpan.FromSeconds(10))
                    Thread.Sleep(200);
                Assert.False(first.Active);
                Assert.True(CmmApplication.Instance.Active);
                // The new instance was loaded from the version 2 setup.
                Assert.Equal(2, CmmApplication.Instance.SetupVersion);
            }
            finally
            {
                controller.StopCmm();
                controller.Dispose();
            }
        }

        [Fact]
        public void OpcOutageGivesConnectionLostAndTheTagsComeBackWithTheServer()
        {
            string output = Path.Combine(dir, "out.txt");
            using (var opc = new OpcServer(FreePort()))
            {
                opc.Start();
                // The server is started first so its port is known when the setup is published.
                PublishWithOpcTags(output, opc.Port);
                var controller = new CmmApplicationController(configFile, false);
                controller.Start();
                try
                {
                    controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp });
                    // Register 20 holds the first OPC tag's values once the tags are subscribed (after 10 s).
                    Func<EErrorCode?> opc1 = () =>
                    {
                        CmmApplication cmm = CmmApplication.Instance;
                        // Gives null while no active instance exists or register 20 is not yet
                        // present. Once the register exists, it gives the error code of its
                        // current value, or null if it holds no value.
                        return cmm != null && cmm.Active && cmm.MachineMonitors[0].ValueRegisters.ContainsKey(20)
                            ? cmm.MachineMonitors[0].ValueRegisters[20].MeasurementValue?.ErrorCode : null;
                    };
                    Assert.True(WaitFor(() => opc1() == EErrorCode.OPCGood, 20));
                    // Beside the OPC data tags the machine state is detected on the next changed speed.
                    Assert.True(WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(ReadShared(output), "MS\t.*\t3 .*\tM1/STATE"), 10));

                    opc.Stop();
                    // Stopping the server must turn register 20's code into connection lost within
                    // 10 seconds.
                    Assert.True(WaitFor(() => opc1() == EErrorCode.OPCServerConnectionLost, 10));

                    // The reconnect timer (10 s) subscribes the tags again.
                    opc.Start();
                    // 25 seconds leaves room for the 10-second reconnect timer plus a new
                    // subscription.
                    Assert.True(WaitFor(() => opc1() == EErrorCode.OPCGood, 25));
                }
                finally
                {
                    controller.StopCmm();
                    controller.Dispose();
                }
            }
        }

        [Fact]
        public void FailedStartIsStoppedAndEachRetryReachesTheLicenceCheck()
        {
            var log = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            Publish("CMM2", Path.Combine(dir, "out2.txt"));
            // Switches CmmName from CMM1 to CMM2, matching the setup published above.
            File.WriteAllText(configFile, File.ReadAllText(configFile).Replace("\"CmmName\" value=\"CMM1\"", "\"CmmName\" value=\"CMM2\""));
            var controller = new CmmApplicationController(configFile, false);
            controller.Start();
            Func<string, int> count = text => log.GetEvents().Count(e => e.RenderedMessage.Contains(text));
            try
            {
                controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp });
                // The first start and the retry five seconds later both stop at the licence check.
                Assert.True(WaitFor(() => count("No 3160 License") >= 2, 20));
                // None of the attempts gets past the licence check to configuration.
                Assert.Equal(0, count("Failed to configure CMM"));
            }
            finally
            {
                // A stop request ends the retries after the attempt under way.
                controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Stopped, Initiator = StateInitiator.CmmApp });
                int attempts;
                // Each round counts start attempts and waits 7 seconds, longer than the 5-second
                // retry wait. Once a round sees no new attempt, nothing is still starting when
                // StopCmm runs.
                do
                {
                    attempts = count("Starting CMM");
                    Thread.Sleep(7000);
                } while (count("Starting CMM") != attempts);
                controller.StopCmm();
                controller.Dispose();
            }
        }

        [Fact]
        public void MissingSetupOnTheBackendIsReportedWithoutWaiting()
        {
            var log = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            var controller = new CmmApplicationController(configFile, false);
            var watch = Stopwatch.StartNew();
            // No setup was published, so creation fails at once.
            Assert.False(controller.CreateCmmApplication(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp }));
            // Under five seconds shows that no retry wait was taken.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
            // The error must name the backend path of the CMM1 setup and say that it does not
            // exist.
            Assert.Contains(log.GetEvents(), e => e.Level == log4net.Core.Level.Error
                && e.RenderedMessage.Contains("/Xplorer/config/cmm/Plant1/CMM1.cmm") && e.RenderedMessage.Contains("does not exist"));
        }

        /// <summary>The Compass output with its send path opened, as it is once the backend's checks have passed.</summary>
        private class CompassOutputBehindCheck : KCompassOutputBlock
        {
            /// <summary>
            /// Sets Active directly instead of through Activate, then hands the values to
            /// OutputData, which returns one result per value.
            /// </summary>
            public bool[] Send(params KMeasurementValue[] values)
            {
                Active = true;
                return OutputData(values);
            }
        }

        [Fact]
        public void CompassOutputIsRefusedByTheLicenceCheckAndSendsValuesFromBehindIt()
        {
            Publish("CMM2", Path.Combine(dir, "out2.txt"));
            new CmmApplication();
            // The block is configured by hand for Plant1 and machine M1. It has setup version 1
            // and a FIFO of 1000 entries with an alarm fill level of 0.8.
            var block = new CompassOutputBehindCheck
            {
                ID = 2, Server = backend.ServerName, Database = "Plant1", WebServicePath = "/cgi-bin/compass_ie/3.6", RequesterID = "1",
                MaxSaveCountScalar = 100, MaxSaveCountAlarm = 100, MaxSaveCountArray = 10, MachineList = new List<string> { "M1" },
                FIFO = new KAdvancedFIFO { MaxCount = 1000, AlarmFillLevel = 0.8f }, SetupVersion = 1
            };
            Assert.True(block.Configure(CmmApplication.Instance));
            // The backend holds no licence: no setup version is handed out, the output stays inactive.
            Assert.False(block.Activate(KTimestamp.UtcNow));
            // The refusal shows up as a setup version error in the connection state.
            Assert.True(block.CurrentState.Contains(ServerConnectionState.SetupVersionError));

            KTimestamp now = KTimestamp.UtcNow;
            var scalar = new KScalarValue { NumericValue = 1.5, ValueType = EValueType.rpm, OutputAddress = "M1/SPEED", Timestamp = now, ValueCode = EValueCode.Valid };
            var spectrum = new KArrayValue { NumericValue = new[] { 0.1, 0.7, 0.2 }, ValueType = EValueType.as_abs, OutputAddress = "M1/BRG/AS", Timestamp = now, ValueCode = EValueCode.Valid };
            var alarm = new KAlarmValue { AlarmLevel = EAlarmLevel.AlertHigh, AlarmChange = EAlarmChange.Set, OutputAddress = "M1/SPEED", Timestamp = now, ValueCode = EValueCode.Valid };
            // Every one of the three sends must report success.
            Assert.All(block.Send(scalar, spectrum, alarm), Assert.True);

            // The backend records the scalar 1.5 as "1.5", the array as space-separated values,
            // and the alarm's Set and AlertHigh as "CAS-SET" and "CPA-AlertHigh".
            Assert.Equal("1.5", backend.Received.Records("Plant1", "scalar").Single(r => (string)r.Attribute("nodeKey") == "M1/SPEED").Attribute("val").Value);
            Assert.Equal("0.1 0.7 0.2", backend.Received.Records("Plant1", "array").Single().Attribute("values").Value);
            var received = backend.Received.Records("Plant1", "alarm").Single();
            Assert.Equal("M1/SPEED", received.Attribute("nodeKey").Value);
            Assert.Equal("CAS-SET", received.Attribute("flag").Value);
            Assert.Equal("CPA-AlertHigh", received.Attribute("plantAlarm").Value);
            // Deactivated so the block does not stay active after the test.
            block.Deactivate(KTimestamp.UtcNow);
        }
    }
}
