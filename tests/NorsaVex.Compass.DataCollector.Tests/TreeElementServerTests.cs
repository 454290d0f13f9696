/*
 * Checks that a tree element prefetch which failed while the server was not yet running is sent
 * again, and answered, once the server starts. The static constructor applies the same
 * config-system restore that the other client tests use.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CompassServer;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Servers;
using Xunit;

public class TreeElementServerTests
{
    static TreeElementServerTests()
    {
        // Mono: the first SOAP client installs System.Web's config system; put the client config system back.
        var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        object clientConfig = configSystem?.GetValue(null);
        // Disposed at once; it is created only to trigger the config system swap while the saved
        // value is held.
        new NorsaVex.Compass.WebServiceDef.AboutServer.AboutServer().Dispose();
        configSystem?.SetValue(null, clientConfig);
    }

    /// <summary>A prefetch that failed (the server not answering yet) is asked again once the server answers.</summary>
    [Fact]
    public void FailedPrefetchIsAskedAgain()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), plant = Path.Combine(dir, "Xplorer", "config", "cmm", "Plant1");
        Directory.CreateDirectory(plant);
        File.WriteAllText(Path.Combine(plant, "Cmm1.cmm"), "<CMM><SetupVersion>3</SetupVersion><MachineMonitors><MachineMonitor ID='100'><Alias>Pump</Alias>" +
            "<MachineApplications><MachineApplication ID='101' MachineState='3'/></MachineApplications></MachineMonitor></MachineMonitors></CMM>");
        // The host is created but not started, so the first prefetch meets a server that does not
        // answer.
        using (var server = new CompassServerHost(0, dir))
        {
            int updates = 0;
            var tree = new TreeElementServer(server.ServerName);
            // ServerUpdate may be raised on another thread, so the count is incremented
            // atomically.
            tree.ServerUpdate += (type, requests, e) => Interlocked.Increment(ref updates);
            var key = new NodeKey(server.ServerName + "/Plant1");
            tree.Prefetch(key);
            // Two seconds with no update shows the failed prefetch produced nothing.
            Thread.Sleep(2000);
            Assert.Equal(0, updates);

            server.Start();
            // Prefetch is called again every 200 ms, up to 50 times, about ten seconds, until an
            // update arrives.
            for (int i = 0; i < 50 && updates == 0; i++)
            {
                tree.Prefetch(key);
                Thread.Sleep(200);
            }
            Assert.NotEqual(0, updates);
        }
        Directory.Delete(dir, true);
    }
}
