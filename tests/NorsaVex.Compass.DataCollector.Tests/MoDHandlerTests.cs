using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using CompassServer;
using NorsaVex.Compass.DataCollector.DataCollector.Servers;
using NorsaVex.Compass.WebServiceDef.UserService;
using Xunit;

public class MoDHandlerTests
{
    static MoDHandlerTests()
    {
        // Mono: the first SOAP client installs System.Web's config system; put the client config system back.
        var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
        object clientConfig = configSystem?.GetValue(null);
        new NorsaVex.Compass.WebServiceDef.AboutServer.AboutServer().Dispose();
        configSystem?.SetValue(null, clientConfig);
    }

    static List<object> Request(string server)
    {
        var answers = new List<object>();
        var handler = new MoDHandler(server);
        handler.ServerUpdate += (type, requests, e) => { lock (answers) answers.Add(e); };
        handler.RequestMeasurementOnDemand("client", new List<string>());
        for (int i = 0; i < 60 && answers.Count == 0; i++) Thread.Sleep(50);
        return answers;
    }

    /// <summary>A request that reaches no server pushes nothing, rather than the answer's default as a valid one.</summary>
    [Fact]
    public void FailedRequestPushesNoAnswer()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        string serverName;
        using (var server = new CompassServerHost(0, dir))
        {
            server.Start();
            serverName = server.ServerName;
            // The stand-in answers a request without keys as illegal.
            Assert.Equal(new List<object> { MoDResponse.IllegalArguments }, Request(serverName));
        }
        Assert.Empty(Request(serverName));
        Directory.Delete(dir, true);
    }
}
