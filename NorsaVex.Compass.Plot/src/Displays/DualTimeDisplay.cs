/*
 * Shows each overlay measurement's two channels as time plots in two stacked panes, with the Y
 * channel on top and the X channel below. It also plots the same channels against each other,
 * rotated by the sensor angles, as an orbit in the auxiliary chart. Each measurement's data holds
 * both channels in one series: samples from 0 to plotresolution are the X channel, and samples
 * from plotresolution to twice that are the Y channel. Refresh drives the whole flow, and the
 * cursor and section methods read the point lists it fills by overlay index, so they need a prior
 * Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.Plot.Axes;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using ChartFX.WinForms.DataProcessor;
using NorsaVex.Compass.DataCollector;

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// Overlay entries are read with their key as an ITreeElement and their value as an IOrbitPlot,
    /// and are always looked up by their axis display number through GetOverLayFromDisplayIndex,
    /// never by dictionary order.
    /// </summary>
    public class DualTimeDisplay : Display
    {
        #region Members
        /// <summary>
        /// Turns selections of the combined channel series into curve points and answers index and
        /// value lookups for cursor readouts; both GetCurvePoints overloads delegate to it.
        /// </summary>
        private DutDisplayAlgorithms calculator;
        /// <summary>
        /// Source of the two sensor angles used to rotate every X/Y pair in the orbit chart and to
        /// draw the two angle markers.
        /// </summary>
        protected SensorAngles sensorAngles;
        /// <summary>
        /// One entry per display index, filled by Refresh, with entry i pairing with
        /// orbitDataListX[i] when the orbit is drawn. With a single overlay and no snapshot, an
        /// empty series follows the real one so the list matches the extra curve PrepareCurveSetup
        /// adds.
        /// </summary>
        protected IList orbitDataListY;
        protected IList orbitDataListX;
        /// <summary>
        /// Reference snapshot points for each overlay that shows one; the charts use only the first
        /// entry.
        /// </summary>
        protected IList snapshotDataY;
        protected IList snapshotDataX;
        #endregion
        #region Constructor

        /// <summary>
        /// The main setup is a multi-pane chart for the two channel panes, and the aux setup is an
        /// XY orbit chart.
        /// </summary>
        public DualTimeDisplay(ChartDriver driver, IScalarData source, IXaxis xAxis, SensorAngles angles)
            : base(driver, source, xAxis)
        {
            this.sensorAngles = angles;
            commonAxis = new ArrayList();
            definedAxis = new SortedList();
            InitPlotData();
            this.MainSetup = new ChartSetup(DisplayDriverType.Multi);
            driver.Init();
            // Unlike the overlay display, the auxiliary driver is required here: it is initialized
            // without a null check and then cast to Orbit to load its background image.
            driver.AuxDriver.Init();
            ((Orbit)driver.AuxDriver).LoadBackgroundImage();
            this.AuxSetup = new XYChartSetup(DisplayDriverType.Orbit);
            calculator = new DutDisplayAlgorithms();
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Replaces the four lists with new empty ones instead of clearing them; it runs in the
        /// constructor, at the start of Refresh and inside PrepareCurveSetup, so the lists only
        /// ever hold data from the current refresh.
        /// </summary>
        protected void InitPlotData()
        {
            orbitDataListY = new ArrayList();
            orbitDataListX = new ArrayList();
            snapshotDataY = new ArrayList();
            snapshotDataX = new ArrayList();
        }

        /// <summary>
        /// The measurement is ignored; the first common axis is returned, which Refresh also treats
        /// as the Y-channel pane axis, or null when no axis has been defined yet.
        /// </summary>
        public override IYaxis GetYAxis(ITreeElement measurement)
        {
            if (commonAxis.Count > 0)
            {
                return commonAxis[0] as IYaxis;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first common axis with the given preference, 0 for Y-channel axes and 1 for
        /// X-channel axes as PrepareCurveSetup assigns them, or null when none matches.
        /// </summary>
        public IYaxis GetYAxis(int preferedChartYaxis)
        {
            return commonAxis.Cast<IYaxis>().FirstOrDefault(yaxis => yaxis.PreferedChartYaxis == preferedChartYaxis);
        }

        /// <summary>
        /// Splits one combined series into its two channels, first the X channel from 0 to
        /// plotresolution, then the Y channel from plotresolution to twice that. With
        /// plotresolution 512, the ranges are 0–512 and 512–1024.
        /// </summary>
        public List<IScalarData> GetDualTimeToExport(IScalarData scalarData)
        {
            List<IScalarData> returnValues = new List<IScalarData>() {DutDisplayAlgorithms.GetSelection(0, plotresolution, scalarData), 
                                                DutDisplayAlgorithms.GetSelection(plotresolution, 2 * plotresolution, scalarData)
                                             };
            return returnValues;
        }

        public override void Refresh()
        {
            InitPlotData();
            List<ICurve> yCurves;
            List<ICurve> xCurves;
            ICurve ySnapshotCurve;
            ICurve xSnapshotCurve;

            // Defines the axes and returns the regular curves; snapshot curves come back
            // separately so they can be placed after all regular curves of their pane.
            PrepareCurveSetup(out yCurves, out xCurves, out ySnapshotCurve, out xSnapshotCurve);

            // Walks display indexes rather than dictionary entries, so list position i stays tied
            // to display number i even when an overlay is missing or hidden.
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);

                if (de != null && ((IOrbitPlot)de.Value).Displayable)
                {
                    // Points CILsource at this plot's data before anything else, because
                    // GetXvalue, XFrom and XTo below are derived from it.
                    UpdateDataSource((IOrbitPlot)de.Value);

                    // The Y channel is the second half of the combined series.
                    orbitDataListY.Add(GetCurvePoints(plotresolution, 2 * plotresolution, ((IOrbitPlot)de.Value).Data));
                    bool isSnapShotVisible = ((IOrbitPlot)de.Value).ShowSnapShot && ((IOrbitPlot)de.Value).RefPlot != null &&
                                                ((IOrbitPlot)de.Value).Displayable;
                    if (isSnapShotVisible)
                    {
                        snapshotDataY.Add(GetCurvePoints(plotresolution, 2 * plotresolution, ((IOrbitPlot)de.Value).RefPlot.ReferenceData));
                    }
                    else if (overlays.Count == 1)
                    {
                        // With a single overlay and no snapshot, PrepareCurveSetup adds an extra
                        // C1 curve to each pane, and this empty series fills it so curves and
                        // point series stay aligned.
                        orbitDataListY.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, this.plotresolution)));
                    }
                    // The X channel is the first half of the combined series.
                    orbitDataListX.Add(GetCurvePoints(0, plotresolution, ((IOrbitPlot)de.Value).Data));
                    if (isSnapShotVisible)
                    {
                        snapshotDataX.Add(GetCurvePoints(0, plotresolution, ((IOrbitPlot)de.Value).RefPlot.ReferenceData));
                    }
                    else if (overlays.Count == 1)
                    {
                        orbitDataListX.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, this.plotresolution)));
                    }
                }
                else
                {
                    // Placeholders keep one Y and one X entry per display index, spanning XFrom to
                    // XTo as last set by UpdateDataSource, so later lookups by index i stay valid.
                    orbitDataListY.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, this.plotresolution)));
                    orbitDataListX.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, this.plotresolution)));
                }
            }

            // Curve indexes are renumbered in the order the series are added to overlayPoints
            // below: Y curves, Y snapshot, X curves, X snapshot. With two overlays and a snapshot,
            // this gives Y 0–1, Y snapshot 2, X 3–4 and X snapshot 5, replacing the indexes
            // PrepareCurveSetup gave them.
            int plotSerieIndex = 0;
            if (ySnapshotCurve != null)
                yCurves.Add(ySnapshotCurve);
            foreach (ICurve ycurve in yCurves)
            {
                ycurve.Setup.curveindex = plotSerieIndex;
                plotSerieIndex++;
            }

            this.MainSetup.Curves.Clear();
            this.MainSetup.Curves.AddRange(yCurves);

            if (xSnapshotCurve != null)
                xCurves.Add(xSnapshotCurve);

            foreach (ICurve xcurve in xCurves)
            {
                xcurve.Setup.curveindex = plotSerieIndex;
                plotSerieIndex++;
            }

            this.MainSetup.Curves.AddRange(xCurves);

            //two panes y and x
            this.MainSetup.Panes.Clear();
            // Panes are built only when at least two axes exist; the first two common axes become
            // the Y and X pane axes. With 3 Y curves and 3 X curves, pane 0 is given curve range
            // 0–3 and pane 1 range 3–6.
            if (commonAxis.Count >= 2)
            {
                var yaxis = (IYaxis)commonAxis[0];
                var xaxis = (IYaxis)commonAxis[1];
                ChartPane ychartpane = new ChartPane(new PaneSetting(0, yCurves.Count, yaxis) { paneIndex = 0 });
                this.MainSetup.Panes.Add(ychartpane);
                ychartpane = new ChartPane(new PaneSetting(yCurves.Count, yCurves.Count + xCurves.Count, xaxis) { paneIndex = 1 });
                this.MainSetup.Panes.Add(ychartpane);
            }

            // Series order here must match the curve indexes assigned above, because chartFXData
            // sends these series right after the x labels.
            this.overlayPoints.Clear();
            this.overlayPoints.AddRange(orbitDataListY);
            if (snapshotDataY.Count > 0)
                overlayPoints.Add(snapshotDataY[0]);
            this.overlayPoints.AddRange(orbitDataListX);
            if (snapshotDataX.Count > 0)
                overlayPoints.Add(snapshotDataX[0]);

            this.MainSetup.xaxis = this.XAxis;
            driver.Setup = this.MainSetup;
            driver.LoadSetup();
            // chartFXData reads CILsource, which at this point belongs to the last overlay that
            // UpdateDataSource processed.
            driver.PlotdataArray = ((ArrayList)chartFXData);
            driver.SetPaneAnnotationNoGridlines(1, 0, TextRepository.Instance.GetText("Plot.OrbitYChannel.Text"));
            driver.SetPaneAnnotationNoGridlines(1, 1, TextRepository.Instance.GetText("Plot.OrbitXChannel.Text"));

            driver.ColorPlotSection(0, 0, XAxis.PlotPoints, Color.Empty);

            // The orbit chart is rebuilt last because it reads the common axes and orbit lists
            // filled above.
            RefreshOrbitWindow();
        }

        /// <summary>
        /// This is a side effect shared by many methods: it repoints CILsource, XFrom, XTo and
        /// source at the given plot. GetXvalue returns 0 for an out-of-range index, so data shorter
        /// than plotresolution samples leaves XTo at 0.
        /// </summary>
        protected void UpdateDataSource(IOrbitPlot plot)
        {
            this.CILsource = plot.Data;
            XFrom = GetXvalue(0);
            XTo = GetXvalue(plotresolution - 1);

            source = GetSelection(GetXvalue(0), GetXvalue(plotresolution - 1), CILsource);

        }

        /// <summary>
        /// Draws only samples pos1 through pos2 of each overlay's rotated orbit; indexes past
        /// either list are skipped, so pos2 may exceed the data length. Series are appended in
        /// RefreshOrbitWindow's curve order: each overlay's X and Y, the angle2 and angle1 markers,
        /// then the snapshot.
        /// </summary>
        public virtual void ShowSectionInOrbitWindow(int pos1, int pos2)
        {
            ArrayList plotXY = new ArrayList();

            // These angles are used as returned, whether or not TryGetSensorAngles reports
            // success.
            double angle1, angle2;
            sensorAngles.TryGetSensorAngles(out angle1, out angle2);

            for (int i = 0; i < overlays.Count; i++)
            {
                IList rotatedValues = PlotRotationUtility.GetRotatedValues((IList)orbitDataListX[i], (IList) orbitDataListY[i], angle1, angle2);

                ArrayList X = (ArrayList)rotatedValues[0];
                ArrayList Y = (ArrayList)rotatedValues[1];
                ArrayList XPositive = new ArrayList();
                ArrayList YPositive = new ArrayList();

                for (int j = pos1; j <= pos2; j++)
                {
                    if (j < X.Count && j < Y.Count)
                    {
                        XPositive.Add(X[j]);
                        YPositive.Add(Y[j]);
                    }
                }
                plotXY.Add(XPositive);
                plotXY.Add(YPositive);
            }

            // Marker length follows the maximum of the orbit axis that RefreshOrbitWindow set, so
            // markers are added only once that axis exists.
            if (AuxSetup.yaxes != null && AuxSetup.yaxes.Count > 0)
            {
                var axis = AuxSetup.yaxes[0];
                foreach (IList pair in GetMarker(axis.Size.Max, angle2))
                {
                    plotXY.Add(pair);
                }

                foreach (IList pair in GetMarker(axis.Size.Max, angle1))
                {
                    plotXY.Add(pair);
                }
            }

            // When there is no snapshot, two empty lists still fill the snapshot curve's slot so
            // the series count matches the curves.
            if (snapshotDataX.Count > 0)
            {
                foreach (IList pair in PlotRotationUtility.GetRotatedValues((IList)snapshotDataX[0], (IList)snapshotDataY[0], angle1, angle2))
                {
                    plotXY.Add(pair);
                }
            }
            else
            {
                plotXY.Add(new ArrayList());
                plotXY.Add(new ArrayList());
            }

            driver.AuxDriver.PlotdataArray = plotXY;

            driver.AuxDriver.ReformatXaxis();
        }

        /// <summary>
        /// Builds one orbit scale that covers every common axis and is symmetric about zero. The
        /// union of all ranges, for example −2 to 5, is mirrored to −5 to 5, and the same axis is
        /// used horizontally so both directions share one scale.
        /// </summary>
        protected void RefreshOrbitWindow()
        {
            // With no axes defined, the orbit chart is left as it was.
            if (commonAxis.Count == 0) return;
            IYaxis widestAxis = (IYaxis)this.commonAxis[0];
            for (int i = 1; i < this.commonAxis.Count; i++)
            {
                IYaxis leftAxis = (IYaxis)this.commonAxis[i];
                // An axis replaces the current one only if it is strictly wider at both ends; its
                // caption then becomes the orbit chart title.
                if (leftAxis.Size.Min < widestAxis.Size.Min && leftAxis.Size.Max > widestAxis.Size.Max)
                {
                    widestAxis = leftAxis;
                }
            }
            YaxisDC yaxis = new YaxisDC();
            if (this.commonAxis.Count > 0)
            {
                yaxis.CopyFrom(widestAxis);
            }

            foreach (IYaxis axis in this.commonAxis)
            {
                yaxis.Size = new ScaleSize(Math.Min(axis.Size.Min, yaxis.Size.Min), Math.Max(axis.Size.Max, yaxis.Size.Max));
            }

            yaxis.Size = new ScaleSize(Math.Min(-yaxis.Size.Max, yaxis.Size.Min), Math.Max(-yaxis.Size.Min, yaxis.Size.Max));

            // The caption is cleared on the copied axis because the widest axis's caption is shown
            // as the plot title instead.
            yaxis.CaptionText = "";


            driver.AuxDriver.SetTitleSettings(1, new TitleSettings(new Font("Tahoma", 8f),
                                                                Color.FromKnownColor(KnownColor.Black),
                                                                DockArea.Top, StringAlignment.Near, StringAlignment.Center));
            driver.AuxDriver.SetPlotTitle(1, widestAxis.CaptionText);
            AuxSetup.yaxes.Clear();
            AuxSetup.Curves.Clear();
            AuxSetup.yaxes.Add(yaxis);
            ((XYChartSetup)AuxSetup).HorisontalAxis = yaxis;

            //key = Measurement, value = OrbitPlot
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);
                bool isVisible = false;
                int displayNumber = i;
                if (de != null)
                {
                    isVisible = IsPlotVisible((ITreeElement)de.Key);
                    if (de.Value != null && ((IOrbitPlot)de.Value).Axis != null)
                    {
                        displayNumber = ((IOrbitPlot)de.Value).Axis.DisplayNumber;
                    }
                }

                var ps = new PlotSerieSettingEx(GetMeasurementColor(displayNumber), 0, Gallery.Lines)
                {
                    curveindex = i,
                    Border = 1,
                    visible = isVisible
                };
                AuxSetup.Curves.Add(new Curve(ps));
            }

            // Each crosshair and the snapshot curve takes the current curve count as its index, so
            // indexes continue right after the overlay curves. The snapshot curve is visible only
            // when snapshot data exists.
            var ycrosshair = new PlotSerieSettingEx(CompassColor.C2, 0) { curveindex = AuxSetup.Curves.Count, lineWidth = 5 };
            AuxSetup.Curves.Add(new Curve(ycrosshair));

            var xcrosshair = new PlotSerieSettingEx(CompassColor.C3, 0) { curveindex = AuxSetup.Curves.Count, lineWidth = 5 };
            AuxSetup.Curves.Add(new Curve(xcrosshair));

            var si = new PlotSerieSettingEx(CompassColor.Ok, 0) { curveindex = AuxSetup.Curves.Count, Border = 1, visible = snapshotDataY.Count > 0 };

            AuxSetup.Curves.Add(new Curve(si));
            driver.AuxDriver.Setup = this.AuxSetup;

            driver.AuxDriver.LoadSetup();
            // Coordinates are assembled in the same order as the curves just defined: overlay
            // pairs, angle2 marker, angle1 marker, snapshot.
            ArrayList allCoordinates = new ArrayList();

            double angle1, angle2;
            sensorAngles.TryGetSensorAngles(out angle1, out angle2);

            for (int i = 0; i < this.overlays.Count; i++)
            {
                IList rotatedValues = PlotRotationUtility.GetRotatedValues((IList)orbitDataListX[i], (IList) orbitDataListY[i], angle1, angle2);
                foreach (IList coordsPair in rotatedValues)
                {
                    allCoordinates.Add(coordsPair);
                }
            }

            foreach (IList coordsPair in this.GetMarker(yaxis.Size.Max, angle2))
            {
                allCoordinates.Add(coordsPair);
            }

            foreach (IList coordsPair in GetMarker(yaxis.Size.Max, angle1))
            {
                allCoordinates.Add(coordsPair);
            }

            if (snapshotDataX.Count > 0)
            {
                foreach (IList coordsPair in PlotRotationUtility.GetRotatedValues((IList)snapshotDataX[0], (IList)snapshotDataY[0], angle1, angle2))
                {
                    allCoordinates.Add(coordsPair);
                }
            }
            else
            {
                allCoordinates.Add(new ArrayList());
                allCoordinates.Add(new ArrayList());
            }

            this.driver.AuxDriver.PlotdataArray = allCoordinates;
            this.driver.AuxDriver.ReformatXaxis();
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Selects by X value range, for example the XFrom to XTo span of the empty placeholders,
        /// before converting to curve points.
        /// </summary>
        protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
        {
            var selectedData = GetSelection(fromIndex, toIndex, data);

            return calculator.GetCurvePoints(selectedData, xAxis);
        }

        /// <summary>
        /// Takes sample index bounds and lets the calculator cut the range itself.
        /// </summary>
        protected ArrayList GetCurvePoints(int fromIndex, int toIndex, IScalarData data)
        {
            return calculator.GetCurvePoints(fromIndex, toIndex, data, this.xAxis);
        }

        #endregion
        #region override of base

        /// <summary>
        /// Returns the X of the sample at the rounded index, or 0 without data. The rounded check
        /// matters because Convert.ToInt32 rounds: with 10 samples, index 9.6 passes the first test
        /// but rounds to 10.
        /// </summary>
        public override double GetXvalue(double index)
        {
            if (CILsource != null && index < CILsource.Count && index >= 0 && Convert.ToInt32(index) < CILsource.Count)
                return CILsource[Convert.ToInt32(index)].X;
            else
                return 0;
        }
        
        /// <summary>
        /// Every path through the loop body returns, so the method only looks up the overlay at
        /// display index measIdx and repoints CILsource to it. It returns 0 when there are no
        /// overlays, no overlay at that index, or that overlay is not displayable.
        /// </summary>
        public double GetXvalueMulti(double index, int measIdx)
        {
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(measIdx);
                if (de != null && ((IOrbitPlot) de.Value).Displayable)
                {
                    UpdateDataSource((IOrbitPlot)de.Value);
                    if (CILsource != null && index < CILsource.Count && index >= 0)
                        return CILsource[Convert.ToInt32(index)].X;
                    else
                        return 0;
                }
                return 0;
            }
            return 0;
        }

        
        /// <summary>
        /// Uses the same bounds checks as GetXvalue and returns an empty string when the index has
        /// no sample.
        /// </summary>
        public override string GetXLabel(double index)
        {
            if (CILsource != null && index < CILsource.Count && index >= 0 && Convert.ToInt32(index) < CILsource.Count)
                return XAxis.GetXLabel(CILsource[Convert.ToInt32(index)].X);
            else
                return string.Empty;
        }

        /// <summary>
        /// The index only gates the output; the label is the source's RPM formatted as a whole
        /// number, so 1499.6 gives "1500".
        /// </summary>
        public string GetRPMLabel(double index)
        {
            if (CILsource != null && index < CILsource.Count && index >= 0)
                return CILsource.Rpm.ToString("#####0");
            else
                return string.Empty;
        }

        /// <summary>
        /// The result depends on CILsource and source, so it answers for whichever plot
        /// UpdateDataSource last selected.
        /// </summary>
        public override double GetXIndexFromValue(double value)
        {
            if (calculator != null && CILsource != null)
                return (calculator.GetXIndexFromValue(value, CILsource, source, this.cilsteps));
            else
                return 0;
        }

        public override SortedList GetOverlayValues(double index)
        {
            return GetOverlayValues(index, false);
        }

        /// <summary>
        /// Each visible overlay adds a Y entry and an X entry, plus an ABS entry when withAbsValue
        /// is set, keyed from 0 in order. Two visible overlays with absolute values give keys 0–5,
        /// and hidden overlays add nothing, so later keys shift down.
        /// </summary>
        public SortedList GetOverlayValues(double index, bool withAbsValue)
        {
            ArrayList overlayStrings = new ArrayList();

            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);
                if (de != null)
                {
                    IOrbitPlot plot = (IOrbitPlot)de.Value;

                    if (IsPlotVisible((ITreeElement)de.Key))
                    {
                        int displayNumber = i;

                        if (plot.Data.Count == 0 || (index < plot.Data.MinX && index > plot.Data.MaxX) || !plot.Displayable 
                                                |  (plot.Data is EmptyCollection))
                        {
                            // CursorString is a value type here, since it is used without
                            // construction, so each Add boxes a separate copy and reusing cs with
                            // another color leaves earlier entries unchanged.
                            CursorString cs;
                            cs.col = plot.YaxisYChannel.CurveColor;
                            cs.text = TextRepository.Instance.GetText("Plot.NoData.Text");
                            overlayStrings.Add(cs);
                            cs.col = plot.YaxisXChannel.CurveColor;
                            overlayStrings.Add(cs);
                            if (withAbsValue)
                            {
                                if (plot.Axis != null)
                                {
                                    displayNumber = plot.Axis.DisplayNumber;
                                }

                                cs.col = GetMeasurementColor(displayNumber);
                                overlayStrings.Add(cs);
                            }
                        }
                        else if (index >= plot.Data.MinX && index <= plot.Data.MaxX)
                        {
                            // Repoints the data source so the calculator reads this plot's
                            // samples.
                            UpdateDataSource(plot);
                            IScalarPoint yvalue = (calculator.GetYValue(index, CILsource, this.source, this.cilsteps, plotresolution));
                            CursorString cs = plot.Axis.GetCursorReadOut(yvalue);
                            cs.text = withAbsValue? "Y:\t\t" + cs.text : cs.text;
                            cs.col = plot.YaxisYChannel.CurveColor;
                            overlayStrings.Add(cs);

                            IScalarPoint xvalue = calculator.GetXValue(index, CILsource, this.source, this.cilsteps);

                            cs = plot.Axis.GetCursorReadOut(xvalue);
                            cs.text = withAbsValue ? "X:\t\t" + cs.text : cs.text;
                            cs.col = plot.YaxisXChannel.CurveColor;
                            overlayStrings.Add(cs);
                            if (withAbsValue)
                            {
                                // The absolute readout combines the Y and X values; in this branch
                                // displayNumber is still the overlay's position i.
                                cs = plot.Axis.GetCursorReadOutAbsolut(yvalue, xvalue, GetMeasurementColor(displayNumber));
                                cs.text = "ABS:\t\t" + cs.text;
                                overlayStrings.Add(cs);
                            }
                        }
                        else
                        {
                            // The same placeholder is added once per entry so the count per
                            // overlay matches the other branches.
                            CursorString dummyCS = new CursorString();
                            dummyCS.col = plot.Axis.CurveColor;
                            dummyCS.text = " - ";
                            overlayStrings.Add(dummyCS);
                            overlayStrings.Add(dummyCS);
                            if (withAbsValue)
                            {
                                overlayStrings.Add(dummyCS);
                            }
                        }
                    }
                }
            }

            SortedList result = new SortedList();
            for (int i = 0; i < overlayStrings.Count; i++)
            {
                result.Add(i, overlayStrings[i]);
            }
            return result;
        }

        /// <summary>
        /// Produces plain strings, Y then X, for every overlay found, whether visible or not. The
        /// two strings live outside the loop, so an overlay whose index lies outside its data
        /// repeats the previous overlay's values, or the invalid-value text if none came before.
        /// </summary>
        public override SortedList GetOverlayValuesWU(double index)
        {
            ArrayList overlayStrings = new ArrayList();
            string yvalues = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
            string xvalues = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);
                if (de != null)
                {
                    IOrbitPlot plot = (IOrbitPlot)de.Value;
                    UpdateDataSource(plot);
                    if (index >= plot.Data.MinX && index <= plot.Data.MaxX)
                    {
                        IScalarPoint yvalue = (calculator.GetYValue(index, CILsource, this.source, this.cilsteps, plotresolution));

                        IScalarPoint xvalue = calculator.GetXValue(index, CILsource, this.source, this.cilsteps);

                        // With no valid minimum or maximum, the last value's own text is used. A
                        // range such as 1.2 to 3.4 gives "1.2;3.4", formatted in the current
                        // culture. Otherwise the single value comes from the last sample, or from
                        // the minimum when the last is invalid.
                        if ((yvalue.YMin.Invalid) && (yvalue.YMax.Invalid))
                        {
                            yvalues = yvalue.YLast.ToString();
                        }
                        else if (yvalue.YMin != yvalue.YMax)
                        {
                            yvalues = string.Format("{0};{1}", Convert.ToString(yvalue.YMin.Value), Convert.ToString(yvalue.YMax.Value));
                        }
                        else if (yvalue.YLast.Invalid)
                        {
                            yvalues = Convert.ToString(yvalue.YMin.Value);
                        }
                        else
                        {
                            yvalues = Convert.ToString(yvalue.YLast.Value);
                        }

                        if ((xvalue.YMin.Invalid) && (xvalue.YMax.Invalid))
                        {
                            xvalues = xvalue.YLast.ToString();
                        }
                        else if (xvalue.YMin != xvalue.YMax)
                        {
                            xvalues = string.Format("{0};{1}", Convert.ToString(xvalue.YMin.Value), Convert.ToString(xvalue.YMax.Value));
                        }
                        else if (xvalue.YLast.Invalid)
                        {
                            xvalues = Convert.ToString(xvalue.YMin.Value);
                        }
                        else
                        {
                            xvalues = Convert.ToString(xvalue.YLast.Value);
                        }
                    }

                    overlayStrings.Add(yvalues);
                    overlayStrings.Add(xvalues);
                }
            }
            SortedList result = new SortedList();
            for (int i = 0; i < overlayStrings.Count; i++)
            {
                result.Add(i, overlayStrings[i]);
            }
            return result;
        }

        /// <summary>
        /// The output lists hold one rotated point per overlay that has data at the position;
        /// overlays out of range or with too few points are skipped, so entries need not line up
        /// with display indexes.
        /// </summary>
        public void GetCursorValues(double position, out ArrayList yvalues, out ArrayList xvalues)
        {
            yvalues = new ArrayList();
            xvalues = new ArrayList();
            double angle1, angle2;
            sensorAngles.TryGetSensorAngles(out angle1, out angle2);
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);
                if (de != null)
                {
                    IOrbitPlot plot = (IOrbitPlot)de.Value;
                    UpdateDataSource(plot);
                    if (position >= plot.Data.MinX && position <= plot.Data.MaxX)
                    {
                        // GetXIndexFromValue is evaluated after UpdateDataSource, so the index is
                        // computed against this plot's data.
                        int plotPosition = Convert.ToInt32(GetXIndexFromValue(position));
                        IList rotatedValues = PlotRotationUtility.GetRotatedValues((IList)orbitDataListX[i], (IList) orbitDataListY[i], angle1, angle2);
                        var orbitDataX = (ArrayList)rotatedValues[0];
                        var orbitDataY = (ArrayList)rotatedValues[1];
                        if ((orbitDataX.Count > plotPosition) && (orbitDataY.Count > plotPosition))
                        {
                            xvalues.Add(orbitDataX[plotPosition]);
                            yvalues.Add(orbitDataY[plotPosition]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rounds the calculator's fractional index to the nearest sample.
        /// </summary>
        public override int GetDataIndex(double index)
        {
            return Convert.ToInt32(GetXIndexFromValue(index));
        }

        #endregion override of base

        #region Abstract Overrides

        /// <summary>
        /// the ChartFX data
        /// </summary>
        internal override IList chartFXData
        {
            // The first series is the X labels of the current CILsource, followed by every overlay
            // series in the order Refresh put them in overlayPoints; without a source it is empty.
            get
            {
                if (CILsource == null)
                {
                    return new ArrayList();
                }

                var arrData = new ArrayList { XAxis.GetXLabels(CILsource) };

                foreach (IList data in this.overlayPoints)
                {
                    arrData.Add(data);
                }
                return arrData;
            }
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Fixed colors per overlay position: Y uses C2, C4, C6 and C8, while X uses C3, C5, C7 and
        /// C9, and both fall back to Ok beyond position 3. PrepareCurveSetup calls it only for a
        /// single overlay, giving C2 and C3, the same colors as the orbit crosshairs.
        /// </summary>
        protected Color GetXYColor(int i, Boolean isY)
        {
            if (isY)
            {
                switch (i)
                {
                    case 0:
                        return CompassColor.C2;
                    case 1:
                        return CompassColor.C4;
                    case 2:
                        return CompassColor.C6;
                    case 3:
                        return CompassColor.C8;
                    default:
                        return CompassColor.Ok;
                }
            }
            else
            {
                switch (i)
                {
                    case 0:
                        return CompassColor.C3;
                    case 1:
                        return CompassColor.C5;
                    case 2:
                        return CompassColor.C7;
                    case 3:
                        return CompassColor.C9;
                    default:
                        return CompassColor.Ok;
                }
            }
        }

        /// <summary>
        /// For each display index, adds a Y curve and an X curve, together with the axes they need.
        /// A missing overlay, or one whose axis has no units, gets a hidden C1 placeholder in both
        /// panes plus a blank axis pair. Curve indexes taken from plotserie here are replaced later
        /// in Refresh.
        /// </summary>
        private void PrepareCurveSetup(out List<ICurve> yCurves, out List<ICurve> xCurves, out ICurve ySnapshotCurve, out ICurve xSnapshotCurve)
        {
            yCurves = new List<ICurve>();
            xCurves = new List<ICurve>();
            ySnapshotCurve = null;
            xSnapshotCurve = null;
            InitPlotData();
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);
                if (((IOrbitPlot)de?.Value)?.Axis.Units == null)
                {
                    var ps = new PlotSerieSettingEx(CompassColor.C1, 0)
                    {
                        curveindex = plotserie++,
                        gallery = Gallery.Lines,
                        visible = false
                    };
                    yCurves.Add(new Curve(ps));
                    xCurves.Add(new Curve(ps));
                    CreateDefaultAxis();
                }
                else
                {
                    var displayNumber = ((IOrbitPlot)de.Value).Axis != null ? ((IOrbitPlot)de.Value).Axis.DisplayNumber : i;
                    var isSnapShotVisible = ((IOrbitPlot)de.Value).ShowSnapShot && ((IOrbitPlot)de.Value).RefPlot != null &&
                                            ((IOrbitPlot)de.Value).Displayable;

                    if (((IOrbitPlot)de.Value).Axis.Units.IsLoaded)
                    {
                        IYaxis yAxis = ((IOrbitPlot)de.Value).YaxisYChannel;
                        IYaxis xAxis = ((IOrbitPlot)de.Value).YaxisXChannel;
                        // Manual scaling applies the plot's single ScaleMin–ScaleMax range to both
                        // channel axes, so the two panes share one scale.
                        if (((IOrbitPlot)de.Value).ManualOverride)
                        {
                            yAxis.ManualOverride = true;
                            yAxis.Size = new ScaleSize(((IOrbitPlot)de.Value).ScaleMin, ((IOrbitPlot)de.Value).ScaleMax);
                            xAxis.ManualOverride = true;
                            xAxis.Size = new ScaleSize(((IOrbitPlot)de.Value).ScaleMin, ((IOrbitPlot)de.Value).ScaleMax);

                        }

                        // With several overlays, both channels take the measurement's color; with
                        // one overlay, the channels get distinct colors so they can be told apart.
                        yAxis.CurveColor = overlays.Count > 1 ? GetMeasurementColor(displayNumber) : GetXYColor(i, true);
                        xAxis.CurveColor = overlays.Count > 1 ? GetMeasurementColor(displayNumber) : GetXYColor(i, false);

                        // Preference 0 marks the Y-channel axis and 1 the X-channel axis;
                        // GetYAxis(int) and the pane setup rely on this split.
                        yAxis.PreferedChartYaxis = 0;
                        DefineOverlayChartYaxis(yAxis);

                        xAxis.PreferedChartYaxis = 1;
                        DefineOverlayChartYaxis(xAxis);

                        var isVisible = IsPlotVisible((ITreeElement)de.Key);
                        var ps = new PlotSerieSettingEx(yAxis.CurveColor, 0) { curveindex = plotserie++, gallery = Gallery.Lines, visible = isVisible };
                        yCurves.Add(new Curve(ps));

                        // A single overlay without a snapshot gets an extra curve per pane, which
                        // Refresh fills with an empty series.
                        if (overlays.Count == 1 && !isSnapShotVisible)
                        {
                            ps = new PlotSerieSettingEx(CompassColor.C1, 0) { curveindex = plotserie++, visible = isVisible };
                            yCurves.Add(new Curve(ps));
                        }

                        // The snapshot's reference settings become a Y-pane axis, and an axis
                        // created from them with preference 1 serves the X pane, so snapshot
                        // curves in both panes have a scale.
                        if (isSnapShotVisible)
                        {
                            ps = new PlotSerieSettingEx(CompassColor.Ok, 0) { curveindex = plotserie++, visible = isVisible };
                            ySnapshotCurve = new Curve(ps);

                            ((IOrbitPlot)de.Value).RefPlot.ReferenceSettings.PreferedChartYaxis = 0;
                            this.DefineOverlayChartYaxis(((IOrbitPlot)de.Value).RefPlot.ReferenceSettings);

                            var axis = ((IOrbitPlot)de.Value).RefPlot.ReferenceSettings;

                            IYaxis yaxis2 = Axis.CreateYaxis(axis.Meas, axis.Units, axis.Log, axis.Size, 0, isVisible);
                            yaxis2.PreferedChartYaxis = 1;
                            this.DefineOverlayChartYaxis(yaxis2);
                        }

                        ps = new PlotSerieSettingEx(xAxis.CurveColor, 0) { curveindex = plotserie++, gallery = Gallery.Lines, visible = isVisible };
                        xCurves.Add(new Curve(ps));

                        if (overlays.Count == 1 && !isSnapShotVisible)
                        {
                            ps = new PlotSerieSettingEx(CompassColor.C1, 0) { curveindex = plotserie++, visible = isVisible };
                            xCurves.Add(new Curve(ps));
                        }

                        if (isSnapShotVisible)
                        {
                            ps = new PlotSerieSettingEx(CompassColor.Ok, 0) { curveindex = plotserie++, visible = isVisible };
                            xSnapshotCurve = new Curve(ps);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Registers one blank axis for each pane so both panes have an axis even when no overlay
        /// has loaded units.
        /// </summary>
        private void CreateDefaultAxis()
        {
            IYaxis yaxis = new YaxisDC();
            IYaxis yaxis1 = new YaxisDC();
            yaxis.PreferedChartYaxis = 0;
            DefineOverlayChartYaxis(yaxis);
            yaxis1.PreferedChartYaxis = 1;
            DefineOverlayChartYaxis(yaxis1);
        }

        /// <summary>
        /// Linear scan comparing each overlay's axis display number with the index. It returns the
        /// enumerator positioned on the match so callers read Key and Value, or null if none
        /// matches, so loops over all indexes cost quadratic time.
        /// </summary>
        public override IDictionaryEnumerator GetOverLayFromDisplayIndex(int index)
        {
            IDictionaryEnumerator de = overlays.GetEnumerator();
            de.Reset();
            while (de.MoveNext())
            {
                if (((IScalarPlot)de.Value).Axis.DisplayNumber == index)
                    return de;
            }
            return null;
        }

        #endregion
    }
}
