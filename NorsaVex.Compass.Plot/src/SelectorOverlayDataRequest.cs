/*
 * Extends the selector data loading so that, besides the main selector data built by the base
 * request, every other selector measurement gets its own trend. Each overlay first gets an empty
 * placeholder in OverlaySelectorPlotData that spans the selector time range. A ScalarDataProvider
 * is then registered and refreshed for it. When a provider signals, the placeholder is replaced by
 * the provider's data, the provider is unregistered and forgotten, and the request raises its own
 * data-changed notification. FindAndCleanupDeletedMeasurement removes both stored trends and
 * pending providers of measurements that no longer exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotProviders;
using NorsaVex.Compass.DataCollector.DataCollector;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// The selector data of plots that overlay several selector trends (the orbit windows): besides
    /// the data of the selector measurement, the trend of every further selector measurement is
    /// loaded into the plot settings' OverlaySelectorPlotData, keyed by its tree element.
    /// </summary>
    public class SelectorOverlayDataRequest : SelectorDataRequest
    {
        /// <summary>
        /// Holds only the providers that are still loading: an entry is added when loading starts
        /// and removed on completion or cleanup.
        /// </summary>
        private readonly Dictionary<ITreeElement, ScalarDataProvider> overlayProviders = new Dictionary<ITreeElement, ScalarDataProvider>();

        public SelectorOverlayDataRequest(PlotModel settings) : base(settings)
        {
            // The table is created only when missing, so overlay data already held by the settings
            // survives a new request and later code can index it without null checks.
            if (settings.OverlaySelectorPlotData == null)
                settings.OverlaySelectorPlotData = new Hashtable();
        }

        internal override void CreateSelectorData()
        {
            base.CreateSelectorData();
            foreach (SelectorMeasurement sm in settings.SelectorMeasurements.OfType<SelectorMeasurement>())
            {
                ITreeElement element = sm.Measurement;
                // Skips selector entries without a measurement, the main selector measurement
                // handled by the base class, and measurements already loading. A finished
                // measurement has left overlayProviders, so a later call requests it again.
                if (element == null || ReferenceEquals(sm, settings.SelectorMeasurement) || overlayProviders.ContainsKey(element))
                    continue;
                // The placeholder gives the plot an entry for this key, covering the selector
                // start to end time at the plot resolution, before any data arrives.
                settings.OverlaySelectorPlotData[element] = new EmptyCollection(UnixTime.FromDateTime(settings.SelectorStartTime),
                    UnixTime.FromDateTime(settings.SelectorEndTime), settings.PlotResolution);
                var provider = new ScalarDataProvider(element, settings);
                overlayProviders[element] = provider;
                ((IProvider)provider).Register(OverlayDataChanged);
                provider.Refresh();
            }
        }

        private void OverlayDataChanged(object sender, EventArgs e)
        {
            var provider = (ScalarDataProvider)sender;
            ((IProvider)provider).Unregister();
            // The matches are copied with ToList because the loop removes entries from the same
            // dictionary it searches.
            foreach (var pair in overlayProviders.Where(p => ReferenceEquals(p.Value, provider)).ToList())
            {
                overlayProviders.Remove(pair.Key);
                settings.OverlaySelectorPlotData[pair.Key] = provider.PlotData;
            }
            OnDataChanged();
        }

        /// <summary>
        /// Drops the overlay trends of measurements no longer shown in the plot.
        /// </summary>
        internal void FindAndCleanupDeletedMeasurement()
        {
            // The keys are copied first because entries are removed from the hashtable inside the
            // loop.
            foreach (ITreeElement element in settings.OverlaySelectorPlotData.Keys.OfType<ITreeElement>().ToList())
            {
                if (!settings.MeasurementExists(element))
                {
                    settings.OverlaySelectorPlotData.Remove(element);
                    ScalarDataProvider provider;
                    // A measurement that is still loading also has its provider unregistered and
                    // removed from the pending set.
                    if (overlayProviders.TryGetValue(element, out provider))
                    {
                        ((IProvider)provider).Unregister();
                        overlayProviders.Remove(element);
                    }
                }
            }
        }
    }
}
