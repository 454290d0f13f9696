/*
 * Fetches Dut plot data for one tree node. Refresh sends a Dut PlotDataCommand covering the
 * selector time window to the node's server, and DutData reads the DutCollection cached under
 * cacheKey. Subscribing to Changed links Updated to that cache key, and Updated notifies directly
 * unless a Dependency exists that is not yet loaded.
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
    public class DualTimeProvider : ProviderBase
    {
        private readonly PlotModel settings;
        private readonly ITreeElement treeElement;

        public DualTimeProvider(ITreeElement treeElement, PlotModel settings)
        {
            // The explicit cast throws InvalidCastException unless treeElement is a TreeElement;
            // the key used here comes from TreeElement.key, not from PlotKey.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof (DutCollection), nodeKey);
            this.treeElement = treeElement;
            this.settings = settings;
        }

        public void Refresh()
        {
            // Plotresolution and Maxevents both receive settings.PlotResolution, so with a
            // resolution of 200 the request asks for 200 points and at most 200 events.
            var p = new PlotDataCommand
                        {
                            Request = PlotRequestType.Dut,
                            StartTime = settings.SelectorStartTime,
                            EndTime = settings.SelectorEndTime,
                            Plotresolution = settings.PlotResolution,
                            Maxevents = settings.PlotResolution,
                            ArgList = new System.Collections.Generic.List<object> { treeElement.PlotKey }
                        };
            // Nothing is returned; results are read later through DutData and IsLoaded.
            DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, p);
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Add and remove must stay paired, since each add registers Updated with the cache
                // again.
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        public IScalarDataList DutData
        {
            get
            {
                // Casting a null entry returns null when nothing is cached, but an entry of
                // another type under this key throws InvalidCastException.
                return (DutCollection)DataCache.Get(cacheKey);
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
            // A dependency that is not loaded yet receives this provider through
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
