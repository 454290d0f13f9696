/*
 * Requests and exposes the time of the last measurement of one tree node. The constructors build a
 * query from the node key and an event kind chosen from the measurement type. They then send
 * either a request-with-response (sync mode) or a plain request to the node's plot server. The
 * reply is expected to land in DataCache as TimeStamps under the node key. Updating is set when
 * the plain request goes out and cleared in Updated, which only runs once a Changed handler has
 * subscribed to that key. LastMeasTime reads the first tick and falls back to Unix time zero.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector;
using DataCache = NorsaVex.Compass.DataCollector.DataCollector.DataCache;
using MeasName = NorsaVex.Compass.WebServiceDef.LogViewService.MeasName;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Provider class for LastMeasTime
    /// </summary>
    public class LastMeasTimeProvider:DataCollector.DataCollector.ProviderBase
    {
        /// <summary>
        /// Filled once in the constructor and sent unchanged by both request methods.
        /// </summary>
        readonly KeyAndKind queryKey=new KeyAndKind();
        /// <summary>
        /// Gets a value indicating whether this <see cref="LastMeasTimeProvider"/> is updating.
        /// </summary>
        /// <value><c>true</c> if updating; otherwise, <c>false</c>.</value>
        public bool Updating { get; private set; }

        /// <summary>
        /// Holds the TimeStamps from the most recent LastMeasTime read; nothing else assigns it.
        /// </summary>
        TimeStamps times;

        private readonly string server;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="treeElement"></param>
        public LastMeasTimeProvider(ITreeElement treeElement)
        {
            nodeKey = treeElement.PlotKey.ToString();
            server = treeElement.PlotKey.Server;
            cacheKey = new CacheKey(typeof(TimeStamps), nodeKey);
            queryKey.key = nodeKey;
            queryKey.kind = GetEventKind(treeElement);
            // The request is sent right away, before any Changed handler can subscribe to the
            // cache key.
            ForceUpdate();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="treeElement"></param>
        /// <param name="sync">sync (to retrieve last measurement) mode</param>
        public LastMeasTimeProvider(ITreeElement treeElement, bool sync )
        {
            nodeKey = treeElement.PlotKey.ToString();
            server = treeElement.PlotKey.Server;
            cacheKey = new CacheKey(typeof(TimeStamps), nodeKey);
            queryKey.key = nodeKey;
            queryKey.kind = GetEventKind(treeElement);
            // The sync path sends its own command type and leaves Updating false.
            if (sync)
            {
                SyncUpdate();
                return;
            }
            ForceUpdate();
        }

        /// <summary>
        /// Get the LastMeasurementTime
        /// </summary>
        public DateTime LastMeasTime
        {
            get
            {
                if (IsLoaded)
                {
                    times = (DataCache.Get(cacheKey)) as TimeStamps;
                    // A null or empty tick array gives the epoch; otherwise the first tick is
                    // taken as the last measurement time.
                    if (times.Ticks == null || times.Ticks.Length == 0)
                    {
                        return UnixTime.ToDateTime(0);
                    }
                    else
                    {
                        return UnixTime.ToDateTime(times.Ticks[0]);
                    }
                }
                // Not loaded also gives the epoch, so the returned value alone does not tell "no
                // data" from "not loaded yet".
                return UnixTime.ToDateTime(0);
            }

        }
        /// <summary>
        /// IsLoaded
        /// </summary>
        public override bool IsLoaded
        {
            // Any non-null entry under the key counts as loaded, whatever its type.
            get { return DataCache.Get(cacheKey) != null; }
        }

        /// <summary>
        /// The first matching check wins, so the order matters: a type flagged both as spectrum and
        /// as scalar maps to spektrum. An invalid id, or a type matching nothing, maps to data.
        /// </summary>
        private eventkind GetEventKind(ITreeElement node)
        {
            if (!node.IdValid) return eventkind.data;

            // The two name-based cases are checked before any of the type flags.
            if (node.Id.Measurement.Type.MeasNameEnum == MeasName.MachineState)
                return eventkind.machine_state_events;
            if (node.Id.Measurement.Type.MeasNameEnum == MeasName.AlarmEvents)
                return eventkind.alarm_events;

            if (node.Id.Measurement.Type.IsValidSpectrum)
                return eventkind.spektrum;
            if (node.Id.Measurement.Type.IsProfile)
                return eventkind.Profile;
            if (node.Id.Measurement.Type.IsValidScalar || node.Id.Measurement.Type.IsScalarVsScalar)
                return eventkind.data;
            if (node.Id.Measurement.Type.IsDut)
                return eventkind.dut;
            if (node.Id.Measurement.Type.IsDigital ||
                node.Id.Measurement.Type.IsLogic)
                return eventkind.digital;
            if (node.Id.Measurement.Type.IsMachineState)
                return eventkind.machine_state;
            if (node.Id.Measurement.Type.IsSegData)
                return eventkind.segment;
            return eventkind.data;
        }

        
        void SyncUpdate()
        {
            
            // Differs from ForceUpdate only in asking for a response (SimpleRequestWithResponse)
            // and in not touching Updating.
            var command = new ServerCommand
                              {
                                  Command = ServerCommandType.SimpleRequestWithResponse, 
                                  Request = ConnectionRequestType.LastMeasTime,
                                  ArgList = new List<object> {queryKey}
                              };
            DataModelSubsystem.ConnectionService.SendCommand(server, command);
        }
        
        void ForceUpdate()
        {
            // Stays true until Updated runs, which needs a Changed subscription.
            Updating = true;
            var command = new ServerCommand
                              {
                                  Command = ServerCommandType.SimpleRequest, 
                                  Request = ConnectionRequestType.LastMeasTime,
                                  ArgList = new List<object> {queryKey}
                              };
            DataModelSubsystem.ConnectionService.SendCommand(server, command);
        }

        #region Override "Changed" from ProviderBase

        /// <summary>
        /// Changed
        /// </summary>
        protected override event EventHandler Changed
        {
            add
            {
                base.changed += value;
                // Every added handler subscribes Updated once more; each removal takes one
                // subscription away.
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                base.changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        /// <summary>
        /// Updated
        /// </summary>
        /// <param name="cKey"></param>
        protected override void Updated(CacheKey cKey)
        {
            // Cleared before the base handling, so listeners notified from there already see
            // Updating as false.
            Updating = false;
            base.Updated(cKey);
        }
        #endregion
    }
}
