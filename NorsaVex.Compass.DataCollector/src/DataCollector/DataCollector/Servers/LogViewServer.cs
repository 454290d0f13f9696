/*
 * Polls log-view data for one server with GetLogViewData requests and republishes the results
 * through the Poller base's ServerUpdate. Alarm items are fetched only once a filter is
 * registered; notebook entries are fetched each time a note filter is registered. Each request
 * starts asynchronously, and its FinishedEvent handler unpacks the results into a list of
 * lastUpdate, items and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
    public class LogViewServer : Poller
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(LogViewServer));

        /// <summary>
        /// Null until RegisterFilter is called; while null, CreateRequest sends nothing.
        /// </summary>
        private Filters activeFilters;
        private Filters activeNoteFilters;

        public LogViewServer(int firstDelay, int periodicDelay, string server) : base(firstDelay, periodicDelay, server)
        {
        }

        public override Type ResultType()
        {
            return typeof(AlarmItem);
        }

        /// <summary>
        /// Returns null when no filter is set; otherwise the request is already running when
        /// returned. Results arrive through RecieveList rather than HandleResult, which is empty.
        /// </summary>
        protected override Request CreateRequest()
        {
            if (activeFilters != null)
            {
                var request = new GetLogViewData("17 19 BLA BLA", true, false, false, activeFilters, Server)
                                  { RequestService = ConnectorPlugin.WebRequestService };
                Log.Debug(string.Format("logviewreq for {0} db.count: {1}", Server, activeFilters.databaseNames.Count()));
                request.FinishedEvent += RecieveList;
                request.BeginAsync();
                return request;
            }
            return null;
        }

        protected override void HandleResult(Request request)
        {
        }

        /// <summary>
        /// Starts an alarm request immediately and discards the returned request; results still
        /// arrive via RecieveList.
        /// </summary>
        public override void Push()
        {
            CreateRequest();
        }

        /// <summary>
        /// Replaces any earlier filter; the next CreateRequest uses it.
        /// </summary>
        public void RegisterFilter(Filters logviewFilters)
        {
            activeFilters = logviewFilters;
        }

        /// <summary>
        /// Stores the note filter and immediately issues a notebook request with it.
        /// </summary>
        public void RegisterNoteFilter(Filters noteFilters)
        {
            activeNoteFilters = noteFilters;
            RequestNotebookList();
        }

        public override void Register(NodeKey keys)
        {
        }

        public override void Unregister(NodeKey keys)
        {
        }

        /// <summary>
        /// Detaches itself before reading, so each request is handled once; unsuccessful requests
        /// publish nothing. The payload holds lastUpdate, the alarm items (possibly null) and
        /// alarmCount, and the logged item count is 0 when the array is null.
        /// </summary>
        public void RecieveList(Request request)
        {
            var wrappedRequest = (GetLogViewData)request;

            wrappedRequest.FinishedEvent -= RecieveList;
            if (wrappedRequest.FinishedResult == Request.FinishedResults.successful)
            {
                double lastUpdate;
                AlarmItem[] diffAlarmItems;
                int alarmCount;
                SetupLogItem[] diffSetupItems;
                int setupCount;
                NoteItem[] diffNoteItems;
                int noteCount;

                wrappedRequest.GetResults(out lastUpdate, out diffAlarmItems, out alarmCount, out diffSetupItems, out setupCount, out diffNoteItems, out noteCount);
                var eventObj = new List<object> { lastUpdate, diffAlarmItems, alarmCount };
                var count = diffAlarmItems != null ? diffAlarmItems.Count() : 0;
                Log.Debug(string.Format(@"{0} AlarmItems: {1} - AlarmCount: {2}", Server, count, alarmCount));
                OnServerUpdate(typeof(AlarmItem), Server, eventObj);
            }
        }

        private void RequestNotebookList()
        {
            // request all Notebook Entries
            var requestNoteItem = new GetLogViewData("17 19 BLA BLA", false, false, true, activeNoteFilters, Server)
                                      { RequestService = ConnectorPlugin.WebRequestService };
            requestNoteItem.FinishedEvent += RecieveNotebookList;
            requestNoteItem.BeginAsync();
        }

        /// <summary>
        /// Unlike RecieveList, it stays attached to FinishedEvent. The logged count is noteCount
        /// when items exist and 0 when the array is null.
        /// </summary>
        public void RecieveNotebookList(Request request)
        {
            var wrappedRequest = (GetLogViewData)request;

            if (wrappedRequest.FinishedResult == Request.FinishedResults.successful)
            {
                double lastUpdate;
                AlarmItem[] diffAlarmItems;
                int alarmCount;
                SetupLogItem[] diffSetupItems;
                int setupCount;
                NoteItem[] diffNoteItems;
                int noteCount;

                wrappedRequest.GetResults(out lastUpdate, out diffAlarmItems, out alarmCount, out diffSetupItems, out setupCount, out diffNoteItems, out noteCount);
                var eventObj = new List<object> { lastUpdate, diffNoteItems, noteCount };
                var count = diffNoteItems != null ? noteCount : 0;
                Log.Debug(string.Format(@"{0} NoteItems: {1} ", Server, count));
                OnServerUpdate(typeof(NoteItem), Server, eventObj);
            }
        }
    }
}
