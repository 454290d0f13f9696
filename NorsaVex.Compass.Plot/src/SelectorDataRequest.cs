/*
 * Loads the data shown in a plot's selector strip for the measurement held in a PlotModel and
 * raises an event when the data arrives. The constructor seeds an empty collection that spans the
 * selector time range. CreateSelectorData then either waits for the measurement to load or builds
 * providers at once. Time-array measurements go through a time provider, with profile and spectrum
 * providers chained to it as dependencies; other measurements use one scalar provider chosen by
 * type. Each provider callback unregisters its sender, stores or derives data, swaps in an empty
 * collection when nothing came back, and raises TimeDataChanged or DataChanged.
 */
using System;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.PlotProviders;
using NorsaVex.Compass.DataModel.Plot;
using log4net;

namespace NorsaVex.Compass.Plot
{
    public class SelectorDataRequest
    {
        public event EventHandler DataChanged;
        public event EventHandler TimeDataChanged;

        protected static ILog Log = LogManager.GetLogger(typeof(SelectorDataRequest));
        internal readonly PlotModel settings;

        internal IScalarData plotData;
        internal ProfileDataProvider profileProvider;
        internal SpectrumDataProvider spectrumProvider;
        internal IScalarPlotProvider scalarDataProvider;
        internal SpectrumTimeProvider timeProvider;

        public SelectorDataRequest(PlotModel settings)
        {
            this.settings = settings;
            // Until a provider reports, GetSelectorPlotData returns this placeholder covering
            // SelectorStartTime to SelectorEndTime at PlotResolution.
            plotData = new EmptyCollection(UnixTime.FromDateTime(this.settings.SelectorStartTime),
                                UnixTime.FromDateTime(this.settings.SelectorEndTime), this.settings.PlotResolution);
        }

        /// <summary>
        /// Null checks cover providers that were never built; for example, scalarDataProvider stays
        /// null on the time-array path, and the other three stay null on the scalar path.
        /// </summary>
        internal void CleanUp()
        {
            if (timeProvider != null)
                timeProvider.Unregister();

            if (scalarDataProvider != null)
                ((IProvider)scalarDataProvider).Unregister();

            if (spectrumProvider != null)
                spectrumProvider.Unregister();

            if (profileProvider != null)
                profileProvider.Unregister();
        }

        internal IScalarData GetSelectorPlotData()
        {
            return plotData;
        }

        internal virtual void CreateSelectorData()
        {
            if (!settings.SelectorMeasurement.IsLoaded)
            {
                // Loading is deferred; SelectorMeasurementChanged detaches this handler before
                // refreshing.
                settings.SelectorMeasurement.Changed += SelectorMeasurementChanged;
                return;
            }
            RefreshSelectorData();
        }

        private void RefreshSelectorData()
        {
            // Old registrations are dropped first so that callbacks from earlier providers cannot
            // overwrite plotData after the new request starts.
            CleanUp();
            // All three providers are created, but each is registered only when the measurement
            // type calls for it.
            timeProvider = new SpectrumTimeProvider(settings.SelectorMeasurement.Measurement, settings);
            spectrumProvider = new SpectrumDataProvider(settings.SelectorMeasurement.Measurement, settings);
            profileProvider = new ProfileDataProvider(settings.SelectorMeasurement.Measurement, settings);
            if (settings.SelectorMeasurement.IsTimeArrayData)
            {
                timeProvider.Register(ProviderTimeDataChanged);
                timeProvider.Refresh();

                if (settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsProfile)
                {
                    // The profile and spectrum providers take the time provider as their
                    // Dependency, so they are only set up on this time-array path.
                    profileProvider.Dependency = timeProvider;
                    profileProvider.Register(ProfilesChanged);
                    profileProvider.Refresh();
                }

                if (settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsRuAsCdAsSpectrum)
                {
                    spectrumProvider.Dependency = timeProvider;
                    spectrumProvider.Register(SpectrumChanged);
                    spectrumProvider.Refresh();
                }
            }
            else
            {
                // MachineState is tested before Digital, and any other type falls back to the
                // plain ScalarDataProvider.
                if (settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsMachineState)
                    scalarDataProvider = new MachineStateDataProvider(settings.SelectorMeasurement.Measurement, settings);
                else
                {
                    if (settings.SelectorMeasurement.Measurement.Id.Measurement.Type.IsDigital)
                        scalarDataProvider = new DigitalDataProvider(settings.SelectorMeasurement.Measurement, settings);
                    else
                        scalarDataProvider = new ScalarDataProvider(settings.SelectorMeasurement.Measurement, settings);
                }

                ((IProvider)scalarDataProvider).Register(ProviderPlotDataChanged);
                scalarDataProvider.Refresh();
            }
        }

        private void SelectorMeasurementChanged(object sender, EventArgs e)
        {
            settings.SelectorMeasurement.Changed -= SelectorMeasurementChanged;
            RefreshSelectorData();
        }

        internal virtual void ProviderTimeDataChanged(object sender, EventArgs e)
        {
            ((IProvider)sender).Unregister();
            // The time image becomes the selector data; an empty result is replaced by an
            // argument-free EmptyCollection.
            plotData = ((SpectrumTimeProvider)sender).TimeImage;
            if (plotData.Count == 0)
                plotData = new EmptyCollection();
            OnTimeDataChanged();
        }

        internal virtual void ProfilesChanged(object sender, EventArgs e)
        {
            ((IProvider)sender).Unregister();
            // Profiles only update the RPM range in settings; plotData keeps whatever the time
            // provider stored and is replaced only if it is empty.
            UpdateRpmRange(((ProfileDataProvider)sender).Profiles);
            if (plotData.Count == 0)
                plotData = new EmptyCollection();
            OnDataChanged();
        }

        /// <summary>
        /// Spectrum results are not stored here; this handler only unregisters the sender and
        /// signals that data changed.
        /// </summary>
        internal virtual void SpectrumChanged(object sender, EventArgs e)
        {
            ((IProvider)sender).Unregister();
            if (plotData.Count == 0)
                plotData = new EmptyCollection();
            OnDataChanged();
        }

        internal virtual void ProviderPlotDataChanged(object sender, EventArgs e)
        {
            ((IProvider)sender).Unregister();
            plotData = ((IScalarPlotProvider)sender).PlotData;
            if (plotData.Count == 0)
                plotData = new EmptyCollection();
            OnDataChanged();
        }

        /// <summary>
        /// Takes the range from the first profile only. For example, if profiles[0] has MinX 600
        /// and MaxX 3000, the settings get ProfileMinRPM 600 and ProfileMaxRPM 3000. A null or
        /// empty list leaves both settings unchanged.
        /// </summary>
        internal void UpdateRpmRange(IScalarDataList profiles)
        {
            if (profiles == null)
                return;

            if (profiles.Count > 0)
            {
                settings.ProfileMaxRPM = profiles[0].MaxX;
                settings.ProfileMinRPM = profiles[0].MinX;
            }
        }

        protected virtual void OnTimeDataChanged()
        {
            if (TimeDataChanged != null)
                TimeDataChanged(this, new EventArgs());
        }

        protected virtual void OnDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this, new EventArgs());
        }
    }
}
