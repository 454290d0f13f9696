/*
 * Fetches machine-state plot data for one tree node. Refresh sends a MachineState PlotDataCommand
 * over the selector time window to the node's server, and PlotData reads the
 * MachineStateCollection cached under cacheKey. Adding a Changed handler links Updated to that
 * key, and Updated notifies unless a Dependency exists that is not yet loaded.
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
    public class MachineStateDataProvider : ProviderBase, IScalarPlotProvider
    {
        private readonly PlotModel settings;
        private readonly ITreeElement treeElement;

        public MachineStateDataProvider(ITreeElement treeElement, PlotModel settings)
        {
            this.treeElement = treeElement;
            this.settings = settings;
            // Unlike DigitalDataProvider, the node key comes from PlotKey.ToString() without a
            // cast to TreeElement, so any ITreeElement implementation is accepted.
            nodeKey = treeElement.PlotKey.ToString();
            cacheKey = new CacheKey(typeof(MachineStateCollection), nodeKey);
        }

        public IScalarData PlotData
        {
            get
            {
                // The as cast gives null when nothing is cached or the entry is another type;
                // IsLoaded only tells whether some entry exists.
                return DataCache.Get(cacheKey) as MachineStateCollection;
            }
        }

        public void Refresh()
        {
            // Plotresolution and Maxevents both get settings.PlotResolution, so a resolution of
            // 300 requests 300 points and at most 300 events.
            var p = new PlotDataCommand
                        {
                            Request = PlotRequestType.MachineState,
                            StartTime = settings.SelectorStartTime,
                            EndTime = settings.SelectorEndTime,
                            Plotresolution = settings.PlotResolution,
                            Maxevents = settings.PlotResolution,
                            ArgList = new System.Collections.Generic.List<object> { treeElement.PlotKey }
                        };
            // The request is only sent; the result is read afterwards from the cache by PlotData.
            DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, p);
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Every add registers Updated with the cache again, so adds and removes must be
                // balanced.
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                changed -= value;
                DataCache.Unsubscribe(cacheKey, Updated);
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
            // A dependency that is not yet loaded gets this provider through RegisterWaitingEvent
            // in place of an immediate Notify.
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
