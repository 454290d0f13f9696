/*
 * Draws a banded spectrum for each overlay as an area curve, expands band data so each band spans
 * xaxis.Steps chart points on a log-spaced X axis, and adds per-band limit step lines and an
 * optional reference curve. CPBDisplay.Refresh walks the overlays, appends one overlayPoints entry
 * in the same order as each curve it adds to MainSetup, widens the shared Y axis to fit the
 * limits, then passes setup, curves and data to the chart driver. The cursor methods convert
 * between chart indexes, band X values and limit bands, classify the first overlay's value against
 * its limits, and build ordered readouts. CPBDisplayHelper holds the conversion of data and limits
 * into per-chart-point value lists.
 */
using System;
using System.Collections;
using System.Drawing;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using ChartFX.WinForms;
using NorsaVex.Compass.DataCollector;
using System.Drawing.Imaging;

namespace NorsaVex.Compass.Plot.Displays
{
	/// <summary>
	/// Display for banded spectra; every data, selection and Y lookup goes through the
	/// CPBDisplayHelper below, which ignores the from/to range the base class passes.
	/// </summary>
	public class CPBDisplay : Display
	{
		private CPBDisplayHelper cpbHelper = new CPBDisplayHelper();

		/// <summary>
		/// Resets the axis collections and the CPBSpectrum setup that Refresh later fills, then
		/// initialises the chart.
		/// </summary>
		public CPBDisplay(ChartDriver chart, IScalarData rawsovs, IXaxis xAxis)
			: base(chart, rawsovs, xAxis)
		{
			commonAxis = new ArrayList();
			definedAxis = new SortedList();
			MainSetup = new ChartSetup(DisplayDriverType.CPBSpectrum);
			chart.Init();
		}

		/// <summary>
		/// Overlays whose axis units are not loaded are skipped entirely; for each other overlay,
		/// every Curve added to MainSetup is paired with one overlayPoints entry added in the same
		/// order, so adding a curve without its points, or the reverse, would shift every later
		/// series.
		/// </summary>
		public override void Refresh()
		{
			for (int i = 0; i < overlays.Count; i++)
			{
				IDictionaryEnumerator de = GetOverLayFromDisplayIndex(i);
				if (de != null && ((IScalarPlot)de.Value).Axis.Units.IsLoaded)
				{
					IYaxis iaxis = ((IScalarPlot)de.Value).Axis;

					// A manual scale sets the axis range from the plot's own ScaleMin and ScaleMax
					// and also blocks the limit-based widening further down.
					if (((IScalarPlot)de.Value).ManualOverride)
					{
						iaxis.ManualOverride = true;
						iaxis.Size = new ScaleSize(((IScalarPlot)de.Value).ScaleMin, ((IScalarPlot)de.Value).ScaleMax);
					}

					iaxis.PreferedChartYaxis = GetAxisIndex(iaxis);
					DefineOverlayChartYaxis(iaxis);

					// The measured spectrum is drawn as an area curve; plotserie numbers each
					// curve in the order it is added.
					Curve mainCurve = new Curve(new PlotSerieSettingEx(iaxis.CurveColor
						, iaxis.PreferedChartYaxis
						, Gallery.Area
						) { lineWidth = 1, curveindex = plotserie++, marker = 1 });
					MainSetup.Curves.Add(mainCurve);

					if (((IScalarPlot)de.Value).Displayable)
					{
						this.overlayPoints.Add(this.GetCurvePoints(this.XFrom, this.XTo, ((IScalarPlot)de.Value).Data));
					}
					else
					{
						// A non-displayable plot still gets a series, built from an empty
						// collection, so later series keep their positions.
						this.overlayPoints.Add(this.GetCurvePoints(this.XFrom, this.XTo, new EmptyCollection(this.XFrom, this.XTo, plotresolution)));
					}

					// CpbLimits is built from the raw limits, the data's CPBOffset and the axis
					// MaxIndex; the LimitPlot is used only for its Size.
					if (((IScalarPlot)de.Value).ShowLimits && ((IScalarPlot)de.Value).Limits != null)
					{
						ILimits limits = new CpbLimits(((IScalarPlot)de.Value).Limits, ((IScalarPlot)de.Value).Data.CPBOffset, xAxis.MaxIndex);

						LimitPlot limits1 = new LimitPlot(limits, plotresolution);
						// The five limit step lines appear only when there is more than one limit
						// entry, in the order danger high, alert high, reference, alert low,
						// danger low, each with its points added just before its curve.
						if (((IScalarPlot)de.Value).Limits.Count > 1)
						{
							// Danger high, ref and Danger Low and Alert high, ref and Alert Low

							this.overlayPoints.Add(cpbHelper.GetDangerHighPoints(limits, xAxis));
							PlotSerieSettingEx curveSubHighHigh = new PlotSerieSettingEx(CompassColor.Danger, iaxis.PreferedChartYaxis);
							mainCurve = new Curve(curveSubHighHigh);
							curveSubHighHigh.curveindex = plotserie++;
							MainSetup.Curves.Add(mainCurve);

							this.overlayPoints.Add(cpbHelper.GetAlertHighPoints(limits, xAxis));
							PlotSerieSettingEx curveSubHigh = new PlotSerieSettingEx(CompassColor.Alert, iaxis.PreferedChartYaxis);
							mainCurve = new Curve(curveSubHigh);
							curveSubHigh.curveindex = plotserie++;
							MainSetup.Curves.Add(mainCurve);

							this.overlayPoints.Add(cpbHelper.GetReferencePoints(limits, xAxis));
							PlotSerieSettingEx curveSubRef = new PlotSerieSettingEx(CompassColor.Ok, iaxis.PreferedChartYaxis);
							mainCurve = new Curve(curveSubRef);
							curveSubRef.curveindex = plotserie++;
							MainSetup.Curves.Add(mainCurve);

							this.overlayPoints.Add(cpbHelper.GetAlertLowPoints(limits, xAxis));
							PlotSerieSettingEx curveSubLow = new PlotSerieSettingEx(CompassColor.Alert, iaxis.PreferedChartYaxis);
							mainCurve = new Curve(curveSubLow);
							curveSubLow.curveindex = plotserie++;
							MainSetup.Curves.Add(mainCurve);

							this.overlayPoints.Add(cpbHelper.GetDangerLowPoints(limits, xAxis));
							PlotSerieSettingEx curveSubLowLow = new PlotSerieSettingEx(CompassColor.Danger, iaxis.PreferedChartYaxis);
							mainCurve = new Curve(curveSubLowLow);
							curveSubLowLow.curveindex = plotserie++;
							MainSetup.Curves.Add(mainCurve);
						}

						// Without manual override the shared axis grows to cover the limit range,
						// and if the data itself is not displayed the axis takes the limit range
						// alone. Example: an axis of 0..80 with limits spanning 10..95 becomes
						// 0..95.
						if (!((IScalarPlot)de.Value).ManualOverride)
						{
							if (((IScalarPlot)de.Value).Displayable)
							{
								((IYaxis)commonAxis[iaxis.PreferedChartIndex]).Size = new ScaleSize(
									Math.Min(((IYaxis)commonAxis[iaxis.PreferedChartIndex]).Size.Min, limits1.Size.Min),
									Math.Max(((IYaxis)commonAxis[iaxis.PreferedChartIndex]).Size.Max, limits1.Size.Max));
							}
							else
							{
								((IYaxis)commonAxis[iaxis.PreferedChartIndex]).Size = new ScaleSize(limits1.Size.Min, limits1.Size.Max);
							}
						}
					}

					// The reference snapshot gets its own Y axis assignment and an Ok-coloured
					// curve after the limit lines.
					if (((IScalarPlot)de.Value).ShowSnapShot && ((IScalarPlot)de.Value).RefPlot != null)
					{
						((IScalarPlot)de.Value).RefPlot.ReferenceSettings.PreferedChartYaxis = GetAxisIndex(((IScalarPlot)de.Value).RefPlot.ReferenceSettings);
						DefineOverlayChartYaxis(((IScalarPlot)de.Value).RefPlot.ReferenceSettings);

						this.overlayPoints.Add(this.GetCurvePoints(this.XFrom, this.XTo, ((IScalarPlot)de.Value).RefPlot.ReferenceData));
						PlotSerieSettingEx curveSub = new PlotSerieSettingEx(CompassColor.Ok, ((IScalarPlot)de.Value).RefPlot.ReferenceSettings.PreferedChartYaxis);
						mainCurve = new Curve(curveSub);
						curveSub.curveindex = plotserie++;
						MainSetup.Curves.Add(mainCurve);
					}
				}
			}

			// Only after all overlays are processed are the collected axes applied and the setup,
			// curves and data passed to the driver, with LoadSetup before SetCurves.
			this.SetupYAxes(definedAxis);


			// Compass specific values
			MainSetup.xaxis = XAxis;

			driver.Setup = MainSetup;

			driver.LoadSetup();
			driver.SetCurves(MainSetup.Curves);
			driver.PlotdataArray = (ArrayList)chartFXData;
		}

		/// <summary>
		/// Maps a chart index to the X value of the band it falls in, using CILsource as the list
		/// of band X values; returns 0 when there are no bands.
		/// </summary>
		public override double GetXvalue(double index)
		{
			if (CILsource != null && CILsource.Count > 0)
			{
				// Steps is an integer, so Steps / 2 truncates. Example: StartIndex 1, Steps 4 and
				// index 11 give (11 - 1 - 2) / 4 = 2, band 2. Results outside the list are clamped
				// to the first or last band.
				int i = Convert.ToInt32((index - xAxis.StartIndex - xAxis.Steps / 2) / xAxis.Steps);

				if (i < 0) i = 0;
				if (i >= CILsource.Count) 
				{
					return CILsource[CILsource.Count -1].X;
				}
				if (i > 0)
				{
					return CILsource[i].X;
				}
				return CILsource[0].X;
			}

			return 0;
		}

		/// <summary>
		/// Returns the centre chart index of the first band whose X is not below Value; a Value
		/// above every band gives the index one band past the last, and no bands give band 0.
		/// </summary>
		public override double GetXIndexFromValue(double Value)
		{
			int i = 0;
			if (CILsource != null && CILsource.Count > 0)
			{
				while (i < CILsource.Count && CILsource[i].X < Value)
				{
					i++;
				}
			}
			return i * xAxis.Steps + xAxis.Steps / 2 + xAxis.StartIndex;
		}

		/// <summary>
		/// Like GetXIndexFromValue, but steps back one band when the lower neighbour is closer or
		/// Value is beyond the last band; a tie keeps the higher band. Example: band X values 100
		/// and 125 with Value 110 pick band 0, so with StartIndex 1 and Steps 4 the result is 0 * 4
		/// + 2 + 1 = 3.
		/// </summary>
		public double GetClosestXIndexFromValue(double Value)
		{
			int i = 0;
			if (CILsource != null && CILsource.Count > 0)
			{
				while (i < CILsource.Count && CILsource[i].X < Value)
				{
					i++;
				}

				if (i > 0 && (i == CILsource.Count || Math.Abs(CILsource[i].X - Value) > Math.Abs(CILsource[i - 1].X - Value))) 
				{
					i--;
				}
			}
			return i * xAxis.Steps + xAxis.Steps / 2 + xAxis.StartIndex;
		}

		public override string GetXLabel(double index)
		{
			return XAxis.GetXLabel(GetXvalue(index));
		}

		/// <summary>
		/// Classifies the first overlay's value at X position against its limits: 0 above danger
		/// high, 1 above alert high, 2 above reference, 5 below alert low, 6 below danger low, 4
		/// when the value is wholly invalid, and 3 otherwise, including no overlay, no limits or no
		/// usable limit band.
		/// </summary>
		public override int GetValueIndex(double position)
		{
			IDictionaryEnumerator de = GetOverLayFromDisplayIndex(0);
			if (de != null)
			{
				ScalarPlot scalarPlot = de.Value as ScalarPlot;
				int i = 0;
				ILimits limits = null;
				IScalarPoint p = GetYValue(scalarPlot.Data, position);
				// GetYValue copies YLast into YMin and YMax, so all three are invalid together and
				// this nesting amounts to one check.
				if (p.YLast.Invalid)
				{
					if (p.YMax.Invalid)
					{
						if (p.YMin.Invalid)
						{
							return 4;
						}
					}
				}

				if (((IScalarPlot)de.Value).Limits != null)
				{
					limits = new CpbLimits(((IScalarPlot)de.Value).Limits, ((IScalarPlot)de.Value).Data.CPBOffset, XAxis.MaxIndex);
					if (position > 0)
					{
						// A single limit entry applies to every band, and positions at or below 0
						// use band 0. Otherwise the band centre index is converted back to a band
						// number; with Steps 4, a centre index of 3 * 4 + 2 + StartIndex gives (12
						// + 2 - 2) / 4 = 3.
						i = (limits.Count == 1) ? 0 : Convert.ToInt32((GetXIndexFromValue(position) - XAxis.StartIndex - 2) / XAxis.Steps);
					}

					if (i > limits.Count - 1)
					{
						i = limits.Count - 1;
					}

					// An empty limit list makes Count - 1 negative, which lands here.
					if (i < 0)
					{
						return 3;
					}

					// Danger limits are tested before alert limits and the reference last, so a
					// value above both danger high and alert high reports 0.
					if (!limits[i].HighHigh.Invalid && p.YMax > limits[i].HighHigh)
					{
						return 0;
					}
					else if (!limits[i].LowLow.Invalid && p.YMin < limits[i].LowLow)
					{
						return 6;
					}
					else if (!limits[i].High.Invalid && p.YMax > limits[i].High)
					{
						return 1;
					}
					else if (!limits[i].Low.Invalid && p.YMin < limits[i].Low)
					{
						return 5;
					}
					else if (!limits[i].RefValue.Invalid && p.YMax > limits[i].RefValue)
					{
						return 2;
					}
				}
			}
			return 3;
		}

		/// <summary>
		/// Builds cursor readouts keyed 0, 1, 2, ... from top to bottom: limit values from danger
		/// high down to danger low, with the overlay's own value inserted at the slot matching its
		/// GetValueIndex class, so it sits between the limits it lies between. When the overlay has
		/// no limits the list stays empty.
		/// </summary>
		public override SortedList GetLimitValues(double position)
		{
			SortedList readouts = new SortedList();
			IDictionaryEnumerator de = GetOverLayFromDisplayIndex(0);
			if (de != null)
			{
				int iLimit = -1;
				ScalarPlot scalarPlot = de.Value as ScalarPlot;
				IScalarPoint p = new DefaultScalarPoint(
						0,
						MeasurementValue.InvalidValue,
						MeasurementValue.InvalidValue,
						MeasurementValue.InvalidValue);
				CursorString csCurrent = new CursorString();
				// With no data, outside the data's X range, or when not displayable, the current
				// readout is a no-data text in the curve colour instead of a value.
				if (scalarPlot.Data.Count == 0
								|| (position < scalarPlot.Data.MinX || position > scalarPlot.Data.MaxX)
								|| !scalarPlot.Displayable
								)
				{
					csCurrent.col = scalarPlot.Axis.CurveColor;
					csCurrent.text = TextRepository.Instance.GetText("Plot.NoData.Text"); ;
				}
				else
				{
					p = GetYValue(scalarPlot.Data, position);
					csCurrent = scalarPlot.Axis.GetCursorReadOut(p);
					csCurrent.col = CompassColor.C1;
				}

				if (((IScalarPlot)de.Value).Limits != null)
				{
					ILimits limits = null;
					CursorString csTemp = new CursorString();
					int n = 0;
					int i = 0;
					bool curvePlaced = false;
					limits = new CpbLimits(((IScalarPlot)de.Value).Limits, ((IScalarPlot)de.Value).Data.CPBOffset, XAxis.MaxIndex);
					if (position > 0)
					{
						i = (limits.Count == 1) ? 0 : Convert.ToInt32((GetXIndexFromValue(position) - XAxis.StartIndex - 2) / XAxis.Steps);
					}

					if (i > limits.Count - 1)
					{
						i = limits.Count - 1;
					}

					// The band index i above is worked out the same way as in GetValueIndex, which
					// recomputes it for the classification.
					iLimit = GetValueIndex(position);

					// A negative i, as with an empty limit list, leaves the current value as the
					// sole readout.
					if (i >= 0 && i < limits.Count)
					{
						if (!limits[i].HighHigh.Invalid)
						{
							csTemp = scalarPlot.Axis.GetCursorReadOut(
								new DefaultScalarPoint(
								position,
								limits[i].HighHigh,
								limits[i].HighHigh,
								limits[i].HighHigh));
							csTemp.col = CompassColor.Danger;
							if (iLimit == 0)
							{
								readouts.Add(n++, csCurrent);
								curvePlaced = true;
							}
							readouts.Add(n++, csTemp);
						}
						// Alert High
						csTemp = new CursorString();
						if (!limits[i].High.Invalid)
						{
							csTemp = scalarPlot.Axis.GetCursorReadOut(
								new DefaultScalarPoint(
								position,
								limits[i].High,
								limits[i].High,
								limits[i].High));
							csTemp.col = CompassColor.Alert;
							if (iLimit == 1)
							{
								readouts.Add(n++, csCurrent);
								curvePlaced = true;
							}
							readouts.Add(n++, csTemp);
						}
						// Ref
						csTemp = new CursorString();
						if (!limits[i].RefValue.Invalid)
						{
							csTemp = scalarPlot.Axis.GetCursorReadOut(
								new DefaultScalarPoint(
								position,
								limits[i].RefValue,
								limits[i].RefValue,
								limits[i].RefValue));
							csTemp.col = CompassColor.Ok;
							// Class 2 puts the value above the reference readout and classes 3 and
							// 4 below it; classes 0, 1, 5 and 6 have their own slot elsewhere.
							if (iLimit == 2)
							{
								readouts.Add(n++, csCurrent);
								readouts.Add(n++, csTemp);
								curvePlaced = true;
							}
							else if (iLimit == 3 || iLimit == 4)
							{
								readouts.Add(n++, csTemp);
								readouts.Add(n++, csCurrent);
								curvePlaced = true;
							}
							else
							{
								readouts.Add(n++, csTemp);
							}
						}
						else if (!curvePlaced && iLimit < 5)
						{
							// With no valid reference, an unplaced value of class 2, 3 or 4 takes
							// the reference slot; classes 5 and 6 are placed with the low limits.
							readouts.Add(n++, csCurrent);
						}
						// Alert Low
						csTemp = new CursorString();
						if (!limits[i].Low.Invalid)
						{
							csTemp = scalarPlot.Axis.GetCursorReadOut(
								new DefaultScalarPoint(
								position,
								limits[i].Low,
								limits[i].Low,
								limits[i].Low));
							csTemp.col = CompassColor.Alert;
							readouts.Add(n++, csTemp);
							if (iLimit == 5)
							{
								readouts.Add(n++, csCurrent);
							}
						}
						csTemp = new CursorString();
						// Danger
						if (!limits[i].LowLow.Invalid)
						{
							csTemp = scalarPlot.Axis.GetCursorReadOut(
								new DefaultScalarPoint(
								position,
								limits[i].LowLow,
								limits[i].LowLow,
								limits[i].LowLow));
							csTemp.col = CompassColor.Danger;
							readouts.Add(n++, csTemp);
							if (iLimit == 6)
							{
								readouts.Add(n++, csCurrent);
							}
						}
						// Fill out with empty values
						for (int j = n; j < 5; j++)
						{
							// Pads the list to at least five entries with blank C1 text; a list
							// with six or seven entries is not trimmed.
							csTemp.col = CompassColor.C1;
							csTemp.text = "";
							readouts.Add(n++, csTemp);
						}
					}
					else
					{
						readouts.Add(n++, csCurrent);
					}
				}
			}
			return readouts;
		}


		// Axis and data handling ________________________________________________
		protected override IScalarData GetSelection(double fromIndex, double toIndex, IScalarData data)
		{
			// fromIndex and toIndex are not used; the helper always selects over the whole X axis.
			return cpbHelper.GetSelection(data, xAxis);
		}

		protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
		{
			return cpbHelper.GetCurvePoints(data, xAxis);
		}

		protected override IScalarPoint GetYValue(IScalarData Data, double xvalue)
		{
			return cpbHelper.GetYValue(Data, xvalue);
		}
	}

	/// <summary>
	/// Turns band data and limits into flat per-chart-point value lists; it keeps no state of its
	/// own.
	/// </summary>
	public class CPBDisplayHelper
	{
		public CPBDisplayHelper()
		{
		}

		public IScalarData GetSelection(IScalarData data, IXaxis xaxis)
		{
			// Data already holding one entry per chart point is returned as is, without new X
			// values.
			if (data.Count == xaxis.PlotPoints)
			{
				return data;
			}

			ScalarDataWrapper dataWrapper = new ScalarDataWrapper(data);

			IList values = new ArrayList();
			// Each chart point i reads band (i - StartIndex) / Steps, with integer division
			// truncating toward zero; for example StartIndex 1 and Steps 4 map points 5 to 8 onto
			// band 1. Bands at or past MaxIndex or the data count get invalid readings.
			for (int i = 0; i < xaxis.PlotPoints; i++)
			{
				int value = (i - xaxis.StartIndex) / xaxis.Steps;
				// X is log-spaced: with LogFactor 10, point 10 gets X 10 and point 20 gets X 100.
				double xValue = Math.Pow(10, (Convert.ToDouble(i)) / xaxis.LogFactor);
				if (0 <= value && value < xaxis.MaxIndex && value < data.Count)
				{
					values.Add(new DefaultScalarPoint(xValue, data[value].YMin, data[value].YMax, data[value].YLast));
				}
				else
				{
					values.Add(new DefaultScalarPoint(xValue,
						MeasurementValue.InvalidValue,
						MeasurementValue.InvalidValue,
						MeasurementValue.InvalidValue));
				}
			}

			dataWrapper.List = values;
			dataWrapper.XResolution = xaxis.Steps;

			return dataWrapper;
		}

		/// <summary>
		/// Returns one double per chart point: the band's YMax, or 1e108 where the reading is
		/// invalid.
		/// </summary>
		public ArrayList GetCurvePoints(IScalarData data, IXaxis xaxis)
		{
			IScalarData selection = this.GetSelection(data, xaxis);
			ArrayList curvePoints = new ArrayList();
			for (int i = 0; i < selection.Count; i++)
			{
				// The first point of each band, where i - StartIndex is a multiple of Steps, is
				// always written as 1e108, leaving a gap between adjacent bands; StartIndex 1 and
				// Steps 4 blank points 1, 5 and 9.
				if ((i - xaxis.StartIndex) % xaxis.Steps != 0)
				{
					if (selection[i].YLast.Invalid)
					{
						curvePoints.Add(1e108);
					}
					else
					{
						curvePoints.Add(Convert.ToDouble(selection[i].YMax));
					}
				}
				else
				{
					curvePoints.Add(1e108);
				}
			}
			return curvePoints;
		}

		/// <summary>
		/// Lays out the danger-high limit as a step line aligned with GetCurvePoints: StartIndex
		/// leading 1e108 entries, Steps copies per limit entry, then 1e108 up to PlotPoints.
		/// Example: StartIndex 1, Steps 4, three entries and 20 plot points give 1 + 12 + 7 = 20
		/// values; with more entries than fit, no trailing padding is added and the list runs past
		/// PlotPoints.
		/// </summary>
		public ArrayList GetDangerHighPoints(ILimits limits, IXaxis xaxis)
		{
			ArrayList curveSub = new ArrayList();
			int iPoints = 0;
			// Add 1 leading overcharts to align the points
			// added by the step chart
			for (; iPoints < xaxis.StartIndex; iPoints++)
			{
				curveSub.Add(1e108);
			}

			for (int j = 0; j < limits.Count; j++)
			{
				for (int i = 0; i < xaxis.Steps; i++)
				{
					curveSub.Add(limits[j].HighHigh.Invalid ? 1e108 : Convert.ToDouble((float)limits[j].HighHigh));
				}
				iPoints += xaxis.Steps;
			}

			for (; iPoints < xaxis.PlotPoints; iPoints++)
			{
				curveSub.Add(1e108);
			}
			return curveSub;
		}

		/// <summary>
		/// Same layout as GetDangerHighPoints, using each entry's High value.
		/// </summary>
		public ArrayList GetAlertHighPoints(ILimits limits, IXaxis xaxis)
		{
			ArrayList curveSub = new ArrayList();
			int iPoints = 0;
			// Add 1 leading overcharts to align the points
			// added by the step chart
			for (; iPoints < xaxis.StartIndex; iPoints++)
			{
				curveSub.Add(1e108);
			}

			for (int j = 0; j < limits.Count; j++)
			{
				for (int i = 0; i < xaxis.Steps; i++)
				{
					curveSub.Add(limits[j].High.Invalid ? 1e108 : Convert.ToDouble((float)limits[j].High));
				}
				iPoints += xaxis.Steps;
			}

            for (; iPoints < xaxis.PlotPoints; iPoints++)
			{
				curveSub.Add(1e108);
			}
			return curveSub;
		}

		/// <summary>
		/// Same layout as GetDangerHighPoints, using each entry's RefValue.
		/// </summary>
		public ArrayList GetReferencePoints(ILimits limits, IXaxis xaxis)
		{
			ArrayList values = new ArrayList();
			int iPoints = 0;
			// Add 1 leading overcharts to align the points
			// added by the step chart
			for (; iPoints < xaxis.StartIndex; iPoints++)
			{
				values.Add(1e108);
			}

			for (int j = 0; j < limits.Count; j++)
			{
				for (int i = 0; i < xaxis.Steps; i++)
				{
					values.Add(limits[j].RefValue.Invalid ? 1e108 : Convert.ToDouble((float)limits[j].RefValue));
				}
				iPoints += xaxis.Steps;
			}

            for (; iPoints < xaxis.PlotPoints; iPoints++)
			{
				values.Add(1e108);
			}

			return values;
		}

		/// <summary>
		/// Same layout as GetDangerHighPoints, using each entry's Low value.
		/// </summary>
		public ArrayList GetAlertLowPoints(ILimits limits, IXaxis xaxis)
		{
			ArrayList values = new ArrayList();
			int iPoints = 0;
			// Add 1 leading overcharts to align the points
			// added by the step chart
			for (; iPoints < xaxis.StartIndex; iPoints++)
			{
				values.Add(1e108);
			}

			for (int j = 0; j < limits.Count; j++)
			{
				for (int i = 0; i < xaxis.Steps; i++)
				{
					values.Add(limits[j].Low.Invalid ? 1e108 : Convert.ToDouble((float)limits[j].Low));
				}
				iPoints += xaxis.Steps;
			}

            for (; iPoints < xaxis.PlotPoints; iPoints++)
			{
				values.Add(1e108);
			}

			return values;
		}

		/// <summary>
		/// Same layout as GetDangerHighPoints, using each entry's LowLow value.
		/// </summary>
		public ArrayList GetDangerLowPoints(ILimits limits, IXaxis xaxis)
		{
			ArrayList values = new ArrayList();
			int iPoints = 0;
			// Add 1 leading overcharts to align the points
			// added by the step chart
			for (; iPoints < xaxis.StartIndex; iPoints++)
			{
				values.Add(1e108);
			}

			for (int j = 0; j < limits.Count; j++)
			{
				for (int i = 0; i < xaxis.Steps; i++)
				{
					values.Add(limits[j].LowLow.Invalid ? 1e108 : Convert.ToDouble((float)limits[j].LowLow));
				}
				iPoints += xaxis.Steps;
			}

            for (; iPoints < xaxis.PlotPoints; iPoints++)
			{
				values.Add(1e108);
			}

			return values;
		}

		/// <summary>
		/// Reduces the selection by ReductionFactor: groups of ReductionFactor points starting at
		/// index 1 each give the largest YLast in the group, or 1e108 when no valid value has been
		/// seen yet. Example: ReductionFactor 3 and 10 points give groups 1-3 and 4-6, since the
		/// loop stops once the start reaches Count - 3.
		/// </summary>
		public ArrayList Get3DCurvePoints(IScalarData data, IXaxis xaxis)
		{
			IScalarData selection = this.GetSelection(data, xaxis);
			ArrayList curvePoints = new ArrayList();
			bool overflow = false;
			for (int i = 1; i < selection.Count - xaxis.ReductionFactor; i += xaxis.ReductionFactor)
			{
				for (int z = 0; z < xaxis.ReductionFactor; z++)
				{
					if (!selection[i + z].YLast.Invalid)
					{
						overflow = true;
						break;
					}
				}
				if (!overflow)
				{
					curvePoints.Add(1e108);
				}
				else
				{
					MeasurementValue measurement = new MeasurementValue((float)MeasurementValue.InvalidValue);
					for (int z = 0; z < xaxis.ReductionFactor; z++)
					{
						measurement = MeasurementValue.Max(selection[i + z].YLast, measurement);
					}
					curvePoints.Add(measurement.Invalid ? 1e108 : Convert.ToDouble((float)measurement));
				}
			}
			return curvePoints;
		}

		/// <summary>
		/// Returns the last data point whose X is at or below xvalue, with its YLast copied into
		/// YMin, YMax and YLast and X set to xvalue; this relies on Data being sorted by X.
		/// Example: X values 100, 125 and 160 with xvalue 130 give the 125 point's value; an xvalue
		/// below the first X gives all-invalid readings, and one above the last X gives the last
		/// point.
		/// </summary>
		public IScalarPoint GetYValue(IScalarData Data, double xvalue)
		{
			int iPos = 0;
			DefaultScalarPoint p = new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
			while (iPos < Data.Count && Data[iPos].X <= xvalue)
			{
				p = new DefaultScalarPoint(xvalue, new MeasurementValue((float)Data[iPos].YLast), new MeasurementValue((float)Data[iPos].YLast), new MeasurementValue((float)Data[iPos].YLast));
				iPos++;
			}
			if (iPos > Data.Count)
			{
				return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue); ;
			}
			if (iPos >= 0)
			{
				return p;
			}
			else
			{
				return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
			}
		}
	}
}
