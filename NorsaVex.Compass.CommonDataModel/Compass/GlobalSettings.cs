using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Settings of the Compass client shared by every plug-in: the servers it talks to, the service
    /// URLs built from them, the application ids of node keys and the product mode.
    /// </summary>
    public static class GlobalSettings
    {
        public enum ProductMode { Master, Lite, Machine, Treatment, ConditionAdvisor, OEM }

        public enum ServerNodeState { SERVER_OK, SERVER_INACCESSIBLE, OPCSERVER }

        /// <summary>App.config key naming the backend's directory under cgi-bin/compass_ie.</summary>
        public const string BackendSubdirKey = "backend.subdir";

        public const string DefaultApplicationId = "Compass";
        public const string SetupApplicationId = "Setup";
        public const string MachineSetupApplicationId = "MachineSetup";

        /// <summary>Name of the local setup connection (the "System Connection").</summary>
        public const string SetupOnlineServer = "SystemConnection";
        public const string GlobalSyncServer = "GlobalSync";
        public const string DefaultUserName = "Default";
        public const string UserNameGlobalSettings = "_GlobalSettings";
        public const string UserNamePerformanceSettings = "_PerformanceSettings";
        public const string ApplicationRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\NorsaVex\Compass";

        public const int PollIntervalMSec1 = 1000;
        public const int PollIntervalMSec6 = 6 * 1000;
        public const int PollIntervalMSec60 = 60 * 1000;
        public const int PollIntervalMSec300 = 300 * 1000;
        public const int PollIntervalMSec720 = 720 * 1000;

        private static string serverName;

        static GlobalSettings()
        {
            Installation = ProductMode.Master;
            XplorerBackGround = Color.Black;
            ServerTimeOffset = TimeSpan.Zero;
            StateServerNode = ServerNodeState.SERVER_OK;
            SetupServicePortString = ConfigurationManager.AppSettings["SetupServicePort"] ?? "8090";
            LocalServicePortString = ConfigurationManager.AppSettings["LocalServicePort"] ?? "8091";
            ClientVersion = typeof(GlobalSettings).Assembly.GetName().Version.ToString();
            SupportedCvmVersions = new List<CvmVersionBase> { new CvmVersion(3, 6, 0) };
        }

        public static ProductMode Installation { get; set; }

        /// <summary>The backend server the client works with (App.config "ServerName", else this machine).</summary>
        public static string ServerName
        {
            get { return serverName ?? (serverName = ConfigurationManager.AppSettings["ServerName"] ?? "localhost"); }
            set { serverName = value; }
        }

        /// <summary>The server that holds the setup (the backend server).</summary>
        public static string SetupServerName
        {
            get { return ServerName; }
        }

        public static bool ServerIsLocal
        {
            get { return string.Equals(ServerName, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(ServerName, Environment.MachineName, StringComparison.OrdinalIgnoreCase); }
        }

        public static bool Disconnected { get; set; }

        public static bool ServerIsDisconnected
        {
            get { return Disconnected || StateServerNode == ServerNodeState.SERVER_INACCESSIBLE; }
        }

        public static ServerNodeState StateServerNode { get; set; }

        public static string SetupServicePortString { get; set; }

        public static string LocalServicePortString { get; set; }

        public static string ClientVersion { get; set; }

        public static TimeSpan ServerTimeOffset { get; set; }

        public static Color XplorerBackGround { get; set; }

        public static bool SensorGapInChannelUnit { get; set; }

        public static IEnumerable<CvmVersionBase> SupportedCvmVersions { get; private set; }

        /// <summary>The control through which worker threads reach the UI thread (the main window).</summary>
        public static Control ThreadTransferChannel { get; set; }

        /// <summary>The list of errors the client has met; ShowView shows it.</summary>
        public static ErrorHandler BlackBox
        {
            get { return ErrorHandler.GetInstance(); }
        }

        /// <summary>Folder of the setup rule, lookup and validation sets shared by all users; the Setup folder
        /// beside the program where that folder does not exist.</summary>
        public static string GetSetupPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NorsaVex", "Compass", "Setup");
                return Directory.Exists(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup");
            }
        }

        /// <summary>The user service of the local web services host ("/LocalWebservices").</summary>
        public static string GetLocalServicePath
        {
            get { return "http://localhost:" + LocalServicePortString + "/LocalWebservices/userServer"; }
        }

        /// <summary>Base URL of the backend's services: http://server/cgi-bin/compass_ie/&lt;backend.subdir&gt;/.</summary>
        public static string GetRemoteServicePath(string server)
        {
            var subdir = ConfigurationManager.AppSettings[BackendSubdirKey];
            if (subdir == null)
                throw new ConfigurationErrorsException("Unable to load \"" + BackendSubdirKey + "\" from App.config file.");
            subdir = subdir + (subdir.EndsWith("/") ? "" : "/");
            return "http://" + server + "/cgi-bin/compass_ie/" + subdir;
        }

        /// <summary>The URL of a backend service on ServerName; only the last segment of url is kept.</summary>
        public static string GetServiceUrl(string url)
        {
            return GetServiceUrl(ServerName, url);
        }

        /// <summary>The URL of a backend service on server; only the last segment of url is kept.</summary>
        public static string GetServiceUrl(string server, string url)
        {
            return GetRemoteServicePath(server) + url.Substring(url.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The URL of a setup service on server: its name is the last segment of url without ".asmx".
        /// When disconnected the setup service of this machine is used.
        /// </summary>
        public static string GetSetupServiceUrl(string server, string url)
        {
            var pos = url.LastIndexOf('/');
            var index = url.IndexOf(".asmx", pos + 1, StringComparison.InvariantCulture);
            var name = index < 0 ? url.Substring(pos + 1) : url.Substring(pos + 1, index - pos - 1);
            if (Disconnected)
                return "http://" + Environment.MachineName.ToLower() + ":" + SetupServicePortString + "/" + name;
            return GetRemoteServicePath(server) + name;
        }
    }

    /// <summary>URLs of the setup web application the client hosts itself (the working copies of a setup).</summary>
    public static class LocalSettings
    {
        public const string VirtualSetupService = "/Compass-6000-Setup";

        public static string GetSetupServiceUrl(string url)
        {
            return "http://localhost:" + GlobalSettings.SetupServicePortString + VirtualSetupService + "/" + url.Substring(url.LastIndexOf('/') + 1);
        }
    }
}
