/*
 * Checks how service URLs are composed from a server name and an existing service URL or name, and
 * that a request whose call throws still finishes with a non-success result.
 */
using NorsaVex.Compass;
using NorsaVex.Compass.CommonDataModel;
using Xunit;

namespace NorsaVex.Compass.CommonDataModel.Tests
{
    public class GlobalSettingsTests
    {
        [Fact]
        public void ServiceUrlsAreBuiltFromServerAndBackendSubdir()
        {
            // Only the last path segment of the given URL is kept and joined to the target
            // server's fixed backend path; a bare name is used as it is.
            Assert.Equal("http://cvm1/cgi-bin/compass_ie/3.6/userServer",
                GlobalSettings.GetServiceUrl("cvm1", "http://localhost/cgi-bin/compass_ie/3.6/userServer"));
            Assert.Equal("http://cvm1/cgi-bin/compass_ie/3.6/PlotServer",
                GlobalSettings.GetServiceUrl("cvm1", "PlotServer"));
            // The setup variant also removes the .asmx extension from the service name.
            Assert.Equal("http://cvm1/cgi-bin/compass_ie/3.6/SetupServer",
                GlobalSettings.GetSetupServiceUrl("cvm1", "http://host/x/SetupServer.asmx"));
            // Without a server argument, GlobalSettings.ServerName is used as the host.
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

            /// <summary>
            /// The failure is raised inside DoRequest, the step a concrete request overrides.
            /// </summary>
            protected override void DoRequest() { throw new InvalidOperationException("connection refused"); }
        }

        [Fact]
        public void AFailedCallIsReportedAsNotOkAndStillFinishes()
        {
            var request = new FailingRequest();
            Request finished = null;
            request.FinishedEvent += r => finished = r;
            // The asserts follow at once, so BeginSync must have run the request and raised
            // FinishedEvent before it returns.
            request.BeginSync();
            Assert.Same(request, finished);
            Assert.NotEqual(Request.FinishedResults.success, request.FinishedResult);
        }
    }
}
