using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector;
using DataCache = NorsaVex.Compass.DataCollector.DataCollector.DataCache;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Provides value and time of the last measurement.
    /// </summary>
    public class LastMeasurementProvider : DataCollector.DataCollector.ProviderBase
    {
        #region ctor

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="treeElement"></param>
        public LastMeasurementProvider(ITreeElement treeElement)
        {
            // Requires a TreeElement, because the cast fails for other implementations.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            this.cacheKey = new CacheKey(typeof(Point), this.nodeKey);
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="key"></param>
        public LastMeasurementProvider(string key)
        {
            nodeKey = key;
            this.cacheKey = new CacheKey(typeof(Point), this.nodeKey);
        }

        /// <summary>
        /// PushAll
        /// </summary>
        /// <param name="server"></param>
        public static void PushAll(string server)
        {
            // Asks the server to push the last measurements for all points; no node arguments are
            // needed.
            ServerCommand command = new ServerCommand()
                                        {
                                            Command = ServerCommandType.PushAll, 
                                            Request = ConnectionRequestType.LastMeasurements, 
                                            ArgList = null
                                        };
            DataModelSubsystem.ConnectionService.SendCommand(server, command);
        } 
        #endregion

        #region public access

        /// <summary>
        /// Get the LastMeasurementValue
        /// </summary>
        public virtual MeasurementValue Value
        {
            get
            {
                Point point = DataCache.Get(this.cacheKey) as Point;
                if (null != point)
                {
                    // When no point is cached, InvalidValue is returned, so callers should not
                    // treat a missing value as zero.
                    return new MeasurementValue(point.pVal);
                }
                return MeasurementValue.InvalidValue;
            }
        }

        /// <summary>
        /// Gets the time value.
        /// </summary>
        /// <value>The time value.</value>
        public DateTime TimeValue
        {
            get
            {
                Point point = DataCache.Get(this.cacheKey) as Point;
                if (null != point)
                {
                    return UnixTime.ToDateTime(point.pTime);
                }
                return UnixTime.ToDateTime(0);
            }
        }

        /// <summary>
        /// Changed - Event for subscribing changes.
        /// ADD-Handler:
        /// Add element to the Subscribe list of the searched plot-server. 
        /// Server returns it after it is done with the execution of all queries.
        /// REMOVE-Handler:
        /// Remove element from the Subscribe list. Stop the server from bringing this element back.
        /// </summary>
        protected override event EventHandler Changed
        {
            // Subscribe if adding handler
            add
            {
                base.changed += value;
                // The server subscription is made for each handler added, so it is undone once for
                // each handler removed.
                DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.LastMeasurements,
                    new NodeKey(nodeKey));
                DataCache.Subscribe(cacheKey, Updated);
            }
            // Unsubscribe if removing handler
            remove
            {
                base.changed -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.LastMeasurements, 
                    new NodeKey(nodeKey));
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }
        /// <summary>
        /// IsLoaded
        /// </summary>
        public override bool IsLoaded
        {
            // Only a Point counts as loaded, matching the 'as Point' reads above.
            get { return DataCache.Get(cacheKey) is Point; }
        }
        #endregion
    }
}
