/*
 * Keeps a reference-counted set of registered node keys and fetches their traffic-light node
 * states on demand rather than on a timer. Register and Unregister maintain the set. Each Push
 * overload, ForceUpdate and SyncUpdate builds a GetTraffic request for some subset of keys, and
 * every result flows through HandleResult, which forwards the NodeState array via OnServerUpdate.
 * Push(database) also filters the keys by the databases in DatabaseList.
 */
using System;
using System.Collections;
using System.Linq;

using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using s = NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    public class TrafficLightPusher : Pusher
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrafficLightPusher));

        /// <summary>
        /// Maps the key's string form to its KeyContainer; SortedList keeps the keys ordered, so
        /// Push() sends them in sorted order.
        /// </summary>
        private SortedList keyList = new SortedList();

        private class KeyContainer
        {
            public readonly string Key;
            public readonly string Database;
            /// <summary>
            /// Starts at 1 because the container is created by the first Register of its key.
            /// </summary>
            public int ReferenceCount = 1;
            public KeyContainer(string key)
            {
                Key = key;
                // Cached so GetQueryKeys can filter by database without parsing the key again.
                Database = new NodeKey(Key).Database;
            }
        }

        /// <summary>The databases of the connection (set by CompassConnector); keys of other databases are not queried.</summary>
        public System.Collections.Generic.List<DbEntry> DatabaseList { get; set; }

        public TrafficLightPusher(string server)
            : base(server)
        {

        }

        public void Push(string[] queryKeys)
        {
            // An empty array sends no request and raises no update.
            if (queryKeys.Length > 0)
            {
                GetTraffic request = new GetTraffic(queryKeys, 0, 0, Server) { RequestService = ConnectorPlugin.WebRequestService };
                request.FinishedEvent += HandleResult;
                request.BeginAsync();
            }
        }

        public override void ForceUpdate(string key)
        {
            GetTraffic request = new GetTraffic(new[] { key }, 0, 0, Server) { RequestService = ConnectorPlugin.WebRequestService };
            request.FinishedEvent += HandleResult;
            request.BeginAsync();
        }

        public override void SyncUpdate(string key)
        {
            GetTraffic request = new GetTraffic(new[] { key }, 0, 0, Server) { RequestService = ConnectorPlugin.WebRequestService };
            // Runs on the calling thread, so the update is raised before SyncUpdate returns; no
            // FinishedEvent handler is attached because HandleResult is called directly.
            request.BeginSync();
            HandleResult(request);
        }
        public override void Push(string database)
        {
            // Empty when the database isn't in DatabaseList or has no registered keys.
            string[] queryKeys = GetQueryKeys(database);

            if (queryKeys.Length > 0)
            {
                GetTraffic request = new GetTraffic(queryKeys, 0, 0, Server) { RequestService = ConnectorPlugin.WebRequestService };
                request.FinishedEvent += HandleResult;
                request.BeginAsync();
            }
        }

        public override void Push()
        {
            ArrayList queryKeys = new ArrayList();

            foreach (var keyContainer in keyList.Values.Cast<KeyContainer>())
            {
                queryKeys.Add(keyContainer.Key);
            }
            if (queryKeys.Count > 0)
            {
                GetTraffic request = new GetTraffic((string[])queryKeys.ToArray(typeof(string)), 0, 0, Server) { RequestService = ConnectorPlugin.WebRequestService };
                request.FinishedEvent += HandleResult;
                request.BeginAsync();
            }
        }

        public override void Register(NodeKey key)
        {
            // Registering the same key twice keeps one container with ReferenceCount 2, so it
            // takes two Unregister calls to drop it.
            if (keyList.ContainsKey(key.ToString()))
            {
                (keyList[key.ToString()] as KeyContainer).ReferenceCount++;
            }
            else
            {
                keyList[key.ToString()] = new KeyContainer(key.ToString());
            }
        }
        public override void Unregister(NodeKey key)
        {
            // The non-generic SortedList indexer returns null for a missing key, so unregistering
            // an unknown key does nothing.
            var keyContainer = keyList[key.ToString()] as KeyContainer;
            if (keyContainer != null)
            {
                keyContainer.ReferenceCount--;
                if (keyContainer.ReferenceCount == 0)
                {
                    keyList.Remove(key.ToString());
                }
            }
        }

        public Type ResultType()
        {
            return typeof(s.NodeState);
        }
        public override void HandleResult(Request request)
        {
            GetTraffic r = request as GetTraffic;
            s.NodeState[] node = null;
            // On a failed request nothing is forwarded, so listeners keep their previous states.
            if (r.FinishedResult != Request.FinishedResults.Ok)
            {
                log.Warn("No traffic recieved");
                return;
            }

            node = r.GetResults();
            log.Info("Got " + node.Length + " nodes");

            // The originating request is passed along with the result.
            OnServerUpdate(ResultType(), request, node);
        }

        private bool ValidDatabase(string db)
        {
            // Matches on exact DbEntry.Name equality.
            return DatabaseList.Any(dbEntry => dbEntry.Name == db);
        }
        
        private string[] GetQueryKeys(string database)
        {
            var queryKeysList = new ArrayList();

            if (ValidDatabase(database))
            {
                foreach (var keyContainer in keyList.Values.Cast<KeyContainer>())
                {
                    if (keyContainer.Database == database)
                    {
                        queryKeysList.Add(keyContainer.Key);
                    }
                }
            }

            return (string[])queryKeysList.ToArray(typeof(string));
        }
    }
}
