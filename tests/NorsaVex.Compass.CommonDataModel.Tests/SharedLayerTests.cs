using System.Collections.Generic;
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using Xunit;

namespace NorsaVex.Compass.CommonDataModel.Tests
{
    public class NodeKeyTests
    {
        [Fact]
        public void ParsesAndFormatsAMeasurementKey()
        {
            var key = new NodeKey(GlobalSettings.SetupApplicationId, "srv/plantdb/42/3/2");
            Assert.Equal(new object[] { "srv", "plantdb", 42, 3, 2, true, false },
                new object[] { key.Server, key.Database, key.NodeId, key.MachineState, key.SetupNo, key.IsMeasurementNode, key.IsMachineStateNode });
            Assert.Equal("srv/plantdb/42/3/2", key.ToString());
            Assert.Equal(key.ToString(), new NodeKey("srv", "plantdb", 42, 3, 2).ToString());
        }

        [Fact]
        public void TellsTheLevelOfAKey()
        {
            Assert.True(new NodeKey("").IsRoot);
            Assert.True(new NodeKey("srv").IsServer);
            Assert.True(new NodeKey("srv/db").IsPlantNode);
            Assert.True(new NodeKey("srv/db/5/1").IsMachineStateNode);
            Assert.Equal(-1, new NodeKey("srv/db").NodeId);
            var blanked = new NodeKey(string.Empty, string.Empty, 5, 8, 1);
            Assert.Equal(new object[] { "", "", 5, 8, 1 }, new object[] { blanked.Server, blanked.Database, blanked.NodeId, blanked.MachineState, blanked.SetupNo });
        }

        [Fact]
        public void KeysAreEqualByPathAndApplication()
        {
            var setup = new NodeKey(GlobalSettings.SetupApplicationId, "srv/db/5");
            var list = new List<NodeKey> { setup };
            var map = new Dictionary<NodeKey, int> { { setup, 1 } };
            Assert.Contains(new NodeKey(GlobalSettings.SetupApplicationId, "srv/db/5"), list);
            Assert.True(map.ContainsKey(new NodeKey(GlobalSettings.SetupApplicationId, "srv/db/5")));
            Assert.NotEqual(setup, new NodeKey("srv/db/5"));
            Assert.NotEqual(setup, new NodeKey(GlobalSettings.SetupApplicationId, "srv/db/6"));
        }
    }

    public class GlobalSettingsTests
    {
        [Fact]
        public void ServiceUrlsAreBuiltFromServerAndBackendSubdir()
        {
            Assert.Equal("http://cvm1/cgi-bin/compass_ie/3.6/userServer",
                GlobalSettings.GetServiceUrl("cvm1", "http://localhost/cgi-bin/compass_ie/3.6/userServer"));
            Assert.Equal("http://cvm1/cgi-bin/compass_ie/3.6/PlotServer",
                GlobalSettings.GetServiceUrl("cvm1", "PlotServer"));
            Assert.Equal("http://cvm1/cgi-bin/compass_ie/3.6/SetupServer",
                GlobalSettings.GetSetupServiceUrl("cvm1", "http://host/x/SetupServer.asmx"));
            Assert.Equal("http://" + GlobalSettings.ServerName + "/cgi-bin/compass_ie/3.6/LogViewServer",
                GlobalSettings.GetServiceUrl("http://old/LogViewServer"));
        }

        [Fact]
        public void LocalSetupServiceUrlPointsAtTheHostedSetupApplication()
        {
            Assert.Equal("http://localhost:" + GlobalSettings.SetupServicePortString + "/Compass-6000-Setup/SetupServer.asmx",
                LocalSettings.GetSetupServiceUrl("http://host/x/SetupServer.asmx"));
        }
    }
}

namespace NorsaVex.Compass.CommonDataModel.Tests
{
    using System;
    using NorsaVex.Compass.ServerCommunication;

    public class RequestTests
    {
        private class FailingRequest : Request
        {
            public FailingRequest() : base("cvm1") { }

            protected override void DoRequest() { throw new InvalidOperationException("connection refused"); }
        }

        [Fact]
        public void AFailedCallIsReportedAsNotOkAndStillFinishes()
        {
            var request = new FailingRequest();
            Request finished = null;
            request.FinishedEvent += r => finished = r;
            request.BeginSync();
            Assert.Same(request, finished);
            Assert.NotEqual(Request.FinishedResults.success, request.FinishedResult);
            Assert.Equal(Request.FinishedResults.OK, Request.FinishedResults.success);
        }
    }
}
