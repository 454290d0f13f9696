/*
 * Resamples a window of scalar measurements onto an evenly spaced plot grid, and builds a chart
 * setup that shows orbit overlays as paired Y-channel and X-channel panes. Smooth takes the
 * samples whose X lies strictly between two bounds and holds the last value across invalid
 * readings. It then drops repeated X values and fits a linear, Akima or cubic spline, evaluated at
 * xAxis.PlotPoints grid positions, while reporting where the data and each valid run fall on that
 * grid. PolarPoint turns a magnitude and an angle in degrees into Cartesian coordinates.
 * DualTimeMultiDisplay.Refresh gathers point lists per overlay, then calls PrepareCurveSetup to
 * create curves, chart Y axes and panes, and only then loads the setup into the chart driver; both
 * methods share the plotserie and axisIndex counters that Refresh resets to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using ChartFX.WinForms;

using NorsaVex.Compass;

namespace NorsaVex.Compass.Plot.Displays {
    /// <summary>
    /// Holds one resampling request. Start, Lenght and Spans are 0, 0 and an empty list until
    /// Compute runs, and every Compute call replaces them.
    /// </summary>
    class Smooth {
        DataModel.IScalarData data;
        /// <summary>
        /// Bounds of the open X interval that selects samples; fromMeasIndex is also the origin of
        /// the plot grid and the difference sets its spacing.
        /// </summary>
        double fromMeasIndex;
        double toMeasIndex;
        IXaxis xAxis;
        /// <summary>
        /// Index of the first grid point inside the resampled data's X range, exposed as Start;
        /// SmoothenedLenght counts those grid points.
        /// </summary>
        int SmoothenedStart;
        int SmoothenedLenght;
        /// <summary>
        /// One { first grid index, grid point count } pair per valid run, built by
        /// TranslateSpanInPlotFrame and exposed as Spans.
        /// </summary>
        List<int[]> SmoothValidSpans;
        /// <summary>
        /// Picks the interpolation in Compute; None or any unlisted value leaves the one-element
        /// default output.
        /// </summary>
        NorsaVex.Compass.DataModel.Plot.PlotModel.SmoothType smoothType;

        /// <summary>
        /// Only stores the arguments, so data is read when Compute runs, not here.
        /// </summary>
        public Smooth(double fromMeasIndex, double toMeasIndex, DataModel.IScalarData data, IXaxis xAxis, DataModel.Plot.PlotModel.SmoothType smoothType) {
            this.data = data;
            this.fromMeasIndex = fromMeasIndex;
            this.toMeasIndex = toMeasIndex;
            this.xAxis = xAxis;
            // Smooth
            SmoothenedStart = 0;
            SmoothenedLenght = 0;
            SmoothValidSpans = new List<int[]>();
            this.smoothType = smoothType;
        }

        /// <summary>
        /// Setters are private, so only Compute changes these results.
        /// </summary>
        public int Start
        {
            get { return SmoothenedStart; }
            private set { SmoothenedStart = value; }
        }

        public int Lenght
        {
            get { return SmoothenedLenght; }
            private set { SmoothenedLenght = value; }
        }

        public List<int[]> Spans
        {
            get { return SmoothValidSpans; }
            private set { SmoothValidSpans = value; }
        }

        /// <summary>
        /// Returns runs of measurement indices split at invalid values. Each run is { start, length
        /// } and excludes the invalid point that ends it. xstart and xlen cover the whole stretch
        /// inside the open interval (fromMeasIndex, toMeasIndex), starting at the first valid
        /// value.
        /// </summary>
        private List<int[]> FindSpan(out int xstart, out int xlen) {
            xstart = 0;
            xlen = 0;
            List<int[]> ySpans = new List<int[]>();
            int ystart = 0;
            int ylen = 0;
            for (int i = 0; i < data.Count; i++) {
                // The X stretch counts every in-range point from the first valid one onward,
                // invalid points included, so DataSplit later receives one stretch that covers all
                // runs.
                if (i < data.Count && xstart + xlen - 1 < i
                    && data[i].X < toMeasIndex && data[i].X > fromMeasIndex
                    ) {
                    // A leading invalid point is skipped, so neither the stretch nor a run ever
                    // starts on an invalid value.
                    if (!(xlen == 0 && data[i].YLast == DataModel.MeasurementValue.InvalidValue)) {
                        if (xlen == 0) {
                            xstart = i;
                        }
                        xlen++;
                    }
                }

                if (i < data.Count && ystart + ylen - 1 < i
                    && data[i].X < toMeasIndex && data[i].X > fromMeasIndex
                    ) {
                    if (!(ylen == 0 && data[i].YLast == DataModel.MeasurementValue.InvalidValue)) {
                        if (ylen == 0) {
                            ystart = i;
                        }
                        ylen++;
                        if (data[i].YLast == DataModel.MeasurementValue.InvalidValue) {
                            ySpans.Add(new int[] { ystart, ylen - 1 });
                            ystart = 0;
                            ylen = 0;
                        }
                    }

                }
            }
            // The trailing run is always added, even when empty, in which case it is {0, 0};
            // TranslateSpanInPlotFrame skips that pair.
            ySpans.Add(new int[] { ystart, ylen });
            return ySpans;
        }

        /// <summary>
        /// Maps the data range and each valid run from measurement X values to plot-grid indices,
        /// where grid point i sits at fromMeasIndex + i * step. Xdata is the stretch copied by
        /// DataSplit, while inner_spans hold indices into data itself.
        /// </summary>
        private List<int[]> TranslateSpanInPlotFrame(double[] Xdata, List<int[]> inner_spans, out int startInPlot, out int lengthInPlot) {
            // A zero-width window uses width 1.0, so step is never 0. Example: from 0 to 100 with
            // 50 PlotPoints gives step 2.
            double step = ((toMeasIndex - fromMeasIndex == 0) ? 1.0 : toMeasIndex - fromMeasIndex) / Convert.ToDouble(xAxis.PlotPoints);
            List<int[]> outer_spans = new List<int[]>();
            startInPlot = 0;
            lengthInPlot = 0;
            for (int i = 0; i < xAxis.PlotPoints; i++) {
                // Counts grid points inside the closed range from the first to the last copied X.
                // Continuing the example, data from X 10 to 30 covers grid points 5 through 15, so
                // start 5 and length 11.
                if (fromMeasIndex + i * step >= Xdata[0]
                    && fromMeasIndex + i * step <= Xdata[Xdata.Length - 1]) {
                    if (startInPlot == 0) {
                        startInPlot = i;
                    }
                    lengthInPlot++;
                    }
            }
            foreach (int[] span in inner_spans) {
                // {0, 0} is the empty trailing run from FindSpan.
                if (span[0] != 0 || span[1] != 0) {
                    int SpanStartIndex = span[0];
                    // span[0] + span[1] is the index just past the run, which is the invalid point
                    // that closed it; it is clamped to the last data index when the run reaches
                    // the end of data.
                    int SpanStopIndex = (SpanStartIndex + span[1] < data.Count) ? SpanStartIndex + span[1] : data.Count - 1;
                    int new_span0 = 0;
                    int new_span1 = 0;
                    for (int i = 0; i < xAxis.PlotPoints; i++) {
                        // A grid point belongs to the run when its X is at or after the run's
                        // first sample and before the stop sample's X, and the loop ends at the
                        // first grid point at or past that X. Example: with step 2 from 0, a run
                        // from X 10 up to a stop at X 16 gets grid points 5, 6 and 7, so {5, 3}.
                        if (fromMeasIndex + i * step >= data[SpanStartIndex].X && fromMeasIndex + i * step < data[SpanStopIndex].X) {
                            if (new_span0 == 0) {
                                new_span0 = i;
                            }
                            new_span1++;
                            
                        } 
                        else if (fromMeasIndex + i * step >= data[SpanStopIndex].X) {
                            break;
                        }
                    }
                    outer_spans.Add(new int[] { new_span0, new_span1 });
                }
            }

            return outer_spans;
        }

        /// <summary>
        /// Copies xSpanLen consecutive samples starting at xSpanStart into plain arrays for the
        /// spline builders, narrowing each Y through float.
        /// </summary>
        private void DataSplit(int xSpanStart, int xSpanLen, out double[] Xdata, out double[] Ydata) {
            Xdata = new double[xSpanLen];
            Ydata = new double[xSpanLen];
            for (int i = xSpanStart; i < xSpanStart + xSpanLen; i++) {
                Xdata[(i - xSpanStart)] = data[i].X;
                // An invalid Y takes the previous slot's value, so gaps are bridged with a flat
                // hold; only an invalid first sample keeps InvalidValue. Example: Y 4, I, I, 7
                // becomes 4, 4, 4, 7.
                if (data[i].YLast != DataModel.MeasurementValue.InvalidValue) {
                    Ydata[(i - xSpanStart)] = (float)data[i].YLast;
                } else {
                    if (i > xSpanStart) {
                        Ydata[(i - xSpanStart)] = Ydata[(i - xSpanStart) - 1];
                    } else {
                        Ydata[(i - xSpanStart)] = (float)DataModel.MeasurementValue.InvalidValue;
                    }
                }
            }

        }

        /// <summary>
        /// Evaluates a spline through Xdata and Ydata at every grid position, including positions
        /// outside the data range; Start and Lenght from Compute mark which grid points lie inside
        /// it. More than five points use an Akima spline, two to five use ALGLIB's cubic
        /// conversion, and with fewer every value stays 0.
        /// </summary>
        private double[] DataCubicInterpolation(double[] Xdata, double[] Ydata) {
            double step = ((toMeasIndex - fromMeasIndex == 0) ? 1.0 : toMeasIndex - fromMeasIndex) / Convert.ToDouble(xAxis.PlotPoints);
            double[] xpoints = new double[xAxis.PlotPoints];
            double[] ypoints = new double[xAxis.PlotPoints];
            for (int i = 0; i < xAxis.PlotPoints; i++) {
                xpoints[i] = this.fromMeasIndex + i * step;
            }
            if (Xdata.Length > 5) {
                alglib.spline1dinterpolant spline;
                alglib.spline1dbuildakima(Xdata, Ydata, out spline);
                for (int i = 0; i < ypoints.Length; i++) {
                    ypoints[i] = alglib.spline1dcalc(spline, xpoints[i]);
                }
            } else if (Xdata.Length > 1) {
                alglib.spline1dconvcubic(Xdata, Ydata, xpoints, ref ypoints);
            }
            return ypoints;
        }

        private double[] DataSimplePoints(double[] Xdata, double[] Ydata) {
            double step = ((toMeasIndex - fromMeasIndex == 0) ? 1.0 : toMeasIndex - fromMeasIndex) / Convert.ToDouble(xAxis.PlotPoints);
            double[] ypoints = new double[xAxis.PlotPoints];
            int i = 0;
            for (int j = 0; j < xAxis.PlotPoints; j++) {
                ypoints[j] = (float)(new DataModel.MeasurementValue((float)DataModel.MeasurementValue.InvalidValue));
                if (i < Xdata.Length && (Xdata[i] < fromMeasIndex + j * step)) {
                    ypoints[j] = Ydata[i];
                    i++;
                }
            }
            return ypoints;
        }

        /// <summary>
        /// Uses the same grid as the cubic path but with a piecewise linear spline; with fewer than
        /// two points every grid value stays 0.
        /// </summary>
        private double[] DataLinearInterpolation(double[] Xdata, double[] Ydata) {
            double step = ((toMeasIndex - fromMeasIndex == 0) ? 1.0 : toMeasIndex - fromMeasIndex) / Convert.ToDouble(xAxis.PlotPoints);
            double[] xpoints = new double[xAxis.PlotPoints];
            double[] ypoints = new double[xAxis.PlotPoints];
            for (int i = 0; i < xAxis.PlotPoints; i++) {
                xpoints[i] = this.fromMeasIndex + i * step;
            }
            if (Xdata.Length > 1) {
                alglib.spline1dinterpolant spline;
                alglib.spline1dbuildlinear(Xdata, Ydata, out spline);
                for (int i = 0; i < ypoints.Length; i++) {
                    ypoints[i] = alglib.spline1dcalc(spline, xpoints[i]);
                }
            }

            return ypoints;
        }


        
        /// <summary>
        /// Runs FindSpan, DataSplit, TranslateSpanInPlotFrame, duplicate-X removal and the chosen
        /// interpolation in that order. Cubic and Linear return xAxis.PlotPoints values; None, any
        /// other type, or fewer than two in-range points from the first valid one return a single
        /// zero.
        /// </summary>
        public double[] Compute() {
            int xSpanStart = 0;
            int xSpanLen = 0;
            List<int[]> inner_ySpans = FindSpan(out xSpanStart, out xSpanLen); // find valid spans on X axis
            double[] output = new double[1];
            // Reset before the size check, so a call that finds too few points leaves 0, 0 and an
            // empty list instead of the previous call's results.
            Start = 0;
            Lenght = 0;
            Spans = new List<int[]>();

            //smooth & translate
            if (xSpanLen > 1) {
                // These arrays are replaced by the ones DataSplit creates through its out
                // parameters.
                double[] Xdata = new double[xSpanLen];
                double[] Ydata = new double[xSpanLen];
                DataSplit(xSpanStart, xSpanLen, out Xdata, out Ydata); //data as array of doubles
                
                int startInPlot = 0;
                int lengthInPlot = 0;
                Spans = TranslateSpanInPlotFrame(Xdata, inner_ySpans, out startInPlot, out lengthInPlot); //define start and length of spans inside the plot, must be before getting rid of overlapping points
                Start = startInPlot;
                Lenght = lengthInPlot;

                // get rid of overlapping points - for alglib
                List<double> newXdata = new List<double>();
                List<double> newYdata = new List<double>();
                int datacount = Xdata.Length;
                // ALGLIB spline builders need distinct X values, so a point is kept only when the
                // next X differs. The final sample has no next X and is always kept.
                for (int i = 0; i < datacount; i++) {
                    if (i == datacount - 1 || Xdata[i] != Xdata[i + 1]) {
                        newXdata.Add(Xdata[i]);
                        newYdata.Add(Ydata[i]);
                    }
                }
                // Example: X 1, 2, 2, 3 keeps indices 0, 2 and 3, so the second Y at X 2 is the
                // one used.
                Xdata = newXdata.ToArray();
                Ydata = newYdata.ToArray();

                // For None and unlisted types, Start, Lenght and Spans are still set above while
                // output stays the one-element default.
                switch (this.smoothType) {
                    case NorsaVex.Compass.DataModel.Plot.PlotModel.SmoothType.None: {
                            // skip smoothing
                            break;
                        }
                    case NorsaVex.Compass.DataModel.Plot.PlotModel.SmoothType.Cubic: {
                            // cubic interpolation
                            output = DataCubicInterpolation(Xdata, Ydata);
                            break;
                        }
                    case NorsaVex.Compass.DataModel.Plot.PlotModel.SmoothType.Linear: {
                            // linear interpolation
                            output = DataLinearInterpolation(Xdata, Ydata);
                            break;
                        }
                    default: {
                            // skip smoothing
                            break;
                        }
                }

            }
            return output;
        }



    }

    /// <summary>
    /// Converts polar input, with the angle in degrees, to Cartesian X and Y once at construction
    /// and then only stores the result. Example: magnitude 2 at 90 degrees gives X close to 0 and Y
    /// 2.
    /// </summary>
    class PolarPoint {
        private double x;
        private double y;
        public PolarPoint(double magnitude, double angle) {
            this.x = magnitude * Math.Cos(angle * Math.PI / 180.0);
            this.y = magnitude * Math.Sin(angle * Math.PI / 180.0);
        }
        public double X {
            get { return this.x; }
        }
        public double Y {
            get { return this.y; }
        }
    }

    /// <summary>
    /// Orbit display that gives each overlay a Y-channel pane followed by an X-channel pane, each
    /// with an optional snapshot curve.
    /// </summary>
    public class DualTimeMultiDisplay: DualTimeDisplay {
        /// <summary>
        /// Next free chart Y-axis index. PrepareCurveSetup takes two per overlay, so Refresh resets
        /// it before every setup pass.
        /// </summary>
        private int axisIndex = 0;

        public DualTimeMultiDisplay(ChartDriver driver, DataModel.IScalarData source, IXaxis xAxis, SensorAngles angles) : base(driver, source, xAxis, angles) { }

        /// <summary>
        /// Rebuilds everything from scratch: point lists first, then the curve and pane setup, then
        /// driver loading, followed by pane titles, plot data and the orbit window.
        /// </summary>
        public override void Refresh() {
            
            InitPlotData();
            overlayPoints.Clear();
            MainSetup.Curves.Clear();
            MainSetup.Panes.Clear();
            plotserie = 0;
            axisIndex = 0;
            // For a displayable overlay the lists go into overlayPoints in this order: Y data, Y
            // snapshot or dummy, X data, X snapshot or dummy, the same order in which
            // PrepareCurveSetup numbers the curves.
            for (int i = 0; i < overlays.Count; i++) {
                IDictionaryEnumerator overLayEnum = GetOverLayFromDisplayIndex(i);

                if ((overLayEnum != null) 
                    && ((IOrbitPlot)overLayEnum.Value).Displayable) { // orbit channel YorbitX
                    // Snapshot curves are added only when the overlay shows a snapshot, has a
                    // reference plot and is displayable.
                    bool drawSnapshot = ((IOrbitPlot)overLayEnum.Value).ShowSnapShot && ((IOrbitPlot)overLayEnum.Value).RefPlot != null && ((IOrbitPlot)overLayEnum.Value).Displayable;
                    UpdateDataSource(((IOrbitPlot)overLayEnum.Value));
                    // The Y channel is read from the range plotresolution to 2 * plotresolution,
                    // while the X channel below uses 0 to plotresolution.
                    ArrayList points = GetCurvePoints(plotresolution, 2 * plotresolution, ((IOrbitPlot)overLayEnum.Value).Data); // Y
                    overlayPoints.Add(points);
                    orbitDataListY.Add(points);
                    if (drawSnapshot) {
                        points = GetCurvePoints(plotresolution, 2 * plotresolution, ((IOrbitPlot)overLayEnum.Value).RefPlot.ReferenceData); // Snapshot of Y
                        overlayPoints.Add(points);
                        snapshotDataY.Add(points);
                    } else if (overlays.Count == 1) {
                        // creating a dummy points for charFX (another axis must also be displayed)  
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                        orbitDataListY.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                    }
                    points = GetCurvePoints(0, plotresolution, ((IOrbitPlot)overLayEnum.Value).Data); // X
                    overlayPoints.Add(points);
                    orbitDataListX.Add(points);

                    if (drawSnapshot) {
                        overlayPoints.Add(GetCurvePoints(0, plotresolution, ((IOrbitPlot)overLayEnum.Value).RefPlot.ReferenceData)); // Snapshot of X
                        snapshotDataX.Add(GetCurvePoints(0, plotresolution, ((IOrbitPlot)overLayEnum.Value).RefPlot.ReferenceData));
                    } else if (overlays.Count == 1) {
                        // creating a dummy points for charFX (another axis must also be displayed)
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                        orbitDataListX.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                    }
                } else {
                        // A missing or hidden overlay still adds empty Y and X lists, so every
                        // overlay contributes one entry to orbitDataListY and to orbitDataListX.
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                        orbitDataListY.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                        orbitDataListX.Add(GetCurvePoints(XFrom, XTo, new DataModel.EmptyCollection(XFrom, XTo, plotresolution)));
                }   
                
            }

            // PrepareCurveSetup relies on plotserie and axisIndex having been reset to 0 above.
            PrepareCurveSetup();
            MainSetup.xaxis = XAxis;
            driver.Setup = MainSetup;
            driver.LoadSetup();

            foreach (IPane pane in MainSetup.Panes) {
                // Panes are added in Y, X pairs, so an even paneIndex is titled as the Y channel
                // and an odd one as the X channel.
                int XY = pane.PaneSetup.paneIndex % 2;
                driver.SetPaneAnnotationNoGridlines(1 // normal curves
                    , pane.PaneSetup.paneIndex, XY == 0 ? TextRepository.Instance.GetText("Plot.OrbitYChannel.Text") : TextRepository.Instance.GetText("Plot.OrbitXChannel.Text"));
            }
            
            driver.PlotdataArray = (ArrayList)chartFXData;
            driver.AdjustYAxisEnds();
            driver.ColorPlotSection(0, 0, XAxis.PlotPoints, Color.Empty);
            RefreshOrbitWindow();
        }


        /// <summary>
        /// Adds curves, chart Y axes and panes for each overlay that has an enumerator, advancing
        /// plotserie once per curve and axisIndex by two per overlay.
        /// </summary>
        private void PrepareCurveSetup() {
            for (int i = 0; i < overlays.Count; i++) {
                IDictionaryEnumerator overLayEnum = GetOverLayFromDisplayIndex(i);
                if (overLayEnum != null) {
                    bool drawSnapshot = ((IOrbitPlot)overLayEnum.Value).ShowSnapShot && (((IOrbitPlot)overLayEnum.Value).RefPlot != null && ((IOrbitPlot)overLayEnum.Value).Displayable);;
                    IYaxis YaxisYChannel = ((IOrbitPlot)overLayEnum.Value).YaxisYChannel;
                    IYaxis YaxisXChannel = ((IOrbitPlot)overLayEnum.Value).YaxisXChannel;
                    // Manual scaling applies the same ScaleMin to ScaleMax range to both channels
                    // of the overlay.
                    if (((IOrbitPlot)overLayEnum.Value).ManualOverride) {
                        YaxisYChannel.ManualOverride = true;
                        YaxisYChannel.Size = new DataModel.ScaleSize(((IOrbitPlot)overLayEnum.Value).ScaleMin, ((IOrbitPlot)overLayEnum.Value).ScaleMax);
                        YaxisXChannel.ManualOverride = true;
                        YaxisXChannel.Size = new DataModel.ScaleSize(((IOrbitPlot)overLayEnum.Value).ScaleMin, ((IOrbitPlot)overLayEnum.Value).ScaleMax);
                    }

                    // With several overlays both channels of overlay i share one measurement
                    // color; with a single overlay the Y and X channels get separate colors.
                    YaxisYChannel.CurveColor = overlays.Count > 1 ? GetMeasurementColor(i) : GetXYColor(i, true);
                    YaxisXChannel.CurveColor = overlays.Count > 1 ? GetMeasurementColor(i) : GetXYColor(i, false);

                    // Each overlay takes two consecutive chart Y axes, first for Y and then for X.
                    // Refresh resets the field to 0 before the overlays are set up.
                    int axisIndexY = axisIndex++;
                    int axisIndexX = axisIndex;

                    YaxisYChannel.PreferedChartYaxis = axisIndexY;
                    DefineOverlayChartYaxis(YaxisYChannel);

                    YaxisXChannel.PreferedChartYaxis = axisIndexX;
                    DefineOverlayChartYaxis(YaxisXChannel);
                    axisIndex++;

                    bool plotVisible = IsPlotVisible((DataModel.ITreeElement)overLayEnum.Key);

                    // Per overlay, curves are numbered in this order: Y line, then a dummy when
                    // there is one overlay and no snapshot, then the Y snapshot, after which the X
                    // channel repeats the pattern. Example: one overlay without a snapshot yields
                    // curves 0 to 3.
                    PlotSerieSettingEx serie = new PlotSerieSettingEx(YaxisYChannel.CurveColor, 0) {
                        curveindex = plotserie++,
                        gallery = Gallery.Lines,
                        visible = plotVisible
                    }; // orbit channel YorbitX
                    MainSetup.Curves.Add(new Curve(serie));

                    if (overlays.Count == 1 && !drawSnapshot) {
                        serie = new PlotSerieSettingEx(CompassColor.Ok, 0) {
                            curveindex = plotserie++,
                            visible = plotVisible
                        }; // orbit channel YorbitX
                        MainSetup.Curves.Add(new Curve(serie));
                    }

                    if (drawSnapshot) {
                        // Snapshot is the part of the graph. It's done if the exist flag in Snapshot exist and it's true
                        serie = new PlotSerieSettingEx(CompassColor.Ok, 0) {
                            curveindex = plotserie++,
                            visible = plotVisible
                        }; // orbit channel YorbitX
                        MainSetup.Curves.Add(new Curve(serie));

                        ((IOrbitPlot)overLayEnum.Value).RefPlot.ReferenceSettings.PreferedChartYaxis = axisIndexY;
                        // The Y snapshot is plotted against the Y channel's chart axis.
                        DefineOverlayChartYaxis(((IOrbitPlot)overLayEnum.Value).RefPlot.ReferenceSettings);

                        IYaxis SnapshotYaxis = ((IOrbitPlot)overLayEnum.Value).RefPlot.ReferenceSettings;
                        // A copy of the snapshot axis with the same measurement, units, log flag
                        // and size is placed on the X channel's chart axis for the X snapshot.
                        IYaxis Snapshot2ndYaxis = Axis.CreateYaxis(SnapshotYaxis.Meas, SnapshotYaxis.Units, SnapshotYaxis.Log, SnapshotYaxis.Size, 0, plotVisible);
                        Snapshot2ndYaxis.PreferedChartYaxis = axisIndexX;
                        DefineOverlayChartYaxis(Snapshot2ndYaxis);
                    }

                    serie = new PlotSerieSettingEx(YaxisXChannel.CurveColor, 0) {
                        curveindex = plotserie++,
                        gallery = Gallery.Lines,
                        visible = plotVisible
                    }; // orbit channel YorbitX
                    MainSetup.Curves.Add(new Curve(serie));

                    if (overlays.Count == 1 && !drawSnapshot) {
                        serie = new PlotSerieSettingEx(CompassColor.Ok, 0) {
                            curveindex = plotserie++,
                            visible = plotVisible
                        }; // orbit channel YorbitX
                        MainSetup.Curves.Add(new Curve(serie));
                    }
                    if (drawSnapshot) {
                        serie = new PlotSerieSettingEx(CompassColor.Ok, 0) {
                            curveindex = plotserie++,
                            visible = plotVisible
                        }; // orbit channel YorbitX
                        MainSetup.Curves.Add(new Curve(serie));
                    }

                    // With a single overlay the panes are fixed, Y from 0 to 2 and X from 2 to 4,
                    // matching the two curves each channel received above.
                    if (overlays.Count == 1) {
                        ChartPane pane = new ChartPane(new PaneSetting(0,2,YaxisYChannel));
                        MainSetup.Panes.Add(pane);
                        pane = new ChartPane(new PaneSetting(2, 4,YaxisXChannel) {paneIndex = 1 });
                        MainSetup.Panes.Add(pane);
                    } else {
                        // Otherwise each pane starts where the last one ended, with width 1, or 2
                        // with a snapshot, which equals the channel's curve count. Example: two
                        // overlays, the second with a snapshot, give Y 0-1, X 1-2, Y 2-4 and X
                        // 4-6.
                        int paneStart = MainSetup.Panes.Count == 0 ? 0 : MainSetup.Panes[MainSetup.Panes.Count - 1].PaneSetup.end; // for first pane start from 0
                        int paneEnd;
                        PaneSetting setting;
                        if (!drawSnapshot) {
                            paneEnd = paneStart + 1; // data and ref
                            setting = new PaneSetting(paneStart, paneEnd, YaxisYChannel) { paneIndex = MainSetup.Panes.Count };
                        } else {
                            paneEnd = paneStart + 2; // data and ref
                            setting = new PaneSetting(paneStart, paneEnd, YaxisYChannel) { paneIndex = MainSetup.Panes.Count };
                        }
                        ChartPane pane = new ChartPane(setting);
                        MainSetup.Panes.Add(pane);

                        paneStart = MainSetup.Panes[MainSetup.Panes.Count - 1].PaneSetup.end;
                        if (!drawSnapshot) {
                            paneEnd = paneStart + 1; // data and snapshot
                            setting = new PaneSetting(paneStart, paneEnd, YaxisXChannel) { paneIndex = MainSetup.Panes.Count };
                        } else {
                            paneEnd = paneStart + 2; // data and snapshot
                            setting = new PaneSetting(paneStart, paneEnd, YaxisXChannel) { paneIndex = MainSetup.Panes.Count };
                        }
                        pane = new ChartPane(setting);
                        MainSetup.Panes.Add(pane);
                    }
                }
            }
        }
    }
}
