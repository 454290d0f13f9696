/*
 * Fetches digital plot data for one tree node and tracks whether it is loaded. Refresh sends a
 * digital PlotDataCommand for the node's plot key and selector time window. DigitalData and
 * PlotData then read whatever the cache holds under cacheKey. Attaching a handler to Changed
 * registers Updated with the cache for that key. Updated notifies at once unless a Dependency
 * exists that is not yet loaded.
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
    public class DigitalDataProvider : ProviderBase, IScalarPlotProvider
    {
        private readonly PlotModel settings;
        private readonly ITreeElement treeElement;

        public DigitalDataProvider(ITreeElement treeElement, PlotModel settings)
        {
            // The explicit cast throws InvalidCastException for any ITreeElement that is not a
            // TreeElement; the cache key comes from TreeElement.key, while Refresh addresses the
            // server through PlotKey.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof (DigitalCollection), nodeKey);
            this.treeElement = treeElement;
            this.settings = settings;
        }

        public IScalarData DigitalData
        {
            get
            {
                // The as cast yields null both when nothing is cached yet and when the entry is
                // not a DigitalCollection, so callers should check IsLoaded or test for null.
                return DataCache.Get(cacheKey) as DigitalCollection;
            }
        }

        public IScalarData PlotData
        {
            get { return DigitalData; }
        }

        public void Refresh()
        {
            // Plotresolution and Maxevents both take settings.PlotResolution, so a resolution of
            // 500 also caps the event count at 500.
            var p = new PlotDataCommand
                        {
                            Request = PlotRequestType.Digital,
                            StartTime = settings.SelectorStartTime,
                            EndTime = settings.SelectorEndTime,
                            Plotresolution = settings.PlotResolution,
                            Maxevents = settings.PlotResolution,
                            ArgList = new System.Collections.Generic.List<object> { treeElement.PlotKey }
                        };
            // Only sends the request and returns nothing; the data is read later from the cache
            // through DigitalData or PlotData.
            DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, p);
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Each add registers Updated again, so every added handler needs a matching remove
                // to drop its cache subscription.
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
            // With no dependency, or once it is loaded, Notify runs straight away; otherwise this
            // provider is registered with the dependency through RegisterWaitingEvent instead of
            // notifying.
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
