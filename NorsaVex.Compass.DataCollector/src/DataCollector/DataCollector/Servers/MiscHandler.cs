/*
 * Runs one-off server calls for a single server name: ancestor lookups, node searches, alarm
 * acknowledgement, CMM configuration saves and deletes, and note changes. Each method builds a
 * request, gives it the plugin's web request service, and then either runs it with BeginSync and
 * checks the result at once, or starts it with BeginAsync and a finish handler. Lookup results go
 * out through the ServerUpdate event as a result type, a key identifying the query, and a list of
 * entries. The save, delete and note calls only log on failure. The last ancestor keys, search
 * nodes and acknowledgement result are also kept in fields, each overwritten by the next result.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.WebServiceDef.UserService;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{

    /// <summary>
    /// Different Server calls inside a cache, called from "commands" instances
    /// </summary>
    public class MiscHandler
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(MiscHandler));
        /// <summary>
        /// Last ancestor keys received, written by both the synchronous and the asynchronous
        /// ancestor paths.
        /// </summary>
        string[] keys;
        PlantTreeNode[] searchNodes;
        /// <summary>
        /// Result of the most recent alarm acknowledgement; it is stored only and is not passed to
        /// listeners.
        /// </summary>
        private int ackResult;
        readonly string server;

        public MiscHandler(string server)
        {
            this.server = server;
        }

        /// <summary>
        /// Get the ancestor names for a given PlantTree node.
        /// Note! : Currently, this is the PlantTree node name for the node for given key, name servers are not supported.
        /// </summary>
        /// <param name="nodeKey"></param>
        public void GetAncestors(NodeKey nodeKey)
        {
            // The request runs with BeginSync and FinishedResult is read right after, so the
            // result is handled in this same call rather than in a finish handler.
            var request = new GetAncestors(nodeKey.ToString(), server);
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();
            if (request.FinishedResult == Request.FinishedResults.OK)
            {
                keys = request.GetResults();
                // Listeners receive a one-element list holding an Ancestor that wraps the key
                // array, keyed by the node key string.
                var ancestorList = new Ancestor { Keys = keys };
                var updateEntries = new List<object> {ancestorList};
                OnServerUpdate(typeof (Ancestor), nodeKey.ToString(), updateEntries);
            }
            else
                Log.Error("Error from MiscHandler (Request GetAncestor names) ");

        }

        /// <summary>
        /// Use for instance in Change event viewer client to get ancestors to many objects, so the GUI is kept quick
        /// </summary>
        /// <param name="nodeKey"></param>
        public void GetAncestorsAsync(NodeKey nodeKey)
        {

            var request = new GetAncestors(nodeKey.ToString(), server);
            request.RequestService = ConnectorPlugin.WebRequestService;

            // The handler is subscribed before BeginAsync, so it is attached before the request
            // can finish.
            request.FinishedEvent += HandleAncestorResult;
            request.BeginAsync();
        }

        public void FindNodes(string[] databases, string searchString)
        {
            var request = new FindNodes(databases, searchString, server);
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();

            if (request.FinishedResult == Request.FinishedResults.OK)
            {
                searchNodes = request.GetResults();

                // The list holds one element, the whole PlantTreeNode array, published under the
                // SearchNodes type and keyed by the search string.
                var updateEntries = new List<object> { searchNodes};
                OnServerUpdate(typeof(SearchNodes), searchString, updateEntries);

            }
            else
                Log.Error("Error from MiscHandler (Request GetAncestor names) ");
        }


        public void AcknowledgeAlarmList(List<AcknFromOneDB> alarms)
        {
            // The alarms are copied into a new array for the request, so later additions to or
            // removals from the list do not change what is sent.
            var list = alarms.ToArray();

            var request = new AcknowledgeAlarms(server, list);
            // The finish handler stores the server's reply in ackResult; no ServerUpdate event is
            // raised for acknowledgements.
            request.FinishedEvent += HandleResult;
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginAsync();
        }


        void HandleResult(Request request)
        {
            var request1 = (AcknowledgeAlarms)request;

            if (request.FinishedResult == Request.FinishedResults.OK)
            {
                ackResult = request1.GetResult();
            }
            else
                Log.Error("Error from MiscHandler (Request GetAncestor names) ");
        }

        public void SaveCmmConfig(string database, string cmmName, string config)
        {
            var request = new SaveCmmConfig (database, cmmName, config, server);
            
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();
            // A failure is only logged, with the database, CMM and server; the caller gets no
            // return value or exception from this method.
            if (request.FinishedResult != Request.FinishedResults.OK)
            {
                Log.Error(string.Format("Error from MiscHandler (Save CMM Configuration) database: {0} CMM: {1} Server: {2}",
                    database, cmmName, server));
            }
        }


        public void RemoveCmmConfig(string database, string cmmName)
        {
            var request = new DeleteCmmConfig(database, cmmName, server);

            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();
            if (request.FinishedResult != Request.FinishedResults.OK)
            {
                Log.Error(
                    string.Format("Error from MiscHandler (Delete CMM Configuration) database: {0} CMM: {1} Server: {2}",
                        database, cmmName, server));
            }
        }


        public void DeleteNote(ChangeNotesOneDB[] notes)
        {
            // Sends the same ChangeNotes request type as CreateNote; the two methods differ only
            // in the error text they log.
            var request = new ChangeNotes(server, notes);
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();
            if (request.FinishedResult != Request.FinishedResults.OK)
            {
                Log.Error(
                    string.Format("Error from MiscHandler (Delete Notes) Server: {0}",
                        server));
            }
        }

        public void CreateNote(ChangeNotesOneDB[] notes)
        {
            var request = new ChangeNotes(server, notes);
            request.RequestService = ConnectorPlugin.WebRequestService;
            request.BeginSync();
            if (request.FinishedResult != Request.FinishedResults.OK)
            {
                Log.Error(
                    string.Format("Error from MiscHandler (Create Note) Server: {0}",
                        server));
            }
        }
            
            
            
        public event GlobalDelegates.CacheObjectDelegate ServerUpdate;
        /// <summary>
        /// The delegate is copied to a local first, so a listener removed on another thread between
        /// the null check and the call cannot cause a null reference.
        /// </summary>
        protected virtual void OnServerUpdate(Type type, object requests, object e)
        {
            var handler = ServerUpdate;
            if (handler != null)
                handler(type, requests, e);
        }

        /// <summary>
        /// Finish handler for GetAncestorsAsync; it takes the update key from the request itself,
        /// so several concurrent lookups each report under their own node.
        /// </summary>
        void HandleAncestorResult(Request request)
        {
            if (request.FinishedResult == Request.FinishedResults.OK)
            {
                keys = ((GetAncestors) request).GetResults();
               
                var ancestorList = new Ancestor { Keys = keys };
                var updateEntries = new List<object> { ancestorList };
                OnServerUpdate(typeof(Ancestor), ((GetAncestors)request).Key, updateEntries);
            }
            else
                Log.Error("Error from MiscHandler (Request GetAncestor names) ");
        }
    }
}
