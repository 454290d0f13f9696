/*
 * Exercises DAClient against the stub OPC XML-DA server in two scenarios. The first covers a
 * two-item subscription with polled refreshes, a one-off Read and an unsubscribe. The second
 * covers a server shutdown, seen through subscription state and ConnectionChanged. Each test gets
 * its own free loopback port from StartServer, and WaitFor waits on conditions set from the
 * client's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;
using Xunit;
using Server = NorsaVex.Stubs.OpcXmlDaServer.OpcXmlDaServer;

public class DAClientTests
{
    static Server StartServer()
    {
        // Binds port 0 to learn a free port, then releases it for the stub server to bind.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server server = new Server(port);
        server.Start();
        return server;
    }

    static bool WaitFor(Func<bool> condition)
    {
        // Checks up to 100 times, 50 ms apart, about five seconds, and a final check decides the
        // result.
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        return condition();
    }

    [Fact]
    public void SubscribePollReadAndCancel()
    {
        using (Server server = StartServer())
        {
            // These are the values the stub reports for the setup-version and logbook-count tags.
            server.SetupVersion = 7;
            server.LogbookEntries = 5;
            DAClient client = DAClient.CreateInstance("127.0.0.1", server.Port);
            Subscribtion group = new Subscribtion { UpdateRate = 300 };
            group.AddItem("SM1/DEVICE INFO/Setup version");
            group.AddItem("SM1/AI_1/Value");
            List<ItemValue[]> updates = new List<ItemValue[]>();
            List<SubscriptionState> states = new List<SubscriptionState>();
            // The lock pairs with the one in the WaitFor condition, since updates are added while
            // the test reads the list.
            group.DataChanged += (s, v) => { lock (updates) updates.Add(v); };
            group.StateChanged += (s, st) => states.Add(st);

            Assert.True(client.SubscribeGroup(group, true));
            Assert.Equal(SubscriptionState.Running, states.Last());
            // updates[0] is read right after SubscribeGroup returns, so the initial values must
            // already have been delivered by then.
            ItemValue setup = updates[0].Single(v => v.ItemName == "SM1/DEVICE INFO/Setup version");
            Assert.Equal(7.0, setup.Value);
            Assert.Equal(qualityBits.good, setup.Quality.QualityField);

            // The data tag changes over time, so a polled refresh delivers it again.
            Assert.True(WaitFor(() => { lock (updates) return updates.Skip(1).Any(u => u.Any(v => v.ItemName == "SM1/AI_1/Value" && v.Value is double)); }));

            ItemValue[] values = { new ItemValue { ItemName = "SM1/LOGBOOK/Number entries" } };
            // Read fills the array in place, and the logbook tag need not belong to any
            // subscription.
            Assert.True(client.Read(ref values, out string[] errors));
            Assert.Equal(5, values[0].Value);

            client.UnsubscribeGroup(group);
            Assert.Equal(SubscriptionState.Stopped, states.Last());
            Assert.Equal(0, server.SubscriptionCount);
        }
    }

    [Fact]
    public void ServerGoneBreaksConnection()
    {
        Server server = StartServer();
        DAClient client = DAClient.CreateInstance("127.0.0.1", server.Port);
        int connectionChanges = 0;
        client.ConnectionChanged += s => Interlocked.Increment(ref connectionChanges);
        Subscribtion group = new Subscribtion { UpdateRate = 200 };
        group.AddItem("SM1/AI_1/Value");
        SubscriptionState state = SubscriptionState.Init;
        group.StateChanged += (s, st) => state = st;
        Assert.True(client.SubscribeGroup(group));

        server.Stop();
        Assert.True(WaitFor(() => state == SubscriptionState.ConnectionBroken));
        // The broken connection raises ConnectionChanged exactly once.
        Assert.Equal(1, connectionChanges);
        Assert.False(client.GetStatus(out ServerStatus status));
    }
}
