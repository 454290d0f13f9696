/*
 * Drives a ChartFX WinForms chart from a PlotModel and a ChartSetup. Init and Reset return the
 * chart to fixed defaults and seed placeholder data. LoadSetup then builds Y axes, the X axis,
 * series styles, panes and custom lines from Setup, and the PlotdataArray setter loads data either
 * as a label column plus value columns or as Y/X column pairs. Because SetCurves can call
 * InitData, which clears chart data, data is best assigned after LoadSetup. Crosshair methods keep
 * keyed lines in two dictionaries and rebuild the axis grid-line collections from them on each
 * change, while other methods restyle single points and manage two annotation collections.
 * SizeChanged and GetAxisLabel handlers are attached by remove-then-add and are detached in
 * Dispose.
 */
using NorsaVex.Compass.DataModel.Plot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.Annotation;

using ChartFX.WinForms.DataProviders;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Base driver. Derived classes can override Init, InitData, SetGrid, SetCurves, SetPanes,
    /// SetYaxes, SetXaxis, LoadSetup and the z-label handling, while the keyed crosshair state
    /// stays private to this class.
    /// </summary>
    public class ChartDriver : IDisposable
    {
        #region Protected fields

        /// <summary>
        /// Rendering Chart-object
        /// </summary>
        protected Chart chart;

        /// <summary>
        /// Setup for chart display
        /// </summary>
        public PlotModel Settings;

        /// <summary>
        /// Provides Datavalues for the chart
        /// </summary>
        protected ListProvider lstProvider;

        /// <summary>
        /// Cursor annotation text
        /// </summary>
        protected readonly Annotations CurveAnnotations = new Annotations();

        /// <summary>
        /// Plot annotation text
        /// </summary>
        protected readonly Annotations PlotAnnotations = new Annotations();

        /// <summary>
        /// Gridline free axises
        /// </summary>
        protected Hashtable NoGrid = new Hashtable();

        /// <summary>
        /// Frequency Labels for the Waterfall diagram
        /// </summary>
        protected ArrayList zLabels = new ArrayList();

        /// <summary>
        /// Chart FX default right plot area margin
        /// </summary>
        protected int DefaultRightGap;

        /// <summary>
        /// Marker sizes for the points of series 0, indexed by point. ResizeMarkers scales them to
        /// the current chart height.
        /// </summary>
        protected List<double> _markers = new List<double>();

        #endregion Protected fields

        /// <summary>
        /// Vertical crosshair lines for AxisX, keyed by caller key plus SuffVert. On each cursor
        /// change the axis collection is cleared and refilled from this map, so lines stored under
        /// other keys stay drawn.
        /// </summary>
        private Dictionary<string, CustomGridLine> _listLinesVert = new Dictionary<string, CustomGridLine>();
        /// <summary>
        /// Horizontal counterpart for AxisY, keyed by caller key plus SuffHorz.
        /// </summary>
        private Dictionary<string, CustomGridLine> _listLinesHoriz = new Dictionary<string, CustomGridLine>();

        /// <summary>
        /// Prefixes are added to caller keys before they reach the maps. RemoveCrosshairCursor adds
        /// the same prefixes, so a key set as "A" is stored as Horz_A and Vert_A and is removed
        /// under those names.
        /// </summary>
        private const string SuffHorz = "Horz_";
        private const string SuffVert = "Vert_";

        /// <summary>
        /// Used to create different ChartDrivers for a ChartSetup
        /// </summary>
        /// <param name="chart">Chart object</param>
        /// <param name="settings">PlotModel</param>
        public ChartDriver(Chart chart, PlotModel settings)
        {
            // Only references are stored here. The chart is not changed until Init or another call
            // runs.
            this.chart = chart;
            Settings = settings;
        }

        ///<summary>
        /// Initializes chart object, should be overridden in derived classes
        /// Clears data and resets all display properties to default values
        /// Should be called preceeding every plot
        ///</summary>
        public virtual void Init()
        {
            // Reset is protected and not virtual, so an override that does not call base.Init also
            // skips the clearing and the placeholder data.
            Reset();
        }

        /// <summary>
        /// Method for Resetting the Chart
        /// </summary>
        protected void Reset()
        {
            // Data is cleared first, and InitData at the end sets the series count again.
            chart.Data.Clear();

            // Lines that SetLines and the crosshair methods attached to Y and pane axes are
            // removed before the axis and pane collections are emptied below. The keyed cursor
            // maps are not cleared, so the next keyed crosshair call puts earlier keys back.
            for (int axidx = 0; axidx < chart.AxesY.Count; axidx++)
            {
                chart.AxesY[axidx].CustomGridLines.Clear();
            }
            for (int paneidx = 0; paneidx < chart.Panes.Count; paneidx++)
            {
                chart.Panes[paneidx].AxisY.CustomGridLines.Clear();
            }

            chart.AxesY.Clear();
            chart.AxesX.Clear();

            chart.Border = new SimpleBorder(SimpleBorderType.None, Color.Transparent);
            chart.AllSeries.MarkerShape = MarkerShape.None;

            // Disable all 3D effects
            chart.View3D.Enabled = false;
            chart.View3D.Cluster = false;

            // Undoes the label spacing that SetXaxis and ReformatXaxis change: LabelValue 1,
            // FirstLabel 0, Step 0.
            chart.AxisX.LabelValue = 1;
            chart.AxisX.Title.Text = "";
            chart.AxisX.FirstLabel = 0;
            chart.AxisX.Step = 0;
            chart.AxesStyle = AxesStyle.Default;
            chart.AxisX.CustomGridLines.Clear();
            chart.Series.Clear();

            // Panes are removed after the series. SetPanes and SetPaneAnnotation create them
            // again.
            chart.Panes.Clear();

            chart.AxisX.Sections.Clear();
            chart.AxisY.Sections.Clear();

            chart.PlotAreaColor = GlobalSettings.XplorerBackGround;

            // List is the base style. The PlotdataArray setter ORs in SingleRPerSeries for X/Y
            // pair data, and this line takes it back out.
            chart.DataSourceSettings.Style = DataSourceStyles.List;
            chart.DataSourceSettings.Fields.Clear();

            chart.AxisY.Visible = false;
            // The right margin is fixed at 25 on every reset.
            chart.PlotAreaMargin.Right = 25;
            chart.LegendBox.Visible = false;
            chart.View3D.Enabled = false;
            chart.Antialiasing = false;

            chart.Highlight.Enabled = false;

            // Removing the handler before adding it keeps a single subscription, however often
            // Reset runs.
            chart.SizeChanged -= chart_SizeChanged;
            chart.SizeChanged += chart_SizeChanged;

            // Panes and the AxesY collection were just emptied, so here SetGrid applies to AxisX
            // and to whatever Y axes the chart still reports.
            SetGrid(Settings.ShowGrid);
            // Seeds two placeholder series, so the chart has a list data source before
            // PlotdataArray replaces it.
            InitData(2);
        }

        public void InitializeScaledSelector(double min, double max)
        {
            // Init is virtual, so a derived override runs before the Y range is pinned to
            // min..max.
            Init();
            this.chart.AxisY.Min = min;
            this.chart.AxisY.Max = max;
        }

        /// <summary>
        /// Empty hook that Reset subscribes to the chart's SizeChanged event. Derived classes can
        /// override it to react to resizing.
        /// </summary>
        protected virtual void chart_SizeChanged(object sender, EventArgs e)
        {
        }

        protected virtual void InitData(int a)
        {
            // Builds a+1 columns: one label column of two blank strings, then one column of two
            // equal large constants per series. For example, a=3 gives one string[] and three
            // double[], which is 3 series of 2 points.
            chart.Data.Clear();
            chart.Data.Series = a; // default number of series
            chart.Data.Points = 2; // default number of points

            ArrayList y = new ArrayList();
            y.Add(new string[] { " ", " " });
            for (int j = 1; j < a + 1; j++)
                y.Add(new double[] { 1e+108, 1e+108 });

            // Replaces any data source set earlier, including one set by PlotdataArray.
            ListProvider listProvider = new ListProvider(y);
            chart.DataSourceSettings.DataSource = listProvider;
        }

        public void HideDataPointLabels()
        {
            chart.AllSeries.PointLabels.Visible = false;
        }

        public void SetDataPointLabels(int index, int point, string val)
        {
            // Non-empty text shows a yellow, far-aligned rich-text label on a green point. Empty
            // text hides the label and resets the point colour to CompassColor.C1.
            if (val != "")
            {
                chart.Points[index, point].Color = System.Drawing.Color.Green;
                chart.Points[index, point].PointLabels.Visible = true;
                chart.Points[index, point].PointLabels.RichText = true;
                chart.Points[index, point].PointLabels.Format = val;
                chart.Points[index, point].PointLabels.TextColor = System.Drawing.Color.Yellow;
                chart.Points[index, point].PointLabels.Alignment = System.Drawing.StringAlignment.Far;
            }
            else
            {
                chart.Points[index, point].PointLabels.Visible = false;
                chart.Points[index, point].Color = CompassColor.C1;
            }
        }

        public void SetPointLabels()
        {
            // Labels are switched on for all series and then off again for series 1 onward, which
            // leaves them on series 0 only. With one series the loop does nothing.
            chart.AllSeries.PointLabels.Visible = true;
            if (chart.Series.Count > 1)
            {
                for (int i = 1; i < chart.Series.Count; i++)
                {
                    chart.Series[i].PointLabels.Visible = false;
                }
            }
        }

        public void SetDataLabelsOrganizer()
        {
            // Lets the chart move overlapping point labels apart, within a limit of 50 collisions
            // and a time limit of 500, with caching off.
            chart.AllSeries.PointLabelOrganizer.Enabled = true;
            chart.AllSeries.PointLabelOrganizer.AutoArrange = true;
            chart.AllSeries.PointLabelOrganizer.MaximumCollisions = 50;
            chart.AllSeries.PointLabelOrganizer.MaximumTime = 500;
            chart.AllSeries.PointLabelOrganizer.Cache = false;
        }

        #region Setup appearance

        public virtual void SetGrid(bool onOff)
        {
            // The listed modes and the default branch apply the same settings. Major grid lines
            // are switched on or off for pane Y axes, AxisX and the chart's Y axes, and the
            // ReserveGapMin and ReserveGapMax style bits are cleared. AdjustYAxisEnds may set
            // ReserveGapMax again afterwards.
            switch (Settings.PlotMode)
            {
                case PlotModel.PlotModes.Overlay:
                case PlotModel.PlotModes.OverlayPhase:
                case PlotModel.PlotModes.Diagram:
                case PlotModel.PlotModes.Bodechart:
                case PlotModel.PlotModes.Scatter:
                case PlotModel.PlotModes.Waterfall:
                case PlotModel.PlotModes.Orbit:
                case PlotModel.PlotModes.OrbitFanPlot:
                case PlotModel.PlotModes.Shaft:
                case PlotModel.PlotModes.RelativeShaft:
                case PlotModel.PlotModes.PolarBode:
                case PlotModel.PlotModes.PhasorScatter:
                case PlotModel.PlotModes.ODS_XY:
                case PlotModel.PlotModes.OverlayODS:
                case PlotModel.PlotModes.ScatterEnvelope:
                    foreach (Pane p in chart.Panes)
                    {
                        p.AxisY.Grids.Major.Visible = onOff;
                        // Masking with both complements clears just those two bits and keeps all
                        // other style flags.
                        p.AxisY.Style = (p.AxisY.Style & ~AxisStyles.ReserveGapMin) & ~AxisStyles.ReserveGapMax;
                    }
                    chart.AxisX.Grids.Major.Visible = onOff;
                    chart.AxisX.Style = (chart.AxisX.Style & ~AxisStyles.ReserveGapMin) & ~AxisStyles.ReserveGapMax;

                    foreach (ChartFX.WinForms.Axis axisY in chart.AxesY)
                    {
                        axisY.Grids.Major.Visible = onOff;
                        axisY.Style = (axisY.Style & ~AxisStyles.ReserveGapMin) & ~AxisStyles.ReserveGapMax;
                    }
                    break;
                default:
                    foreach (Pane p in chart.Panes)
                    {
                        p.AxisY.Grids.Major.Visible = onOff;
                        p.AxisY.Style = (p.AxisY.Style & ~AxisStyles.ReserveGapMin) & ~AxisStyles.ReserveGapMax;
                    }
                    chart.AxisX.Grids.Major.Visible = onOff;
                    chart.AxisX.Style = (chart.AxisX.Style & ~AxisStyles.ReserveGapMin) & ~AxisStyles.ReserveGapMax;
                    foreach (ChartFX.WinForms.Axis axisY in chart.AxesY)
                    {
                        axisY.Grids.Major.Visible = onOff;
                        axisY.Style = (axisY.Style & ~AxisStyles.ReserveGapMin) & ~AxisStyles.ReserveGapMax;
                    }
                    break;
            }
        }

        ///<summary>
        /// Prepares titles from PropertyForm and inserts them in plot
        ///</summary>
        public void SetTitleSettings(int index, TitleSettings settings)
        {
            // make sure enough titles exist
            while (chart.Titles.Count <= index)
                chart.Titles.Add(new ChartFX.WinForms.TitleDockable());

            // Every title added by the loop is a TitleDockable. Titles that already existed must
            // also be of that type, or this cast throws.
            TitleDockable sub = (TitleDockable)chart.Titles[index];
            sub.Alignment = settings.Stringalignment;
            sub.Font = settings.Font;
            sub.TextColor = settings.Color;
            sub.Dock = settings.DockArea;
            sub.LineAlignment = settings.Titlealignment;
        }

        public void SetPlotTitle(int index, string title)
        {
            // Unlike SetTitleSettings, this creates nothing, so the title at index must already
            // exist, for example from an earlier SetTitleSettings call.
            chart.Titles[index].Text = title;
        }
        #endregion

        public Size GetInsideSize()
        {
            // Pixel width between the X axis Min and Max. The height is Min minus Max because
            // screen pixels grow downward: a Y Min at pixel 400 and a Max at pixel 50 give M =
            // 350.
            int N = chart.AxisX.ValueToPixel(chart.AxisX.Max) - chart.AxisX.ValueToPixel(chart.AxisX.Min);
            int M = chart.AxisY.ValueToPixel(chart.AxisY.Min) - chart.AxisY.ValueToPixel(chart.AxisY.Max);

            // Workaround for bug in Chartfx ValueToPixel-method.
            if (N < 0)
            {
                // A negative width is measured again over point positions 0 to PlotResolution-1.
                N = chart.AxisX.ValueToPixel(Settings.PlotResolution - 1) - chart.AxisX.ValueToPixel(0);
            }

            // A zero or negative extent in either direction gives an empty size.
            if (N > 0 && M > 0)
                return new Size(N, M);
            else
                return new Size(0, 0);
        }

        ///<summary>
        ///Sets paneAnnotations and changes axes settings
        ///</summary>
        public void SetPaneAnnotation(int axisIndex, int paneIndex, string text)
        {
            //if not enough panes exist in plot then add panes
            if (paneIndex >= chart.Panes.Count)
            {
                // Adds a single pane numbered paneIndex, so paneIndex should be no larger than the
                // current count, or Panes[paneIndex] below has no entry. The same holds for
                // axisIndex and the pane's axes.
                chart.Panes.Add(new Pane(paneIndex));
            }
            // if not enough axeses exist in plot then add axeses
            if (axisIndex >= chart.Panes[paneIndex].Axes.Count)
            {
                chart.Panes[paneIndex].Axes.Add(new AxisY(axisIndex));
            }

            //changes some axisparameters
            chart.Panes[paneIndex].Axes[axisIndex].Max = 0.5;
            // The axis spans -0.5 to 0.5 and sits on the Max side, with no tick marks, no major
            // grid and a single text label.
            chart.Panes[paneIndex].Axes[axisIndex].Min = -0.5;
            chart.Panes[paneIndex].Axes[axisIndex].Position = AxisPosition.Max;
            chart.Panes[paneIndex].Axes[axisIndex].LogBase = 0;
            chart.Panes[paneIndex].Axes[axisIndex].LabelValue=1;
            chart.Panes[paneIndex].Axes[axisIndex].Title.Text = "";
            chart.Panes[paneIndex].Axes[axisIndex].Visible = true;
            chart.Panes[paneIndex].Axes[axisIndex].FirstLabel = 0;
            chart.Panes[paneIndex].Axes[axisIndex].Grids.Major.TickMark = TickMark.None;

            // Old labels are removed so that the axis shows only this text.
            chart.Panes[paneIndex].Axes[axisIndex].Labels.Clear();
            chart.Panes[paneIndex].Axes[axisIndex].Labels.Add(text);
            chart.Panes[paneIndex].Axes[axisIndex].Grids.Major.Visible = false;
        }

        ///<summary>
        ///Sets a pane annotation but doesnt show gridlines
        ///</summary>
        public void SetPaneAnnotationNoGridlines(int axisIndex, int paneIndex, string text)
        {
            SetPaneAnnotation(axisIndex, paneIndex, text);
            // The index is both key and value, so repeated calls for one axis index keep one
            // entry.
            NoGrid[axisIndex] = axisIndex;
        }

        public void SetCrosshairCursor(double dindex)
        {
            // GetCursorValuesFromChart rounds dindex to the nearest point. A position that cannot
            // be converted, or that lies past the data, leaves the cursor lines unchanged.
            double xValue;
            double yValue;
            if (GetCursorValuesFromChart(dindex, out xValue, out yValue))
                DrawCrosshairCursor(xValue, yValue);
        }
        
        public void SetCrosshairMultiCursor(double pos, string key, Color color, string text)
        {
            int index;

            // Convert.ToInt32 rounds halves to even (2.5 gives 2, 3.5 gives 4). NaN or a value
            // outside the int range throws and becomes -1, which the check below rejects.
            try { index = Convert.ToInt32(pos); }
            catch { index = -1; }
            // Needs X data and an index below the point count. The Y value comes from series 0.
            if ((index >= 0) && (chart.Data.X.HasData) && (index < chart.Data.Points))
            {
                CustomGridLine line1 = new CustomGridLine();
                line1.Value = chart.Data.Y[0, index];
                line1.Color = color;
                line1.TextColor = color;
                line1.Text =text;
                line1.Width = 1;
                // The axis collection is cleared and refilled from the keyed map. Cursors under
                // other keys stay drawn, and a repeated key moves its line instead of adding a
                // second one.
                chart.AxisY.CustomGridLines.Clear();
                chart.AxisY.CustomGridLines.AddRange(CrossLinesManageHoriz(SuffHorz+key, line1));

                CustomGridLine line2 = new CustomGridLine();
                line2.Value = chart.Data.X[0, index];
                line2.Color = color;
                line2.TextColor = color;
                line2.Text = text;
                line2.Width = 1;
                chart.AxisX.CustomGridLines.Clear();
                chart.AxisX.CustomGridLines.AddRange(CrossLinesManageVert(SuffVert+key, line2));
            }
        }

        public void SetCrosshairPVCursor(double pos)
        {
            int index;
            // Fixed slate-blue lines with no text.
            Color color = Color.SlateBlue;
            string text = String.Empty;

            try { index = Convert.ToInt32(pos); }
            catch { index = -1; }
            if ((index >= 0) && (chart.Data.X.HasData) && (index < chart.Data.Points))
            {
                // for 2 series *2 for 3 series *3
                for (int i = 0; i < 2; i++)
                {
                    // Series 0 and 1 each get a horizontal line at their own Y value, under keys
                    // Horz_0 and Horz_1. Both vertical lines, Vert_0 and Vert_1, sit at the X
                    // value of series 0. A multi cursor keyed "0" or "1" shares these entries.
                    CustomGridLine line1 = new CustomGridLine();
                    line1.Value = chart.Data.Y[i, index];
                    line1.Color = color;
                    line1.TextColor = color;
                    line1.Text = text;
                    line1.Width = 1;
                    chart.AxisY.CustomGridLines.Clear();
                    chart.AxisY.CustomGridLines.AddRange(CrossLinesManageHoriz(SuffHorz + i.ToString(), line1));
                    
                    CustomGridLine line2 = new CustomGridLine();
                    line2.Value = chart.Data.X[0, index];
                    line2.Color = color;
                    line2.TextColor = color;
                    line2.Text = text;
                    line2.Width = 1;
                    chart.AxisX.CustomGridLines.Clear();
                    chart.AxisX.CustomGridLines.AddRange(CrossLinesManageVert(SuffVert + i.ToString(), line2));
                }
            }
        }

        public void RemoveCrosshairCursor(string key)
        {
            // Drops the key's lines from both maps and rebuilds both axis collections; an unknown
            // key only rebuilds them. Lines added straight to the axes, such as by SetLines or
            // DrawCrosshairCursor, are lost in the clear.
            chart.AxisX.CustomGridLines.Clear();
            chart.AxisX.CustomGridLines.AddRange(CrossLinesManageVertRemove(SuffVert + key));
            chart.AxisY.CustomGridLines.Clear();
            chart.AxisY.CustomGridLines.AddRange(CrossLinesManageHorizRemove(SuffHorz + key));
        }

        internal void DrawTrend(Displays.Display userDisplay, int trendindex, ArrayList trendValues, DataModel.MeasurementValue limVal, Xplorer.PlotXplorer.Trend.LimitType limitType, int start)
        {
            // In the string-label layout column 0 holds labels, so series trendindex reads column
            // trendindex+1. Assigning PlotdataArray reloads the whole chart data, and the list
            // must be an ArrayList for the cast.
            IList tVals = userDisplay.chartFXData;
            tVals[trendindex + 1] = trendValues;
            this.PlotdataArray = (ArrayList)tVals;

            for (int i = 0; i < trendValues.Count; i++)
            {
                PointAttributes p = chart.Points[trendindex, i];
                // Points up to and including start are drawn black. Later points, the predicted
                // part, are reset to Color.Empty.
                p.Color = (i <= start) ? System.Drawing.Color.Black : Color.Empty;
                p.MarkerShape = MarkerShape.None;
                p.MarkerSize = 0;

                //region color for predicted values
                if ((i + 1 < trendValues.Count) && (i > start) && (limVal != DataModel.MeasurementValue.InvalidValue))
                {
                    // A point after start gets a marker when it and the next value lie on opposite
                    // sides of the limit, or touch it, in either direction. For example, with a
                    // limit of 5, values 4.0 then 6.0, or 6.0 then 5.0, mark point i. The last
                    // point has no successor and is not tested, and an invalid limit disables
                    // marking.
                    if (((double)trendValues[i] >= limVal.Value) && ((double)trendValues[i + 1] <= limVal.Value) || ((double)trendValues[i] <= limVal.Value) && ((double)trendValues[i + 1] >= limVal.Value))
                    {
                        p.MarkerShape = MarkerShape.Circle;
                        p.MarkerSize = 2;
                        p.Border.Visible = true;
                        // Limit types lowlow, none and inv use the Danger colour; all other limit
                        // types use Alert.
                        p.Border.Color = ((limitType == Xplorer.PlotXplorer.Trend.LimitType.lowlow) || (limitType == Xplorer.PlotXplorer.Trend.LimitType.none) || (limitType == Xplorer.PlotXplorer.Trend.LimitType.inv)) ? CompassColor.Danger : CompassColor.Alert;
                        p.Border.Width = 1;
                        p.Border.Style = DashStyle.Dash;
                        p.Border.Effect = BorderEffect.None;
                        p.Border.UseForLines = false;
                        p.Border.BetweenSegments = false;
                    }
                }
            }
        }

        internal void ShowMarkers(List<PhysicalPin> listFormerPins, List<PhysicalPin> listPins, Color color)
        {
            MarkerShape marker = MarkerShape.Circle;
            short markerSize = 4;
            short borderWidth = 1;
            // Markers for the previous pin list are removed first, so that only the new pins stay
            // marked.
            ClearMarkers(listFormerPins);

            for (int i = 0; i < listPins.Count; i++)
            {
                if (listPins[i] != null)
                {
                    // Pins mark points of the last series. The pin Value is rounded to a point
                    // index, and null pins are skipped.
                    PointAttributes p = chart.Points[chart.Series.Count - 1, Convert.ToInt32(listPins[i].Value)];
                    p.Color = Color.Transparent;
                    p.MarkerShape = marker;
                    p.MarkerSize = markerSize;
                    p.Border.Visible = true;
                    p.Border.Color = color;
                    p.Border.Width = borderWidth;
                    p.Border.Style = DashStyle.Dash;
                    p.Border.Effect = BorderEffect.None;
                    p.Border.UseForLines = false;
                    p.Border.BetweenSegments = false;
                }
            }
        }

        private void ClearMarkers(List<PhysicalPin> listFormerPins)
        {
            // Entries are handled like those in ShowMarkers: null pins are skipped, and the same
            // last series and rounded index are used.
            for (int i = 0; i < listFormerPins.Count; i++)
            {
                if (listFormerPins[i] != null)
                {
                    PointAttributes p = chart.Points[chart.Series.Count - 1, Convert.ToInt32(listFormerPins[i].Value)];
                    p.MarkerShape = MarkerShape.None;
                    p.MarkerSize = 0;
                }
            }
        }

        private CustomGridLine[] ConvDicToGrid(Dictionary<string, CustomGridLine> dic)
        {
            // Copies the map's values into a new array in enumeration order, for AddRange.
            CustomGridLine[] list = new CustomGridLine[dic.Count];
            int i = 0;
            foreach (KeyValuePair<string, CustomGridLine> kv in dic)
            {
                list[i] = kv.Value;
                i++;
            }
            return list;
        }

        private CustomGridLine[] CrossLinesManageVert(string key, CustomGridLine line)
        {
            // Replaces the line under an existing key or adds it, then returns all stored vertical
            // lines.
            if (_listLinesVert.ContainsKey(key))
                _listLinesVert[key] = line;
            else
                _listLinesVert.Add(key, line);
            return ConvDicToGrid(_listLinesVert);
        }

        private CustomGridLine[] CrossLinesManageVertRemove(string key)
        {
            // Removing an absent key changes nothing. The remaining lines are returned either way.
            _listLinesVert.Remove(key);
            return ConvDicToGrid(_listLinesVert);
        }

        private CustomGridLine[] CrossLinesManageHoriz(string key, CustomGridLine line)
        {
            if (_listLinesHoriz.ContainsKey(key))
                _listLinesHoriz[key] = line;
            else
                _listLinesHoriz.Add(key, line);
            return ConvDicToGrid(_listLinesHoriz);
        }

        private CustomGridLine[] CrossLinesManageHorizRemove(string key)
        {
            _listLinesHoriz.Remove(key);
            return ConvDicToGrid(_listLinesHoriz);
        }

        /// <summary>
        /// Sets up static x-axis labels
        /// </summary>
        public void ReformatXaxis()
        {
            // Setup must be an XYChartSetup here, or the cast below throws.
            if (Setup == null)
                return;

            IYaxis xAxis = ((XYChartSetup)Setup).HorisontalAxis;
            if (xAxis == null)
                return;
            // NaN limits fall back to 1 for both Max and Min.
            chart.AxisX.Max = Double.IsNaN(xAxis.Size.Max) ? 1 : xAxis.Size.Max;
            chart.AxisX.Min = Double.IsNaN(xAxis.Size.Min) ? 1 : xAxis.Size.Min;
            chart.AxisX.Position = AxisPosition.Min;
            // Log axes use base 10; a LogBase of 0 keeps the axis linear.
            chart.AxisX.LogBase = xAxis.Log ? 10 : 0;
            // A label step of 0 or NaN falls back to 1.
            chart.AxisX.LabelValue = (xAxis.LabelValue == 0 || Double.IsNaN(xAxis.LabelValue)) ? 1 : xAxis.LabelValue;

            chart.AxisX.LabelAngle = 0;
            chart.AxisX.Title.Text = xAxis.CaptionText;

            // Old labels are cleared before AddxLabels writes the axis's own labels.
            chart.AxisX.Labels.Clear();
            chart.AxisX.Visible = true;
            AddxLabels(xAxis);
        }

        /// <summary>
        /// Marks on orbit plot which points corresponds to triggers
        /// </summary>
        public void SetOrbitTriggerPoints(ArrayList triggers, int series, int startIndex, int endIndex)
        {
            // Items are unboxed to int, so the list must hold ints.
            foreach (int trigger in triggers)
            {
                // Only triggers inside startIndex..endIndex are drawn, at point trigger -
                // startIndex. For example, trigger 130 with startIndex 100 marks point 30 of the
                // series.
                if (trigger >= startIndex && trigger <= endIndex)
                {
                    // make big red circle next to trigger Point
                    PointAttributes p = chart.Points[series, Math.Abs(trigger - startIndex)];
                    p.MarkerSize = 3;
                    p.Color = CompassColor.C1;
                    p.MarkerShape = MarkerShape.Circle;
                }
            }
        }

        /// <summary>
        /// Creates red trail following the same orbit as triggers in orbitplot specifying revolution direction
        /// </summary>
        public void SetOrbitRevolutionDirection(ArrayList triggers, int series, int startIndex, int endIndex)
        {
            int numTriggers = triggers.Count;
            // Trail length falls as triggers are added: 1 trigger gives 25, 2 give 8, 3 give 5,
            // and 4 or more stay at the floor of 5 (16/4 = 4).
            int trail = numTriggers > 1 ? Math.Max(5, 16 / numTriggers) : 25;
            foreach (int trigger in triggers)
            {
                if (trigger >= startIndex && trigger <= endIndex)
                {
                    // Points trigger+1 to trigger+trail-1, counted from the window start, are
                    // recoloured, and the last of them gets a small square marker. A trigger near
                    // endIndex pushes the trail past the window, so those points must exist in the
                    // series.
                    for (int i = 1; i < trail; i++)
                    {
                        chart.Points[series, Math.Abs(trigger + i - startIndex)].Color = CompassColor.C9;
                        chart.Points[series, Math.Abs(trigger + i - startIndex)].Border.BetweenSegments = true;
                        chart.Points[series, Math.Abs(trigger + i - startIndex)].Border.Color = CompassColor.C9;
                        if (i == trail - 1)
                        {
                            chart.Points[series, Math.Abs(trigger + i - startIndex)].MarkerShape = MarkerShape.Rect;
                            chart.Points[series, Math.Abs(trigger + i - startIndex)].MarkerSize = 3;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sets what graph points will be colored red
        /// </summary>
        public virtual void ColorPlotSection(int startPoint, int endpoint, int plotPoints, System.Drawing.Color color)
        {
            // Rejects a negative start or an end past plotPoints. An endpoint equal to plotPoints
            // passes.
            if (startPoint < 0 || endpoint > plotPoints)
                return;

            // For example, start 10 and end 20 colour points 10 through 20 inclusive in every
            // series and restore each series' own colour on all other points from 0 to
            // plotPoints-1.
            for (int i = 0; i < plotPoints; i++)
            {
                // the second loop assumes that each series contains the same number of points!
                int nser = 0;
                bool insideywindow = (i >= startPoint && i <= endpoint);
                foreach (object ser in chart.Series)
                {
                    chart.Points[nser, i].Color = insideywindow ? color : chart.Series[nser].Color;
                    chart.Points[nser, i].Border.BetweenSegments = true;
                    chart.Points[nser, i].Border.Color = insideywindow ? color : chart.Series[nser].Color;
                    nser++;
                }
            }
        }

        /// <summary>
        /// Configure plot according to spec setup
        /// </summary>
        public virtual void LoadSetup()
        {
            // Order matters here. Y axes come first, because SetCurves binds series to AxesY when
            // there are no panes. SetCurves comes before SetPanes, because it may call InitData to
            // grow the series count, which clears data, and SetPanes assigns series by index.
            // Lines come last, because they attach to the axes and panes made above.
            if (Setup == null)
                return;

            foreach (IYaxis yaxis in Setup.yaxes)
            {
                SetYaxes(yaxis, yaxis.PreferedChartYaxis);
            }
            // With no X axis in the setup, AxisX keeps what Reset gave it.
            if (Setup.xaxis != null)
                SetXaxis(Setup.xaxis);

            SetCurves(Setup.Curves);
            SetPanes(Setup.Panes);

            SetLines(Setup.lines);

            SetGrid(Settings.ShowGrid);
        }

        public virtual void ReloadXaxis(IXaxis xaxis)
        {
            // The stored setup is updated too, so a later LoadSetup applies the same X axis.
            if (Setup == null || xaxis == null)
                return;
            Setup.xaxis = xaxis;
            SetXaxis(Setup.xaxis);
        }

        #region Set Data

        //rebuilds dataArray into a list to get automatic labelSettings
        public virtual ArrayList PlotdataArray
        {
            set
            {
                //rebuilds dataArray into a list to get automatic labelSettings
                if (value.Count > 1)
                {
                    // Two layouts. If the first column starts with a string, that column, which
                    // must be an ArrayList of strings, becomes the labels, and each later column
                    // is one series. Otherwise columns come in Y/X pairs. Each value column may be
                    // a List<double> or an ArrayList of doubles. A value with one column or fewer
                    // loads no data.
                    ArrayList list = new ArrayList();
                    lstProvider = new ListProvider(list);

                    // An empty first column also takes the X/Y pair branch.
                    if (((IList)value[0]).Count > 0 && ((IList)value[0])[0].GetType() == typeof(string))
                    {
                        //String
                        string[] strArray = (string[])((ArrayList)value[0]).ToArray(typeof(string));
                        list.Add(strArray);
                        for (int i = 1; i < value.Count; i++)
                        {
                            double[] doubleArray;
                            if (value[i] is List<double>)
                                doubleArray = ((List<double>)value[i]).ToArray();
                            else
                                doubleArray = (double[])((ArrayList)value[i]).ToArray(typeof(double));
                            list.Add(doubleArray);
                        }
                    }
                    else
                    {
                        //Double
                        chart.DataSourceSettings.Style |= DataSourceStyles.SingleRPerSeries;
                        chart.DataSourceSettings.Fields.Clear();

                        // Counting variable to create the fields to x,y pairs for all series.
                        int N = 1;
                        // Six columns map Field1 to Field6 as Value, XValue, Value, XValue, Value,
                        // XValue, which gives three series, each with its Y column before its X
                        // column.
                        for (int i = 0; i < value.Count; i += 2)
                        {
                            chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + N++, FieldUsage.Value));
                            chart.DataSourceSettings.Fields.Add(new FieldMap("Field" + N++, FieldUsage.XValue));
                        }

                        // Placing all data in the datasource settings
                        for (int j = 0; j < value.Count; j += 2)
                        {
                            double[] array1;
                            double[] array2;

                            if (value[j] is List<double>)
                                array1 = ((List<double>)value[j]).ToArray();
                            else
                                array1 = (double[])((ArrayList)value[j]).ToArray(typeof(double));

                            // With an odd column count, value[j + 1] lies past the end on the last
                            // pass, and the ArrayList indexer throws.
                            if (value[j + 1] is List<double>)
                                array2 = ((List<double>)value[j + 1]).ToArray();
                            else
                                array2 = (double[])((ArrayList)value[j + 1]).ToArray(typeof(double));

                            list.Add(array1);
                            list.Add(array2);
                        }
                    }
                    // The filled list becomes the chart's data source and replaces the placeholder
                    // set by InitData.
                    chart.DataSource = lstProvider;
                }

                // Outside the Diagram, ScatterEnvelope, SpectrumClassic and Spectrum modes, series
                // drawn in CompassColor.Ok are raised above the rest. This step runs even when no
                // data was loaded.
                if (Settings.PlotMode != PlotModel.PlotModes.Diagram
                    && Settings.PlotMode != PlotModel.PlotModes.ScatterEnvelope
                    && Settings.PlotMode != PlotModel.PlotModes.SpectrumClassic
                    && Settings.PlotMode != PlotModel.PlotModes.Spectrum)
                {
                    for (int i = 0; i < chart.Series.Count; i++)
                    {
                        if (chart.Series[i].Color == CompassColor.Ok)
                        {
                            chart.Series[i].BringToFront();
                        }
                    }
                }
            }
        }

        public List<double> Markers
        {
            set
            {
                // Assigning a new list resizes the markers at once. The sizes apply to the points
                // of series 0 by position.
                _markers = value;
                ResizeMarkers();
            }
        }

        #endregion


        #region Setup GUI objects

        protected virtual void SetLines(List<ILine> lines)
        {
            foreach (ILine line in lines)
            {
                // LineWidth is truncated to int.
                CustomGridLine l = new CustomGridLine();
                l.Color = line.setup.Color;
                l.Value = line.setup.Value;
                l.Width = (int)line.setup.LineWidth;

                // With panes, a Vertical line goes on the pane's Y axis at PaneIndex; without
                // panes, it goes on AxesY[AxisIndex]. All other lines go on AxisX. The indexed
                // pane or axis must already exist.
                if (HasPanes())
                {
                    if (line.setup.Vertical)
                        chart.Panes[line.setup.PaneIndex].AxisY.CustomGridLines.Add(l);
                    else
                        chart.AxisX.CustomGridLines.Add(l);
                }
                else
                {
                    if (line.setup.Vertical)
                        chart.AxesY[line.setup.AxisIndex].CustomGridLines.Add(l);
                    else
                        chart.AxisX.CustomGridLines.Add(l);
                }
            }
        }

        public virtual void SetCurves(List<ICurve> curves)
        {
            foreach (ICurve curve in curves)
            {
                //if series must be init...new dataset must be sent into this class

                if (chart.Series.Count <= curve.Setup.curveindex)
                    InitData(curve.Setup.curveindex + 1);

                // A curveindex at or past the series count calls InitData(curveindex+1), which
                // clears chart data and rebuilds placeholder series before this styling is
                // applied.
                chart.Series[curve.Setup.curveindex].Color = curve.Setup.color;
                chart.Series[curve.Setup.curveindex].Visible = curve.Setup.visible;
                chart.Series[curve.Setup.curveindex].Line.Style = curve.Setup.linestyle;
                chart.Series[curve.Setup.curveindex].Line.Width = curve.Setup.lineWidth;
                chart.Series[curve.Setup.curveindex].Gallery = curve.Setup.gallery;
                chart.Series[curve.Setup.curveindex].FillMode = ChartFX.WinForms.FillMode.None;
                // A marker value of 0 means no marker; any other value gives a circle of that
                // size.
                chart.Series[curve.Setup.curveindex].MarkerShape = curve.Setup.marker == 0 ? MarkerShape.None : MarkerShape.Circle;
                chart.Series[curve.Setup.curveindex].MarkerSize = curve.Setup.marker;
                chart.Series[curve.Setup.curveindex].Border.Color = curve.Setup.color;
                // With panes, SetPanes places the series. Without panes, the series is bound to
                // AxesY[yaxis], which SetYaxes must have created.
                chart.Series[curve.Setup.curveindex].Border.Width = curve.Setup.Border;

                // set correct axis

                if (!HasPanes())
                    chart.Series[curve.Setup.curveindex].AxisY = chart.AxesY[curve.Setup.yaxis];
            }
        }

        protected virtual void SetPanes(List<IPane> panes)
        {
            foreach (IPane pane in panes)
            {
                // A missing pane is added under the setup's paneIndex, one pane per call.
                if (pane.PaneSetup.paneIndex >= chart.Panes.Count)
                {
                    chart.Panes.Add(new Pane(pane.PaneSetup.paneIndex));
                }
                // Limits beyond ±1E+30 count as unset and become 1; for example, a Max of 1E+31
                // gives 1. The same test, plus a check for 0, guards LabelValue.
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Max = (pane.PaneSetup.yaxis.Size.Max > 1E+30) || (pane.PaneSetup.yaxis.Size.Max < -1E+30) ? 1 : pane.PaneSetup.yaxis.Size.Max;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Min = (pane.PaneSetup.yaxis.Size.Min > 1E+30) || (pane.PaneSetup.yaxis.Size.Min < -1E+30) ? 1 : pane.PaneSetup.yaxis.Size.Min;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Position = AxisPosition.Min;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.LogBase = pane.PaneSetup.yaxis.Log ? 10 : 0;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.LabelValue = (pane.PaneSetup.yaxis.LabelValue == 0 || pane.PaneSetup.yaxis.LabelValue > 1E+30 || pane.PaneSetup.yaxis.LabelValue < -1E+30) ? 1 : pane.PaneSetup.yaxis.LabelValue;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.DataFormat.Decimals = pane.PaneSetup.yaxis.Format;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.LabelsFormat.Decimals = pane.PaneSetup.yaxis.Format;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Labels.Clear();
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Title.Text = pane.PaneSetup.yaxis.CaptionText;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Visible = true;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Grids.Major.TickMark = TickMark.Outside;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Grids.Major.Style = DashStyle.Solid;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Grids.Major.Visible = Settings.ShowGrid;
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Grids.Minor.Visible = Settings.ShowGrid;

                // Series start to end-1 move to this pane and share the chart's AxisX. For
                // example, start 2 and end 5 move series 2, 3 and 4.
                for (int i = pane.PaneSetup.start; i < pane.PaneSetup.end; i++)
                {
                    // distribute series to correct pane
                    chart.Series[i].AxisY = chart.Panes[pane.PaneSetup.paneIndex].AxisY;
                    chart.Series[i].AxisX = chart.AxisX;
                    chart.Series[i].Pane = chart.Panes[pane.PaneSetup.paneIndex];
                }
                chart.Panes[pane.PaneSetup.paneIndex].Visible = true;
                AddPaneLabels(pane.PaneSetup.paneIndex, pane.PaneSetup.yaxis);
            }
        }


        /// <summary>
        /// Adjusts the axis labels on all vertical axes so that the first and last are not to close to the top and bottom of the plot area.
        /// </summary>
        public void AdjustYAxisEnds()
        {
            // Setup must be set, since nothing here checks it for null. Log panes detach the label
            // handler, while linear panes check the main AxisY once and then again on each
            // GetAxisLabel event. With mixed panes, the last pane handled decides whether the
            // handler stays attached.
            foreach (IPane pane in Setup.Panes)
            {
                chart.Panes[pane.PaneSetup.paneIndex].AxisY.Style &= ~AxisStyles.ReserveGapMax;
                if (pane.PaneSetup.yaxis.Log)
                    DeregisterAxisChange();
                else
                {
                    AdjustYAxisLabels(chart.AxisY);
                    chart.Panes[pane.PaneSetup.paneIndex].AxisY.Notify = true;
                    // Remove-then-add keeps at most one subscription across panes and repeated
                    // calls.
                    chart.GetAxisLabel -= AxisChanged;
                    chart.GetAxisLabel += AxisChanged;
                }
            }
        }
        public void DeregisterAxisChange()
        {
            // Only the main AxisY has Notify switched off. Pane axes that AdjustYAxisEnds switched
            // on stay on.
            chart.AxisY.Notify = false;
            chart.GetAxisLabel -= AxisChanged;
        }
        private void AxisChanged(object obj, AxisLabelEventArgs axis)
        {
            // Runs for the axis whose labels the chart is producing at that moment.
            AdjustYAxisLabels(axis.Axis);
        }
        private void AdjustYAxisLabels(ChartFX.WinForms.Axis axis)
        {
            // Space past the maximum is reserved only when the top label lands on the axis
            // maximum.
            if (!AxisContainsMaxLabel(axis))
                axis.Style &= ~AxisStyles.ReserveGapMax;
            else
                axis.Style |= AxisStyles.ReserveGapMax;
        }
        private Boolean AxisContainsMaxLabel(ChartFX.WinForms.Axis axis)
        {
            // Needs at least two numeric labels at the end to find the label spacing; labels "0",
            // "5", "10" give a spacing of 5. The result is true when the axis Step equals that
            // spacing and some label equals the main AxisY.Max, for example Step 5 with Max 10.
            // Parsing uses the current culture, and non-numeric labels are skipped.
            double a = axis.Step;
            LabelCollection l = axis.Labels;
            if (l.Count < 2)
                return false;

            double upper = 0;
            double lower = 0;
            if (!Double.TryParse(l[l.Count - 1], out upper) || !Double.TryParse(l[l.Count - 2], out lower))
                return false;

            double steps = upper - lower;


            for (int i = 0; i < l.Count; i++)
            {
                double k = 0;
                if (Double.TryParse(l[i], out k))
                {
                    if ((k == chart.AxisY.Max) && (a == steps))
                        return true;
                }
            }
            return false;
        }

        protected virtual void SetYaxes(IYaxis yaxis, int index)
        {
            // make sure enough axeses exist
            while (chart.AxesY.Count <= index)
                chart.AxesY.Add(new ChartFX.WinForms.AxisY(index));


            // Axes are created up to index, each with its own number. Auto scaling is then
            // switched off so that the setup's range holds.
            chart.AxesY[index].AutoScale = false;
            // NaN limits fall back to 1.
            chart.AxesY[index].Max = (Double.IsNaN(yaxis.Size.Max)) ? 1 : yaxis.Size.Max;
            chart.AxesY[index].Min = (Double.IsNaN(yaxis.Size.Min)) ? 1 : yaxis.Size.Min;
            // Axes 0 and 3 sit on the Min side; all others sit on the Max side.
            chart.AxesY[index].Position = (index == 3 | index == 0) ? AxisPosition.Min : AxisPosition.Max;
            chart.AxesY[index].LogBase = yaxis.Log ? 10 : 0;
            chart.AxesY[index].LabelValue = (yaxis.LabelValue == 0 || Double.IsNaN(yaxis.LabelValue)) ? 1 : yaxis.LabelValue;
            chart.AxesY[index].DataFormat.Decimals = yaxis.Format;
            chart.AxesY[index].LabelsFormat.Decimals = yaxis.Format;
            chart.AxesY[index].Labels.Clear();
            chart.AxesY[index].Title.Text = yaxis.CaptionText;
            chart.AxesY[index].Visible = yaxis.Visible;
            chart.AxesY[index].Grids.Major.TickMark = TickMark.Outside;
            chart.AxesY[index].Grids.Major.Style = DashStyle.Solid;

            // Hidden axes get no labels, and their old labels were already cleared above.
            if (yaxis.Visible)
                AddLabels(index, yaxis);
        }

        protected virtual void SetXaxis(IXaxis xaxis)
        {

            // Scatter X axes that have a horizontal Y setup take their range, label step, title
            // and text labels from it. Other X axes set only the first label, step, title and
            // angle, and let AdjustScale work out the range. xaxis must not be null, since both
            // branches read it.
            if (xaxis is Axes.XaxisScatter && xaxis.YAxisHorizontal != null)
            {
                chart.AxisX.FirstLabel = xaxis.FirstLabelX;
                chart.AxisX.Max = Double.IsNaN(xaxis.YAxisHorizontal.Size.Max) ? 1 : xaxis.YAxisHorizontal.Size.Max;
                chart.AxisX.Min = Double.IsNaN(xaxis.YAxisHorizontal.Size.Min) ? 1 : xaxis.YAxisHorizontal.Size.Min;
                chart.AxisX.LabelValue = (xaxis.YAxisHorizontal.LabelValue == 0 || Double.IsNaN(xaxis.YAxisHorizontal.LabelValue)) ? 1 : xaxis.YAxisHorizontal.LabelValue;

                chart.AxisX.Title.Text = xaxis.YAxisHorizontal.CaptionText;
                chart.AxisX.LabelAngle = xaxis.LabelAngle;

                var totalLabels = xaxis.YAxisHorizontal.Labels.Count;
                var labels = xaxis.YAxisHorizontal.Labels;
                for (int i = 0; i < totalLabels; i++)
                {
                    chart.AxisX.Labels[i] = (string)labels[i];
                }
            }
            else
            {
                chart.AxisX.FirstLabel = xaxis.FirstLabelX;
                chart.AxisX.Step = xaxis.LabelStep;

                chart.AxisX.Title.Text = xaxis.CaptionText;
                chart.AxisX.LabelAngle = xaxis.LabelAngle;
                chart.AxisX.AdjustScale();
            }
            chart.AxisX.Visible = true;
        }

        #endregion

        #region Set Annotations

        public void SetCurveAnnotation(double dx, double dy, System.Drawing.Color color, string text)
        {
            // The annotation is added to CurveAnnotations and stays there until
            // ClearCurveAnnotations. Its text is anchored near/near at dx, dy.
            AnnotationText spectrumannotation = new AnnotationText();
            CurveAnnotations.List.Add(spectrumannotation);
            spectrumannotation.TextColor = color;
            spectrumannotation.Text = text;
            spectrumannotation.Border.Color = System.Drawing.Color.Transparent;
            spectrumannotation.Attach(System.Drawing.StringAlignment.Near, dx, System.Drawing.StringAlignment.Near, dy);
            spectrumannotation.SizeToFit();
            spectrumannotation.Refresh();
        }

        public void ClearCurveAnnotations()
        {
            CurveAnnotations.List.Clear();
        }

        ///<summary>
        ///Sets PlotAnnotations
        ///</summary>
        public void SetPlotAnnotations(PlotAnnotation[] annotations)
        {
            // Earlier plot annotations are dropped so that the list matches the array. Each entry
            // makes two objects: the text, anchored at X,Y with far vertical alignment, and a "+"
            // placed at X,Y itself. Both carry the PlotAnnotation in Tag, so a hit on either one
            // is found by AnnotationHitTest.
            PlotAnnotations.List.Clear();

            for (int annotationIndex = 0; annotationIndex < annotations.Length; annotationIndex++)
            {
                AnnotationText p1 = new AnnotationText();
                PlotAnnotations.List.Add(p1);
                p1.TextColor = annotations[annotationIndex].Color;
                p1.Text = annotations[annotationIndex].Text;
                p1.Border.Color = System.Drawing.Color.Transparent;
                p1.Attach(System.Drawing.StringAlignment.Near, annotations[annotationIndex].X, System.Drawing.StringAlignment.Far, annotations[annotationIndex].Y);
                p1.SizeToFit();
                p1.Refresh();

                AnnotationText p2 = new AnnotationText();
                PlotAnnotations.List.Add(p2);
                p2.TextColor = annotations[annotationIndex].Color;
                p2.Text = "+";
                p2.Border.Color = System.Drawing.Color.Transparent;
                p2.Attach(annotations[annotationIndex].X, annotations[annotationIndex].Y);
                p2.SizeToFit();
                p2.Refresh();
                p2.Tag = annotations[annotationIndex];
                p1.Tag = annotations[annotationIndex];
            }
            // One refresh follows after all annotations are placed.
            chart.Refresh();
        }

        public PlotAnnotation AnnotationHitTest(int x, int y)
        {
            // HitTest is called twice. The as-cast gives null when the hit object's Tag is not a
            // PlotAnnotation.
            if (PlotAnnotations.HitTest(x, y) != null)
                return PlotAnnotations.HitTest(x, y).Tag as PlotAnnotation;
            else
                return null;
        }
        #endregion

        public virtual void LabelZAxis(IList labels)
        {
            // The list must be an ArrayList, or this cast throws. It is kept so that later
            // ZLabelsCleanUp calls can use it.
            zLabels = (ArrayList)labels;
            ZLabelsCleanUp();
        }

        /// <summary>
        /// Reduces z labels from TrendPlot according to chart height, keeping at least one label.
        /// </summary>
        protected virtual void ZLabelsCleanUp()
        {
            // Skips the work while the chart has no height yet.
            if (chart.Size.Height <= 0)
                return;

            // The step is 2500 divided by the height. A height of 500 px gives 5, so after a shown
            // label the next four are blanked; 1000 px gives 2. Heights above 2500 give 0, so
            // every non-blank label shows.
            int stepsize = chart.Size.Height > 0 ? 2500 / chart.Size.Height : 1;
            int index = 0;
            int sindex = 0;

            // Label i goes to series i, and labels beyond the series count end the loop.
            foreach (string str in zLabels)
            {
                if (sindex >= chart.Series.Count)
                    return;

                // A " " label is blanked and does not move index forward, so the next real label
                // can still show.
                if (sindex >= index && str != " ")
                {
                    index = sindex + stepsize;

                    chart.Series[sindex].Text = str;
                }
                else
                {
                    chart.Series[sindex].Text = " ";
                }

                sindex++;
            }
        }

        protected void AddxLabels(IYaxis yaxis)
        {
            // Log axes put label i at position 10^i - 1: 0, 9, 99 and so on up to 999999 for i =
            // 6, and labels from the eighth onward are dropped. Linear axes put label i at
            // position i.
            ArrayList yaxisLabels = (ArrayList)yaxis.Labels;

            if (yaxis.Log)
            {
                for (int i = 0; i < yaxisLabels.Count; i++)
                {
                    int index = Convert.ToInt32(Math.Pow(10, i) - 1);
                    if (i >= 7)
                        return;
                    chart.AxisX.Labels[index] = (string)yaxisLabels[i];
                }
            }
            else
            {
                for (int i = 0; i < yaxisLabels.Count; i++)
                {

                    chart.AxisX.Labels[i] = (string)yaxisLabels[i];
                }
            }
        }

        protected void AddLabels(int index, IYaxis yaxis)
        {
            // Same placement as AddxLabels, but on AxesY[index]. Log labels go to 0, 9, 99 and so
            // on, with at most seven labels.
            ArrayList yaxisLabels = (ArrayList)yaxis.Labels;

            if (yaxis.Log)
            {
                for (int i = 0; i < yaxisLabels.Count; i++)
                {
                    int pos = Convert.ToInt32(Math.Pow(10, i) - 1);
                    if (i >= 7)
                        return;
                    chart.AxesY[index].Labels[pos] = (string)yaxisLabels[i];
                }
            }
            else
            {
                for (int i = 0; i < yaxisLabels.Count; i++)
                {
                    chart.AxesY[index].Labels[i] = (string)yaxisLabels[i];
                }
            }
        }

        protected void AddPaneLabels(int paneindex, IYaxis yaxis)
        {
            // Same placement, but on the Y axis of pane paneindex.
            ArrayList yaxisLabels = (ArrayList)yaxis.Labels;

            if (yaxis.Log)
            {
                for (int i = 0; i < yaxisLabels.Count; i++)
                {
                    int pos = Convert.ToInt32(Math.Pow(10, i) - 1);
                    if (i >= 7)
                        return;
                    chart.Panes[paneindex].AxisY.Labels[pos] = (string)yaxisLabels[i];
                }
            }
            else
            {
                for (int i = 0; i < yaxisLabels.Count; i++)
                {
                    chart.Panes[paneindex].AxisY.Labels[i] = (string)yaxisLabels[i];
                }
            }
        }

        protected bool HasPanes()
        {
            // Setup must be set. A null Panes list or an empty one both mean no panes.
            return Setup.Panes != null && Setup.Panes.Count > 0;
        }


        /// <summary>
        /// Draws crosshair cursor at the specified values
        /// </summary>
        protected void DrawCrosshairCursor(double xValue, double yValue)
        {
            // draw x line

            CustomGridLine lineX;
            // The first custom line on each axis is reused when present, so repeated cursor moves
            // do not pile up lines. That first line may have come from SetLines or a keyed cursor,
            // and it is taken over here.
            if (chart.AxisX.CustomGridLines.Count < 1)
            {
                lineX = new CustomGridLine();
                chart.AxisX.CustomGridLines.Add(lineX);
            }
            else
                lineX = chart.AxisX.CustomGridLines[0];

            lineX.Value = xValue;
            lineX.Color = CompassColor.SlateBlue;
            lineX.Text = "";
            lineX.Width = 1;

            // draw y line

            CustomGridLine lineY;
            if (chart.AxisY.CustomGridLines.Count < 1)
            {
                lineY = new CustomGridLine();
                chart.AxisY.CustomGridLines.Add(lineY);
            }
            else
                lineY = chart.AxisY.CustomGridLines[0];

            lineY.Value = yValue;
            lineY.Color = CompassColor.SlateBlue;
            lineY.Text = "";
            lineY.Width = 1;
        }

        /// <summary>
        /// Returns the corresponding coordinates on the plot for the given point index
        /// </summary>
        private bool GetCursorValuesFromChart(double dindex, out double xValue, out double yValue)
        {
            int index = -1;
            try
            {
                // Rounds to the nearest point. A value that cannot be converted throws and is
                // caught below.
                index = Convert.ToInt32(dindex);
                // Reads series 0. Negative indices are not filtered here, and any exception raised
                // inside the try is caught.
                if (chart.Data.X.HasData && index < chart.Data.Points)
                {
                    xValue = chart.Data.X[0, index];
                    yValue = chart.Data.Y[0, index];
                    
                    return true;
                }
            }
            catch
            {
                //can not do this
            }
            // On failure, both outputs get MeasurementValue.InvalidValue passed through float, and
            // returning false makes SetCrosshairCursor skip drawing.
            xValue = (float)DataModel.MeasurementValue.InvalidValue;
            yValue = (float)DataModel.MeasurementValue.InvalidValue;
            return false;
        }

        protected void ResizeMarkers()
        {//1200 is default height from plot configuration
            // Sizes scale with height relative to 1200. A height of 600 gives a divisor of 2, so a
            // stored 8 becomes 4. Stored values are truncated to int before the division, and a
            // height of 0 makes the divisor infinite, so every size becomes 0.
            double sizeDevide = 1200d / chart.ClientSize.Height;
            for (int i = 0; i < _markers.Count; i++)
            {
                chart.Points[0, i].MarkerSize = Convert.ToInt16((int)_markers[i] / sizeDevide);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members


        /// <summary>
        /// Implementing resource disposal logic, see http://msdn2.microsoft.com/en-us/library/b1yfkh5e.aspx
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Detaching both handlers drops the chart's references to this driver. Removing a
            // handler that was never attached has no effect.
            if (disposing && chart != null)
            {
                chart.SizeChanged -= chart_SizeChanged;
                chart.GetAxisLabel -= AxisChanged;
            }
        }

        #region Public properties

        /// <summary>
        /// Most setup-driven methods read this. LoadSetup, ReloadXaxis and ReformatXaxis return
        /// early when it is null, while HasPanes and AdjustYAxisEnds expect it to be set.
        /// </summary>
        public virtual ChartSetup Setup { get; set; }

        public virtual ChartDriver AuxDriver { get; set; }

        #endregion Public properties

    }
}
