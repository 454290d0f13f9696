/*
 * Polls for traffic-light changes across the selected databases using a delta exchange: the client
 * sends the last status it holds per database, and the reply carries changed node states plus a
 * new status. CreateRequest sends the stored statuses. HandleResult passes the reply through
 * UpdateDeltaStatusList, which reorders and updates deltaStatusList, builds a plant entry per
 * selected database and flattens the changes into NodeState objects. HandleResult then publishes,
 * in order, the plant entries, an optional key of a database needing a tree refresh, and the node
 * states. Push, Register and Unregister do nothing here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.ServerCommunication;
using s = NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    public class TrafficLightServer : Poller
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TrafficLightServer));
        private bool InitializeRequested = false;
        /// <summary>
        /// Holds one status per database as last returned by the server; it becomes the next
        /// request's payload, so its contents decide what the server reports as changed.
        /// </summary>
        private List<s.DeltaStatus> deltaStatusList = new List<s.DeltaStatus>();

        readonly Hashtable keyList = new Hashtable();
        public TrafficLightServer(int firstDelay, int periodicDelay, string server)
            : base(firstDelay, periodicDelay, server)
        {
            TreeElementServer = new TreeElementServer(server);
            SelectedDatabases = new string[] { };
        }

        public TreeElementServer TreeElementServer { get; set; }
        public bool KeyRegistered { get; set; }
        public string[] SelectedDatabases { get; set; }

        public override Type ResultType()
        {
            return typeof(s.NodeState);
        }

        protected override Request CreateRequest()
        {
            if (SelectedDatabases.Length > 0)
            {
                // Seeded only while empty, with every selected database flagged initialize = true;
                // later calls reuse the statuses stored from earlier replies.
                if (deltaStatusList.Count == 0)
                {
                    foreach (string db in SelectedDatabases)
                    {
                        s.DeltaStatus deltaStatus = new s.DeltaStatus() { initialize = true, database = db };
                        deltaStatusList.Add(deltaStatus);
                    }

                }
                return new GetTrafficDeltaClean(deltaStatusList.ToArray(), Server) { RequestService = ConnectorPlugin.WebRequestService };
            }

            // No request is built while no database is selected.
            return null;
        }

        protected override void HandleResult(Request request)
        {
            GetTrafficDeltaClean r = request as GetTrafficDeltaClean;

            if (r == null || r.FinishedResult != Request.FinishedResults.Ok)
            {
                Log.Warn("No traffic delta recieved");
                return;
            }

            s.TrafficDelta[] result = r.GetResults();
            Log.Info("Got " + result.Length + " nodes");
            ArrayList disabledDbList;
            ArrayList needsUpdate;

            // Example: with A and B selected and a reply only for A carrying two changes, this
            // gives plant entries for A (enabled) and B (disabled), needsUpdate = [A] and two node
            // states.
            s.NodeState[] stateResult = UpdateDeltaStatusList(result, out disabledDbList, out needsUpdate);

            OnServerUpdate(typeof(s.PlantNode), null, disabledDbList);

            ArrayList updateKeys = new ArrayList();
            // Only the first database needing an update yields a key, formatted as
            // server/database; KeyRegistered is cleared either way, so the second branch fires
            // once per registration.
            if (needsUpdate.Count > 0)
            {
                string db = (string)needsUpdate[0];
                updateKeys.Add(new NodeKey(string.Format("{0}/{1}", Server, db)));

                OnServerUpdate(typeof(s.PlantNode), null, updateKeys);
                KeyRegistered = false;
            }
            else if (KeyRegistered && SelectedDatabases.Length > 0)
            {
                string db = SelectedDatabases[0];
                updateKeys.Add(new NodeKey(string.Format("{0}/{1}", Server, db)));
                OnServerUpdate(typeof(s.PlantNode), null, updateKeys);
                KeyRegistered = false;
            }
            // Published last, after the plant entries and any refresh key.
            OnServerUpdate(typeof(s.NodeState), null, stateResult);
        }

        public override void Push()
        {

        }
        public override void Register(NodeKey key)
        {

        }
        public override void Unregister(NodeKey key)
        {

        }

        private s.NodeState[] UpdateDeltaStatusList(s.TrafficDelta[] trafficResults, out ArrayList disabledDb, out ArrayList needUpdateDb)
        {
            s.NodeState[] resultNodes;
            ArrayList disabledDbList = new ArrayList();
            ArrayList needUpdateDbList = new ArrayList();
            int totalChanges = 0;
            List<s.DeltaStatus> oldStatuses = new List<s.DeltaStatus>();
            // Rebuilding in SelectedDatabases order drops the statuses of deselected databases and
            // adds fresh initialize = true entries for newly selected ones.
            foreach (string db in SelectedDatabases) // Get old statuses in the same order as the sent list
            {
                oldStatuses.Add(getDeltaStatus(db));
            }

            deltaStatusList = oldStatuses; //Put in the new sorted list
            foreach (s.TrafficDelta singleDelta in trafficResults) //Go through results and build result,check for needs of update
            {
                s.DeltaStatus oldStatus = getDeltaStatus(singleDelta.newDeltaStatus.database);
                InitializeRequested = InitializeRequested || singleDelta.newDeltaStatus.initialize;
                // True means the database changed or was initialized, so its tree is reported as
                // needing an update.
                if (CompareStatus(oldStatus, singleDelta.newDeltaStatus))
                {
                    needUpdateDbList.Add(singleDelta.newDeltaStatus.database);
                }
                // Replaces the stored status in place; a reply for a database not in the rebuilt
                // list is not stored.
                setDeltaStatus(singleDelta.newDeltaStatus); //Update the deltaStatusList

                //Count the changes
                if (singleDelta.trafficChanges != null)
                {
                    totalChanges += singleDelta.trafficChanges.Length;
                }
            }

            // Sized from the change counts summed above, so the fill loop below writes exactly
            // totalChanges entries.
            resultNodes = new s.NodeState[totalChanges];


            //Create the list of nodestates to update
            int counter = 0;
            foreach (string db in SelectedDatabases)
            {
                bool found = false;
                s.PlantTreeNode dbTreeEntry = new s.PlantTreeNode();
                s.DeltaStatus dbStatus = null;

                // With several deltas for the same database, the last one wins.
                foreach (s.TrafficDelta singleDelta in trafficResults)
                {
                    if (singleDelta.newDeltaStatus.database != null && db == singleDelta.newDeltaStatus.database)
                    {
                        found = true;
                        dbStatus = singleDelta.newDeltaStatus;
                    }
                }
                dbTreeEntry.kind = s.NodeType.Plant;
                dbTreeEntry.nodeName = "";
                dbTreeEntry.plantNode = new s.PlantNode();
                // A selected database absent from the reply is marked disabled and not passive.
                dbTreeEntry.plantNode.disabled = !found;
                dbTreeEntry.nodeKey = Server + "/" + db + "/1";

                dbTreeEntry.plantNode.passive = found ? dbStatus.plantEnable : false;


                disabledDbList.Add(dbTreeEntry);
            }

            foreach (s.TrafficDelta singleDelta in trafficResults)
            {
                if (singleDelta.trafficChanges != null)
                {
                    foreach (s.TrafficChange singleChange in singleDelta.trafficChanges)
                    {
                        resultNodes[counter] = new s.NodeState();
                        resultNodes[counter].nodeKey = singleChange.nodeKey;
                        // Each reported change is treated as enabled.
                        resultNodes[counter].enable = true;
                        resultNodes[counter].alertAlarm = singleChange.alertAlarm;
                        resultNodes[counter].dangerAlarm = singleChange.dangerAlarm;
                        resultNodes[counter].systemAlarm = singleChange.systemAlarm;
                        counter++;
                    }
                }
            }

            disabledDb = disabledDbList;
            needUpdateDb = needUpdateDbList;
            return resultNodes;
        }

        private s.DeltaStatus getDeltaStatus(string database)
        {
            foreach (s.DeltaStatus st in deltaStatusList)
            {
                if (st.database == database)
                {
                    return st;

                }
            }
            // An unknown database gets a fresh status flagged initialize = true, with the other
            // fields at their defaults; it isn't added to the list.
            return new s.DeltaStatus() { initialize = true, database = database };
        }

        private bool CompareStatus(s.DeltaStatus oldstatus, s.DeltaStatus newStatus)
        {
            // Dates and ack time count only when they move forward; the counters and alarm numbers
            // count on any difference.
            return (newStatus.initialize ||
                oldstatus.maxAlarmDate < newStatus.maxAlarmDate ||
                oldstatus.maxAlarmNo != newStatus.maxAlarmNo ||
                oldstatus.maxAckTime < newStatus.maxAckTime ||
                oldstatus.activeCount != newStatus.activeCount ||
                oldstatus.activeMaxAlarmNo != newStatus.activeMaxAlarmNo ||
                oldstatus.activeMinAlarmNo != newStatus.activeMinAlarmNo);
        }
        private void setDeltaStatus(s.DeltaStatus deltaStatus)
        {
            for (int i = 0; i < deltaStatusList.Count; ++i)
            {
                if (deltaStatusList[i].database == deltaStatus.database)
                {
                    deltaStatusList[i] = deltaStatus;
                    return;
                }
            }
        }
    }
}
