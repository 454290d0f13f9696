/*
 * Builds the HTTP addresses of web services. Remote services live under the server's
 * "/cgi-bin/compass_ie/" path plus the configured backend subdirectory, while setup services point
 * to this machine when the system is a safety system or disconnected.
 */
using System;
using System.Configuration;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    class ServiceUrl
    {
        private readonly string server;
        private string LocalServicePath = "http://" + Environment.MachineName.ToLower() + ":" +
                                                GlobalSettings.SetupServicePortString + "/";
        
        internal ServiceUrl(string server)
        {
            this.server = server;
        }

        private string RemoteServicePath
        {
            get
            {
                var srvBasePath = ConfigurationManager.AppSettings["backend.subdir"];
                if (srvBasePath == null)
                    throw new Exception("Unable to load \"backend.subdir\" from App.config file.");
                srvBasePath = srvBasePath + (srvBasePath.EndsWith("/") ? "" : "/");
                return "http://" + server + "/cgi-bin/compass_ie/" + srvBasePath;
            }
        }

        public string GetServiceUrl(string serviceName)
        {
            // Only the part after the last '/' is kept; with no slash, pos is -1 and the whole
            // name is used.
            var pos = serviceName.LastIndexOf("/");

            if (serviceName == "7126 plus System Connection")
                return GlobalSettings.GetLocalServicePath;

                return RemoteServicePath + serviceName.Substring(pos + 1);
        }

        public string GetSetupServiceUrl(string ServiceName)
        {
            var pos = ServiceName.LastIndexOf("/", StringComparison.InvariantCulture);
            // Example: "x/Setup.asmx" gives pos 1 and index 7, so Substring(2, 5) yields "Setup".
            // A name without ".asmx" gives a negative length and Substring throws.
            var index = ServiceName.IndexOf(".asmx", StringComparison.InvariantCulture);

            if (ConnectorPlugin.Instance.ConnectionService.IsSafetySystem || GlobalSettings.Disconnected)
                return LocalServicePath + ServiceName.Substring(pos + 1, index - pos - 1);

            return RemoteServicePath + ServiceName.Substring(pos + 1, index - pos - 1);
        }

        public string ApplicationPath { get { return "http://" + server + "/Xplorer/"; } }
    }
}
