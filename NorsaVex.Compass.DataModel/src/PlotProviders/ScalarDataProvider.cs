/*
 * Fetches scalar plot data for one tree node. Refresh sends a ScalarData PlotDataCommand over the
 * selector time window to the node's server. PlotData returns the cached entry, or an empty
 * collection spanning that window while nothing is cached. Attaching to Changed links Updated to
 * cacheKey, and Updated notifies unless a Dependency exists that is not yet loaded.
 */
using System;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;

namespace NorsaVex.Compass.PlotProviders
{
    public class ScalarDataProvider : ProviderBase, IScalarPlotProvider
    {
        private readonly PlotModel settings;
        private readonly ITreeElement treeElement;
        static readonly ILog Log = LogManager.GetLogger(typeof(ScalarDataProvider));

        public ScalarDataProvider(ITreeElement treeElement, PlotModel settings)
        {
            // The explicit cast throws InvalidCastException unless treeElement is a TreeElement;
            // the key comes from TreeElement.key, while Refresh uses PlotKey.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof (ScalarDataCollection), nodeKey);
            this.treeElement = treeElement;
            this.settings = settings;
        }

        public void Refresh()
        {
            // Plotresolution and Maxevents both take settings.PlotResolution, so a resolution of
            // 400 requests 400 points and at most 400 events.
            var p = new PlotDataCommand
                        {
                            Request = PlotRequestType.ScalarData,
                            StartTime = settings.SelectorStartTime,
                            EndTime = settings.SelectorEndTime,
                            Plotresolution = settings.PlotResolution,
                            Maxevents = settings.PlotResolution,
                            ArgList = new System.Collections.Generic.List<object> { treeElement.PlotKey }
                        };
            // Only the request is sent here; PlotData later reads the result from the cache.
            DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, p);
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Each add registers Updated with the cache again; every handler needs its own
                // remove.
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        public IScalarData PlotData
        {
            get
            {
                // With nothing cached, PlotData never returns null: it builds an EmptyCollection
                // from the selector start and end, converted to Unix time, plus the current
                // PlotResolution.
                if (!IsLoaded)
                {
                    return new EmptyCollection(UnixTime.FromDateTime(settings.SelectorStartTime), UnixTime.FromDateTime(settings.SelectorEndTime), settings.PlotResolution);
                }
                // The explicit cast throws InvalidCastException if the cached entry does not
                // implement IScalarData.
                return (IScalarData)DataCache.Get(cacheKey);
            }
        }

        public override bool IsLoaded
        {
            get
            {
                return DataCache.Get(cacheKey) != null;
            }
        }

        protected override void Updated(CacheKey cKey)
        {
            // A dependency that is not yet loaded receives this provider through
            // RegisterWaitingEvent instead of an immediate Notify.
            if (Dependency != null)
            {
                if (Dependency.IsLoaded)
                {
                    Notify();
                }
                else
                {
                    Dependency.RegisterWaitingEvent(this);
                }
            }
            else
            {
                Notify();
            }
        }
    }
}
