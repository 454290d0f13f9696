/*
 * Reads, saves and deletes user preferences on one server. GetPreference runs synchronously and
 * reports a found value through ServerUpdate, with the preference name in the requests slot and
 * the data as the payload. GetPreferenceSync runs the same request but returns the value directly,
 * giving an empty string on failure or when the preference is missing. Save and delete run
 * asynchronously, and their callbacks only log a warning when the request does not succeed.
 */
namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    using System;
    using NorsaVex.Compass.DataCollector.DataCollector.Requests;
    using NorsaVex.Compass.ServerCommunication;
    using NorsaVex.Compass.WebServiceDef.UserService;
    using log4net;

    public class PreferenceHandler
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PreferenceHandler));
        private readonly string server;

        public PreferenceHandler(string server)
        {
            this.server = server;
        }

        public bool IsOnline
        {
            get
            {
                // Reads the connection state for this handler's server each time it is called;
                // nothing is cached.
                return ConnectorPlugin.Instance.ConnectionService.GetConnection(server).IsOnline;
            }
        }

        public string Server
        {
            get
            {
                return server;
            }
        }

        /// <summary>
        /// Nothing is raised when the request fails (only a warning is logged) or when the response
        /// is marked missing.
        /// </summary>
        public void GetPreference(string user, string prefName, bool local)
        {

            string prefData;

            GetPreference req = new GetPreference(user, prefName, local, server) { RequestService = ConnectorPlugin.WebRequestService };
            req.BeginSync();

            if (req.FinishedResult != Request.FinishedResults.success)
            {
                log.Warn(string.Format("({0}) GetPreference(user:{1}, prefName:{2}, local:{3}): {4}", server, user, prefName, local, req.FinishedResult));
                return;
            }

            // The response format tells whether the preference exists; a missing one leaves
            // prefData unused.
            ResponseFormat isValid = req.GetResults(out prefData);
            if (isValid != ResponseFormat.missing)
            {
                OnServerUpdate(typeof(string), prefName, prefData);
            }
        }

        public string GetPreferenceSync(string user, string prefName, bool local)
        {
            string prefData;

            GetPreference req = new GetPreference(user, prefName, local, server) { RequestService = ConnectorPlugin.WebRequestService };
            req.BeginSync();

            if (req.FinishedResult != Request.FinishedResults.success)
            {
                log.Warn("Failed to GetPreference. from Server: "+ server);
                return String.Empty;
            }

            ResponseFormat isValid = req.GetResults(out prefData);
            // Callers cannot tell a failed request, a missing preference and a preference stored
            // as an empty string apart.
            return isValid != ResponseFormat.missing ? prefData : string.Empty;
        }

        public void DeletePreference(string user, string preferenceName, bool isLocal)
        {
            DoDeletePreference req = new DoDeletePreference(user, preferenceName, server, isLocal) { RequestService = ConnectorPlugin.WebRequestService };
            // The callback only logs a failure; callers get no result back.
            req.FinishedEvent += DeletePreferenceResponse;
            req.BeginAsync();
        }

        private void DeletePreferenceResponse(Request request)
        {
            if (((DoDeletePreference)request).FinishedResult != Request.FinishedResults.success)
            {
                log.Warn("Internal error: Failed to Delete Preference (Snapshot) on Server " + server);
            }
        }

        public void SavePreference(string user, string name, string data, bool local)
        {
            SavePreference request = new SavePreference(user, name, data, local, server);
            
            // Completion is observed only through SaveResponse, which logs a failure and raises no
            // update.
            request.FinishedEvent += SaveResponse;

            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginAsync();
        }

        private void SaveResponse(Request req)
        {
            if (((SavePreference) req).FinishedResult != Request.FinishedResults.success)
            {
                log.Warn("Failed save Preference. on Server: " + server);
            }
        }
        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;

        protected virtual void OnServerUpdate(Type type, object requests, object e)
        {
            if (ServerUpdate != null)
                ServerUpdate(type, requests, e);
        }
    }
}
