/*
 * Draws two scalar channels two ways: as separate trend panes on a multi-pane main chart, and as
 * one rotated and offset X-Y trace with two sensor markers on an auxiliary shaft-centre chart.
 * Refresh walks the overlays in display order, treating the first shown channel as Y and a later
 * one as X. It appends their curves, limit bands and snapshot curves to overlayPoints and records
 * where each channel's main curve sits. AuxiliaryRefresh, called from Refresh, reads those two
 * positions to build the auxiliary series. The cursor methods look both channels up at one index,
 * rotate and offset their min, max and last values the same way, and keep the last pair in
 * zeroPositionVectorList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Axes;
using System.Windows.Forms;

namespace NorsaVex.Compass.Plot.Displays
{
    public class ShaftCenterlineDisplay : Display
    {

        /// <summary>
        /// Supplies the two sensor angles; throughout this class the first out value belongs to the
        /// Y channel and the second to the X channel.
        /// </summary>
        private SensorAngles sensorAngles;
        /// <summary>
        /// Single limit entries of the second (X) and first (Y) displayed channel, stored only when
        /// that channel has exactly one limit entry.
        /// </summary>
        private ILimits xLimit;
        private ILimits yLimit;
        /// <summary>
        /// Next curve index on the auxiliary chart; AuxiliaryRefresh resets it to 0, so the
        /// centreline trace is series 0 and the two markers follow it.
        /// </summary>
        private int auxPlotSerie;
        /// <summary>
        /// Point lists for the auxiliary driver, added in the same order as the curves in AuxSetup:
        /// the trace pair first, then each marker's lists.
        /// </summary>
        private ArrayList chartFXPolarData;
        /// <summary>
        /// Built by SetupAuxiliaryAxes and used as both the horizontal and vertical axis of the
        /// auxiliary chart; its Max also sizes the sensor markers.
        /// </summary>
        private IYaxis auxAxis;
        /// <summary>
        /// Y axis number given to each overlay Refresh draws; it counts up per drawn overlay and is
        /// set back to 0 after the loop, so each refresh starts from axis 0.
        /// </summary>
        private int axisIndex;
        /// <summary>
        /// Positions in overlayPoints of the X and Y channel main curves, or -1 when that channel
        /// is hidden or not displayable; unless both are set, AuxiliaryRefresh draws an empty
        /// trace.
        /// </summary>
        private int xChannelIndex = -1, yChannelIndex = -1;
        /// <summary>
        /// Last rotated and offset readout pair, Y then X, filled by GetAuxiliaryCursorString; it
        /// stays empty when no data is available.
        /// </summary>
        private List<MeasurementValue> zeroPositionVectorList;

        public List<MeasurementValue> ZeroPositionVectorList
        {
            get { return zeroPositionVectorList; }
        }

        /// <summary>
        /// Initialises both the multi-pane main chart and its auxiliary driver here, before any
        /// Refresh loads a setup into them.
        /// </summary>
        public ShaftCenterlineDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, SensorAngles angles) : base(chart, source, xAxis)
        {
            sensorAngles = angles;
            commonAxis = new ArrayList();
            definedAxis = new SortedList();
            MainSetup = new ChartSetup(DisplayDriverType.Multi);
            zeroPositionVectorList = new List<MeasurementValue>();
            chart.Init();
            chart.AuxDriver.Init();
        }

        public override void Refresh()
        {
            // Start of the curve range for the next pane; each pane spans curve indices from here
            // up to plotserie after its own curves are added.
            int annotationAxis = 0;
            // Reset so that a channel hidden since the last refresh is not used again by
            // AuxiliaryRefresh.
            xChannelIndex = -1;
            yChannelIndex = -1;
            // count is the display index, so the first displayed overlay is the Y channel (colour
            // C2) and any later one is the X channel (C3), matching the marker colours on the
            // auxiliary chart.
            for (int count = 0; count < overlays.Count; count++)
            {
              IScalarPlot scalarplot = GetOverLayFromDisplayIndex(count)?.Value as IScalarPlot;
                if (scalarplot != null && scalarplot.Axis.Visible && scalarplot.Axis.Units.IsLoaded)
                {
                    IYaxis axis = scalarplot.Axis;
                    axis.CurveColor = count == 0 ? CompassColor.C2 : CompassColor.C3;
                    if (scalarplot.Displayable)
                    {
                        if (count == 0)
                        {
                            // Taken before the curve is appended below, so it is the index that
                            // curve will get; e.g. with an empty overlayPoints, if the first
                            // channel adds its curve plus five limit curves, yChannelIndex is 0
                            // and the second channel's curve lands at 6.
                            yChannelIndex = overlayPoints.Count;
                        }
                        else
                        {
                            xChannelIndex = overlayPoints.Count;
                        }
                    }
                    if (scalarplot.ManualOverride)
                    {
                        axis.ManualOverride = true;
                        axis.Size = new ScaleSize(scalarplot.ScaleMin, scalarplot.ScaleMax);
                    }
                    axis.PreferedChartYaxis = axisIndex;
                    DefineOverlayChartYaxis(axis);
                    // Each curve takes the next plotserie index in the same order its points go
                    // into overlayPoints, which keeps curve settings and point lists aligned.
                    PlotSerieSettingEx setting = new PlotSerieSettingEx(axis.CurveColor, axisIndex) {curveindex = plotserie++};
                    MainSetup.Curves.Add(new Curve(setting));
                    if (scalarplot.Displayable)
                    {
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, scalarplot.Data));
                    }
                    else
                    {
                        // A channel that is not displayable still adds an empty point list, so the
                        // indices of the curves after it do not shift.
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
                    }
                    if (scalarplot.ShowLimits && scalarplot.Limits != null)
                    {
                        LimitPlot limitplot = new LimitPlot(scalarplot.Limits, plotresolution);
                        // Without manual scaling the shared axis range is widened to include the
                        // limit plot, e.g. an axis of 0..10 with limits spanning -2..12 becomes
                        // -2..12.
                        if (!scalarplot.ManualOverride)
                        {
                            ((IYaxis) commonAxis[axis.PreferedChartIndex]).Size = new ScaleSize(Math.Min(((IYaxis) commonAxis[axis.PreferedChartIndex]).Size.Min, limitplot.Size.Min), Math.Max(((IYaxis) commonAxis[axis.PreferedChartIndex]).Size.Max, limitplot.Size.Max));
                        }
                        // Two or more limit entries add five band curves, danger high down to
                        // danger low, all on this overlay's axis.
                        if (scalarplot.Limits.Count > 1)
                        {
                            LimitComputer limitComputer = new LimitComputer(scalarplot.Limits, plotresolution, scalarplot.Data.MinX, scalarplot.Data.MaxX);
                            overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitComputer.DangerHighPoints()));
                            setting = new PlotSerieSettingEx(CompassColor.Danger, axisIndex) {curveindex = plotserie++};
                            MainSetup.Curves.Add(new Curve(setting));
                            overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitComputer.AlertHighPoints()));
                            setting = new PlotSerieSettingEx(CompassColor.Alert, axisIndex) {curveindex = plotserie++};
                            MainSetup.Curves.Add(new Curve(setting));
                            overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitComputer.ReferencePoints()));
                            setting = new PlotSerieSettingEx(CompassColor.Ok, axisIndex) {curveindex = plotserie++};
                            MainSetup.Curves.Add(new Curve(setting));
                            overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitComputer.AlertLowPoints()));
                            setting = new PlotSerieSettingEx(CompassColor.Alert, axisIndex) {curveindex = plotserie++};
                            MainSetup.Curves.Add(new Curve(setting));
                            overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitComputer.DangerLowPoints()));
                            setting = new PlotSerieSettingEx(CompassColor.Danger, axisIndex) {curveindex = plotserie++};
                            MainSetup.Curves.Add(new Curve(setting));
                        }
                        else if (scalarplot.Limits.Count == 1)
                        {
                            // A single limit entry is drawn through SetScalarLimits on the shared
                            // axis instead of as extra curves, and remembered per channel.
                            SetScalarLimits(scalarplot.Limits, (IYaxis) commonAxis[axis.PreferedChartIndex], axisIndex);
                            if (count == 0)
                            {
                                yLimit = scalarplot.Limits;
                            }
                            else
                            {
                                xLimit = scalarplot.Limits;
                            }
                        }
                    }
                    // A snapshot reference adds one more curve on the same axis, so it falls
                    // inside this overlay's pane.
                    if (scalarplot.ShowSnapShot && scalarplot.RefPlot != null)
                    {
                        scalarplot.RefPlot.ReferenceSettings.PreferedChartYaxis = axisIndex;
                        DefineOverlayChartYaxis(scalarplot.RefPlot.ReferenceSettings);
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, scalarplot.RefPlot.ReferenceData));
                        setting = new PlotSerieSettingEx(CompassColor.Ok, axisIndex) {curveindex = plotserie++};
                        MainSetup.Curves.Add(new Curve(setting));
                    }
                    // The pane is closed after all curves of this overlay are added, so it covers
                    // its data, limit and snapshot curves together.
                    axisIndex++;
                    var paneSetting = new PaneSetting(annotationAxis, plotserie, axis);
                        var chartpane = new ChartPane(paneSetting);
                        MainSetup.Panes.Add(chartpane);
                    annotationAxis = plotserie;
                }
            }
            axisIndex = 0;
            // Only when exactly two channels are visible are the two pane annotations of pane 1
            // set.
            if (overlays.Values.OfType<IScalarPlot>().Count(item => item.Axis.Visible)==2)
            {
                driver.SetPaneAnnotationNoGridlines(1,0,"Y");
                driver.SetPaneAnnotationNoGridlines(1,1,"X");
            }
            MainSetup.xaxis = XAxis;
            driver.Setup = MainSetup;
            driver.LoadSetup();

            // Runs after the loop because it reads xChannelIndex, yChannelIndex and overlayPoints
            // filled there, and it sets the AuxDriver setup loaded two lines below.
            AuxiliaryRefresh();
            driver.PlotdataArray = (ArrayList)chartFXData;
            driver.AuxDriver.PlotdataArray = chartFXPolarData;
            driver.AuxDriver.LoadSetup();
            driver.ReloadXaxis(XAxis);
        }

        /// <summary>
        /// Reads both visible channels at the given index and returns two points, Y channel first
        /// then X, whose min, max and last values are rotated by the sensor angles and shifted by
        /// the auxiliary chart offsets.
        /// </summary>
        public List<IScalarPoint> GetAuxiliaryCursorValues(double index)
        {
            List<IScalarPoint> pointList = new List<IScalarPoint>();
            zeroPositionVectorList.Clear();
            SortedList plotValues = new SortedList();
            double sensorAngleY, sensorAngleX;
            sensorAngles.TryGetSensorAngles(out sensorAngleY, out sensorAngleX);
            foreach (IScalarPlot overlayplot in overlays.Values)
            {
                if (overlayplot.Axis.Visible)
                {
                    // Keyed by display number, so a display number repeated among visible overlays
                    // makes SortedList.Add throw.
                    plotValues.Add(overlayplot.Axis.DisplayNumber,GetYValue(overlayplot.Data,index));
                }
            }
            if (DataAvailable())
            {
                MeasurementValue xMin, yMin, xMax, yMax, xLast, yLast;
                // The SortedList indexer takes a key, not a position, so [0] is the channel with
                // display number 0 (Y) and [1] the one with display number 1 (X); when either
                // value is invalid, both rotated components become invalid.
                if (!((IScalarPoint)plotValues[0]).YMin.Invalid && !((IScalarPoint)plotValues[1]).YMin.Invalid)
                {
                    // X comes from display number 1 and Y from display number 0; each value passes
                    // through float before going into the double list.
                    List<double> valuesListX = new List<double> { (float)((IScalarPoint)plotValues[1]).YMin };
                    List<double> valuesListY = new List<double> { (float)((IScalarPoint)plotValues[0]).YMin };
                    IList rotatedValuesListMin = PlotRotationUtility.GetRotatedSclValues(valuesListX, valuesListY,sensorAngleX,sensorAngleY);//reverse order since we need main, measure angle
                    // The rotated result holds the horizontal list at [0] and the vertical list at
                    // [1], and the offset keeps that order.
                    IList rotatedValuesListMinOffset = AddHorizontalVerticalOffset((IList) rotatedValuesListMin[0], (IList) rotatedValuesListMin[1]);
                    IList rotatedValuesListMinHOffset = (IList)rotatedValuesListMinOffset[0];
                    IList rotatedValuesListMinVOffset = (IList)rotatedValuesListMinOffset[1];
                    // Element [0] is read because each list holds just the one rotated value.
                    xMin = new MeasurementValue((float) (double) rotatedValuesListMinHOffset[0]);
                    yMin = new MeasurementValue((float) (double) rotatedValuesListMinVOffset[0]);

                }
                else
                {
                    xMin = new MeasurementValue((float)MeasurementValue.InvalidValue);
                    yMin = new MeasurementValue((float)MeasurementValue.InvalidValue);
                }

                // Same steps as for the minimum, applied to the maximum values.
                if (!((IScalarPoint)plotValues[0]).YMax.Invalid && !((IScalarPoint)plotValues[1]).YMax.Invalid)
                {

                    List<double> valuesListX = new List<double> { (float)((IScalarPoint)plotValues[1]).YMax };
                    List<double> valuesListY = new List<double> { (float)((IScalarPoint)plotValues[0]).YMax };
                    IList rotatedValuesListMax = PlotRotationUtility.GetRotatedSclValues(valuesListX, valuesListY, sensorAngleX, sensorAngleY);//reverse order since we need main, measure angle
                    IList rotatedValuesListMaxOffset = AddHorizontalVerticalOffset((IList)rotatedValuesListMax[0], (IList)rotatedValuesListMax[1]);
                    IList rotatedValuesListMaxHOffset = (IList)rotatedValuesListMaxOffset[0];
                    IList rotatedValuesListMaxVOffset = (IList)rotatedValuesListMaxOffset[1];
                    xMax = new MeasurementValue((float) (double) rotatedValuesListMaxHOffset[0]);
                    yMax = new MeasurementValue((float) (double) rotatedValuesListMaxVOffset[0]);

                }
                else
                {
                    xMax = new MeasurementValue((float)MeasurementValue.InvalidValue);
                    yMax = new MeasurementValue((float)MeasurementValue.InvalidValue);
                }

                // Same steps again for the last values, which GetAuxiliaryCursorString later keeps
                // as the zero-position pair.
                if (!((IScalarPoint)plotValues[0]).YLast.Invalid && !((IScalarPoint)plotValues[1]).YLast.Invalid)
                {
                    List<double> valuesListX = new List<double> { (float)((IScalarPoint)plotValues[1]).YLast };
                    List<double> valuesListY = new List<double> { (float)((IScalarPoint)plotValues[0]).YLast };
                    IList rotatedValuesListLast = PlotRotationUtility.GetRotatedSclValues(valuesListX, valuesListY, sensorAngleX, sensorAngleY);//reverse order since we need main, measure angle
                    IList rotatedValuesListLastOffset = AddHorizontalVerticalOffset((IList)rotatedValuesListLast[0], (IList)rotatedValuesListLast[1]);
                    IList rotatedValuesListLastHOffset = (IList)rotatedValuesListLastOffset[0];
                    IList rotatedValuesListLastVOffset = (IList)rotatedValuesListLastOffset[1];
                    xLast = new MeasurementValue((float)(double)rotatedValuesListLastHOffset[0]);
                    yLast = new MeasurementValue((float)(double)rotatedValuesListLastVOffset[0]);

                }
                else
                {
                    xLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
                    yLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
                }

                // Index 0 holds the Y channel and index 1 the X channel; both reuse the X
                // coordinate of the display-number-0 point.
                pointList.Insert(0, new DefaultScalarPoint(((IScalarPoint)plotValues[0]).X, yMin, yMax, yLast));
                pointList.Insert(1, new DefaultScalarPoint(((IScalarPoint)plotValues[0]).X, xMin, xMax, xLast));
            }
            else
            {
                // Without usable data both points still exist, filled with the invalid value, so
                // callers can always read two entries.
                pointList.Add(new DefaultScalarPoint(((IScalarPoint)plotValues[0]).X, MeasurementValue.InvalidValue,
                    MeasurementValue.InvalidValue, MeasurementValue.InvalidValue));
                pointList.Add(new DefaultScalarPoint(((IScalarPoint)plotValues[0]).X, MeasurementValue.InvalidValue,
                    MeasurementValue.InvalidValue, MeasurementValue.InvalidValue));
            }
            return pointList;
        }


        /// <summary>
        /// Returns the cursor readouts for the both displays. The unit flag passed to the
        /// readout is set when the two channels have the same extended unit text.
        /// </summary>
        public SortedList GetAuxiliaryCursorString(double index)
        {
            // Cleared first so that the list stays empty when the no-data branch is taken.
            zeroPositionVectorList.Clear();
            SortedList cursorReadOut = new SortedList();

            if (!DataAvailable())
            {
                CursorString report;
                report.col = Color.Black;
                // The same no-data report is used for both readout keys.
                report.text = TextRepository.Instance.GetText("Plot.NoData.Text");
                cursorReadOut.Add(0, report);
                cursorReadOut.Add(1, report);
            }
            else
            {
                // This call clears zeroPositionVectorList again, so the two entries added below
                // are the only ones.
                List<IScalarPoint> cursorValues = GetAuxiliaryCursorValues(index);
                var xYEnum = GetOverLayFromDisplayIndex(0);
                var xYPlot = (IScalarPlot)xYEnum.Value;
                var xPlot = (IScalarPlot)GetOverLayFromDisplayIndex(1).Value;
                // Display index 0 is the Y channel and 1 the X channel, the same order as in
                // cursorValues.
                bool addUnit = xYPlot.Axis.UnitTextExtended == xPlot.Axis.UnitTextExtended;
                cursorReadOut.Add(0, xYPlot.Axis.GetCursorReadOut(cursorValues[0], addUnit));
                cursorReadOut.Add(1, xPlot.Axis.GetCursorReadOut(cursorValues[1], addUnit));
                // Stores the rotated and offset last values, Y then X.
                zeroPositionVectorList.Add(cursorValues[0].YLast);
                zeroPositionVectorList.Add(cursorValues[1].YLast);
            }
            return cursorReadOut;
        }

        /// <summary>
        /// The first pair passed on is the position shifted by x and y; e.g. x=2, y=3, xpos=10,
        /// ypos=5 gives (12, 8, 10, 5). The auxiliary driver must be a ShaftCenter or the cast
        /// throws.
        /// </summary>
        public void SetClearanceCircle(double x, double y, double xpos, double ypos)
        {
            ((ShaftCenter) driver.AuxDriver).SetClearanceCircle(xpos + x, ypos + y, xpos, ypos);
        }

        /// <summary>
        /// Builds one symmetric axis for the auxiliary chart from the main chart's common axes and
        /// hands the finished AuxSetup to the auxiliary driver; AuxSetup must already be an
        /// XYChartSetup.
        /// </summary>
        private void SetupAuxiliaryAxes()
        {

            // Set up the axes
            auxAxis = new YaxisDC();
            // With no common axes the new axis keeps its default settings and range.
            if (commonAxis.Count > 0)
            {
                auxAxis.CopyFrom((IYaxis) commonAxis[0]);
            }
            // Takes the union of all common axis ranges, e.g. 0..4 and -1..2 give -1..4.
            foreach (IYaxis yaxis in commonAxis)
            {
                auxAxis.Size = new ScaleSize(
                    Math.Min(yaxis.Size.Min, auxAxis.Size.Min),
                    Math.Max(yaxis.Size.Max, auxAxis.Size.Max));
            }
            // Makes the range symmetric about zero by its larger magnitude: -2..5 becomes -5..5
            // and 1..4 becomes -4..4, so the shaft centre sits in the middle.
            auxAxis.Size = new ScaleSize(
                Math.Min(-auxAxis.Size.Max, auxAxis.Size.Min), 
                Math.Max(-auxAxis.Size.Min, auxAxis.Size.Max));
            //We want to change the title
            driver.AuxDriver.SetTitleSettings(1,new TitleSettings(new Font("Tahoma", 8),Color.FromKnownColor(KnownColor.Black),ChartFX.WinForms.DockArea.Bottom, StringAlignment.Near, StringAlignment.Center));
            // The caption moves to the plot title and is then cleared, so it is shown once and not
            // on the axis.
            driver.AuxDriver.SetPlotTitle(1, auxAxis.CaptionText);
            auxAxis.CaptionText = "";
            ((XYChartSetup)AuxSetup).HorisontalAxis = auxAxis;
            // The same axis object is the horizontal axis and the vertical axis, so both
            // directions share one scale.
            AuxSetup.yaxes.Add(auxAxis);
            driver.AuxDriver.Setup = AuxSetup;
        }

        /// <summary>
        /// Rebuilds the auxiliary setup and its data: the rotated X-Y trace first, then one marker
        /// for each sensor, with every curve setting added just before its point lists.
        /// </summary>
        private void AuxiliaryRefresh()
        {
            AuxSetup = new XYChartSetup(DisplayDriverType.ShaftCenterLine);
            auxPlotSerie = 0;
            SetupAuxiliaryAxes();
            chartFXPolarData = new ArrayList();

            //Add the points (the points are used as reference to make the other lines appear)
            double angle, offsetAngle;
            // angle belongs to the Y sensor and offsetAngle to the X sensor.
            sensorAngles.TryGetSensorAngles(out angle, out offsetAngle);
            PlotSerieSettingEx psetting = new PlotSerieSettingEx(CompassColor.C1, 0) {curveindex = auxPlotSerie++};
            AuxSetup.Curves.Add(new Curve(psetting));
            // The trace needs both channel curves; if either is missing, two empty lists keep the
            // data layout the same.
            if (xChannelIndex >= 0 && yChannelIndex >= 0)
            {
                // The X and Y channel curves are rotated pointwise with the X angle before the Y
                // angle.
                IList rotatedValuesList = PlotRotationUtility.GetRotatedSclValues((IList) overlayPoints[xChannelIndex], (IList) overlayPoints[yChannelIndex],offsetAngle, angle);//reverse order since we need main, measure angle
                // The driver takes a pair as (value, x value): the vertical list first.
                IList positions = AddHorizontalVerticalOffset((IList) rotatedValuesList[0], (IList) rotatedValuesList[1]);
                chartFXPolarData.Add(positions[1]);
                chartFXPolarData.Add(positions[0]);
            }
            else
            {
               // Two empty lists stand in for the vertical and horizontal trace lists, so the
               // marker lists that follow stay in place.
               chartFXPolarData.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
               chartFXPolarData.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
            }

            //Add the final marker sensor
            sensorAngles.FixSclSensorAngles(ref offsetAngle, ref angle);//flip the sensor to fit its position
            // The angles are adjusted by FixSclSensorAngles only after the trace is built, so the
            // trace uses the unadjusted angles and the markers the adjusted ones.
            psetting = new PlotSerieSettingEx(CompassColor.C2, 0) {curveindex = auxPlotSerie++, lineWidth = 5};
            AuxSetup.Curves.Add(new Curve(psetting));
            // Marker for the Y sensor, coloured C2 like the Y channel curve; its size comes from
            // the symmetric axis maximum.
            foreach (IList list in GetMarker(auxAxis.Size.Max,angle))
            {
                chartFXPolarData.Add(list);
            }
            //Add the other marker sensor
            psetting = new PlotSerieSettingEx(CompassColor.C3, 0) {curveindex = auxPlotSerie++, lineWidth = 5};
            AuxSetup.Curves.Add(new Curve(psetting));
            // Marker for the X sensor, coloured C3 like the X channel curve.
            foreach (IList list in GetMarker(auxAxis.Size.Max,offsetAngle))
            {
                chartFXPolarData.Add(list);
            }
        }

        /// <summary>
        /// Adds the offsetting distance to the horizontal and vertical components, so that the centre of the x-,y-axes plot will
        /// be located at the mechanical centre of the shaft.
        /// </summary>
        /// <param name="horizontalList">the x-values</param>
        /// <param name="verticalList">the y-values</param>
        private IList AddHorizontalVerticalOffset(IList horizontalList, IList verticalList)
        {
            // Returns a two-element list: shifted horizontal values at [0] and shifted vertical
            // values at [1].
            ArrayList xyValues = new ArrayList();
            ArrayList xList = new ArrayList();
            ArrayList yList = new ArrayList();

            // Pairs run only to the shorter list, so extra values in the longer list are dropped.
            // Elements must be boxed doubles or the cast fails.
            for (int i = 0; i < horizontalList.Count && i < verticalList.Count; i++)
            {
                double xOrg = (double) horizontalList[i];
                double yOrg = (double) verticalList[i];

                // If either value of a pair is invalid, both outputs become invalid, so pairs stay
                // aligned and the marker value is never shifted; e.g. h=[1, invalid], v=[2, 3]
                // with offsets 0.5 and -1 give x=[1.5, invalid], y=[1, invalid].
                if ((xOrg != MeasurementValue.InvalidValue) && (yOrg != MeasurementValue.InvalidValue))
                {
                    xList.Add(xOrg + ((ShaftCenter)driver.AuxDriver).HorizontalOffset);
                    yList.Add(yOrg + ((ShaftCenter)driver.AuxDriver).VerticalOffset);
                }
                else
                {
                    xList.Add(MeasurementValue.InvalidValue);
                    yList.Add(MeasurementValue.InvalidValue);
                }
            }
            xyValues.Add(xList);
            xyValues.Add(yList);
            return xyValues;
        }

        /// <summary>
        /// True only when exactly two overlays have visible axes and both have at least one data
        /// point and are displayable.
        /// </summary>
        private bool DataAvailable()
        {
            // One or three visible channels both count as no data, since the display needs exactly
            // one X and one Y.
            if (overlays.Values.OfType<IScalarPlot>().Count(item => item.Axis.Visible) != 2)
            {
                return false;
            }
            foreach (IScalarPlot overlay in overlays.Values.OfType<IScalarPlot>().Where(item=>item.Axis.Visible))
            {
                if (overlay.Data.Count == 0 || overlay.Displayable == false)
                {
                    return false;
                }
            }
            return true;
        }

        // Gets the values for the limit plots rotated with respect to the angle set in properties
        private IList GetLimitPoints(double yMin, double yMax, double xMin, double xMax)
        {
            ArrayList result = new ArrayList();

            double yAngle, xAngle;
            sensorAngles.TryGetSensorAngles(out yAngle, out xAngle);
            // The angles are adjusted here before rotating, as for the markers in
            // AuxiliaryRefresh.
            sensorAngles.FixSclSensorAngles(ref yAngle, ref xAngle);
            IList list1;
            // The five corners trace the box (xMin,yMin), (xMin,yMax), (xMax,yMax), (xMax,yMin)
            // and back to (xMin,yMin), so the drawn outline closes.
            double[] xlist = new[] { xMin, xMin, xMax, xMax, xMin };
            // Here the y-values are passed first, with the Y angle before the X angle.
            IList rotatedValuesList = PlotRotationUtility.GetRotatedSclValues( new[] { yMin, yMax, yMax, yMin, yMin },xlist, yAngle, xAngle);//reverse order since we need main, measure angle
            list1 = AddHorizontalVerticalOffset((IList) rotatedValuesList[0], (IList) rotatedValuesList[1]);
            if (list1 != null)
            {
                // Horizontal list first, then vertical, the order AddHorizontalVerticalOffset
                // returns them.
                result.Add(list1[0]);
                result.Add(list1[1]);
            }
            return result;
        }
    }
}
