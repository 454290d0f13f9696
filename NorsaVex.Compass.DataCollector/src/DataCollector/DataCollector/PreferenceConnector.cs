/*
 * Routes preference get, save and delete commands to per-server preference handlers, and passes
 * the handlers' update callbacks on to cache handlers registered by object type. The constructor
 * creates a handler for the own system under a fixed key, and AddCvmToList and RemoveCvm add or
 * drop one handler per CVM name; every handler's ServerUpdate is wired to Update. For ordinary
 * users' non-local preferences, saves and deletes go to every handler along with a UTC timestamp
 * preference, and reads go to the online CVM handler with the newest timestamp. Connection state
 * changes go through the private State setter, which raises StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Extensions;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.DataCollector.DataCollector.Servers;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.Util;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    /// <summary>
    /// Class for server connection and management
    /// </summary>
    public class PreferenceConnector : IServerConnection
    {
        #region Class Fields and Properties
        /// <summary>
        /// Preference name under which each save or delete on the multi-server path stores the UTC
        /// write time for that user; GetPreferenceHandlerWithMostRecentData reads it back to pick
        /// the newest copy.
        /// </summary>
        private const string NameOfTimeStampFile = "_LastWrittenTime";
        private List<string> databaseList;
        /// <summary>
        /// CVM names in the order they were added; the first entry is the fallback read target, and
        /// adding an entry to an empty list triggers the server time offset adjustment.
        /// </summary>
        private readonly List<string> cvmList = new List<string>();
        private readonly string server;
        /// <summary>
        /// Keyed by server name: the own-system handler under the fixed connection name, plus one
        /// entry for each name in cvmList.
        /// </summary>
        private Dictionary<string, PreferenceHandler> preferenceHandlers = new Dictionary<string, PreferenceHandler>();
        private readonly PreferenceHandler preferenceHandler;
        private ConnectionState state;
        private readonly Dictionary<Type, ICacheHandler> handlers = new Dictionary<Type, ICacheHandler>();
        /// <summary>
        /// Mirrors the keys of handlers; Register and UnRegister always change both together, and
        /// CanHandle reads only this list.
        /// </summary>
        private readonly List<Type> implementedTypes = new List<Type>();

        public PreferenceConnector(string serverName)
        {
            server = serverName;
            // No subscriber can be attached while the constructor runs, so this assignment does
            // not raise StateChanged.
            State = ConnectionState.Connecting;

            preferenceHandler = new PreferenceHandler(serverName);
            preferenceHandler.ServerUpdate += Update;
            // The same fixed name that ServiceUrl.GetServiceUrl maps to the local service path; a
            // command whose server name equals it selects this handler.
            preferenceHandlers.Add("7126 plus System Connection", preferenceHandler);

            // Exceptions thrown while the hosted service starts are caught and logged, so
            // construction still completes.
            StartUpdates();
        }

        public bool IsOnline { get { return (GetState() == ConnectionState.Connected); } }
        private static readonly ILog Log = LogManager.GetLogger(typeof(PreferenceConnector));
        #endregion

        /// <summary>
        /// Reads the LocalService app setting, resolves a relative value against the parent of the
        /// application base directory, starts the hosted service under "/LocalWebservices" and
        /// stores the port string it returns.
        /// </summary>
        private void StartUpdates()
        {
            var settings = GetAppConfiguration().AppSettings.Settings;
            string serviceUrl = string.Empty;

            // If the key appears more than once, the last value wins.
            foreach (KeyValueConfigurationElement keyValueConfigurationElement in settings)
            {
                if (keyValueConfigurationElement.Key == "LocalService")
                {
                    serviceUrl = keyValueConfigurationElement.Value;
                }
            }

            // The missing setting is only logged; with an empty value, Path.Combine below returns
            // the parent directory itself.
            if (string.IsNullOrEmpty(serviceUrl))
            {
                Log.Error("No 'Localservice' entry found in config file");
            }

            string homeDir = AppDomain.CurrentDomain.BaseDirectory;

            if (homeDir.Length == 0)
            {
                homeDir = string.Empty;
                Log.Error("Could not find application's home directory for web services!");
            }
            else
            {
                if (homeDir.EndsWith(Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture)))
                {
                    //remove last backslash for taking path's leaf directory's name, which is assumed to be the application name server by IIS
                    homeDir = homeDir.Trim(Path.DirectorySeparatorChar);
                }
                // Example: base "C:\apps\Site\" is trimmed to "C:\apps\Site", and GetDirectoryName
                // gives "C:\apps", so a relative LocalService path is resolved beside the
                // application folder, not inside it.
                homeDir = Path.GetDirectoryName(homeDir);
            }
            
            try
            {
                if (!Path.IsPathRooted(serviceUrl))
                {
                    serviceUrl = Path.Combine(homeDir, serviceUrl);
                }
                
                // The current port string is passed in and replaced by the value Start returns.
                GlobalSettings.LocalServicePortString = new InternalAspServer(serviceUrl, GlobalSettings.LocalServicePortString, "/LocalWebservices").Start();
            }
            catch
            {
                Log.Error("The Assembly: 'AspHosting.dll' must be included in GAC");
            }
        }

        /// <summary>
        /// OpenExeConfiguration expects the executable's path and adds ".config" itself, so the
        /// suffix is stripped first, e.g. "App.exe.config" becomes "App.exe".
        /// </summary>
        public Configuration GetAppConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(AppDomain.CurrentDomain
                .SetupInformation.ConfigurationFile.Replace(".Config", string.Empty).Replace(".config", string.Empty));
        }

        /// <summary>
        /// Connect to the server
        /// </summary>
        public void Connect()
        {
            // Only the state changes here; no network call is made.
            State = ConnectionState.Connected;
        }

        /// <summary>
        /// Disconnect from the server
        /// </summary>
        public void Disconnect()
        {
            State = ConnectionState.Disconnected;
        }

        public bool IsWindowsCvm { get { return false; } }

        public bool Subscribe(ConnectionRequestType request, NodeKey key)
        {
            return false;
        }

        /// <summary>
        /// Generate and cast the corresponding server command
        /// </summary>
        /// <param name="command">The command to invoke</param>
        public void Invoke(ServerCommand command)
        {
            // Commands with any other request type are ignored without error.
            if (command.Request == ConnectionRequestType.Compass)
            {
                var args = command.ArgList;
                string user;
                string preferenceName;
                string value;
                string serverName;
                bool local;

                // All three commands route the same way: local requests go to the own-system
                // handler; the global and performance settings users go only to the handler named
                // in the last argument; any other user takes the multi-server path.
                switch (command.Command)
                {
                    case ServerCommandType.GetPreference:
                        // Argument layout is user, preference name, local flag, server name; the
                        // casts throw if the first three have other types, while a non-string
                        // server name becomes null and the request is skipped.
                        user = (string)args[0];
                        preferenceName = (string)args[1];
                        local = (bool)args[2];
                        serverName = args[3] as string;
                        if (local)
                        {
                            preferenceHandler.GetPreference(user, preferenceName, local);
                        }
                        else if (user == GlobalSettings.UserNameGlobalSettings || user == GlobalSettings.UserNamePerformanceSettings)
                        {
                            if (!string.IsNullOrEmpty(serverName) && preferenceHandlers.ContainsKey(serverName))
                            {
                                var handler = preferenceHandlers[serverName];
                                // Instead of the caller's flag, this passes whether the handler's
                                // server equals GlobalSettings.GlobalSyncServer.
                                handler.GetPreference(user, preferenceName, handler.Server == GlobalSettings.GlobalSyncServer);
                            }
                        }
                        else
                        {
                            // The local flag is false here, because local requests were handled
                            // above.
                            var handler = GetPreferenceHandlerWithMostRecentData(user, local);
                            if (handler != null)
                            {
                                handler.GetPreference(user, preferenceName, handler.Server == GlobalSettings.GlobalSyncServer);
                            }
                        }
                        break;

                    case ServerCommandType.SavePreference:
                        // Save adds the value at index 2, so the local flag and server name move
                        // to indexes 3 and 4.
                        user = (string)args[0];
                        preferenceName = (string)args[1];
                        value = (string)args[2];
                        local = (bool)args[3];
                        serverName = args[4] as string;
                        if (local)
                        {
                            preferenceHandler.SavePreference(user, preferenceName, value, local);
                        }
                        else if (user == GlobalSettings.UserNameGlobalSettings || user == GlobalSettings.UserNamePerformanceSettings)
                        {
                            if (!string.IsNullOrEmpty(serverName) && preferenceHandlers.ContainsKey(serverName))
                            {
                                var handler = preferenceHandlers[serverName];
                                handler.SavePreference(user, preferenceName, value, handler.Server == GlobalSettings.GlobalSyncServer);
                            }
                        }
                        else
                        {
                            // Every handler, including the own-system one, gets the value and a
                            // fresh timestamp. The invariant-culture text that DateTime.ToString
                            // produces is parsed back with the same culture when reads pick a
                            // source.
                            foreach (var pair in preferenceHandlers)
                            {
                                var handler = pair.Value;
                                handler.SavePreference(user, preferenceName, value, handler.Server == GlobalSettings.GlobalSyncServer);
                                handler.SavePreference(user, NameOfTimeStampFile, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture), handler.Server == GlobalSettings.GlobalSyncServer);
                            }
                        }
                        break;

                    case ServerCommandType.DeletePreference:
                        user = (string)args[0];
                        preferenceName = (string)args[1];
                        local = (bool)args[2];
                        serverName = args[3] as string;
                        if (local)
                        {
                            preferenceHandler.DeletePreference(user, preferenceName, local);
                        }
                        else if (user == GlobalSettings.UserNameGlobalSettings || user == GlobalSettings.UserNamePerformanceSettings)
                        {
                            if (!string.IsNullOrEmpty(serverName) && preferenceHandlers.ContainsKey(serverName))
                            {
                                var handler = preferenceHandlers[serverName];
                                handler.DeletePreference(user, preferenceName, handler.Server == GlobalSettings.GlobalSyncServer);
                            }
                        }
                        else
                        {
                            foreach (var pair in preferenceHandlers)
                            {
                                var handler = pair.Value;
                                handler.DeletePreference(user, preferenceName, handler.Server == GlobalSettings.GlobalSyncServer);
                                // A delete is stamped as well, so it counts as the newest data
                                // when a later read chooses a handler.
                                handler.SavePreference(user, NameOfTimeStampFile, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture), handler.Server == GlobalSettings.GlobalSyncServer);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Generate and cast the corresponding plot data command
        /// </summary>
        /// <param name="command">The command to invoke</param>
        public void Invoke(PlotDataCommand command)
        {
        }

        /// <summary>
        /// Generate and cast the corresponding server query
        /// </summary>
        /// <typeparam name="TReturn">The type of the return value</typeparam>
        /// <param name="query">The server query to handle</param>
        /// <returns>The result of the query</returns>
        public TReturn Invoke<TReturn>(ServerQuery query) where TReturn : class
        {
            // Every query returns null, whatever TReturn is.
            return null;
        }

        public bool CanHandle(Type objectType)
        {
            return implementedTypes.Contains(objectType);
        }

        public void Register(Type objectType, ICacheHandler handler)
        {
            // A second registration for a type is ignored, and the first handler stays.
            if (!handlers.ContainsKey(objectType))
            {
                handlers.Add(objectType, handler);
                implementedTypes.Add(objectType);
            }
        }

        public void UnRegister(Type objectType)
        {
            if (handlers.ContainsKey(objectType))
            {
                handlers.Remove(objectType);
                implementedTypes.Remove(objectType);
            }
        }

        public void UnSubscribe(ConnectionRequestType request, NodeKey key)
        {
        }

        /// <summary>
        /// Not used for server connections
        /// </summary>
        /// <returns>List of strings</returns>
        public List<String> Version()
        {
            // Always a single entry, "0.0".
            var list = new List<string>();
            list.Add("0.0");
            return list;
        }

        /// <summary>
        /// Returns the current network state
        /// </summary>
        /// <returns>The current network state</returns>
        public ConnectionState GetState()
        {
            return State;
        }

        public bool IsSafetySystem
        {
            get { return false; }
        }

        public ConnectorType Type
        {
            get { return ConnectorType.Preference; }
        }

        public List<string> DatabaseList
        {
            get
            {
                return databaseList;
            }
            set
            {
                databaseList = value;
                // Raised on every assignment, even when the same list is set again.
                DatabaseSelectionChanged.Raise(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Names already in cvmList are ignored, so each CVM gets exactly one handler and one
        /// Update subscription.
        /// </summary>
        public void AddCvmToList(string cvm)
        {
            if (!cvmList.Contains(cvm))
            {
                var handler = new PreferenceHandler(cvm);
                handler.ServerUpdate += Update;
                preferenceHandlers.Add(cvm, handler);
                cvmList.Add(cvm);
                // True whenever the list goes from empty to one entry, including after all CVMs
                // were removed, so the offset can be recomputed more than once.
                if (cvmList.Count == 1)
                {
                    AdjustServerTimeOffset(cvm);
                }
            }
        }

        public void RemoveCvm(string cvm)
        {
            if (cvmList.Contains(cvm))
            {
                // Unsubscribed before removal, so the dropped handler no longer drives Update.
                preferenceHandlers[cvm].ServerUpdate -= Update;
                preferenceHandlers.Remove(cvm);
                cvmList.Remove(cvm);
            }
        }


        public event EventHandler<string> StateChanged;

        public string Server
        {
            get { return server; }
            // Assignments are ignored; the name passed to the constructor stays.
            set { }
        }

        public event EventHandler DatabaseSelectionChanged;
        public event EventHandler<NodeKey> DatabaseSetupChanged;

        #region Methods

        public List<DbEntry> GetDatabaseList()
        {
            // Always returns an empty list.
            return new List<DbEntry>();
        }

        public override string ToString()
        {
            return Server;
        }

        /// <summary>
        /// Starts with the first CVM's handler, or the own-system handler when there are no CVMs.
        /// It then reads the timestamp synchronously from each online CVM handler. Only a strictly
        /// later time replaces the choice, so on equal times the earlier CVM in the list wins. If
        /// no online CVM has a timestamp, the first CVM is returned even if it is offline. The
        /// own-system handler's timestamp is never read.
        /// </summary>
        private PreferenceHandler GetPreferenceHandlerWithMostRecentData(string user, bool local)
        {
            var time = DateTime.MinValue;
            PreferenceHandler ph = null;
            if (preferenceHandlers.Any())
            {
                if (cvmList.Any())
                {
                    ph = preferenceHandlers[cvmList[0]];
                } else
                {
                    ph = preferenceHandler;
                }
            }

            foreach (var cvm in cvmList)
            {
                var handler = preferenceHandlers[cvm];
                if (handler.IsOnline)
                {
                    var timeString = handler.GetPreferenceSync(user, NameOfTimeStampFile, local);
                    if (!string.IsNullOrEmpty(timeString))
                    {
                        // A value that cannot be parsed throws FormatException, which leaves
                        // Invoke.
                        var testTime = DateTime.Parse(timeString, CultureInfo.InvariantCulture);
                        if (testTime > time)
                        {
                            ph = handler;
                            time = testTime;
                        }
                    }
                }
            }

            return ph;
        }

        /// <summary>
        /// Requests the server's about info synchronously and derives
        /// GlobalSettings.ServerTimeOffset from the clock difference, rounded to whole or half
        /// hours.
        /// </summary>
        private void AdjustServerTimeOffset(string serverName)
        {
            var aboutInfoReq = new AboutInfo(serverName) { RequestService = ConnectorPlugin.WebRequestService };
            aboutInfoReq.BeginSync();
            if (aboutInfoReq.FinishedResult != Request.FinishedResults.Ok)
            {
                Log.Warn(string.Format("AdjustServerTimeOffset('{0}'): {1}", serverName, aboutInfoReq.FinishedResult));
                // On failure the method returns before the reset below, so the previous offset
                // stays in force.
                return;
            }

            string buildId, version;
            double unixTime;
            aboutInfoReq.GetResults(out buildId, out version, out unixTime);

            GlobalSettings.ServerTimeOffset = new TimeSpan(0);

            // The build id from the about info is stored as GlobalSettings.ClientVersion.
            GlobalSettings.ClientVersion = buildId;

            // Example: client 10:00, server 12:40 gives a difference of -2:40, so serverAhead is
            // true and the duration is 2:40. Forty minutes falls in the 15 to 45 band, giving
            // 2:30, which is then negated to -2:30. A duration of 2:50 would round to 3:00.
            var timeDiff = DateTime.Now - UnixTime.ToDateTime(unixTime);
            var serverAhead = timeDiff < TimeSpan.Zero;
            timeDiff = timeDiff.Duration();

            // Only the Hours and Minutes components are read, so whole days in the difference are
            // dropped; exactly 15 or 45 minutes fall into the lower band.
            if (timeDiff.Minutes > 45)
            {
                GlobalSettings.ServerTimeOffset = new TimeSpan(timeDiff.Hours + 1, 0, 0);
            }
            else if (timeDiff.Minutes > 15)
            {
                GlobalSettings.ServerTimeOffset = new TimeSpan(timeDiff.Hours, 30, 0);
            }
            else
            {
                GlobalSettings.ServerTimeOffset = new TimeSpan(timeDiff.Hours, 0, 0);
            }

            if (serverAhead)
            {
                GlobalSettings.ServerTimeOffset = GlobalSettings.ServerTimeOffset.Negate();
            }
        }
        #endregion

        /// <summary>
        /// StateChanged fires only on an actual change, with the server name as its argument.
        /// </summary>
        private ConnectionState State
        {
            get
            {
                return state;
            }
            set
            {
                var changed = (state != value);
                state = value;
                if (changed && (StateChanged != null))
                {
                    StateChanged(this, Server);
                }
            }
        }

        /// <summary>
        /// Callback for every preference handler's ServerUpdate; it forwards to the cache handler
        /// registered for the type, and types that are not registered are dropped.
        /// </summary>
        private void Update(Type type, object requests, object o)
        {
            if (CanHandle(type) && handlers.ContainsKey(type))
            {
                handlers[type].Convert(type, requests, o);
            }
        }
    }
}
