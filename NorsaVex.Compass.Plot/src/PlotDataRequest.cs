/*
 * Loads measurement data and alarm limits for the measurements a plot model shows, and keeps a
 * caller-supplied table of plots, keyed by tree element, up to date. RequestShowMeasurementData is
 * the entry point. It waits until a measurement's element and physicals are loaded, then takes the
 * time, profile/DUT/seg or spectrum path; each path creates a plot, records its provider in the
 * outstanding-data table and starts a refresh. When a provider reports, its callback files the
 * provider's full history under the data object the plot currently shows, recomputes the displayed
 * data of the plots for the selected time window and compression mode, and raises DisplayUpdate.
 * Limits are fetched through StartLoadOfLimits with at most one request tracked; IsLoadingData
 * reports whether either outstanding table is non-empty.
 */
#region

using System;
using System.Collections;
using System.Linq;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotProviders;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;
using NorsaVex.Compass.Plot.Internals;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.PlotInternals;
using SingleSpectrum = NorsaVex.Compass.Plot.Internals.SingleSpectrum;

#endregion

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// The loaded*Lists tables map the object a plot currently shows (its IScalarData, or its
    /// SingleSegData for seg plots) to the full history list that object was picked from. Every
    /// method that replaces a plot's data removes the old key and adds the new one, so the history
    /// can always be found again from the plot itself.
    /// </summary>
    public class PlotDataRequest
    {
        /// <summary>
        /// Parameters of a RequestShowMeasurementData call that is parked while the element or the
        /// physicals are still loading. It is stored in deferredNodeLoadTable under the
        /// ModelLoadChecker that watches both providers.
        /// </summary>
        private class ShowMeasurementDeferred
        {
            public ShowMeasurement CurShowMeasurement;
            /// <summary>
            /// Its element replaces the ShowMeasurement's Measurement when the retry runs.
            /// </summary>
            public ViewObjectTreeElementProvider Provider;
            public PhysicalsProvider Details;
            public int DisplayNumber;
        }

        #region Local variables

        private static readonly ILog Log = LogManager.GetLogger(typeof (PlotDataRequest));

        #endregion

        #region Initialization

        /// <summary>
        /// Raised with this object as sender after data or limits arrive, when a plot is pushed
        /// through ShowOnlineData, and when checkForLoadOfLimits changes which limits are shown.
        /// </summary>
        public event EventHandler DisplayUpdate;

        /// <summary>
        /// This class is responsible for requesting the measurement data and limits
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="plotarray"></param>
        public PlotDataRequest(PlotModel settings, Hashtable plotarray)
        {
            // Builds its own SnapshotHandler over the same plot table and settings; the other
            // constructor takes a handler from the caller instead.
            this.settings = settings;
            plotArray = plotarray;
            snapshothandler = new SnapshotHandler(plotArray, settings);
            LocalInit();
        }


        /// <summary>
        /// This class is responsible for requesting the measurement data and limits
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="plotarray"></param>
        /// <param name="snapshotHandler"></param>
        public PlotDataRequest(PlotModel settings, Hashtable plotarray, SnapshotHandler snapshotHandler)
        {
            // The given handler is used as is; when it is null, every snapshot step in the request
            // and cleanup methods is skipped.
            this.settings = settings;
            plotArray = plotarray;
            snapshothandler = snapshotHandler;
            LocalInit();
        }

        /// <summary>
        /// Creates the bookkeeping tables. Both constructors must call it before any request,
        /// because every method reads these tables without null checks.
        /// </summary>
        private void LocalInit()
        {
            deferredNodeLoadTable = new Hashtable();
            outStandingData = new Hashtable();
            outStandingLimits = new Hashtable();
            loadedProfileLists = new Hashtable();
            loadedSpectrumLists = new Hashtable();
            loadedSegLists = new Hashtable();
            limitTable = new Hashtable();
        }

        #endregion

        #region Methods for the plot to find out if/when the download is completed

        /// <summary>
        /// Moves timeOfLastRequest forward to the later of the data's MaxX and the current time,
        /// and never backwards. Example: with stored 100, MaxX 250 and now 200 the result is 250;
        /// with stored 300 it stays 300.
        /// </summary>
        internal void UpdateRequestTimefromData(IScalarData data)
        {
            timeOfLastRequest = Math.Max(timeOfLastRequest,
                                         Math.Max(data.MaxX, UnixTime.FromDateTime(DateTime.Now)));
        }

        /// <summary>
        /// Converts the stored Unix value back to a DateTime. The value is raised by
        /// UpdateRequestTimefromData, GotNewDataUi and ShowOnlineData.
        /// </summary>
        internal DateTime TimeOfLastRequest
        {
            get { return (UnixTime.ToDateTime(timeOfLastRequest)); }
        }

        /// <summary>
        /// True while any data provider or the limits provider has not yet reported. ClearSegData
        /// empties both tables and so ends this state.
        /// </summary>
        internal bool IsLoadingData
        {
            get { return (outStandingData.Count > 0 || outStandingLimits.Count > 0); }
        }

        #endregion

        #region Plot Request methods

        /// <summary>
        /// ModelLoadChecker callback for a deferred request. When everything is loaded, it takes
        /// the parked request out of the table and calls RequestShowMeasurementData again, which
        /// now finds both providers loaded and goes on to the data paths.
        /// </summary>
        private void MeasurementLoadChecker(object sender, EventArgs args)
        {
            var loadChecker = (ModelLoadChecker) sender;
            // Unsubscribed first, so later changes of the same checker do not start another retry.
            loadChecker.Changed -= MeasurementLoadChecker;
            if (loadChecker.IsLoaded)
            {
                // Read before removal; RequestShowMeasurementData added the entry under this
                // checker.
                var mDef = (ShowMeasurementDeferred) deferredNodeLoadTable[loadChecker];
                deferredNodeLoadTable.Remove(loadChecker);
                // The loaded element replaces the requested id, so the retry and every later step
                // work on the loaded element.
                mDef.CurShowMeasurement.Measurement = mDef.Provider.element;
                RequestShowMeasurementData(mDef.CurShowMeasurement, mDef.DisplayNumber);
            }
        }

        /// <summary>
        /// Entry point for showing one measurement; a null request is ignored. When the element and
        /// physicals are loaded and the element has a measurement, the measurement type picks the
        /// data path. A plot already in the table only gets its axis display number updated, so
        /// repeated calls do not reload data.
        /// </summary>
        internal void RequestShowMeasurementData(ShowMeasurement curShowMeasurement, int displayNumber)
        {
            if (curShowMeasurement == null)
                return;

            var id = curShowMeasurement.Measurement;

            var elementProvider = new ViewObjectTreeElementProvider(id);
            var physicalsProvider = new PhysicalsProvider(id);

            // One of the providers is still loading: the request is parked and retried from
            // MeasurementLoadChecker once the checker sees both providers loaded.
            if (!elementProvider.IsLoaded || !physicalsProvider.IsLoaded)
            {
                var mdef = new ShowMeasurementDeferred
                               {
                                   CurShowMeasurement = curShowMeasurement,
                                   DisplayNumber = displayNumber,
                                   Provider = elementProvider,
                                   Details = physicalsProvider
                               };
                // The checker watches both providers and is the key in deferredNodeLoadTable, so
                // the callback can find the parked parameters.
                var mLC = new ModelLoadChecker();
                mLC.AddModel(physicalsProvider);
                mLC.AddModel(elementProvider);
                mLC.Changed += MeasurementLoadChecker;
                // Forces the physicals to update; the element provider is only watched here.
                physicalsProvider.ForceUpdate();
                if (!deferredNodeLoadTable.ContainsKey(mLC))
                {
                    deferredNodeLoadTable.Add(mLC, mdef);
                }
                // Both may have loaded before the checker was subscribed; it then stays silent.
                if (mLC.IsLoaded)
                    MeasurementLoadChecker(mLC, EventArgs.Empty);
                return;
            }

            // A node without a measurement (the parent machine the model adds) has no data to plot.
            if (elementProvider.element.Id.Measurement == null)
                return;
            // Stored back so that the request methods, which read curShowMeasurement.Measurement,
            // use the loaded element.
            curShowMeasurement.Measurement = elementProvider.element;
            // The display number and type go into the key. The request methods below set its kind
            // and store their plot under its node.
            var pkey = new PlotKey(elementProvider.element, displayNumber, elementProvider.element.Id.Measurement.Type);

            // Profiles, DUT and seg data share the profile path, and valid spectra take the
            // spectrum path. Every other type, such as scalar, digital, machine state and
            // correlation, takes the time path. A plot already stored for the element keeps its
            // data, and the else branch only moves its axis to the requested display number.
            if (!plotArray.ContainsKey(elementProvider.element))
            {
                if (elementProvider.element.Id.Measurement.Type.IsProfile || elementProvider.element.Id.Measurement.Type.IsDut ||
                    elementProvider.element.Id.Measurement.Type.IsSegData)
                    RequestProfileData(curShowMeasurement, pkey);
                else if (elementProvider.element.Id.Measurement.Type.IsValidSpectrum)
                    RequestSpectrumData(curShowMeasurement, pkey);
                else
                    RequestTimeData(curShowMeasurement, pkey);

                // Limits are requested in two cases: alarm limits are wanted but the plot has
                // none, or profile limits are wanted for a seg plot without array limits. One
                // StartLoadOfLimits call covers both cases.
                bool limitsneedsToBeLoaded = false;
                if (curShowMeasurement.ShowAlarmLimits && ((IScalarPlot) plotArray[elementProvider.element]).Limits == null)
                {
                    limitsneedsToBeLoaded = true;
                }
                // Only seg plots carry array limits, so for any other plot type this block never
                // triggers a load.
                if (curShowMeasurement.ShowProfileAlarmLimits)
                {
                    var scalarPlot = ((IScalarPlot) plotArray[elementProvider.element]);
                // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
                if (scalarPlot is ISegPlot && ((ISegPlot) scalarPlot).ArrayLimits == null)
                    {
                        limitsneedsToBeLoaded = true;
                    }
                }

                if (limitsneedsToBeLoaded)
                {
                    StartLoadOfLimits((IScalarPlot) plotArray[elementProvider.element], curShowMeasurement);
                }
            }
            else
            {
                ((IScalarPlot) plotArray[elementProvider.element]).Axis.DisplayNumber = pkey.DisplayNumber;
            }
        }


        /// <summary>
        /// Request time curves. 
        /// Look for phases and generate three curves if there are phases
        /// </summary>
        /// <param name="curShowMeasurement"></param>
        /// <param name="key"></param>
        private void RequestTimeData(ShowMeasurement curShowMeasurement, PlotKey key)
        {
            // Null requests are ignored, as in the caller.
            if (curShowMeasurement == null)
                return;

            
            // Primary physicals. Its Physicals value scales the y axis unless a correlation pair
            // is built below.
            var physicals = new PhysicalsProvider(curShowMeasurement.Measurement);
            PhysicalsProvider secondaryPhysProvider = null;
            IScalarPlotProvider dataProvider;

           
            // Machine-state and digital providers need a valid id of that type. Anything else,
            // including an invalid id, falls back to the plain scalar provider.
            if (curShowMeasurement.Measurement.IdValid &&
                      curShowMeasurement.Measurement.Id.Measurement.Type.IsMachineState)
                dataProvider = new MachineStateDataProvider(curShowMeasurement.Measurement, settings);
            else if (curShowMeasurement.Measurement.IdValid &&
                      curShowMeasurement.Measurement.Id.Measurement.Type.IsDigital)
                dataProvider = new DigitalDataProvider(curShowMeasurement.Measurement, settings);
            else
                dataProvider = new ScalarDataProvider(curShowMeasurement.Measurement, settings);

            
            // A correlation measurement is plotted against the measurement it monitors. The
            // monitored element comes from the tree cache and is loaded synchronously on a miss.
            // Its physicals are combined with the primary ones only when both are present;
            // otherwise the axis uses the primary physicals alone.
            MeasurementPhysicalsEx physicalsEx = null;
            if (curShowMeasurement.Measurement.IdValid &&
                curShowMeasurement.Measurement.Id.Measurement.Type.IsCorrelation)
            {
                var monitoredKey = physicals.Physicals.MonitoredKey;
                var monitored = TreeElementProvider.GetElementFromCache(monitoredKey);
                if (monitored == null)
                {
                    TreeElementProvider.SyncUpdate(new CacheKey(typeof(ITreeElement), monitoredKey.ToString()));
                    monitored = TreeElementProvider.GetElementFromCache(monitoredKey);
                }
                if (monitored != null)
                    secondaryPhysProvider = new PhysicalsProvider(monitored);

                if (physicals.Physicals != null && secondaryPhysProvider != null && secondaryPhysProvider.Physicals != null)
                    physicalsEx = new MeasurementPhysicalsEx(
                        physicals.Physicals,
                        secondaryPhysProvider.Physicals, key.ToString());
            }




            key.kind = DataKind.Scalar;
            // Recorded as outstanding before the refresh starts, so IsLoadingData stays true until
            // GotNewDataUi removes the entry.
            outStandingData.Add(dataProvider, key);
            // Linear scaling is used when the model's scale mode is LINEAR, otherwise the other
            // mode; the axis visibility follows the request.
            var yAxis = Axis.CreateYaxis(key.MeasName, physicalsEx ?? physicals.Physicals,
                                         settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                         new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
            // The plot starts on the provider's current PlotData and copies the request's scale,
            // range and flag settings.
            var scalarPlot = new ScalarPlot(dataProvider.PlotData, yAxis)
                                 {
                                     ShowLimits = curShowMeasurement.ShowAlarmLimits,
                                     ShowSnapShot = curShowMeasurement.ShowSnapShot,
                                     ManualOverride = curShowMeasurement.ManualOverrideLin,
                                     ScaleMax = curShowMeasurement.ScaleMaxLin,
                                     ScaleMin = curShowMeasurement.ScaleMinLin,
                                     IsOperatingCondition = curShowMeasurement.IsOperatingCondition,
                                     IsConstraint = curShowMeasurement.IsConstraint,
                                     IsUsedForInterpolation = curShowMeasurement.IsUsedForInterpolation,
                                     RangeMax = curShowMeasurement.RangeMax,
                                     RangeMin = curShowMeasurement.RangeMin
                                 };

            // A plot already stored for this node is kept and this one is discarded; the callback
            // later finds the stored plot by its node.
            if (!plotArray.ContainsKey(key.Node))
            {
                plotArray.Add(key.Node, scalarPlot);
            }

            //As soon as the snapshot has been loaded, it is transfered to the respective scalarplot
            if (scalarPlot.ShowSnapShot && snapshothandler != null)
            {
                if (snapshothandler.CashedSnapshot.ContainsKey(curShowMeasurement.Measurement))
                {
                    scalarPlot.RefPlot =
                        (IScalarReference)
                        snapshothandler.CashedSnapshot[curShowMeasurement.Measurement];
                }
                else
                {
                    snapshothandler.LoadBackgroundSnapshot(curShowMeasurement);
                }
            }

            ((IProvider)dataProvider).Register(GotNewDataUi);
            // Runs only after the plot is stored and GotNewDataUi is registered, so the callback
            // finds both the outstanding key and the plot.
            dataProvider.Refresh();
        }

        /// <summary>
        /// Creates all three array providers, but the plot mode decides which one is registered,
        /// recorded as outstanding and refreshed. Each path reports to GotNewSpectrumData, which
        /// files the provider's list in loadedProfileLists or loadedSegLists.
        /// </summary>
        private void RequestProfileData(ShowMeasurement curShowMeasurement, PlotKey key)
        {
            var physicals = new PhysicalsProvider(curShowMeasurement.Measurement);
            var profileProvider = new ProfileDataProvider(curShowMeasurement.Measurement, settings);
            var dutProvider = new DualTimeProvider(curShowMeasurement.Measurement, settings);
            var segdataprovider = new SegDataProvider(curShowMeasurement.Measurement, settings);
            // Placeholder data. Once the provider reports, the list is filed under this object,
            // and UpdateProfileFromList swaps in the chosen profile.
            IScalarData plotData = new EmptyCollection();
            // Empty seg placeholder for the seg plot; GotNewSpectrumData files the seg list under
            // the plot's SingleSeg.
            var outputData = new SingleSegData(new SegData());
            key.kind = DataKind.Profile;

            var yAxis = Axis.CreateYaxis(key.MeasName, physicals.Physicals,
                                         settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                         new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
            IScalarPlot scalarPlot;

            switch (settings.PlotMode)
            {
                // Orbit and phase-and-amplitude modes use the dual-time provider and an orbit plot
                // with a second y axis. The second axis is copied from the first, so both start
                // with the same scale.
                case PlotModel.PlotModes.ORBIT:
                case PlotModel.PlotModes.PHASEANDAMPLITUDE:
                    dutProvider.Register(GotNewSpectrumData);
                    outStandingData.Add(dutProvider, key);
                    var yAxisY = Axis.CreateYaxis(key.MeasName, physicals.Physicals,
                                                  settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                                  new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
                    yAxisY.CopyFrom(yAxis);
                    scalarPlot = new OrbitPlot(plotData, yAxis, yAxisY)
                                     {
                                         XChManualOverride = settings.ScaleXChManually,
                                         XChScaleMax = settings.ScaleMaxOrbitXCh,
                                         XChScaleMin = settings.ScaleMinOrbitXCh
                                     };
                    dutProvider.Refresh();
                    break;
                // Orbit strips, vector and seg modes read seg data into a SegDataPlot, which also
                // carries the profile-limit flag.
                case PlotModel.PlotModes.ORBITSTRIPS:
                case PlotModel.PlotModes.VECTOR:
                case PlotModel.PlotModes.VECTORSTRIPS:
                case PlotModel.PlotModes.SEGDATA:
                    segdataprovider.Register(GotNewSpectrumData);
                    outStandingData.Add(segdataprovider, key);
                    var yAxisY2 = Axis.CreateYaxis(key.MeasName, physicals.Physicals,
                                                  settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                                  new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
                    yAxisY2.CopyFrom(yAxis);
                    scalarPlot = new SegDataPlot(outputData, yAxis, yAxisY2)
                                     {
                                         XChManualOverride = settings.ScaleXChManually,
                                         XChScaleMax = settings.ScaleMaxOrbitXCh,
                                         XChScaleMin = settings.ScaleMinOrbitXCh,
                                         ShowProfileLimits = curShowMeasurement.ShowProfileAlarmLimits,
                                     };
                    segdataprovider.Refresh();
                    break;
                // Every other mode shows a single profile in an ordinary ScalarPlot.
                default:
                    profileProvider.Register(GotNewSpectrumData);
                    outStandingData.Add(profileProvider, key);
                    scalarPlot = new ScalarPlot(plotData, yAxis);
                    profileProvider.Refresh();
                    break;
            }

            // Set after the switch because the plot type differs per mode, while all types share
            // these IScalarPlot settings.
            scalarPlot.ShowLimits = curShowMeasurement.ShowAlarmLimits;
            scalarPlot.ShowSnapShot = curShowMeasurement.ShowSnapShot;
            scalarPlot.ManualOverride = curShowMeasurement.ManualOverrideLin;
            scalarPlot.ScaleMax = curShowMeasurement.ScaleMaxLin;
            scalarPlot.ScaleMin = curShowMeasurement.ScaleMinLin;
            scalarPlot.IsOperatingCondition = curShowMeasurement.IsOperatingCondition;
            scalarPlot.IsConstraint = curShowMeasurement.IsConstraint;
            scalarPlot.IsUsedForInterpolation = curShowMeasurement.IsUsedForInterpolation;
            scalarPlot.RangeMax = curShowMeasurement.RangeMax;
            scalarPlot.RangeMin = curShowMeasurement.RangeMin;
            // As in the time path, an existing plot for the node is kept.
            if (!plotArray.ContainsKey(key.Node))
            {
                plotArray.Add(key.Node, scalarPlot);
            }

            //As soon as the snapshot has been loaded, it is transfered to the respective scalarplot
            if (scalarPlot.ShowSnapShot && snapshothandler != null)
            {
                if (snapshothandler.CashedSnapshot.ContainsKey(curShowMeasurement.Measurement))
                {
                    scalarPlot.RefPlot =
                        (IScalarReference)
                        snapshothandler.CashedSnapshot[curShowMeasurement.Measurement];
                }
                else
                {
                    snapshothandler.LoadBackgroundSnapshot(curShowMeasurement);
                }
            }
        }


        /// <summary>
        /// Spectrum path: one SpectrumDataProvider fills a ScalarPlot whose data starts as an
        /// EmptyCollection placeholder. GotNewSpectrumData files the spectra under the placeholder,
        /// and UpdateSpectrumFromList replaces it with the compressed spectrum.
        /// </summary>
        private void RequestSpectrumData(ShowMeasurement curShowMeasurement, PlotKey key)
        {
            var caProvider = new SpectrumDataProvider(curShowMeasurement.Measurement, settings);
            var physicals = new PhysicalsProvider(curShowMeasurement.Measurement);
            IScalarData plotData = new EmptyCollection();
            key.kind = DataKind.FreqArray;
            // Recorded before the plot is built, so IsLoadingData turns true at once.
            outStandingData.Add(caProvider, key);
            var yAxis = Axis.CreateYaxis(key.MeasName, physicals.Physicals,
                                         settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                         new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
            var scalarPlot = new ScalarPlot(plotData, yAxis)
                                 {
                                     ShowLimits = curShowMeasurement.ShowAlarmLimits,
                                     ShowSnapShot = curShowMeasurement.ShowSnapShot,
                                     ManualOverride = curShowMeasurement.ManualOverrideLin,
                                     ScaleMax = curShowMeasurement.ScaleMaxLin,
                                     ScaleMin = curShowMeasurement.ScaleMinLin,
                                     IsOperatingCondition = curShowMeasurement.IsOperatingCondition,
                                     IsConstraint = curShowMeasurement.IsConstraint,
                                     IsUsedForInterpolation = curShowMeasurement.IsUsedForInterpolation,
                                     RangeMax = curShowMeasurement.RangeMax,
                                     RangeMin = curShowMeasurement.RangeMin
                                 };

            if (!plotArray.ContainsKey(key.Node))
            {
                plotArray.Add(key.Node, scalarPlot);
            }

            //As soon as the snapshot has loaded, it is transfered to the respective scalarplot
            if (scalarPlot.ShowSnapShot && snapshothandler != null)
            {
                if (snapshothandler.CashedSnapshot.ContainsKey(curShowMeasurement.Measurement))
                {
                    scalarPlot.RefPlot =
                        (IScalarReference)
                        snapshothandler.CashedSnapshot[curShowMeasurement.Measurement];
                }
                else
                {
                    snapshothandler.LoadBackgroundSnapshot(curShowMeasurement);
                }
            }

            // Registered and refreshed last, after the plot is stored, so the callback can find
            // the plot by its node.
            caProvider.Register(GotNewSpectrumData);
            caProvider.Refresh();
        }


        /// <summary>
        /// Callback for the profile, DUT, seg and spectrum providers. It unregisters the provider
        /// and removes its outstanding entry. When the plot exists, it files the provider's whole
        /// list under the object the plot currently shows. It then recomputes the displayed data
        /// and raises DisplayUpdate.
        /// </summary>
        private void GotNewSpectrumData(object target, EventArgs args)
        {
            ((IProvider)target).Unregister();
            // The provider object is the key; the PlotKey found here names the plot's node.
            var key = (PlotKey) outStandingData[target];
            outStandingData.Remove(target);
            if (!plotArray.ContainsKey(key.Node))
            {
                //Are there any limits connected to this measurement? Make sure that the limits is tied to the right measurement.
                if (outStandingLimits.ContainsValue(key))
                {
                    ILimits lm = null;
                    IDictionaryEnumerator enumerator = outStandingLimits.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Value == key)
                        {
                            lm = (ILimits) enumerator.Key;
                            ((IScalarPlot) plotArray[key.Node]).Limits = lm;
                            ((IScalarPlot) plotArray[key.Node]).ShowLimits = true;
                        }
                    }
                    if (lm != null)
                        outStandingLimits.Remove(lm);
                }
            }
            else
            {
                // The measurement type chooses which list is read from the provider and which
                // table receives it.
                var dataInPlot = ((IScalarPlot) plotArray[key.Node]).Data;
                // this should properly be done somewhere else, but atm we don't have more information.
                if (dataInPlot != null && key.Node.Id.Measurement.Type.IsValidSpectrum)
                {
                    // Hashtable.Add throws on a duplicate key, so an earlier list under the same
                    // data object is removed first. The same pattern repeats for every list table.
                    if (loadedSpectrumLists.Contains(dataInPlot))
                        loadedSpectrumLists.Remove(dataInPlot);
                    
                    loadedSpectrumLists.Add(dataInPlot, ((SpectrumDataProvider) target).Spectra);
                }
                else if (dataInPlot != null && key.Node.Id.Measurement.Type.IsProfile)
                {
                    if (loadedProfileLists.Contains(dataInPlot))
                        loadedProfileLists.Remove(dataInPlot);
                    loadedProfileLists.Add(dataInPlot, ((ProfileDataProvider) target).Profiles);
                }
                else if (dataInPlot != null && key.Node.Id.Measurement.Type.IsDut)
                {
                    if (loadedProfileLists.Contains(dataInPlot))
                        loadedProfileLists.Remove(dataInPlot);
                    loadedProfileLists.Add(dataInPlot, ((DualTimeProvider) target).DutData);
                }
                else if (key.Node.Id.Measurement.Type.IsSegData)
                {
                    //Vectorplot handles it internally
                    var singleSegData = ((SegDataPlot) plotArray[key.Node]).SingleSeg;
                    // Seg lists are keyed by the plot's SingleSeg rather than its Data; a plot
                    // without a SingleSeg files nothing.
                    if (singleSegData != null)
                    {
                        if (loadedSegLists.Contains(singleSegData))
                            loadedSegLists.Remove(singleSegData);
                        loadedSegLists.Add(singleSegData, ((SegDataProvider) target).SegDataList);
                    }
                }
            }

            // Seg plots are recomputed on their own. Any other report recomputes the profile and
            // spectrum plots, which covers every matching plot in the table, not only this one.
            if (key.Node.Id.Measurement.Type.IsSegData)
            {
                UpdateSegFromList();
            }
            else
            {
                UpdateProfileFromList();
                UpdateSpectrumFromList();
            }

            // Raised after every report that gets this far, whether or not a list was filed.
            if (DisplayUpdate != null)
                DisplayUpdate(this, new EventArgs());
        }


        /// <summary>
        /// Callback for the time-curve providers from RequestTimeData. Unlike the array callback it
        /// files no history list. The plot simply takes the provider's current PlotData, and the
        /// last-request time moves to that data's end or to the current time.
        /// </summary>
        private void GotNewDataUi(object target, EventArgs args)
        {
            // The null check only guards the unregister call.
            var provider = (IProvider) target;
            if (provider != null)
                provider.Unregister();

            // Same bookkeeping as GotNewSpectrumData: the provider object is the key, and removing
            // it ends the outstanding state.
            var key = (PlotKey) outStandingData[target];
            outStandingData.Remove(target);
            if (!plotArray.ContainsKey(key.Node))
            {
                //Are there any limits connected to this measurement? Make sure that the limits is tied to the right measurement.
                if (outStandingLimits.ContainsValue(key))
                {
                    ILimits lm = null;
                    IDictionaryEnumerator enumerator = outStandingLimits.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Value == key)
                        {
                            lm = (ILimits) enumerator.Key;
                            ((IScalarPlot) plotArray[key.Node]).Limits = lm;
                            ((IScalarPlot) plotArray[key.Node]).ShowLimits = true;
                        }
                    }
                    if (lm != null)
                        outStandingLimits.Remove(lm);
                }
            }
            else
            {

                (plotArray[key.Node] as ScalarPlot).Data =
    ((IScalarPlotProvider)target).PlotData;

                var curData = (plotArray[key.Node] as ScalarPlot).Data;
                // Example: with stored 900 and now 1000, a MaxX of 1200 gives 1200 and a MaxX of
                // 800 gives 1000. The stored value never decreases.
                if ((curData.MaxX > UnixTime.FromDateTime(DateTime.Now)))
                    timeOfLastRequest = Math.Max(curData.MaxX, timeOfLastRequest);
                else
                    timeOfLastRequest = Math.Max(UnixTime.FromDateTime(DateTime.Now),
                                                 timeOfLastRequest);
            }

            // Also recomputes the array plots in the table, as the array callback does.
            if (key.Node.Id.Measurement.Type.IsSegData)
            {
                UpdateSegFromList();
            }
            else
            {
                UpdateProfileFromList();
                UpdateSpectrumFromList();
            }

            if (DisplayUpdate != null)
                DisplayUpdate(this, new EventArgs());
        }

        /// <summary>
        /// Shows data pushed by the caller instead of loading it. A fresh ScalarPlot with limits
        /// hidden replaces any plot for the node, the last-request time moves forward as in
        /// GotNewDataUi, and DisplayUpdate is raised. Nothing is added to the outstanding tables.
        /// </summary>
        public void ShowOnlineData(ShowMeasurement curShowMeasurement, IScalarData plotData, PlotKey key)
        {
            var physicals = new PhysicalsProvider(curShowMeasurement.Measurement);
            // Forces an update of the physicals before the axis reads them.
            physicals.ForceUpdate();
            var yAxis = Axis.CreateYaxis(key.MeasName, physicals.Physicals,
                                         settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                         new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
            var scalarPlot = new ScalarPlot(plotData, yAxis)
                                 {
                                     ShowLimits = false,
                                     ShowSnapShot = curShowMeasurement.ShowSnapShot,
                                     ManualOverride = curShowMeasurement.ManualOverrideLin,
                                     ScaleMax = curShowMeasurement.ScaleMaxLin,
                                     ScaleMin = curShowMeasurement.ScaleMinLin,
                                     IsOperatingCondition = curShowMeasurement.IsOperatingCondition,
                                     IsConstraint = curShowMeasurement.IsConstraint,
                                     IsUsedForInterpolation = curShowMeasurement.IsUsedForInterpolation,
                                     RangeMax = curShowMeasurement.RangeMax,
                                     RangeMin = curShowMeasurement.RangeMin,
                                     Data = plotData
                                 };

            if (!plotArray.ContainsKey(key.Node))
            {
                plotArray.Add(key.Node, scalarPlot);
            }
            else
            {
                // Replaced rather than kept, unlike in the request paths, so each push brings in
                // the new settings and data.
                plotArray[key.Node] = scalarPlot;
            }

            (plotArray[key.Node] as ScalarPlot).Data = plotData;

            var curData = (plotArray[key.Node] as ScalarPlot).Data;
            if ((curData.MaxX > UnixTime.FromDateTime(DateTime.Now)))
                timeOfLastRequest = Math.Max(curData.MaxX, timeOfLastRequest);
            else
                timeOfLastRequest = Math.Max(UnixTime.FromDateTime(DateTime.Now),
                                             timeOfLastRequest);

            if (DisplayUpdate != null)
                DisplayUpdate(this, new EventArgs());
        }

        /// <summary>
        /// Placeholder plot for an online DUT collection. An existing plot for the node is left as
        /// it is. The data stays an EmptyCollection until GotNewOnlineDut files the collection
        /// under it.
        /// </summary>
        private void AddNewDut(ShowMeasurement curShowMeasurement, PlotKey key)
        {
            var physicals = new PhysicalsProvider(curShowMeasurement.Measurement);
            physicals.ForceUpdate();
            IScalarData plotData = new EmptyCollection();
            key.kind = DataKind.Profile;

            var yAxis = Axis.CreateYaxis(key.MeasName, physicals.Physicals,
                                         settings.ScaleMode == PlotModel.ScaleModes.LINEAR,
                                         new ScaleSize(1, 10), key.DisplayNumber, curShowMeasurement.Visible);
            var scalarPlot = new ScalarPlot(plotData, yAxis)
                                 {
                                     ShowLimits = curShowMeasurement.ShowAlarmLimits,
                                     ShowSnapShot = curShowMeasurement.ShowSnapShot,
                                     ManualOverride = curShowMeasurement.ManualOverrideLin,
                                     ScaleMax = curShowMeasurement.ScaleMaxLin,
                                     ScaleMin = curShowMeasurement.ScaleMinLin,
                                     IsOperatingCondition = curShowMeasurement.IsOperatingCondition,
                                     IsConstraint = curShowMeasurement.IsConstraint,
                                     IsUsedForInterpolation = curShowMeasurement.IsUsedForInterpolation,
                                     RangeMax = curShowMeasurement.RangeMax,
                                     RangeMin = curShowMeasurement.RangeMin
                                 };

            if (!plotArray.ContainsKey(key.Node))
            {
                plotArray.Add(key.Node, scalarPlot);
            }
        }

        /// <summary>
        /// Shows a DUT collection pushed online; a null collection is ignored. The node gets a
        /// placeholder plot at display number 0, and all profile histories are dropped. The
        /// collection is filed under the plot's current data when it is non-empty and the node is a
        /// DUT measurement. The plots are then switched to the filed items.
        /// </summary>
        public void GotNewOnlineDut(ITreeElement node, DutCollection dutColl)
        {
            if (dutColl == null) return;

            var curShowMeasurement = new ShowMeasurement(node);
            var key = new PlotKey(curShowMeasurement.Measurement, 0, curShowMeasurement.Measurement.Id.Measurement.Type);
            AddNewDut(new ShowMeasurement(node), key);

            // Clears the history of every profile and DUT plot, not only this node's. Plots that
            // showed an item from an earlier list therefore find no history in the update below.
            ClearProfileList();

            // An empty collection files nothing, so the plot keeps its placeholder.
            if (dutColl.Count > 0 && key.Node.Id.Measurement.Type.IsDut)
            {
                var dataInPlot = ((IScalarPlot) plotArray[key.Node]).Data;
                if (loadedProfileLists.Contains(dataInPlot))
                    loadedProfileLists.Remove(dataInPlot);
                loadedProfileLists.Add(dataInPlot, dutColl);
            }

            UpdateOnlineDutFromList();
            UpdateSpectrumFromList();
        }


        /// <summary>
        /// Handles each plot showing a SingleProfile, EmptyCollection or DualTime (exact runtime
        /// types) with a non-empty history. It steps through the history, re-keying it under each
        /// item in turn, so the plot ends on the list's last item and is marked displayable. No
        /// time-window filter applies, unlike in UpdateProfileFromList.
        /// </summary>
        internal void UpdateOnlineDutFromList()
        {
            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (((IScalarPlot) enumerator.Value).Data.GetType() == typeof (SingleProfile)
                    || ((IScalarPlot) enumerator.Value).Data.GetType() == typeof (EmptyCollection) 
                    || ((IScalarPlot) enumerator.Value).Data.GetType() == typeof (DualTime))
                {
                    IScalarDataList curLoadedDataList = null;
                    if (loadedProfileLists.ContainsKey(((IScalarPlot)enumerator.Value).Data))
                    {
                        curLoadedDataList =
                            (IScalarDataList)loadedProfileLists[((IScalarPlot)enumerator.Value).Data];
                    }

                    if (curLoadedDataList != null && curLoadedDataList.Count > 0)
                    {
                            foreach (IScalarData singleprofile in curLoadedDataList)
                            {
                                // Re-keyed on every step, so the history stays reachable from
                                // whatever item the plot shows. Changing loadedProfileLists is
                                // allowed here because the loops enumerate plotArray and the list,
                                // not this table.
                                loadedProfileLists.Remove(((IScalarPlot) enumerator.Value).Data);
                                loadedProfileLists.Add(singleprofile, curLoadedDataList);
                                ((IScalarPlot) enumerator.Value).Data = singleprofile;
                                ((IScalarPlot) enumerator.Value).Displayable = true;
                            }
                    }
                }
            }
        }


        #endregion

        #region Methods to handle proper download of measurement

        /// <summary>
        /// Reconciles limits for each displayed measurement that has a plot in the given table. A
        /// seg plot reloads when either its scalar or array limits are missing; it copies both show
        /// flags from the request and raises DisplayUpdate only when a flag changed. Other plots
        /// reload when they have no limits, or when limits are wanted but hidden. They turn limits
        /// off, with a DisplayUpdate, when limits are shown but no longer wanted.
        /// </summary>
        internal void checkForLoadOfLimits(Hashtable plotArray)
        {
            foreach (ShowMeasurement showMeasurement in settings.DisplayedMeasurements)
            {
                if (plotArray.ContainsKey(showMeasurement.Measurement))
                {
                    var scalarPlot = (IScalarPlot) plotArray[showMeasurement.Measurement];
                    if (scalarPlot is ISegPlot)
                    {
                        if (scalarPlot.Limits == null || ((ISegPlot)scalarPlot).ArrayLimits == null)
                            StartLoadOfLimits(scalarPlot, showMeasurement);
                        if ((showMeasurement.ShowAlarmLimits != (((ISegPlot)scalarPlot).ShowLimits)) ||
                            (showMeasurement.ShowProfileAlarmLimits != (((ISegPlot)scalarPlot).ShowProfileLimits)))
                        {
                            ((ISegPlot)scalarPlot).ShowLimits = showMeasurement.ShowAlarmLimits;
                            ((ISegPlot)scalarPlot).ShowProfileLimits = showMeasurement.ShowProfileAlarmLimits;
                            if (DisplayUpdate != null)
                                DisplayUpdate(this, new EventArgs());
                        }
                    }
                    else
                    {
                        if (scalarPlot.Limits == null || (showMeasurement.ShowAlarmLimits && !scalarPlot.ShowLimits))
                        {
                            scalarPlot.ShowLimits = true;
                            StartLoadOfLimits(scalarPlot, showMeasurement);
                        }
                        if (!showMeasurement.ShowAlarmLimits && (scalarPlot.ShowLimits))
                        {
                            scalarPlot.ShowLimits = false;
                            if (DisplayUpdate != null)
                                DisplayUpdate(this, new EventArgs());
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts one limits request for a measurement. A provider cached in limitTable is reused
        /// and forced to update. Otherwise a new provider is made with a SEG, ARRAY or SCALAR
        /// limits type, recorded as outstanding and registered to NewlimitsUi. The result reaches
        /// the plot through the key's node, not through the scalarPlot argument.
        /// </summary>
        internal void StartLoadOfLimits(IScalarPlot scalarPlot, ShowMeasurement showMeasurement)
        {
            // Clearing drops the keys of earlier requests, so at most one is tracked. A late
            // report from an older provider finds no key in NewlimitsUi and is not applied.
            outStandingLimits.Clear();
            if (limitTable.Contains(showMeasurement.Measurement))
            {
                // The previous provider is unregistered before the cached one takes its place in
                // the limitsProvider field.
                if (limitsProvider != null)
                    limitsProvider.Unregister();

                limitsProvider = limitTable[showMeasurement.Measurement] as LimitsProvider;
                if (limitsProvider != null)
                    limitsProvider.ForceUpdate();
            }
            else
            {
                LimitsProvider.LimitsType type;
                // Seg data needs SEG limits; spectra, profiles and correlations use ARRAY limits;
                // every other type uses SCALAR limits.
                if (showMeasurement.Measurement.Id.Measurement.Type.IsSegData)
                {
                    limitsProvider = new LimitsProvider(showMeasurement.Measurement, LimitsProvider.LimitsType.SEG);
                }
                else
                {
                    bool valid = (showMeasurement.Measurement.Id.Measurement.Type.IsValidSpectrum ||
                                  showMeasurement.Measurement.Id.Measurement.Type.IsProfile ||
                                  showMeasurement.Measurement.Id.Measurement.Type.IsCorrelation);
                    type = (valid
                                ? LimitsProvider.LimitsType.ARRAY
                                : LimitsProvider.LimitsType.SCALAR);

                    limitsProvider = new LimitsProvider(showMeasurement.Measurement, type);
                }
                // The key's display number is -1; NewlimitsUi only uses its node to find the plot.
                var keyed = new PlotKey(showMeasurement.Measurement, -1, showMeasurement.Measurement.Id.Measurement.Type);
                outStandingLimits.Add(limitsProvider, keyed);

                // Registered before ForceUpdate, so the immediate notification described in
                // NewlimitsUi reaches the handler.
                limitsProvider.Register(NewlimitsUi);
                limitsProvider.ForceUpdate();
            }
        }

        /// <summary>
        /// Limits callback. Once the provider is loaded, the outstanding entry is removed, the
        /// provider is unregistered, and the limits are applied to the plot stored under the key's
        /// node. Seg plots take the provider's seg scalar and seg profile limits; other plots take
        /// its Limit. DisplayUpdate is raised after every loaded report, matched or not.
        /// </summary>
        private void NewlimitsUi(object target, EventArgs args)
        {
            var curTarget = (LimitsProvider) target;
            // ForceUpdate notifies at once; until the pushed limits are cached, its Limit is the
            // empty fallback, so the provider stays registered and the request outstanding.
            if (curTarget != null && !curTarget.IsLoaded)
                return;
            if (curTarget != null)
            {
                // Hashtable returns null for a missing key, so a report from a provider whose
                // entry was cleared applies nothing.
                var key = (PlotKey) outStandingLimits[target];
                ILimits curLimits = curTarget.Limit;
                if (key != null)
                {
                    outStandingLimits.Remove(target);
                    curTarget.Unregister();
                    // Seg plots are only updated when the general Limit is non-null, even though
                    // they read the separate seg limits.
                    if (curLimits != null)
                    {
                        if(plotArray.ContainsKey(key.Node))
                        {
                            if (plotArray[key.Node] is ISegPlot)
                            {
                                ((ISegPlot) plotArray[key.Node]).Limits = curTarget.SegScalarLimit;
                                ((ISegPlot) plotArray[key.Node]).ArrayLimits = curTarget.SegProfileLimit;
                            }
                            else
                            {
                                ((IScalarPlot)plotArray[key.Node]).Limits = curLimits;
                            }
                        }
                    }
                }
            }

            if (DisplayUpdate != null)
                DisplayUpdate(this, new EventArgs());
        }

        #endregion

        #region DisplayedList maintanance

        /// <summary>
        /// Removes a measurement's plot, its cached limits provider and its cached snapshot, then
        /// renumbers the remaining axes. Nothing happens when the measurement has no plot.
        /// </summary>
        private void CleanupDeletedMeasurement(ITreeElement deletedMeasurement)
        {
            if (plotArray.ContainsKey(deletedMeasurement))
            {
                if (loadedProfileLists.ContainsValue(plotArray[deletedMeasurement]))
                    loadedProfileLists.Remove(plotArray[deletedMeasurement]);
                if (loadedSegLists.ContainsValue(plotArray[deletedMeasurement]))
                    loadedSegLists.Remove(plotArray[deletedMeasurement]);
                if (limitTable.Contains(deletedMeasurement))
                    limitTable.Remove(deletedMeasurement);

                plotArray.Remove(deletedMeasurement);
                // Renumbering closes the gap left by the removed plot.
                RefreshDisplaynumber();

                if (snapshothandler != null && snapshothandler.CashedSnapshot.ContainsKey(deletedMeasurement))
                {
                    snapshothandler.CashedSnapshot.Remove(deletedMeasurement);
                }
            }
        }

        /// <summary>
        /// Gives the plots' axes display numbers 0, 1, 2 and so on in the table's enumeration
        /// order. Hashtable does not keep insertion order, so the numbers need not follow the order
        /// in which the plots were added.
        /// </summary>
        private void RefreshDisplaynumber()
        {
            int dispNum = 0;

            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            enumerator.Reset();
            while (enumerator.MoveNext())
            {
                ((IScalarPlot)enumerator.Value).Axis.DisplayNumber = dispNum;
                dispNum++;
            }
        }


        /// <summary>
        /// Removes at most one plot whose measurement the model no longer has.
        /// </summary>
        internal void FindAndCleanupDeletedMeasurement()
        {
            foreach (ITreeElement dKey in plotArray.Keys)
            {
                if (!settings.MeasurementExists(dKey))
                {
                    CleanupDeletedMeasurement(dKey);
                    // The return is required: changing plotArray while its Keys are enumerated
                    // would make the next iteration throw, so several stale plots need one call
                    // each.
                    return;
                }
            }
        }

        /// <summary>
        /// Drops every profile and DUT history. Plots keep their current data, but later updates
        /// find no list for it.
        /// </summary>
        internal void ClearProfileList()
        {
            loadedProfileLists.Clear();
        }


        /// <summary>
        /// Drops every spectrum history in the same way.
        /// </summary>
        internal void ClearSpectrumList()
        {
            loadedSpectrumLists.Clear();
        }

        /// <summary>
        /// Drops every seg history in the same way.
        /// </summary>
        internal void ClearSegList()
        {
            loadedSegLists.Clear();
        }

        /// <summary>
        /// Handles each plot showing a SingleProfile, EmptyCollection or DualTime with a non-empty
        /// history. It picks the profile whose timestamp lies inside the model's start-to-end
        /// window and is closest to the window's centre. Each closer match becomes the plot's data
        /// at once, with the history re-keyed under it. If no profile lies in the window, the plot
        /// is hidden but keeps its current data.
        /// </summary>
        internal void UpdateProfileFromList()
        {
            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var curData = ((IScalarPlot) enumerator.Value).Data;
                if (curData != null)
                {
                    if (curData.GetType() == typeof (SingleProfile)
                    || ((IScalarPlot)enumerator.Value).Data.GetType() == typeof(EmptyCollection) 
                    || ((IScalarPlot)enumerator.Value).Data.GetType() == typeof (DualTime))
                    {
                        IScalarDataList curLoadedData = null;
                        if (loadedProfileLists.ContainsKey(((IScalarPlot)enumerator.Value).Data))
                        {
                            curLoadedData =
                                (IScalarDataList)loadedProfileLists[((IScalarPlot)enumerator.Value).Data];
                        }

                        if (curLoadedData != null && curLoadedData.Count > 0)
                        {
                            // The starting distance is a sentinel: the check after the loop hides
                            // the plot when no in-window profile lowered it.
                            var minDist = 315360000.0;
                            // Example: with a window from 100 to 200, the centre is 150. For
                            // profiles at 90, 130, 160 and 205, 90 and 205 are outside; 130 is
                            // taken at distance 20, then 160 replaces it at distance 10. Equal
                            // distances keep the earlier profile because the test is strict.
                            foreach (IScalarData prof in curLoadedData)
                            {
                                //find the profile that is placed closest to the center of the selected timespan.
                                //If no profiles are there in that timespan, don't display any data.
                                if (TimeDistanceFromCenter(UnixTime.FromDateTime(prof.TimeStamp)) < minDist &&
                                    UnixTime.FromDateTime(prof.TimeStamp) >= settings.DeltaUnixStartTime &&
                                    UnixTime.FromDateTime(prof.TimeStamp) <= settings.DeltaUnixEndTime)
                                {
                                    minDist = TimeDistanceFromCenter(UnixTime.FromDateTime(prof.TimeStamp));
                                    // Re-keyed under each new pick, so the next update finds the
                                    // history from the shown profile.
                                    loadedProfileLists.Remove(((IScalarPlot)enumerator.Value).Data);
                                    loadedProfileLists.Add(prof, curLoadedData);
                                    ((IScalarPlot)enumerator.Value).Data = prof;
                                    ((IScalarPlot)enumerator.Value).Displayable = true;
                                }
                            }

                            //if no profiles has been found within the timespan, don't display the measurement at all
                            if (minDist == 315360000.0)
                            {
                                ((IScalarPlot)enumerator.Value).Displayable = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handles each seg plot with a non-empty history. It compresses the history over the
        /// model's time window by the compression mode (max hold, min hold or single) and shows the
        /// result in a new SingleSegData carrying the compressed start and end times. The history
        /// is re-keyed under that new object. A plot with no history, or an empty one, gets a blank
        /// SingleSegData and is hidden.
        /// </summary>
        internal void UpdateSegFromList()
        {
            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Value is ISegPlot)
                {
                    ISegDataList curLoadedData = null;
                    var singleSeg =((ISegPlot)enumerator.Value).SingleSeg;
                    if (loadedSegLists.ContainsKey(singleSeg))
                    {
                        curLoadedData =
                            (ISegDataList)loadedSegLists[singleSeg];
                    }

                    if (curLoadedData != null && curLoadedData.Count > 0)
                    {
                        SegCompressionBase mh;
                        // Any compression mode other than MAX, MIN and SINGLE throws
                        // ArgumentOutOfRangeException, which also aborts the update for the
                        // remaining plots.
                        switch (settings.CompressionDisplayMode)
                        {
                            case PlotModel.CompressionMode.MAX:
                                mh = new MaxholdSeg(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                                                      curLoadedData);
                                break;
                            case PlotModel.CompressionMode.MIN:
                                mh = new MinholdSeg(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                                                      curLoadedData);
                                break;
                            case PlotModel.CompressionMode.SINGLE:
                                mh = new SingleSeg(settings.DeltaUnixStartTime,
                                                              settings.DeltaUnixEndTime, curLoadedData, settings);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        // Removed before the plot gets a new SingleSeg, because the old object is
                        // no longer reachable from the plot once it is replaced.
                        loadedSegLists.Remove(singleSeg);
                        var tmp = mh.Data;
                        ((ISegPlot) enumerator.Value).SingleSeg = new SingleSegData(tmp)
                                                                      {
                                                                          StartTime = mh.StartTime,
                                                                          EndTime = mh.EndTime
                                                                      };
                        ((ISegPlot)enumerator.Value).Displayable = (tmp != null && tmp.Values != null);
                        // Filed under the new SingleSeg, so GetSegHistoryData, GetActualSegData
                        // and the next update find it. The plot is displayable only when the
                        // compressed data and its values exist.
                        loadedSegLists.Add(((ISegPlot)enumerator.Value).SingleSeg, curLoadedData);
                    }
                    else
                    {
                        ((ISegPlot)enumerator.Value).SingleSeg = new SingleSegData(new SegData());
                        ((ISegPlot)enumerator.Value).Displayable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Absolute distance of a time from the middle of the model's start-to-end window, in the
        /// same Unix units. Example: a window from 100 to 200 and a time of 160 give 10.
        /// </summary>
        private double TimeDistanceFromCenter(double profileTime)
        {
            return
                Math.Abs(profileTime -
                         (settings.DeltaUnixStartTime +
                          (settings.DeltaUnixEndTime - settings.DeltaUnixStartTime)/2.0f));
        }

        /// <summary>
        /// Max-hold spectrum of a plot's history over the current window. It is built from the list
        /// filed under the plot's current data, whatever the compression mode. Returns null when
        /// the table is null, the key has no plot, or no history is filed; Hashtable's indexer
        /// yields null for a missing key, so no lookup throws.
        /// </summary>
        internal IScalarData GetActualMaxHoldSpectrum(ITreeElement key)
        {
            MaxholdSpectrum mhs = null;
            IScalarDataList curLoadedData = null;
            if (plotArray != null && plotArray.Contains(key))
            {
                var curData = ((IScalarPlot) plotArray[key]).Data;
                if (curData != null)
                {
                    curLoadedData = 
                        (IScalarDataList)loadedSpectrumLists[curData];
                }

                if (curLoadedData != null)
                {
                    mhs = new MaxholdSpectrum(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                              curLoadedData);
                }
            }
            if (mhs == null)
                return null;
            return (mhs.Data);
        }


        /// <summary>
        /// Compressed seg data of a plot's history over the current window, using the model's
        /// compression mode. Returns null when there is no plot or no history. The key must belong
        /// to a seg plot, since the plot is cast to ISegPlot, and an unknown compression mode
        /// throws.
        /// </summary>
        internal SegData GetActualSegData(ITreeElement key)
        {
            SegCompressionBase mhs = null;
            ISegDataList curLoadedData = null;
            if (plotArray != null && plotArray.Contains(key))
            {
                var curData = ((ISegPlot)plotArray[key]).SingleSeg;
                if (curData != null)
                {
                    curLoadedData =
                        (ISegDataList)loadedSegLists[curData];
                }

                if (curLoadedData != null)
                {
                    switch (settings.CompressionDisplayMode)
                    {
                        case PlotModel.CompressionMode.MAX:
                            mhs = new MaxholdSeg(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                                                  curLoadedData);
                            break;
                        case PlotModel.CompressionMode.MIN:
                            mhs = new MinholdSeg(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                                                  curLoadedData);
                            break;
                        case PlotModel.CompressionMode.SINGLE:
                            mhs = new SingleSeg(settings.DeltaUnixStartTime,
                                                              settings.DeltaUnixEndTime, curLoadedData, settings);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            if (mhs == null)
                return null;
            return (mhs.Data);
        }


        /// <summary>
        /// Synthesizes a profile from a plot's current data over the model's X-axis range. The key
        /// must have a plot, because it is read without a check. The current data is passed as both
        /// arguments of AddMeasurement, and its entry in ProfileList is returned.
        /// </summary>
        internal IScalarData GetActualsvsData(ITreeElement key, IScalarData fraction)
        {
            var curdata = ((IScalarPlot) plotArray[key]).Data;
            var pr = new ProfileSynthesizer(fraction, settings.XAxisMin, settings.XAxisMax, 400);
            pr.AddMeasurement(curdata, curdata);
            return (IScalarData) pr.ProfileList[curdata];
        }


        /// <summary>
        /// Handles each plot showing a ScalarDataWrapper or EmptyCollection (exact types). It
        /// compresses the plot's filed spectrum history over the current window by compression
        /// mode. A valid result becomes the plot's data and the plot is shown; otherwise the plot
        /// gets an EmptyCollection placeholder and stays hidden. Either way the history is re-keyed
        /// under the new data object, so later updates and GetSpectrumHistoryData still find it.
        /// </summary>
        internal void UpdateSpectrumFromList()
        {
            IDictionaryEnumerator enumerator = plotArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var scplot = enumerator.Value as IScalarPlot;
                var curData = scplot != null ? scplot.Data : null;
                if (curData != null)
                {
                    if (curData.GetType() == typeof (ScalarDataWrapper) ||
                        curData.GetType() == typeof (EmptyCollection))
                    {
                        IScalarDataList curLoadedData = null;
                        // Hidden first, so a plot without a filed history stays hidden.
                        scplot.Displayable = false;
                        if (loadedSpectrumLists.ContainsKey(scplot.Data))
                        {
                            curLoadedData =
                                (IScalarDataList)loadedSpectrumLists[scplot.Data];
                            SpectrumCompressionBase mh;

                            // Unknown compression modes throw ArgumentOutOfRangeException, as in
                            // UpdateSegFromList.
                            switch (settings.CompressionDisplayMode)
                            {
                                case PlotModel.CompressionMode.MAX:
                                    mh = new MaxholdSpectrum(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                                                          curLoadedData);
                                    break;
                                case PlotModel.CompressionMode.MIN:
                                    mh = new MinholdSpectrum(settings.DeltaUnixStartTime, settings.DeltaUnixEndTime,
                                                                          curLoadedData);
                                    break;
                                case PlotModel.CompressionMode.SINGLE:
                                    mh = new SingleSpectrum(settings.DeltaUnixStartTime,
                                                                  settings.DeltaUnixEndTime, curLoadedData, settings);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                            if (mh.IsValidSpectrum)
                            {
                                // Removed under the old data before the swap, then added under the
                                // new data.
                                loadedSpectrumLists.Remove(scplot.Data);
                                scplot.Data = mh.Data;
                                loadedSpectrumLists.Add(scplot.Data, curLoadedData);
                                scplot.Displayable = true;
                            }
                            else
                            {
                                loadedSpectrumLists.Remove(scplot.Data);
                                if (curLoadedData != null && curLoadedData.Count > 0)
                                {
                                    // When the first spectrum's CPBOffset is zero, the placeholder
                                    // spans that spectrum's X range extended one resolution step
                                    // down, at the model's plot resolution. Example: MinX 10,
                                    // XResolution 2 and MaxX 500 give a span from 8 to 500.
                                    // Otherwise a default EmptyCollection is used.
                                    if (curLoadedData[0].CPBOffset == 0)
                                    {
                                        scplot.Data = new EmptyCollection(curLoadedData[0].MinX - curLoadedData[0].XResolution, curLoadedData[0].MaxX, settings.PlotResolution);
                                    }
                                    else
                                    {
                                        scplot.Data = new EmptyCollection();
                                    }
                                }
                                else
                                {
                                    scplot.Data = new EmptyCollection();
                                }

                                // Filed under the placeholder even when the list is null or empty,
                                // so the next call finds the history from the placeholder and can
                                // try again.
                                loadedSpectrumLists.Add(scplot.Data, curLoadedData);
                                scplot.Displayable = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// History list filed under a spectrum plot's current data. Returns null when nothing is
        /// filed or the list is empty.
        /// </summary>
        internal IScalarDataList GetSpectrumHistoryData(IScalarData data)
        {
            IScalarDataList curLoadedData = null;
            if (loadedSpectrumLists.ContainsKey(data))
            {
                curLoadedData =
                    (IScalarDataList)loadedSpectrumLists[data];
            }
          if (curLoadedData != null && curLoadedData.Count > 0)
            {
                return (curLoadedData); 
            }
            return null;
        }

        /// <summary>
        /// Same lookup over the profile and DUT histories.
        /// </summary>
        internal IScalarDataList GetDitListData(IScalarData data)
        {
            IScalarDataList curLoadedData = null;
            if (loadedProfileLists.ContainsKey(data))
            {
                curLoadedData =
                    (IScalarDataList)loadedProfileLists[data];
            }
            if (curLoadedData != null && curLoadedData.Count > 0)
            {
                return (curLoadedData);
            }
            return null;
        }

        /// <summary>
        /// Seg history filed under a SingleSegData. Unlike the other getters it returns an empty
        /// list as is, and null only when nothing is filed.
        /// </summary>
        internal ISegDataList GetSegHistoryData(SingleSegData data)
        {
            ISegDataList curLoadedData = null;
            if (loadedSegLists.ContainsKey(data))
            {
                curLoadedData =
                    (ISegDataList)loadedSegLists[data];
            }
            return (curLoadedData);
        }

        /// <summary>
        /// Drops a seg plot's history and resets the outstanding state. A non-empty history is
        /// replaced by null under the same key, so UpdateSegFromList blanks and hides that plot.
        /// Both outstanding tables are cleared in every case, so IsLoadingData turns false.
        /// </summary>
        internal void ClearSegData(SingleSegData singleSeg)
        {
            ISegDataList curLoadedData = null;
            if (loadedSegLists.ContainsKey(singleSeg))
            {
                curLoadedData =
                    (ISegDataList)loadedSegLists[singleSeg];
                if (curLoadedData != null && curLoadedData.Count > 0)
                {
                    loadedSegLists[singleSeg] = null;
                    UpdateSegFromList();
                }
            }
            outStandingData.Clear();
            outStandingLimits.Clear();

        }
        #endregion

        #region Local variables

        /// <summary>
        /// Model that supplies the time window, the scale, plot and compression modes, and the
        /// displayed measurements.
        /// </summary>
        private readonly PlotModel settings;
        /// <summary>
        /// Either built by the first constructor or passed in; it can be null only through the
        /// second constructor. Snapshots it holds in its cache are copied into the plots' RefPlot.
        /// </summary>
        private readonly SnapshotHandler snapshothandler;
        /// <summary>
        /// The caller's table, held by reference, so plots added or removed here change the
        /// caller's view too. Keys are tree elements and values are IScalarPlot implementations.
        /// </summary>
        private readonly Hashtable plotArray;
        /// <summary>
        /// Maps a ModelLoadChecker to the ShowMeasurementDeferred waiting on it.
        /// </summary>
        private Hashtable deferredNodeLoadTable;
        /// <summary>
        /// Maps a measurement element to a LimitsProvider. It is read and cleaned up here, but this
        /// class adds no entries.
        /// </summary>
        private Hashtable limitTable;
        /// <summary>
        /// Unix time of the newest data or request seen; it starts at zero and only grows.
        /// </summary>
        private double timeOfLastRequest;
        /// <summary>
        /// Maps each data provider that has not reported yet to its PlotKey.
        /// </summary>
        private Hashtable outStandingData;
        /// <summary>
        /// Maps a LimitsProvider to its PlotKey. It holds at most one entry, because
        /// StartLoadOfLimits clears it before adding.
        /// </summary>
        private Hashtable outStandingLimits;
        /// <summary>
        /// Maps the shown IScalarData to its full profile or DUT history list.
        /// </summary>
        private Hashtable loadedProfileLists;
        /// <summary>
        /// Maps the shown IScalarData to its full spectrum history list.
        /// </summary>
        private Hashtable loadedSpectrumLists;
        /// <summary>
        /// Maps the shown SingleSegData to its full seg history list.
        /// </summary>
        private Hashtable loadedSegLists;
        /// <summary>
        /// The most recently started or reused limits provider; it is unregistered when a cached
        /// one replaces it.
        /// </summary>
        private LimitsProvider limitsProvider;
        private LimitsProvider specLimitsProvider;

        #endregion

    }
}
