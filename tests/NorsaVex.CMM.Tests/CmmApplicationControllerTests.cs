/*
 * Starts a backend on a free port inside a per-test temp folder. It writes CMMApp.config from the
 * shipped one, pointed at that backend, with statistics off and CMM2 selected, and publishes the
 * CMM2 setup with its output moved into the folder. The test asks the controller to run, waits for
 * the first retry announcement, asks it to stop, and checks that no second start follows. Dispose
 * shuts the backend down and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CompassServer;
using log4net.Appender;
using NorsaVex.CMM.Common;
using NorsaVex.CMM.ControlService;
using NorsaVex.Common.Util;
using Xunit;

namespace NorsaVex.CMM.Tests
{
    /// <summary>The controller's start retries against the backend stand-in, whose licence answer refuses every start.</summary>
    public class CmmApplicationControllerTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps runs from sharing files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cmmctrl" + Guid.NewGuid().ToString("N"));
        private readonly CompassServerHost backend;
        private readonly string configFile;

        public CmmApplicationControllerTests()
        {
            Directory.CreateDirectory(dir);
            // AppData is pointed here before the controller or CMM code reads it.
            CmmEnvironment.UseAppData(dir);
            KResManager.AddResourceAssembly(typeof(CmmApplication).Assembly, "NorsaVex.CMM.Resources");
            CompassServerHost.Log = message => { };
            // Port 0 lets the backend pick a free port. ServerName then carries the address used
            // in the replacements below.
            backend = new CompassServerHost(0, Path.Combine(dir, "compass"));
            backend.Start();
            // The shipped config pointed at this backend and at CMM2 (with the Compass output).
            configFile = Path.Combine(dir, "CMMApp.config");
            // Each Replace matches the shipped attribute text exactly. Text that does not match is
            // left with its shipped value, without any error.
            File.WriteAllText(configFile, File.ReadAllText(Shipped("CMMApp", "CMMApp.config"))
                .Replace("\"ServerName\" value=\"127.0.0.1\"", "\"ServerName\" value=\"" + backend.ServerName + "\"")
                .Replace("\"StatisticsCollection\" value=\"true\"", "\"StatisticsCollection\" value=\"false\"")
                .Replace("\"CmmName\" value=\"CMM1\"", "\"CmmName\" value=\"CMM2\""));
            string folder = Path.Combine(backend.DataDir, "Xplorer", "config", "cmm", "Plant1");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "CMM2.cmm"), File.ReadAllText(Shipped("Samples", "CMM2.cmm"))
                .Replace("CMM2-output.txt", Path.Combine(dir, "out2.txt")).Replace("<Server>127.0.0.1</Server>", "<Server>" + backend.ServerName + "</Server>"));
        }

        public void Dispose()
        {
            backend.Dispose();
            // An IOException from files still held open is ignored, so cleanup never fails the
            // test.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private static string Shipped(params string[] path)
        {
            // Walks up from the test binaries' folder until NorsaVex.CMM/<path> exists, so the
            // file is found from any output depth. The walk throws FileNotFoundException once the
            // drive root is passed.
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                string file = Path.Combine(new[] { d.FullName, "NorsaVex.CMM" }.Concat(path).ToArray());
                if (File.Exists(file))
                    return file;
            }
            throw new FileNotFoundException(string.Join("/", path));
        }

        [Fact]
        public void StopDuringTheWaitBeforeARetryStartsNoMoreAttempt()
        {
            var log = new MemoryAppender();
            // Every log event goes to the memory appender so that messages can be counted.
            log4net.Config.BasicConfigurator.Configure(log);
            Func<string, int> count = text => log.GetEvents().Count(e => e.RenderedMessage.Contains(text));
            var controller = new CmmApplicationController(configFile, false);
            controller.Start();
            try
            {
                controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Running, Initiator = StateInitiator.CmmApp });
                // The first start fails at the licence check and a retry waits five seconds.
                var watch = Stopwatch.StartNew();
                while (count("Trying to start again in 5 seconds.") == 0 && watch.Elapsed < TimeSpan.FromSeconds(20))
                    Thread.Sleep(100);
                // Exactly one announcement means the first attempt failed once and the retry wait
                // began.
                Assert.Equal(1, count("Trying to start again in 5 seconds."));

                controller.FireChangeMeasuringMode(new CmmMeasuringState { TargetState = MeasStateType.Stopped, Initiator = StateInitiator.CmmApp });
                // Eight seconds is longer than the five-second wait. A retry that started anyway
                // would log a second "StartMeasuring: Starting CMM".
                Thread.Sleep(8000);
                Assert.Equal(1, count("StartMeasuring: Starting CMM"));
            }
            finally
            {
                // The CMM is stopped before the controller is disposed.
                controller.StopCmm();
                controller.Dispose();
            }
        }
    }
}
