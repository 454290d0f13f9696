/*
 * Subscribes a group on a stub OPC XML-DA server bound to a free loopback port. It then stops the
 * server until the subscription reports ConnectionBroken, restarts it and subscribes the same
 * group again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorsaVex.Compass.OpcXmlClientLib;
using Xunit;
using Server = NorsaVex.Stubs.OpcXmlDaServer.OpcXmlDaServer;

public class DAClientResubscribeTests
{
    static bool WaitFor(Func<bool> condition)
    {
        // Polls up to 100 times at 50 ms intervals, about five seconds, then evaluates once more
        // so the result reflects the final state.
        for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
        return condition();
    }

    /// <summary>After the server was away for a while, subscribing again cancels the old subscription.</summary>
    [Fact]
    public void ResubscribeAfterBrokenConnectionCancelsTheOldSubscription()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Port 0 lets the system pick a free port; the probe is stopped so the stub can bind it.
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using (Server server = new Server(port))
        {
            server.Start();
            DAClient client = DAClient.CreateInstance("127.0.0.1", server.Port);
            Subscribtion group = new Subscribtion { UpdateRate = 200 };
            group.AddItem("SM1/AI_1/Value");
            SubscriptionState state = SubscriptionState.Init;
            group.StateChanged += (s, st) => state = st;
            Assert.True(client.SubscribeGroup(group));

            server.Stop();
            Assert.True(WaitFor(() => state == SubscriptionState.ConnectionBroken));
            server.Start();
            Assert.True(WaitFor(() => client.SubscribeGroup(group)));

            // One subscription left on the server means the old one was cancelled rather than kept
            // beside the new one.
            Assert.Equal(1, server.SubscriptionCount);
            client.UnsubscribeGroup(group);
            Assert.Equal(0, server.SubscriptionCount);
        }
    }
}
