using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using Microsoft.Win32;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    public class ServerCheck
    {
        private readonly bool isConnected;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServerCheck));

        /// <summary>
        /// Empty constructor for CommandTest only!
        /// </summary>
        private ServerCheck()
        {
        }

        /// <summary>
        /// Get a list of supported versions (can also contain unsupported playback tool version that can only find data from a playback service)
        /// </summary>
        public List<CvmVersionBase> SupportedVersions { get; private set; }

        /// <summary>
        /// CVM version if known
        /// </summary>
        public CvmVersionBase Version { get; private set; }

        /// <summary>
        /// Connection state based on various facts (current version, supportes versions, connection availability
        /// </summary>
        public ConnectionState State { get; private set; }

        /// <summary>
        /// Error/status information
        /// </summary>
        public string ErrorText { get; private set; }

        /// <summary>
        /// Order matters here: the supported versions and the fetched backend version must both
        /// exist before GetConnectionState compares them.
        /// </summary>
        public ServerCheck(string hostname)
        {
            this.ErrorText = string.Empty;
            this.SupportedVersions = this.GetSupportedVersions();
            string backendVersion;
            this.isConnected = this.FetchBackendVersion(hostname, out backendVersion);
            this.Version = this.ParseBackendVersion(backendVersion);
            this.State = this.GetConnectionState(hostname);
        }

        /// <summary>
        /// Get connection state based on connection availability, supported versions
        /// </summary>
        /// <param name="hostname"></param>
        /// <returns></returns>
        private ConnectionState GetConnectionState(string hostname)
        { 
            if (!this.isConnected)
            {
                return ConnectionState.Invalid;
            }

            // Uses CvmVersionBase equality. A failed parse gives 0.0.0, which fails this check
            // unless 0.0.0 is listed as supported.
            if (!this.SupportedVersions.Contains(this.Version))
                {
                // Aggregate throws on an empty list. In practice the list holds at least what
                // GlobalSettings supplies.
                string supportedVersions = this.SupportedVersions.Select(x => x.ToString()).Aggregate((a, b) => a + Environment.NewLine + b);
                this.ErrorText = string.Format("Unable to connect to '{0}'. CVM {1} is not supported.\nSupported CVM versions:\n{2}", hostname, Version, supportedVersions);
                    Log.Error(this.ErrorText); // Do not open dialog, it should be handled by caller that can take appropriate action on the error.
                    return ConnectionState.NotSupported;
                }

            return ConnectionState.Connected;
        }

        /// <summary>
        /// Determine if the version of our backend is the same as the version the user choose to connect to
        /// </summary>
        /// <param name="hostname">Server ip name</param>
        /// <param name="backendVersion">backend version retrieved from service</param>
        /// <returns>True if able to download backend version, else false</returns>
        private bool FetchBackendVersion(string hostname, out string backendVersion)
        {
            backendVersion = string.Empty;

            try
            {
                // An unknown host-name type is rejected before any request is made; IPv4, IPv6 and
                // DNS names pass.
                var uriType = Uri.CheckHostName(hostname);
                if (uriType == UriHostNameType.Unknown)
                {
                    Log.Warn(string.Format("FetchBackendVersion('{0}'): {1}", hostname, uriType));
                    return false;
                }

                var request = new AboutInfo(hostname);
                request.RequestService = ConnectorPlugin.WebRequestService;
                request.BeginSync();
                if (request.FinishedResult != Request.FinishedResults.Ok)
                {
                    Log.Warn(string.Format("FetchBackendVersion('{0}'): {1}", hostname, request.FinishedResult));
                    return false;
                }

                double unixTime;
                string version;
                // Only the build id is used as the backend version; the version string and the
                // server time are discarded.
                request.GetResults(out backendVersion, out version, out unixTime);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("FetchBackendVersion('" + hostname + "') failed:", e);
                return false;
            }
        }

        /// <summary>
        /// Gets the supported CVM versions, extended by the version found in the application's registry key
        /// </summary>
        /// <returns>Copy of the supported versions, plus the registry version if one is found</returns>
        private List<CvmVersionBase> GetSupportedVersions()
        {
            var supportedVersions = GlobalSettings.SupportedCvmVersions.ToList(); // Create a copy, we shouldn't modify the original.
            try
            {
                // Registry.GetValue returns null when the key is missing, and the default empty
                // string when only the value is missing; that empty string makes Version.Parse
                // throw, which is caught and logged below.
                var serversVersion = Registry.GetValue(GlobalSettings.ApplicationRegistryKey, "Version", string.Empty) as string;
                if (serversVersion != null)
                {
                    var regVersion = System.Version.Parse(serversVersion);
                    // Only the first three components are kept. Parsing "1.2" gives a Build of -1.
                    var version = new CvmVersion(regVersion.Major, regVersion.Minor, regVersion.Build);
                    supportedVersions.Add(version);
                }
            }
            catch (Exception e)
            {
                Log.Warn("GetSupportedVersions() failed:", e);
            }

            return supportedVersions;
        }

        /// <summary>
        /// Attempts to parse the cvmVersion to a CvmVersion.
        /// </summary>
        /// <param name="backendBuildId">String representing the CVM version.</param>
        /// <returns>CvmVersion is successful, else 0.0.0 (incompatible/incorrect)</returns>
        private CvmVersion ParseBackendVersion(string backendBuildId)
        {
            try
            {
                if (string.IsNullOrEmpty(backendBuildId))
                {
                    Log.Warn("ParseBackendVersion('" + backendBuildId + "') failed: is null or empty");
                    return new CvmVersion(0, 0, 0);
                }

                // Takes the first x.y.z run of digits anywhere in the build id; for example
                // "build-3.4.12-rc" gives 3.4.12. When there is no match, the result splits into a
                // single empty element, so the version is 0.0.0.
                var version = Regex.Match(backendBuildId, @"\d+\.\d+\.\d+").ToString().Split(new char[] { '.' });

                var major = 0;
                var minor = 0;
                var build = 0;

                if (version.Length >= 3)
                {
                    // int.Parse can still overflow on very long digit runs; that exception is
                    // caught and the method returns 0.0.0.
                    major = int.Parse(version[0]);
                    minor = int.Parse(version[1]);
                    build = int.Parse(version[2]);
                }

                return new CvmVersion(major, minor, build);
            }
            catch (Exception e)
            {
                Log.Warn("ParseBackendVersion('" + backendBuildId + "') failed:", e);
            }

            return new CvmVersion(0, 0, 0);
        }
    }
}
