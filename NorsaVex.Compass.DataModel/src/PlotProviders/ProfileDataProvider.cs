/*
 * Fetches profile plot data for one tree node. Refresh sends a Profile PlotDataCommand for the
 * selector time window to the node's server, and Profiles reads the ProfileCollection cached under
 * cacheKey. Attaching to Changed links Updated to that key, and Updated notifies unless a
 * Dependency exists that is not yet loaded.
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
    public class ProfileDataProvider : ProviderBase
    {
        private readonly PlotModel settings;
        private readonly ITreeElement treeElement;

        public ProfileDataProvider(ITreeElement treeElement, PlotModel settings)
        {
            // The explicit cast throws InvalidCastException for any ITreeElement that is not a
            // TreeElement; the cache key uses TreeElement.key, while Refresh targets PlotKey.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof (ProfileCollection), nodeKey);
            this.treeElement = treeElement;
            this.settings = settings;
        }

        public IScalarDataList Profiles
        {
            get
            {
                // The as cast returns null both when nothing is cached and when the entry is not a
                // ProfileCollection.
                return DataCache.Get(cacheKey) as ProfileCollection;
            }
        }

        public void Refresh()
        {
            // Plotresolution and Maxevents share settings.PlotResolution, so a resolution of 1000
            // also caps events at 1000.
            var p = new PlotDataCommand
                        {
                            Request = PlotRequestType.Profile,
                            StartTime = settings.SelectorStartTime,
                            EndTime = settings.SelectorEndTime,
                            Plotresolution = settings.PlotResolution,
                            Maxevents = settings.PlotResolution,
                            ArgList = new System.Collections.Generic.List<object> { treeElement.PlotKey }
                        };
            // Nothing comes back from this call; results are read later through Profiles.
            DataModelSubsystem.ConnectionService.SendCommand(treeElement.PlotKey.Server, p);
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Each add subscribes Updated again, so each handler must be removed once to
                // unsubscribe it.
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
            // With no dependency, or one already loaded, Notify runs at once; otherwise this
            // provider waits through RegisterWaitingEvent.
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
