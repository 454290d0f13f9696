/*
 * Turns a hashtable of scalar plots into a ready display for a chart against time. Show walks
 * plotArray and keeps only entries whose key is a tree element with a "plot" extension and whose
 * plot data is loaded. For each kept entry it builds a fresh ScalarPlot with a Y axis scaled to
 * the data's minimum and maximum and stores it in SumList under the same key. UserDisplayInit then
 * picks the display class from the plot mode, zooms it to the delta time span, adds every SumList
 * plot as an overlay and refreshes it. SumList and reqTime carry state from Show into
 * UserDisplayInit.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.Plot.Displays;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// The data of a plot versus time: one scalar plot per loaded series of the plot table, put in
    /// the display the plot mode selects (the air gap's own when the chart has an air gap beside it),
    /// zoomed to the selected time span. The time counterpart of ProfileData (versus a selector) and
    /// ConstrainedTimeData (versus time under constraints).
    /// </summary>
    public class TimeData
    {
        /// <summary>
        /// Keys are expected to be tree elements and values scalar plots; entries of any other type
        /// are skipped by Show.
        /// </summary>
        private Hashtable plotArray;
        private PlotModel Settings;
        /// <summary>
        /// Stored by Show and handed to the display just before its refresh.
        /// </summary>
        private DateTime reqTime;

        public TimeData(Hashtable plotArray, PlotModel settings)
        {
            this.plotArray = plotArray;
            Settings = settings;
        }

        /// <summary>
        /// Only this constructor sets OrbitSensorAngles, which the ORBITPLOT mode passes to its
        /// display; with the two-argument constructor it stays null.
        /// </summary>
        public TimeData(Hashtable plotArray, PlotModel settings, PlotPhysicals phys) : this(plotArray, settings)
        {
            OrbitSensorAngles = new SensorAngles(settings, phys);
        }

        public SensorAngles OrbitSensorAngles { get; private set; }

        /// <summary>
        /// Book keeping return array, rebuilt on each Show
        /// </summary>
        public Hashtable SumList { get; private set; }

        public Display Show(ChartDriver driver, IScalarData plotData, DateTime requestTime)
        {
            // A new table on every call, so plots from an earlier Show are never carried over.
            SumList = new Hashtable();
            reqTime = requestTime;
            IDictionaryEnumerator et = plotArray.GetEnumerator();
            while (et.MoveNext())
            {
                ITreeElement meas = et.Key as ITreeElement;
                PlotExtension ext = meas == null ? null : meas.GetExtension("plot") as PlotExtension;
                IScalarPlot plot = et.Value as IScalarPlot;
                if (ext == null || plot == null || !plot.Data.IsLoaded)
                {
                    continue;
                }
                // The minimum and maximum are computed once and used both for the axis range and
                // for the Displayable check further down.
                MinMaxComputer minmax = new MinMaxComputer(plot.Data);
                // Auto scaling is asked for only when ScaleMode is AUTO; otherwise the manual
                // limits set below apply.
                IYaxis y = Axis.CreateYaxis(ext.MeasType,
                                            plot.Axis.Units,
                                            Settings.ScaleMode == PlotModel.ScaleModes.AUTO,
                                            new ScaleSize(minmax.MinValue, minmax.MaxValue),
                                            plot.Axis.DisplayNumber,
                                            Settings.IsPlotVisible(meas));
                y.Compensated = Settings.SlowRollVectorCompensation;
                ScalarPlot i = new ScalarPlot(plot.Data, y)
                {
                    ShowLimits = plot.ShowLimits,
                    Limits = plot.Limits,
                    ShowSnapShot = plot.ShowSnapShot,
                    RefPlot = plot.RefPlot
                };
                // A reference plot gets its own Y axis with the same type, units and display
                // number, but scaled to the range of the reference data.
                if (i.RefPlot != null)
                {
                    MinMaxComputer refMinmax = new MinMaxComputer(i.RefPlot.ReferenceData);
                    i.RefPlot.ReferenceSettings = Axis.CreateYaxis(ext.MeasType,
                                                                   plot.Axis.Units,
                                                                   Settings.ScaleMode == PlotModel.ScaleModes.AUTO,
                                                                   new ScaleSize(refMinmax.MinValue, refMinmax.MaxValue),
                                                                   plot.Axis.DisplayNumber,
                                                                   Settings.IsPlotVisible(meas));
                }
                // The manual scale settings come from the ShowMeasurements entry at the axis
                // display number, in the log or linear variant that matches the axis;
                // ManualOverride, ScaleMax and ScaleMin all use this same choice.
                i.ManualOverride = y.Log
                                       ? Settings.ShowMeasurements[y.DisplayNumber].ManualOverrideLog
                                       : Settings.ShowMeasurements[y.DisplayNumber].ManualOverrideLin;
                i.ScaleMax = y.Log
                                 ? Settings.ShowMeasurements[y.DisplayNumber].ScaleMaxLog
                                 : Settings.ShowMeasurements[y.DisplayNumber].ScaleMaxLin;
                i.ScaleMin = y.Log
                                 ? Settings.ShowMeasurements[y.DisplayNumber].ScaleMinLog
                                 : Settings.ShowMeasurements[y.DisplayNumber].ScaleMinLin;
                // If either extreme is invalid, the plot is still added but marked not
                // displayable. Example: a source with Displayable true and an invalid minimum
                // gives false.
                i.Displayable = plot.Displayable && !(minmax.MinValue.Invalid || minmax.MaxValue.Invalid);
                // The keys are those of plotArray, so each appears only once here.
                SumList.Add(et.Key, i);
            }
            return UserDisplayInit(driver, plotData);
        }

        /// <summary>The multi display of a plot, the air gap's own when the chart has an air gap beside it.</summary>
        internal static Display CreateMultiDisplay(ChartDriver driver, IScalarData data, IXaxis xAxis, PlotModel settings)
        {
            // The air gap variant also receives the EGT angles and the XY plot mode; the plain
            // multi display does not.
            return driver.AuxDriver is AirGap
                ? new AirGapMultiDisplay(driver, data, xAxis, settings.Smooth) { AngularPositions = settings.EGTAngles, PlotMode = settings.XYPlotMode }
                : new MultiDisplay(driver, data, xAxis, settings.Smooth);
        }

        private Display UserDisplayInit(ChartDriver driver, IScalarData plotData)
        {
            Display disp;
            // Unix times, labelled as date and time; the Time id, under which the cursors read them.
            IXaxis xAxis = new XaxisDateTime(Settings.PlotResolution) { Id = Xtype.Time };
            switch (Settings.PlotMode)
            {
                case PlotModel.PlotModes.OVERLAY:
                    // The overlay mode makes the same air gap choice as CreateMultiDisplay, only
                    // with overlay display classes.
                    disp = driver.AuxDriver is AirGap
                        ? new AirGapOverlayDisplay(driver, plotData, xAxis, Settings.Smooth) { AngularPositions = Settings.EGTAngles, PlotMode = Settings.XYPlotMode }
                        : new OverLayDisplay(driver, plotData, xAxis, Settings.Smooth);
                    break;
                case PlotModel.PlotModes.VECTORPLOT:
                    disp = new VectorDisplay(driver, plotData, xAxis, Settings.Smooth);
                    break;
                case PlotModel.PlotModes.ORBITPLOT:
                    disp = new ShaftCenterlineDisplay(driver, plotData, xAxis, OrbitSensorAngles);
                    break;
                case PlotModel.PlotModes.EGTPLOT:
                    disp = new EGTDisplay(driver, plotData, xAxis);
                    (disp as EGTDisplay).PlotMode = Settings.XYPlotMode;
                    break;
                case PlotModel.PlotModes.THREED:
                    // The 3D display does not use the date-time axis built above; it gets its own
                    // time axis at S3DResolution and no smoothing.
                    disp = new S3DDisplay(driver, plotData, Axis.CreateXaxis(Xtype.Time, Settings.S3DResolution));
                    break;
                case PlotModel.PlotModes.ONLINE:
                    disp = new OnlineVectorDisplay(driver, plotData, xAxis, Settings.Smooth);
                    break;
                default:
                    // Every mode not listed, including the normal one, gets the multi display.
                    disp = CreateMultiDisplay(driver, plotData, xAxis, Settings);
                    break;
            }
            // Zooms to the settings' delta Unix start and end times before the plots are added.
            disp.Zoom(Settings.DeltaUnixStartTime, Settings.DeltaUnixEndTime);
            // Each plot is added under its original plotArray key.
            IDictionaryEnumerator et = SumList.GetEnumerator();
            while (et.MoveNext())
            {
                disp.OverlayAdd(et.Key, et.Value as IScalarPlot);
            }
            // The EGT display gets its angles only after the overlays are added, whereas the air
            // gap displays get them at construction.
            if (disp is EGTDisplay)
            {
                (disp as EGTDisplay).AngularPositions = Settings.EGTAngles;
            }
            // The request time is set just before Refresh, so the refresh sees it.
            disp.RequestTime = reqTime;
            disp.Refresh();
            return disp;
        }
    }
}
