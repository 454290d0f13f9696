/*
 * Turns scalar spectrum data into fixed-length point lists for chart curves. Refresh walks every
 * overlay and builds area, limit, snapshot and scatter curves for it. It appends each curve's
 * point list to overlayPoints in the same order the curves go into MainSetup.Curves, numbering
 * them from the plotserie counter. GetSelection bins raw lines into xAxis.PlotPoints points and
 * records step and xAcceptanceRange, which GetYValue then reads, so GetYValue follows the binning
 * of the latest GetSelection call. GetCurvePoints and getLimitPoints reduce a selection to plain
 * doubles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms;

namespace NorsaVex.Compass.Plot.Displays
{
    public class SpectrumDisplay : Display
    {
        /// <summary>
        /// Width in X of one plot point, set by GetSelection and reused by GetYValue; e.g.
        /// XResolution 1.0, 800 plot points and a 0..100 window give 0.125.
        /// </summary>
        private double step;
        /// <summary>
        /// Tolerance on line X positions, one eighth of step, so a line lying on a bin edge is
        /// counted in the bin it closes.
        /// </summary>
        private double xAcceptanceRange;

        public SpectrumDisplay(ChartDriver chart, IScalarData rawsovs, IXaxis xAxis)
            : base(chart, rawsovs, xAxis)
        {
            // Fresh axis collections: Refresh indexes commonAxis by PreferedChartIndex, and
            // definedAxis is passed to SetupYAxes.
            commonAxis = new ArrayList();
            definedAxis = new SortedList();
            MainSetup = new ChartSetup(DisplayDriverType.Spectrum);
            AuxSetup = new ChartSetup(DisplayDriverType.Overlay);
            chart.Init();
        }


        public override void Refresh()
        {
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(i);

                // Overlays whose axis units are not loaded are skipped entirely and add no curves
                // or point lists.
                if (enumerator != null && ((IScalarPlot)enumerator.Value).Axis.Units.IsLoaded)
                {
                    IYaxis axis = ((IScalarPlot)enumerator.Value).Axis;
                    // A manual scale is pushed onto the Y axis before the axis is placed, and it
                    // also keeps the limits below from resizing the common axis.
                    if (((IScalarPlot)enumerator.Value).ManualOverride)
                    {
                        axis.ManualOverride = true;
                        axis.Size = new ScaleSize(((IScalarPlot)enumerator.Value).ScaleMin,
                                                  ((IScalarPlot)enumerator.Value).ScaleMax);
                    }

                    axis.PreferedChartYaxis = GetAxisIndex(axis);

                    DefineOverlayChartYaxis(axis);



                    // Add signal
                    PlotSerieSettingEx ps = new PlotSerieSettingEx(axis.CurveColor, axis.PreferedChartYaxis, Gallery.Area);
                    ps.lineWidth = 1;
                    Curve curve = new Curve(ps);
                    // Each curve takes the next plotserie number, and each curve's point list goes
                    // into overlayPoints in the same sequence, so curves and point lists stay
                    // paired by position.
                    ps.curveindex = plotserie++;
                    MainSetup.Curves.Add(curve);

                    if (((IScalarPlot)enumerator.Value).Displayable)
                    {
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, ((IScalarPlot)enumerator.Value).Data));
                    }
                    else
                    {
                        // A non-displayable plot still gets its area curve, filled from an
                        // EmptyCollection over the visible range, so the pairing of curves and
                        // point lists holds.
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
                    }

                    // Add limits
                    if (((IScalarPlot)enumerator.Value).ShowLimits && ((IScalarPlot)enumerator.Value).Limits != null)
                    {
                        LimitPlot limitPlot = new LimitPlot(((IScalarPlot)enumerator.Value).Limits, plotresolution);
                        // Bands are drawn only when there is more than one limit; each of the five
                        // (danger high, alert high, reference, alert low, danger low) has its
                        // point list added just before its curve.
                        if (((IScalarPlot)enumerator.Value).Limits.Count > 1)
                        {
                            double maxX = ((IScalarPlot)enumerator.Value).Data.MaxX;
                            double minX = ((IScalarPlot)enumerator.Value).Data.MinX;
                            // Bands are computed over the data's own X range, then binned like the
                            // signal by getLimitPoints.
                            var lc = new LimitComputer(((IScalarPlot)enumerator.Value).Limits, plotresolution, minX, maxX);
                            overlayPoints.Add(getLimitPoints(XFrom, XTo, lc.DangerHighPoints()));
                            curve = new Curve(new PlotSerieSettingEx(CompassColor.Danger, axis.PreferedChartYaxis) { curveindex = plotserie++ });
                            MainSetup.Curves.Add(curve);
                            overlayPoints.Add(getLimitPoints(XFrom, XTo, lc.AlertHighPoints()));
                            curve = new Curve(new PlotSerieSettingEx(CompassColor.Alert, axis.PreferedChartYaxis) { curveindex = plotserie++ });
                            MainSetup.Curves.Add(curve);
                            overlayPoints.Add(getLimitPoints(XFrom, XTo, lc.ReferencePoints()));
                            curve = new Curve(new PlotSerieSettingEx(CompassColor.Ok, axis.PreferedChartYaxis) { curveindex = plotserie++ });
                            MainSetup.Curves.Add(curve);
                            overlayPoints.Add(getLimitPoints(XFrom, XTo, lc.AlertLowPoints()));
                            curve = new Curve(new PlotSerieSettingEx(CompassColor.Alert, axis.PreferedChartYaxis) { curveindex = plotserie++ });
                            MainSetup.Curves.Add(curve);
                            overlayPoints.Add(getLimitPoints(XFrom, XTo, lc.DangerLowPoints()));
                            curve = new Curve(new PlotSerieSettingEx(CompassColor.Danger, axis.PreferedChartYaxis) { curveindex = plotserie++ });
                            MainSetup.Curves.Add(curve);
                        }

                        // Without a manual scale, a displayable plot's common axis takes the union
                        // with the limit range, e.g. 0..10 with limits 2..15 becomes 0..15;
                        // otherwise the axis is set to the limit range alone.
                        if (!((IScalarPlot)enumerator.Value).ManualOverride)
                        {
							if (((IScalarPlot)enumerator.Value).Displayable)
							{
								((IYaxis)commonAxis[axis.PreferedChartIndex]).Size =
											new ScaleSize(Math.Min(((IYaxis)commonAxis[axis.PreferedChartIndex]).Size.Min,
																   limitPlot.Size.Min),
														  Math.Max(((IYaxis)commonAxis[axis.PreferedChartIndex]).Size.Max,
																   limitPlot.Size.Max));
							}
							else
							{
								((IYaxis)commonAxis[axis.PreferedChartIndex]).Size =
											new ScaleSize(limitPlot.Size.Min,
														  limitPlot.Size.Max);
							}
                        }
                    }
                    // A snapshot reference gets its own Y axis placement and one curve in the Ok
                    // colour.
                    if (((IScalarPlot)enumerator.Value).ShowSnapShot && ((IScalarPlot)enumerator.Value).RefPlot != null)
                    {
                        ((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings.PreferedChartYaxis = GetAxisIndex(((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings);
                        DefineOverlayChartYaxis(((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings);

                        overlayPoints.Add(GetCurvePoints(XFrom,
                                                         XTo,
                                                         ((IScalarPlot)enumerator.Value).RefPlot.ReferenceData));
                        curve = new Curve(new PlotSerieSettingEx(CompassColor.Ok,
                                                        ((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings.
                                                            PreferedChartYaxis)
                        { curveindex = plotserie++ });
                        MainSetup.Curves.Add(curve);
                    }
                    // Displayable data is added a second time, as a scatter series with zero line
                    // width, after the area curve and any limit and snapshot curves.
                    if (((IScalarPlot)enumerator.Value).Displayable)
                    {
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, ((IScalarPlot)enumerator.Value).Data));
                        curve = new Curve(new PlotSerieSettingEx(CompassColor.LightGreen,
                                                                 axis.PreferedChartYaxis, Gallery.Scatter)
                        { lineWidth = 0, curveindex = plotserie++ });
                        MainSetup.Curves.Add(curve);
                    }

                }
            }
            // Once all overlays are done, the axes are laid out and the setup is loaded into the
            // driver before the point data is handed over.
            SetupYAxes(definedAxis);
            MainSetup.xaxis = XAxis;
            driver.Setup = MainSetup;
            driver.LoadSetup();
            driver.PlotdataArray = (ArrayList)chartFXData;

            return;
        }

        protected override IScalarData GetSelection(double fromIndex, double toIndex, IScalarData data)
        {
            ScalarDataWrapper sw = new ScalarDataWrapper(data);
            IList dl = new ArrayList();

            // Starts at 1/32 of the line spacing, or the axis step when the data has no
            // resolution, and doubles until PlotPoints steps cover the window; e.g. resolution
            // 1.0, 800 points, window 0..100: 0.03125, 0.0625, then 0.125, since 0.125 * 800 = 100
            // is no longer short.
            step = data.XResolution != 0.0 ? data.XResolution / (32) : XAxis.Steps;
            while (step * xAxis.PlotPoints < toIndex - fromIndex)
            {
                step *= 2;
            }
            int index = 0;
            xAcceptanceRange = step / 8.0;
            // A pin is the plot points one line spans, so the pins are the lines the plot can hold:
            // the line count when the lines fill it, more when a few lines span 32 points each.
            xAxis.SpectrumPins = data.XResolution != 0.0 ? (int)Math.Round(step * xAxis.PlotPoints / data.XResolution) : data.Count;
            // Start X is chosen so that the last plot point lands on toIndex, but not before the
            // first line, at fromIndex, ends the first bin (with the pin offset below: lies on the
            // first plot point), so a window wider than the lines starts at its first line.
            double rStep = Math.Max(toIndex - step * (xAxis.PlotPoints - 1), fromIndex - Math.Max(step, (xAxis.PointsPerSpectrumPin - 2) * step / 2.0));
            // Skips lines that lie before the first bin.
            while (index < data.Count && data[index].X < rStep + xAcceptanceRange)
            {
                index++;
            }
            int i;
            double xOffset = 0;
            // With more than two plot points per pin, every point is shifted right by half the
            // pin's extra width, and the first axis label is placed.
            if (xAxis.PointsPerSpectrumPin > 2)
            {
                xOffset = (xAxis.PointsPerSpectrumPin - 2) * step / 2.0;
                // toIndex is written in scientific form with one decimal, and that decimal is
                // lowered to 0, 2 or 5; e.g. 370 gives 3.7e02, then 3.5e02, which parses as 350.
                string rStepStr = toIndex.ToString("0.0e-00");
                switch (rStepStr[2])
                {
                    case '1':
                        rStepStr = rStepStr.Substring(0, 2) + "0" + rStepStr.Substring(3);
                        break;
                    case '3':
                    case '4':
                        rStepStr = rStepStr.Substring(0, 2) + "2" + rStepStr.Substring(3);
                        break;
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        rStepStr = rStepStr.Substring(0, 2) + "5" + rStepStr.Substring(3);
                        break;
                }
                // Dividing by LabelsOnAxis gives the first label spacing, e.g. 350 over 5 labels
                // is 70; i then counts the lines from index onward whose X is at most that
                // spacing.
                double firstIndexSpacing = Convert.ToDouble(rStepStr) / xAxis.LabelsOnAxis;
                i = 0;
                while (i < data.Count - index && data[i + index].X <= firstIndexSpacing)
                {
                    i++;
                }
                // With more than one such line, the label goes to the middle of the pin for line
                // i-1, e.g. i = 7 with 8 points per pin gives 6 * 8 + 5 = 53; otherwise FirstLabel
                // is kept.
                xAxis.FirstLabelX = i <= 1 ? xAxis.FirstLabel : (i - 1) * xAxis.PointsPerSpectrumPin + (xAxis.PointsPerSpectrumPin + 2) / 2;
            }
            // Each pass writes two plot points with equal values, so each bin is drawn as a flat
            // step two points wide; i advances twice per pass.
            for (i = 0; i < xAxis.PlotPoints; i++)
            {
                // Starts from the next unread line, or the last line once all are read, so a bin
                // with no lines shows that line's values; data must hold at least one point.
                IScalarPoint maxSp = (index < data.Count ? data[index] : data[data.Count - 1]);
                MeasurementValue min = maxSp.YMin;
                MeasurementValue max = maxSp.YMax;
                // Takes the least YMin and greatest YMax of the lines up to rStep + (i+1) * step
                // plus the tolerance, keeping the last line's YLast; e.g. with step 0.125 and
                // rStep 0.125 the first pair reads lines up to 0.265625.
                for (; index < data.Count && data[index].X <= rStep + xAcceptanceRange + (i + 1) * step; index++)
                {
                    min = MeasurementValue.Min(min, data[index].YMin);
                    max = MeasurementValue.Max(max, data[index].YMax);
                    maxSp = new DefaultScalarPoint(data[index].X, min, max, data[index].YLast);
                }
                dl.Add(new DefaultScalarPoint(xOffset + rStep + i * step, maxSp.YMin, maxSp.YMax, maxSp.YLast));
                i++;
                dl.Add(new DefaultScalarPoint(xOffset + rStep + i * step, maxSp.YMin, maxSp.YMax, maxSp.YLast));
            }
            sw.List = dl;
            // The result's XResolution is the bin width, not the source line spacing.
            sw.XResolution = step;
            return sw;
        }


        /// <summary>
        /// Reduces a binned selection to one double per plot point: YMax narrowed to float
        /// precision, or compass_null_value where YLast is invalid.
        /// </summary>
        protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
        {
            ArrayList pointsList = new ArrayList();
            IScalarData sw = GetSelection(fromIndex, toIndex, data);
            for (int i = 0; i < xAxis.PlotPoints; i++)
            {
				if (sw[i].YLast.Invalid)
				{
					pointsList.Add(compass_null_value);
				}
				else
				{
					pointsList.Add(Convert.ToDouble((float)sw[i].YMax));
				}
			}

			return pointsList;
        }

        /// <summary>
        /// Same reduction as GetCurvePoints, applied to limit band data.
        /// </summary>
        private ArrayList getLimitPoints(double fromIndex, double toIndex, IScalarData data)
        {
            ArrayList pointsList = new ArrayList();
            IScalarData sw = GetSelection(fromIndex, toIndex, data);
            for (int i = 0; i < xAxis.PlotPoints; i++)
            {
                if (sw[i].YLast.Invalid)
                {
                    pointsList.Add(compass_null_value);
                }
                else
                {
                    pointsList.Add(Convert.ToDouble((float)sw[i].YMax));
                }
            }
            return pointsList;
        }

        /// <summary>
        /// Uses step and xAcceptanceRange from the last GetSelection, so it must run after a
        /// selection. The window covers the two steps ending at xvalue, one pair of plot points:
        /// lines with X in (xvalue - 2 * step + tolerance, xvalue + tolerance] are combined by
        /// their greatest YMax.
        /// </summary>
        protected override IScalarPoint GetYValue(IScalarData Data, double xvalue)
        {
            // Invalid default, returned when the window holds no lines but the last line read is
            // still within plotsteps of xvalue.
            IScalarPoint maxy = new DefaultScalarPoint(Data[0].X, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);

            int index = 0;
            while (index < Data.Count && Data[index].X <= xvalue - 2 * step + xAcceptanceRange)
            {
                index++;
            }
            MeasurementValue val = MeasurementValue.InvalidValue;
            while (index < Data.Count && Data[index].X <= xvalue + xAcceptanceRange)
            {
                val = MeasurementValue.Max(val, Data[index].YMax);
                maxy = new DefaultScalarPoint(xvalue, val, val, val);
                index++;
            }

            if (index > Data.Count)
            {
                return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            }
            if (index > 0)
            {
                // If the last line at or before the window end lies more than plotsteps before
                // xvalue, its YLast is carried forward in place of the window maximum.
                if (xvalue - plotsteps <= Data[index - 1].X)
                {
                    return maxy;
                }
                else
                {
                    return new DefaultScalarPoint(xvalue, Data[index - 1].YLast, Data[index - 1].YLast, Data[index - 1].YLast);
                }
            }
            else
            {
                // Reached when every line lies past the window end, so the first line's YLast is
                // returned.
                return new DefaultScalarPoint(xvalue, Data[0].YLast, Data[0].YLast, Data[0].YLast);
            }
        }

        /// <summary>
        /// Returns a list holding at most the first spectrum of specData, and only when the key's
        /// element has a plot extension and that spectrum is loaded; null or empty specData gives
        /// an empty list.
        /// </summary>
        public List<IScalarData> GetOnlineSpectrumToExport(IScalarDataList specData, IDictionaryEnumerator enumerator, PlotModel settings)
        {
            if (specData == null || specData.Count <= 0)
            {
                return new List<IScalarData>();
            }

            // Assumes enumerator.Key is an ITreeElement; the cast throws otherwise.
            PlotExtension plotExtension = (PlotExtension)((ITreeElement)enumerator.Key).GetExtension("plot");

            List<IScalarData> listAllSpectrumTraces = new List<IScalarData>();

            if (plotExtension != null)
            {
                IScalarData data = specData[0];
                if (((IModel)data).IsLoaded && !listAllSpectrumTraces.Contains(data))
                    listAllSpectrumTraces.Add(data);
            }

            return listAllSpectrumTraces;
        }

    }
}
