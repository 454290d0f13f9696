/*
 * Fetches plant-tree nodes from one server with GetTree requests and raises ServerUpdate with the
 * results. pendingKeys records keys with an asynchronous prefetch in flight, so repeat prefetches
 * skip them; HandleResult removes keys from it when the reply covers them or the request fails.
 * GetDatabaseList fetches the server level synchronously and caches the server's own node, which
 * HandleNodes later reports for every requested plant-node key. Keys collected with
 * SerializedKeysAdd are fetched together by SerializedKeysPrefetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using s = NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    public class TreeElementServer
    {

        private static readonly ILog log = LogManager.GetLogger(typeof(TreeElementServer));

        private readonly string server;
        /// <summary>
        /// Keys of asynchronous prefetches not yet answered; Update and SyncUpdate read it or
        /// remove from it but never add to it.
        /// </summary>
        private readonly List<NodeKey> pendingKeys = new List<NodeKey>();
        private readonly List<NodeKey> serializedKeys = new List<NodeKey>();
        private const int PrefetchLevels = 1;
        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;
        private s.PlantTreeNode serverNode = null;

        public TreeElementServer(string myServer)
        {
            server = myServer;
        }

        public void Update(List<object> keys)
        {
            List<string> qkeys = new List<string>();
            foreach (object key in keys)
            {
                // Keys already pending are skipped, and if all are pending no request is sent.
                if (!pendingKeys.Contains<object>(key))
                    qkeys.Add(key.ToString());
            }
            if (qkeys.Count == 0)
                return;
            // Uses the fixed prefetch depth of 1 regardless of the keys.
            GetTree request = new GetTree(qkeys.ToArray(), PrefetchLevels, 0, server) { RequestService = ConnectorPlugin.WebRequestService };
            log.Info(string.Format("------ Invoked request for {0} --------", keys.Aggregate((first, next) => first + ", " + next)));
            request.FinishedEvent += HandleResult;
            request.BeginAsync();
        }

        public s.PlantTreeNode[] GetDatabaseList(NodeKey serverKey)
        {
            s.PlantTreeNode[] result = null;
            // Returns null for a non-server key or a failed request.
            if (!serverKey.IsServer)
                return null;
            GetTree request = new GetTree(new[] { serverKey.ToString() }, PrefetchLevels, 0, server) { RequestService = ConnectorPlugin.WebRequestService };
            request.BeginSync();
            if (request.FinishedResult == Request.FinishedResults.Ok)
            {
                result = request.GetResults();
            }
            if (result != null)
            {
                foreach (var s in result)
                {
                    NodeKey key = new NodeKey(s.nodeKey);
                    // If several returned nodes are server keys, the last one is kept.
                    if (key.IsServer)
                        serverNode = s;
                }
            }

            return result;
        }

        public void SyncUpdate(List<NodeKey> nodeKeys, int level)
        {
            GetTree request = new GetTree(nodeKeys.Select(nodeKey => nodeKey.ToString()).ToArray(), level, 0, server) { RequestService = ConnectorPlugin.WebRequestService };
            request.BeginSync();
            // HandleResult runs on this thread, so ServerUpdate fires before SyncUpdate returns.
            HandleResult(request);
        }

        public void Prefetch(NodeKey key)
        {
            List<NodeKey> keys = new List<NodeKey> { key };
            Prefetch(keys, 3);
        }

        public void SerializedKeysAdd(NodeKey key)
        {
            if (!serializedKeys.Contains(key))
                serializedKeys.Add(key);
        }
        public void SerializedKeysPrefetch()
        {
            Prefetch(serializedKeys, 3);
            // Prefetch copies the list first, so clearing it here doesn't change the request
            // already started.
            serializedKeys.Clear();
        }

        public void Prefetch(List<NodeKey> nodeKeys, int level)
        {
            var qnodeKeys = new List<NodeKey>(nodeKeys);
            foreach (NodeKey pendingKey in pendingKeys)
            {
                if (qnodeKeys.Contains(pendingKey))
                    qnodeKeys.Remove(pendingKey);
            }
            if (qnodeKeys.Count == 0)
                return;
            int level2set;
            // Only the first key decides: a server key caps the depth at 1, and level -1 also
            // means 1.
            if (qnodeKeys[0].IsServer)
                level2set = 1;
            else
                level2set = level == -1 ? 1 : level;
            int maxLevel = 0;
            var queryKeys = new List<NodeKey>();
            // Example: one plant key with level 3 gives queryKeys = [key] and maxLevel = 3; level
            // 0 gives no keys and no request.
            GetQueryKeys(qnodeKeys, level2set, ref queryKeys, ref maxLevel);
            if (queryKeys.Count == 0)
                return;

            // Marked pending before the request starts, so a second Prefetch for the same keys
            // sends nothing until the reply arrives.
            foreach (var key in queryKeys)
            {
                if (!pendingKeys.Contains(key))
                    pendingKeys.Add(key);
            }
            GetTree request = new GetTree(QueryStrings(queryKeys), maxLevel, 0, server) { RequestService = ConnectorPlugin.WebRequestService };
            request.FinishedEvent += HandleResult;
            request.BeginAsync();
        }
        private void GetQueryKeys(IEnumerable<NodeKey> candidateKeys, int noLevels, ref List<NodeKey> queryKeys, ref int maxLevel)
        {
            if (noLevels == 0)
                return;
            foreach (NodeKey candidateKey in candidateKeys)
            {
                queryKeys.Add(candidateKey);
                // Every key shares the same depth, so maxLevel ends equal to noLevels, or 0 when
                // noLevels is negative.
                maxLevel = Math.Max(noLevels, maxLevel);
            }
        }
        private string[] QueryStrings(List<NodeKey> keys)
        {
            return keys.Select(nodeKey => nodeKey.ToString()).ToArray();
        }

        public Type ResultType()
        {
            return typeof(s.PlantTreeNode);
        }

        public List<DbEntry> DatabaseList { get; set; }

        protected void HandleResult(Request request)
        {
            GetTree r = request as GetTree;
            string[] requestedServerKeys = r.Keys;
            // On failure the requested keys are no longer pending, so later prefetches can ask for them again.
            if (r.FinishedResult != Request.FinishedResults.Ok)
            {
                log.Error("GetTree request failed");
                foreach (string key in requestedServerKeys)
                    pendingKeys.Remove(new NodeKey(key));
                return;
            }
            s.PlantTreeNode[] serverElements = r.GetResults();
            log.Info("Got " + serverElements.Length + " tree elements from server");
            Dictionary<string, s.PlantTreeNode> dic = new Dictionary<string, s.PlantTreeNode>();
            // Duplicate node keys in the reply keep only the first occurrence.
            foreach (s.PlantTreeNode serverElement in serverElements)
            {
                if (!dic.ContainsKey(serverElement.nodeKey))
                { dic.Add(serverElement.nodeKey, serverElement); }
            }
            // An empty reply raises no ServerUpdate and leaves the requested keys pending.
            if (serverElements.Length > 0)
                HandleNodes(dic.Values, requestedServerKeys);
        }
        private void HandleNodes(IEnumerable<s.PlantTreeNode> serverElements, IEnumerable<string> requestedServerKeys)
        {
            List<s.PlantTreeNode> treeNodes = new List<s.PlantTreeNode>(serverElements);
            // Adds the cached server node once per requested plant-node key; these entries are
            // null until GetDatabaseList has cached one.
            treeNodes.AddRange(requestedServerKeys.Where(key => (new NodeKey(key)).IsPlantNode).Select(key => serverNode));
            foreach (var s in treeNodes)
            {
                // Null entries are skipped here but are still passed in treeNodes to ServerUpdate.
                if (s == null)
                    continue;
                NodeKey nodeKey = new NodeKey(s.nodeKey);
                if (pendingKeys.Contains(nodeKey))
                    pendingKeys.Remove(nodeKey);
            }
            if (ServerUpdate != null)
                ServerUpdate(typeof(s.PlantTreeNode), requestedServerKeys, treeNodes);
        }

    }
}
