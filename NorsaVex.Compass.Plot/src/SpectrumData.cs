/*
 * Turns scalar plots and lists of spectra into chart displays of three kinds: a single-spectrum
 * overlay, a waterfall or Campbell history binned by speed or by time, and a trend of band energy
 * taken across a history. Each public Show method builds a Hashtable of IScalarPlot objects whose
 * y-axes are sized by MinMaxComputer. It then hands that table to UserDisplayInit or
 * UserHistoryDisplayInit, which pick the x-axis type and display class from the type of the first
 * shown measurement and add every entry as an overlay. The PlotModel settings are shared state:
 * the methods read the time window, scale limits and manual x-scaling from them, and the init
 * methods write VsMode, and for single spectra PlotMode, back into them. ShowSliceAsTrend uses
 * GetMinMaxRPM and GetCutValue to reduce each binned spectrum to one point.
 */
using System;
using System.Collections;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using PlotDisplay = NorsaVex.Compass.DataModel.Plot.PlotDisplay;
using PlotExtension = NorsaVex.Compass.DataModel.Plot.PlotExtension;
using PlotModel = NorsaVex.Compass.DataModel.Plot.PlotModel;
using Xtype = NorsaVex.Compass.DataModel.Plot.Xtype;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Holds the plot settings and the table of plots for one chart. Every display it returns is
    /// built fresh from that table and from the arguments passed in.
    /// </summary>
    public class SpectrumData
    {
        /// <summary>
        /// Shared with the caller and changed by the init methods, which overwrite VsMode and, in
        /// UserDisplayInit, PlotMode. ShowMeasurements[0] must exist, because scaling, axis type
        /// and the Hanning check all read it.
        /// </summary>
        private readonly PlotModel Settings;
        /// <summary>
        /// The code casts each key to ITreeElement and each value to IScalarPlot. The history and
        /// trend methods read only the first entry the enumerator yields.
        /// </summary>
        Hashtable plotArray;

        public SpectrumData(PlotModel settings, Hashtable plotArray)
        {
            Settings = settings;
            this.plotArray = plotArray;
        }

        /// <summary>
        /// Each entry yields at most one plot keyed by its tree element. An element without a
        /// "plot" extension gets an empty placeholder that is never displayed, while an element
        /// whose data is not loaded is left out entirely.
        /// </summary>
        public Display Show(ChartDriver chart, IScalarData data, IScalarDataList spectra)
        {
            Hashtable sumList = new Hashtable();
            MinMaxComputer newComputer;
            // Hashtable enumeration order is not defined, but each plot still carries its own
            // DisplayNumber from the source axis.
            IDictionaryEnumerator plotEnumerator = plotArray.GetEnumerator();
            while (plotEnumerator.MoveNext())
            {
                IScalarPlot selectedPlot = null;
                // A null extension sends the entry to the placeholder branch below.
                PlotExtension selectedPlotModel = (PlotExtension)((ITreeElement)plotEnumerator.Key).GetExtension("plot");
                if (selectedPlotModel != null)
                {
                    if (((IScalarPlot)plotEnumerator.Value).Data.IsLoaded)
                    {
                        newComputer = new MinMaxComputer(((IScalarPlot)plotEnumerator.Value).Data);
                        // A new y-axis is built from the measured range instead of reusing the
                        // source axis, so scaling follows the data now loaded. Display number,
                        // units and visibility are copied from the source plot and its tree
                        // element.
                        IYaxis newYaxis = Axis.CreateYaxis(selectedPlotModel.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                            Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                            new ScaleSize(newComputer.MinValue, newComputer.MaxValue),
                            ((IScalarPlot)plotEnumerator.Value).Axis.DisplayNumber,
                            Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                        // Limits, snapshot flag and reference plot are copied onto the new plot
                        // because ScalarPlot is built only from data and axis.
                        selectedPlot = new ScalarPlot(((IScalarPlot)plotEnumerator.Value).Data, newYaxis);
                        selectedPlot.ShowLimits = ((IScalarPlot)plotEnumerator.Value).ShowLimits;
                        selectedPlot.Limits = ((IScalarPlot)plotEnumerator.Value).Limits;
                        selectedPlot.ShowSnapShot = ((IScalarPlot)plotEnumerator.Value).ShowSnapShot;
                        selectedPlot.RefPlot = ((IScalarPlot)plotEnumerator.Value).RefPlot;
                        if (selectedPlot.RefPlot != null)
                        {
                            // The reference range is kept apart from newComputer, so the
                            // Displayable check below tests the spectrum's own range.
                            MinMaxComputer refComputer = new MinMaxComputer(selectedPlot.RefPlot.ReferenceData);
                            // Matches the main axis in every argument except the scale range,
                            // which comes from the reference data, so the reference curve is
                            // scaled to its own values.
                            IYaxis newRefYaxis = Axis.CreateYaxis(selectedPlotModel.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                                Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                                new ScaleSize(refComputer.MinValue, refComputer.MaxValue),
                                ((IScalarPlot)plotEnumerator.Value).Axis.DisplayNumber,
                                Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                            selectedPlot.RefPlot.ReferenceSettings = newRefYaxis;
                        }
                        // Whether the new axis is logarithmic decides which of the paired Log/Lin
                        // manual settings apply. The same rule is used for ScaleMax and ScaleMin
                        // below.
                        selectedPlot.ManualOverride = newYaxis.Log ? Settings.ShowMeasurements[0].ManualOverrideLog : Settings.ShowMeasurements[0].ManualOverrideLin;
                        selectedPlot.ScaleMax = newYaxis.Log ? Settings.ShowMeasurements[0].ScaleMaxLog : Settings.ShowMeasurements[0].ScaleMaxLin;
                        selectedPlot.ScaleMin = newYaxis.Log ? Settings.ShowMeasurements[0].ScaleMinLog : Settings.ShowMeasurements[0].ScaleMinLin;
                        // The plot is added before Displayable is set. Because the table holds the
                        // same object, setting the flag afterwards still takes effect.
                        sumList.Add(plotEnumerator.Key, selectedPlot);
                        // A plot is hidden when its source says so, or when either end of its
                        // computed range is invalid. Such a plot stays in the table so that its
                        // slot remains.
                        if (!((IScalarPlot)plotEnumerator.Value).Displayable || (newComputer.MinValue.Invalid || newComputer.MaxValue.Invalid))
                        {
                            selectedPlot.Displayable = false;
                        }
                        else
                        {
                            selectedPlot.Displayable = true;
                        }
                    }
                }
                else
                {
                    // The placeholder has no data and a default axis, so it adds nothing visible
                    // but still keeps its key in the overlay list.
                    selectedPlot = new ScalarPlot(new EmptyCollection(), new Yaxis());
                    selectedPlot.ShowLimits = false;
                    sumList.Add(plotEnumerator.Key, selectedPlot);
                    selectedPlot.Displayable = false;
                }
            }
            // Tracking is true only when a spectra list is given and reports tracking. With no
            // list, an RPM-based x-axis is chosen.
            return UserDisplayInit(sumList, chart, data, spectra != null && spectra.IsTracking);
        }

        /// <summary>
        /// Builds a speed-binned history from the first plot entry. The RPM span is cut into 60
        /// equal bins, and each bin becomes one plot: the first loaded spectrum in that bin whose
        /// timestamp lies strictly inside the settings' time window, or else a hidden filler.
        /// spectra must hold at least one item, because spectra[0] seeds the fallback.
        /// </summary>
        public Display ShowSpectrumHistorySpeed(ChartDriver water, ChartDriver campell, IScalarData data, IScalarDataList spectra)
        {
            Hashtable sumList = new Hashtable();
            MinMaxComputer newComputer;
            bool tracking = false;
            IDictionaryEnumerator plotEnumerator = plotArray.GetEnumerator();
            int possition = 0;
            bool hit = false;
            // Only one MoveNext is made, so any further plot entries are ignored. An empty table
            // or a null spectra list yields an empty overlay set.
            if (plotEnumerator.MoveNext())
            {
                IScalarPlot selectedPlot = null;
                // Holds the spectrum used for filler bins. It starts as spectra[0] and is replaced
                // by each later hit, so a filler repeats the last matched spectrum.
                IScalarData fallBack = null;
                PlotExtension selectedPlotModel = (PlotExtension)((ITreeElement)plotEnumerator.Key).GetExtension("plot");
                if (spectra != null)
                {
                    double maxRpm, minRpm;
                    GetMinMaxRPM(spectra, out minRpm, out maxRpm);
                    tracking = spectra.IsTracking;
                    newComputer = new MinMaxComputer(spectra[0]);
                    fallBack = spectra[0];
                    // GetMinMaxRPM has already widened the range by 1 %. For example, raw speeds
                    // 990 to 2970 become about 980.2 to 2999.7, giving a step of about 33.66. Bin
                    // 3 then covers [1081.2, 1114.9).
                    double rpmStep = (maxRpm - minRpm) / 60;
                    for (int i = 0; i < 60; i++)
                    {
                        hit = false;
                        double rpmValue = minRpm + i * rpmStep;
                        foreach (IScalarData iteratedItem in spectra)
                        {
                            if (selectedPlotModel != null)
                            {
                                // The lower bound is inclusive and the upper bound exclusive, so a
                                // speed on a bin edge falls in the higher bin. The time test is
                                // strict at both ends.
                                if (iteratedItem.IsLoaded && iteratedItem.Rpm >= rpmValue && iteratedItem.Rpm < (rpmValue + rpmStep)
                                    && UnixTime.FromDateTime(iteratedItem.TimeStamp) > Settings.DeltaUnixStartTime
                                    && UnixTime.FromDateTime(iteratedItem.TimeStamp) < Settings.DeltaUnixEndTime)
                                {
                                    newComputer = new MinMaxComputer(iteratedItem);
                                    // The display number increases for every plot added, hit or
                                    // filler, so the 60 slices get consecutive numbers in bin
                                    // order. Units still come from the first entry's axis.
                                    IYaxis newYaxis = Axis.CreateYaxis(selectedPlotModel.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                                        Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                                        new ScaleSize(newComputer.MinValue, newComputer.MaxValue),
                                        possition++,
                                        Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                                    selectedPlot = new ScalarPlot(iteratedItem, newYaxis);
                                    selectedPlot.ManualOverride = newYaxis.Log ? Settings.ShowMeasurements[0].ManualOverrideLog : Settings.ShowMeasurements[0].ManualOverrideLin;
                                    selectedPlot.ScaleMax = newYaxis.Log ? Settings.ShowMeasurements[0].ScaleMaxLog : Settings.ShowMeasurements[0].ScaleMaxLin;
                                    selectedPlot.ScaleMin = newYaxis.Log ? Settings.ShowMeasurements[0].ScaleMinLog : Settings.ShowMeasurements[0].ScaleMinLin;
                                    // Keying by the plot object itself makes every slice a
                                    // distinct entry, even when two bins pick the same spectrum.
                                    sumList.Add(selectedPlot, selectedPlot);
                                    fallBack = iteratedItem;
                                    hit = true;
                                    // Both outcomes break, so only the first matching spectrum in
                                    // list order fills a bin.
                                    if (newComputer.MinValue.Invalid || newComputer.MaxValue.Invalid)
                                    {
                                        selectedPlot.Displayable = false;
                                        break;
                                    }
                                    else
                                    {
                                        selectedPlot.Displayable = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                selectedPlot = new ScalarPlot(new EmptyCollection(), new Yaxis());
                                selectedPlot.ShowLimits = false;
                                // Assigning through the indexer replaces any earlier placeholder,
                                // so the key holds a single empty plot however many items are
                                // iterated.
                                sumList[plotEnumerator.Key] = selectedPlot;
                                selectedPlot.Displayable = false;
                            }
                        }
                        // The filler uses the range of the last computed spectrum and is always
                        // hidden, so the bin keeps its place and display number without showing
                        // data.
                        if (!hit && selectedPlotModel != null)
                        {
                            IYaxis newYaxis = Axis.CreateYaxis(selectedPlotModel.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                                Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                                new ScaleSize(newComputer.MinValue, newComputer.MaxValue),
                                possition++,
                                Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                            selectedPlot = new ScalarPlot(fallBack, newYaxis);
                            selectedPlot.Displayable = false;
                            sumList.Add(selectedPlot, selectedPlot);
                        }
                    }
                }
            }
            // The final true selects an RPM z-axis in the shared init method.
            return UserHistoryDisplayInit(sumList, water, campell, data, tracking, true);
        }

        /// <summary>
        /// Works like ShowSpectrumHistorySpeed, except that the 60 bins are equal slices of the
        /// settings' time window instead of the speed range. Speed is ignored here, and the result
        /// gets a time z-axis.
        /// </summary>
        public Display ShowSpectrumHistory(ChartDriver water, ChartDriver campell, IScalarData data, IScalarDataList spectra)
        {
            Hashtable sumList = new Hashtable();
            MinMaxComputer newComputer;
            bool tracking = false;
            IDictionaryEnumerator plotEnumerator = plotArray.GetEnumerator();
            int possition = 0;
            if (plotEnumerator.MoveNext())
            {
                IScalarPlot selectedPlot = null;
                PlotExtension selectedPlotModel = (PlotExtension)((ITreeElement)plotEnumerator.Key).GetExtension("plot");
                if (spectra != null)
                {
                    tracking = spectra.IsTracking;
                    newComputer = new MinMaxComputer(spectra[0]);
                    IScalarData fallBack = spectra[0];
                    // For a window from 0 to 600 s the step is 10, and bin i is centred on 10·i
                    // and covers (10·i − 5, 10·i + 5]. Bin 0 therefore covers (−5, 5] and bin 59
                    // covers (585, 595].
                    double timeStep = (Settings.DeltaUnixEndTime - Settings.DeltaUnixStartTime) / 60;
                    for (int i = 0; i < 60; i++)
                    {
                        bool hit = false;
                        double time = Settings.DeltaUnixStartTime + i * timeStep;
                        foreach (IScalarData iteratedItem in spectra)
                        {
                            if (selectedPlotModel != null)
                            {
                                // Exclusive below and inclusive above, so a timestamp exactly on a
                                // boundary goes to the earlier bin.
                                if (iteratedItem.IsLoaded && (UnixTime.FromDateTime(iteratedItem.TimeStamp) > time - timeStep / 2)
                                    && (UnixTime.FromDateTime(iteratedItem.TimeStamp) <= time + timeStep / 2))
                                {
                                    newComputer = new MinMaxComputer(iteratedItem);
                                    IYaxis newYaxis = Axis.CreateYaxis(selectedPlotModel.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                                        Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                                        new ScaleSize(newComputer.MinValue, newComputer.MaxValue),
                                        possition++,
                                        Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                                    selectedPlot = new ScalarPlot(iteratedItem, newYaxis);
                                    selectedPlot.ManualOverride = newYaxis.Log ? Settings.ShowMeasurements[0].ManualOverrideLog : Settings.ShowMeasurements[0].ManualOverrideLin;
                                    selectedPlot.ScaleMax = newYaxis.Log ? Settings.ShowMeasurements[0].ScaleMaxLog : Settings.ShowMeasurements[0].ScaleMaxLin;
                                    selectedPlot.ScaleMin = newYaxis.Log ? Settings.ShowMeasurements[0].ScaleMinLog : Settings.ShowMeasurements[0].ScaleMinLin;
                                    sumList.Add(selectedPlot, selectedPlot);
                                    fallBack = iteratedItem;
                                    hit = true;
                                    if (newComputer.MinValue.Invalid || newComputer.MaxValue.Invalid)
                                    {
                                        selectedPlot.Displayable = false;
                                        break;
                                    }
                                    else
                                    {
                                        selectedPlot.Displayable = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                selectedPlot = new ScalarPlot(new EmptyCollection(), new Yaxis());
                                selectedPlot.ShowLimits = false;
                                sumList[plotEnumerator.Key] = selectedPlot;
                                selectedPlot.Displayable = false;
                            }
                        }
                        // Same filler rule as in the speed version: the slot keeps its position
                        // number but stays hidden.
                        if (!hit && selectedPlotModel != null)
                        {
                            IYaxis newYaxis = Axis.CreateYaxis(selectedPlotModel.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                                Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                                new ScaleSize(newComputer.MinValue, newComputer.MaxValue),
                                possition++,
                                Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                            selectedPlot = new ScalarPlot(fallBack, newYaxis);
                            selectedPlot.Displayable = false;
                            sumList.Add(selectedPlot, selectedPlot);
                        }
                    }
                }
            }
            // The final false selects a time z-axis.
            return UserHistoryDisplayInit(sumList, water, campell, data, tracking, false);
        }

        /// <summary>
        /// Picks the x-axis type from the first measurement's type, builds a waterfall or Campbell
        /// display from PlotMode, adds every plot as an overlay, then sets the z-axis and zoom.
        /// PlotMode is read here but never set, so it must already be WaterFall or Campbell,
        /// because display is used straight after.
        /// </summary>
        private Display UserHistoryDisplayInit(Hashtable sumList, ChartDriver water, ChartDriver campell, IScalarData data, bool tracking, bool speed)
        {
            Display display = null;
            // Only the first shown measurement decides the axis type for every overlay.
            MeasName measTypeEnum = Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.MeasNameEnum;
            Xtype selectedXtype = Xtype.AmpRPM;

            // Tracking switches the X, Y, P, Xc and Yc types from RPM-based to TM-based x-axes.
            // Ru, Cd and Ra always get their own band x-axis types. A type not listed keeps AmpRPM
            // and leaves VsMode as it was.
            switch (measTypeEnum)
            {
                case MeasName.X:
                case MeasName.Y:
                case MeasName.P:
                    Settings.VsMode = tracking ? PlotModel.VsModes.AmpTM : PlotModel.VsModes.AmpRPM;
                    selectedXtype = tracking ? Xtype.AmpTM : Xtype.AmpRPM;
                    break;
                case MeasName.Yc:
                    Settings.VsMode = tracking ? PlotModel.VsModes.UmTM : PlotModel.VsModes.UmRPM;
                    selectedXtype = tracking ? Xtype.UmTM : Xtype.UmRPM;
                    break;
                case MeasName.Xc:
                    Settings.VsMode = tracking ? PlotModel.VsModes.AmpTM : PlotModel.VsModes.AmpRPM;
                    selectedXtype = tracking ? Xtype.AmpTM : Xtype.AmpRPM;
                    break;
                case MeasName.Ru:
                    Settings.VsMode = PlotModel.VsModes.AmpRPM;
                    selectedXtype = Xtype.RU;
                    break;
                case MeasName.Cd:
                    Settings.VsMode = PlotModel.VsModes.AmpRPM;
                    selectedXtype = Xtype.CD;
                    break;
                case MeasName.Ra:
                    Settings.VsMode = PlotModel.VsModes.AmpRPM;
                    selectedXtype = Xtype.RA;
                    break;
            }
            // Unlike UserDisplayInit, the x resolution comes from PlotDisplay.Resolution for the
            // chosen type, not from Settings.PlotResolution.
            if (Settings.PlotMode == PlotModel.PlotModes.WaterFall)
            {
                display = new WaterfallDisplay(water, data,
                    Axis.CreateXaxis(selectedXtype, PlotDisplay.Resolution(selectedXtype)),
                    Settings.ShowMeasurements[0].Measurement);
            }
            else if (Settings.PlotMode == PlotModel.PlotModes.Campbell)
            {
                display = new CampbellDisplay(campell, data, Axis.CreateXaxis(selectedXtype, PlotDisplay.Resolution(selectedXtype)));
            }

            // Set once after construction, so it applies to whichever of the two displays was
            // built.
            display.XAxis.HZRatherThanCPM = Settings.HzRatherThanCpm;
            IDictionaryEnumerator graphEnumerator = sumList.GetEnumerator();
            while (graphEnumerator.MoveNext())
            {
                display.OverlayAdd(graphEnumerator.Key, (IScalarPlot)graphEnumerator.Value);
            }
            // speed is true only from ShowSpectrumHistorySpeed, matching the RPM binning done
            // there.
            if (speed)
            {
                display.ZAxis = new ZaxisRPM();
            }
            else
            {
                display.ZAxis = new ZaxisTime();
            }
            // Manual scaling uses the stored limits. Otherwise the view spans the X range of the
            // passed data.
            if (Settings.XAxisManualScaling)
                display.Zoom(Settings.XAxisMin, Settings.XAxisMax);
            else
                display.Zoom(data.MinX, data.MaxX);
            display.Refresh();
            return display;
        }

        /// <summary>
        /// Chooses PlotMode and x-axis type from the first measurement, writes both back into
        /// Settings, builds the matching display and adds every plot as an overlay. A type not
        /// listed in the first switch leaves PlotMode unchanged, so the second switch uses whatever
        /// mode was already stored.
        /// </summary>
        private Display UserDisplayInit(Hashtable sumList, ChartDriver chart, IScalarData data, bool tracking)
        {
            Display display = null;
            MeasName measTypeEnum = Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.MeasNameEnum;
            Xtype selectedXtype = Xtype.AmpRPM;
            switch (measTypeEnum)
            {
                case MeasName.X:
                case MeasName.Y:
                case MeasName.P:
                    // For X, Y and P measurements, the SafetySystem check on the measurement's
                    // plot key switches to cepstrum mode with an RPM axis and skips the tracking
                    // choice.
                    if (CompassData.SafetySystem(Settings.ShowMeasurements[0].Measurement.PlotKey))
                    {
                        Settings.VsMode = PlotModel.VsModes.AmpRPM;
                        selectedXtype = Xtype.AmpRPM;
                        Settings.PlotMode = PlotModel.PlotModes.CEPSTRUM;
                    }
                    else
                    {
                        Settings.VsMode = tracking ? PlotModel.VsModes.AmpTM : PlotModel.VsModes.AmpRPM;
                        selectedXtype = tracking ? Xtype.AmpTM : Xtype.AmpRPM;
                        Settings.PlotMode = PlotModel.PlotModes.Spectrum;
                    }
                    break;
                case MeasName.Yc:
                    Settings.VsMode = tracking ? PlotModel.VsModes.UmTM : PlotModel.VsModes.UmRPM;
                    selectedXtype = tracking ? Xtype.UmTM : Xtype.UmRPM;
                    Settings.PlotMode = PlotModel.PlotModes.Spectrum;
                    break;
                case MeasName.Xc:
                    Settings.VsMode = tracking ? PlotModel.VsModes.AmpTM : PlotModel.VsModes.AmpRPM;
                    selectedXtype = tracking ? Xtype.AmpTM : Xtype.AmpRPM;
                    Settings.PlotMode = PlotModel.PlotModes.Spectrum;
                    break;
                case MeasName.Ru:
                    Settings.VsMode = PlotModel.VsModes.AmpRPM;
                    selectedXtype = Xtype.RU;
                    Settings.PlotMode = PlotModel.PlotModes.RU;
                    break;
                case MeasName.Cd:
                    Settings.VsMode = PlotModel.VsModes.AmpRPM;
                    selectedXtype = Xtype.CD;
                    Settings.PlotMode = PlotModel.PlotModes.CD;
                    break;
                case MeasName.Ra:
                    Settings.VsMode = PlotModel.VsModes.AmpRPM;
                    selectedXtype = Xtype.RA;
                    Settings.PlotMode = PlotModel.PlotModes.RA;
                    break;
            }

            // Spectrum and cepstrum both use SpectrumDisplay. The Ru, Cd and Ra band types use
            // CPBDisplay. Resolution comes from Settings.PlotResolution in every case.
            switch (Settings.PlotMode)
            {
                case PlotModel.PlotModes.Spectrum:
                    display = new SpectrumDisplay(chart, data, Axis.CreateXaxis(selectedXtype, Settings.PlotResolution));
                    display.XAxis.HZRatherThanCPM = Settings.HzRatherThanCpm;
                    break;
                case PlotModel.PlotModes.RU:
                case PlotModel.PlotModes.CD:
                case PlotModel.PlotModes.RA:
                    display = new CPBDisplay(chart, data, Axis.CreateXaxis(selectedXtype, Settings.PlotResolution));
                    display.XAxis.HZRatherThanCPM = Settings.HzRatherThanCpm;
                    break;
                case PlotModel.PlotModes.CEPSTRUM:

                    display = new SpectrumDisplay(chart, data, Axis.CreateXaxis(selectedXtype, Settings.PlotResolution));
                    display.XAxis.HZRatherThanCPM = Settings.HzRatherThanCpm;
                    // Cepstrum mode alone stamps the display with the data's timestamp.
                    display.RequestTime = data.TimeStamp;
                    break;
            }
            // Every plot in the table is added, including hidden placeholders, which keep their
            // keys.
            IDictionaryEnumerator graphEnumerator = sumList.GetEnumerator();
            while (graphEnumerator.MoveNext())
            {
                display.OverlayAdd(graphEnumerator.Key, (IScalarPlot)graphEnumerator.Value);
            }

            if (Settings.XAxisManualScaling)
                display.Zoom(Settings.XAxisMin, Settings.XAxisMax);
            else
                display.Zoom(data.MinX, data.MaxX);
            display.Refresh();
            return display;
        }

        /// <summary>
        /// Builds a trend of one frequency band across the spectra history. Each of 60 bins, over
        /// speed or over time depending on the z-axis type, contributes at most one point: the
        /// band's root-sum-square amplitude from GetCutValue, plotted against the spectrum's speed
        /// or timestamp. The points form both the base data of an overlay display and, when the
        /// first plot entry has a "plot" extension, a scaled overlay plot.
        /// </summary>
        public Display ShowSliceAsTrend(ChartDriver driver, double from, double to, IScalarDataList spectra, IZaxis zaxis)
        {
            int displayResolution = PlotDisplay.Resolution(Xtype.AmpRunScalar);
            // An RPM z-axis gives speed bins and an RPM x-axis type. Any other z-axis gives time
            // bins.
            bool rpmScaling = zaxis is NorsaVex.Compass.Plot.Axes.ZaxisRPM;
            // Starts empty, so MinX, MaxX and List keep whatever defaults the wrapper has when no
            // points are added.
            ScalarDataWrapper localList = new ScalarDataWrapper(new EmptyCollection());
            IList scalarDataWrapperList = new ArrayList();
            IScalarPlot updatedSelectedPlot = null;
            IDictionaryEnumerator plotEnumerator = plotArray.GetEnumerator();
            Display display;
            if (plotEnumerator.MoveNext())
            {
                PlotExtension plotExtension = (PlotExtension)((ITreeElement)plotEnumerator.Key).GetExtension("plot");
                if (spectra != null)
                {
                    if (rpmScaling)
                    {
                        double maxRpm, minRpm;
                        GetMinMaxRPM(spectra, out minRpm, out maxRpm);
                        double rpmStep = (maxRpm - minRpm) / 60;
                        for (int i = 0; i < 60; i++)
                        {
                            double rpmValue = minRpm + i * rpmStep;
                            foreach (IScalarData iteratedItem in spectra)
                            {
                                // Besides the bin and time-window tests used in the history views,
                                // the entry needs a plot extension and loaded axis units, because
                                // the Hanning flag is read from those units.
                                if (plotExtension != null && iteratedItem.IsLoaded && ((IScalarPlot)plotEnumerator.Value).Axis.Units.IsLoaded && iteratedItem.Rpm >= rpmValue && iteratedItem.Rpm < (rpmValue + rpmStep) && Settings.DeltaUnixStartTime < UnixTime.FromDateTime(iteratedItem.TimeStamp) && UnixTime.FromDateTime(iteratedItem.TimeStamp) < Settings.DeltaUnixEndTime)
                                {
                                    // The same value fills the min, max and mean slots of the
                                    // point, so each point shows as a single value.
                                    MeasurementValue line = new MeasurementValue(GetCutValue(from, to, iteratedItem, ((IScalarPlot)plotEnumerator.Value).Axis.Units.IsHanning));
                                    scalarDataWrapperList.Add(new DefaultScalarPoint(iteratedItem.Rpm, line, line, line));
                                    break;
                                }
                            }
                        }

                        localList.List = scalarDataWrapperList;
                        localList.MaxX = maxRpm;
                        localList.MinX = minRpm;
                    }
                    else
                    {
                        // Same 60 time bins as ShowSpectrumHistory: each covers half a step on
                        // either side of its centre.
                        double timeStep = (Settings.DeltaUnixEndTime - Settings.DeltaUnixStartTime) / 60;
                        for (int i = 0; i < 60; i++)
                        {
                            double time = Settings.DeltaUnixStartTime + i * timeStep;
                            foreach (IScalarData iteratedItem in spectra)
                            {
                                if (plotExtension != null && iteratedItem.IsLoaded && ((IScalarPlot)plotEnumerator.Value).Axis.Units.IsLoaded && ((UnixTime.FromDateTime(iteratedItem.TimeStamp) > time - timeStep / 2) && (UnixTime.FromDateTime(iteratedItem.TimeStamp) <= time + timeStep / 2)))
                                {
                                    MeasurementValue line = new MeasurementValue(GetCutValue(from, to, iteratedItem, ((IScalarPlot)plotEnumerator.Value).Axis.Units.IsHanning));
                                    scalarDataWrapperList.Add(new DefaultScalarPoint(UnixTime.FromDateTime(iteratedItem.TimeStamp), line, line, line));
                                    break;
                                }
                            }
                        }

                        localList.List = scalarDataWrapperList;
                        localList.MaxX = Settings.DeltaUnixEndTime;
                        localList.MinX = Settings.DeltaUnixStartTime;
                    }
                }
                else
                {
                    // With no spectra, the list stays empty and the x range is not set.
                    localList.List = scalarDataWrapperList;
                }
                // The spacing spreads the x span over the display's point count. For example, an
                // RPM span of 980 to 3000 over 500 points gives 4.04 per point.
                localList.XResolution = (localList.MaxX - localList.MinX) / displayResolution;

                if (plotExtension != null)
                {
                    // The y-axis is sized from the trend points rather than from any spectrum, and
                    // is always given display number 0.
                    MinMaxComputer newComputer = new MinMaxComputer(localList);
                    IYaxis newYaxis = Axis.CreateYaxis(plotExtension.MeasType, ((IScalarPlot)plotEnumerator.Value).Axis.Units,
                    Settings.ScaleMode == PlotModel.ScaleModes.Fixed,
                    new ScaleSize(newComputer.MinValue, newComputer.MaxValue),
                    0, Settings.IsPlotVisible(plotEnumerator.Key as ITreeElement));
                    updatedSelectedPlot = new ScalarPlot(localList, newYaxis);
                    updatedSelectedPlot.Displayable = true;
                }
                else
                {
                    updatedSelectedPlot = new ScalarPlot(new EmptyCollection(), new Yaxis());
                    updatedSelectedPlot.ShowLimits = false;
                    updatedSelectedPlot.Displayable = false;
                }
            }
            else
            {
                localList.List = scalarDataWrapperList;
            }

            // The trend list is passed both as the display's base data and as the overlay's data,
            // and both use the same x-axis resolution.
            display = new OverLayDisplay(driver,
                    localList,
                    Axis.CreateXaxis(rpmScaling ? Xtype.Fullspektrum : Xtype.AmpRunScalar, displayResolution),
                    PlotModel.SmoothType.Exeption);
            // The request time is taken as the end of the settings' time window.
            display.RequestTime = UnixTime.ToDateTime(Settings.DeltaUnixEndTime);
            display.Zoom(localList.MinX, localList.MaxX);
            if (updatedSelectedPlot != null)
                display.OverlayAdd(updatedSelectedPlot, updatedSelectedPlot);
            display.Refresh();
            return display;
        }


        /// <summary>
        /// Returns the square root of the summed squared YMax values of points strictly inside the
        /// band, widened by half the data's x resolution on each side. Invalid points are skipped,
        /// and an empty band gives 0.
        /// </summary>
        public float GetCutValue(double from, double to, IScalarData data, bool hanning)
        {
            double value = 0;
            // Widening by half a resolution step takes in the point whose bin just touches a band
            // edge. For example, with resolution 2 the band 10 to 20 becomes (9, 21).
            from -= data.XResolution / 2;
            to += data.XResolution / 2;
            MeasurementType type;
            foreach (IScalarPoint point in data)
            {
                if (from < point.X && point.X < to)
                {
                    if (!point.YMax.Invalid)
                    {
                        // Summing squares adds power. Points with YMax 3 and 4 give 25, and the
                        // returned value is 5.
                        value = value + point.YMax.Value * point.YMax.Value;
                    }
                }
            }
            type = Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type;
            // With a Hanning window, for types that are neither cepstrum nor CPB, the summed power
            // is divided by 1.5. The example sum of 25 becomes about 16.67, which returns about
            // 4.08.
            if (!type.IsCepstrum && !type.IsCPB && hanning)
                value /= 1.5;
            return Convert.ToSingle(Math.Sqrt(value));
        }

        /// <summary>
        /// Used to get the min and max RPM from a list of IScalarData. Limit the results to a certain time period.
        /// </summary>
        private void GetMinMaxRPM(IScalarDataList spectra, out double minRpm, out double maxRpm)
        {
            // The starting values are the extreme doubles, so the first qualifying speed replaces
            // both.
            maxRpm = double.MinValue;
            minRpm = double.MaxValue;
            // For this type, the list's own Z range is taken as the speed range, with no time
            // filter.
            if (Settings.ShowMeasurements[0].Measurement.Id.Measurement.Type.IsRuAsCdAsSpectrum)
            {
                maxRpm = spectra.MaxZ;
                minRpm = spectra.MinZ;
            }
            else
            {
                foreach (IScalarData iteratedItem in spectra)
                {
                    double time = UnixTime.FromDateTime(iteratedItem.TimeStamp);
                    // Invalid speeds are skipped. The time window is inclusive here, whereas the
                    // binning loops test it strictly.
                    if (iteratedItem.Rpm != (float)MeasurementValue.InvalidValue && time <= Settings.DeltaUnixEndTime && time >= Settings.DeltaUnixStartTime)
                    {
                        if (iteratedItem.Rpm > maxRpm)
                        {
                            maxRpm = iteratedItem.Rpm;
                        }
                        if (iteratedItem.Rpm < minRpm)
                        {
                            minRpm = iteratedItem.Rpm;
                        }
                    }
                }
            }
            // Widens the range by 1 % at each end so the extreme speeds fall inside the bins. A
            // maximum of 2970 becomes 2999.7 and a minimum of 990 becomes about 980.2.
            maxRpm *= 1.01;
            minRpm /= 1.01;
        }
    }
}
