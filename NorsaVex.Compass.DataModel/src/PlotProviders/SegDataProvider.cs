/*
 * Fetches segmented measurement data for one tree node. Refresh sends a SegmentedMeasurement
 * PlotDataCommand over the selector time window to the node's server, and SegDataList reads the
 * SegDataCollection cached under cacheKey. Subscribing to Changed links Updated to that key, and
 * Updated notifies unless a Dependency exists that is not yet loaded.
 */
using System;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.PlotProviders
{
    public class SegDataProvider : ProviderBase
    {
        private readonly PlotModel settings;
        private readonly ITreeElement treeElement;

        public SegDataProvider(ITreeElement treeElement, PlotModel settings)
        {
            // The explicit cast throws InvalidCastException for any ITreeElement that is not a
            // TreeElement; the key uses TreeElement.key, not PlotKey.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof(SegDataCollection), nodeKey);
            this.treeElement = treeElement;
            this.settings = settings;
        }

        public void Refresh()
        {
            // Plotresolution and Maxevents both receive settings.PlotResolution, so a resolution
            // of 250 also caps events at 250.
            var p = new PlotDataCommand
                        {
                            Request = PlotRequestType.SegmentedMeasurement,
                            StartTime = settings.SelectorStartTime,
                            EndTime = settings.SelectorEndTime,
                            Plotresolution = settings.PlotResolution,
                            Maxevents = settings.PlotResolution,
                            ArgList = new System.Collections.Generic.List<object> { treeElement.PlotKey }
                        };
            // Returns nothing; the data is read afterwards through SegDataList.
            DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, p);
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Every add subscribes Updated again, so adds and removes must be paired one for
                // one.
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        public ISegDataList SegDataList
        {
            get
            {
                // Casting a null entry returns null when nothing is cached, but an entry of
                // another type under this key throws InvalidCastException.
                return (SegDataCollection)DataCache.Get(cacheKey);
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
            // With no dependency, or one already loaded, Notify runs at once; otherwise
            // RegisterWaitingEvent hands this provider to the dependency.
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
