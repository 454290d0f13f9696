/*
 * Shows each visible measurement as a curve in its own pane of a multi-pane chart, and plots the
 * first measurement against the second on an auxiliary XY chart, together with performance map
 * baselines. Refresh builds the curves, limit bands, reference curves and panes, and records which
 * overlayPoints entries hold the axis 0 and axis 1 measurements. It then loads the main setup and
 * calls AuxiliaryRefresh, which pairs those two entries point by point; the auxiliary setup
 * reaches the driver only when there are exactly two common axes. PerformanceMapInterpolation
 * relies on a prior Refresh, because it appends an expected curve after the pairs AuxiliaryRefresh
 * wrote. The cursor methods snap positions to sampled X values and read out the values there.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.PlotCursor;
using log4net;
using Xtype=NorsaVex.Compass.DataModel.Plot.Xtype;

namespace NorsaVex.Compass.Plot.Displays
{
	public class XYDisplay : Display
	{
		/// <summary>
		/// Counts the plots placed during Refresh, so each one gets its own chart Y axis; it is
		/// reset to 0 when Refresh ends.
		/// </summary>
		private int axisIndex;
		/// <summary>
		/// Number of curves in AuxSetup built by AuxiliaryRefresh: the measurement pair plus one
		/// per baseline. Each curve owns two consecutive entries of xyPoints, so later curves start
		/// at 2 * auxPlotSerie.
		/// </summary>
		private int auxPlotSerie;
		/// <summary>
		/// Data for the auxiliary chart, two lists per curve: the Y values first, then the X
		/// values.
		/// </summary>
		private ArrayList xyPoints;
		private ArrayList performanceMaps;
		/// <summary>
		/// Index in overlayPoints of the points of the plot on axis 0, -1 until one is placed;
		/// secondMeasurementPoints does the same for axis 1.
		/// </summary>
		private int firstMeasurementPoints=-1;
		private int secondMeasurementPoints=-1;
		#region Constructors
		public XYDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis) : base(chart, source, xAxis)
		{			
			commonAxis=new ArrayList();
			definedAxis=new SortedList();
			MainSetup = new ChartSetup(DisplayDriverType.Multi);
			chart.Init();
			chart.AuxDriver.Init();
		}
		#endregion
		#region Methods
		/// <summary>
		/// Copied into a list that Refresh, AuxiliaryRefresh and PerformanceMapInterpolation
		/// enumerate, so it must be set before the first Refresh.
		/// </summary>
		public PerformanceMap[] PerformanceMaps
		{
			set
			{
				performanceMaps=new ArrayList();
				foreach(PerformanceMap map in value)
				{
					performanceMaps.Add(map);
				}
			}
		}

		public override void Refresh()
		{
            int paneindex = 0;
            // Cleared on each call, so a refresh with fewer than two measurements does not pair
            // indices left from an earlier one.
            firstMeasurementPoints = -1;
            secondMeasurementPoints = -1;
            for (int n = 0; n < overlays.Count; n++)
            {
                IDictionaryEnumerator enumerator1 = GetOverLayFromDisplayIndex(n);
                if (enumerator1 != null)
                {
                    IScalarPlot plot = enumerator1.Value as IScalarPlot;
                    if (plot != null)
                    {
                        // Operating-condition plots get no curve here; they feed
                        // GetOperatingConditionValues and the interpolation.
                        if (plot.Axis.Visible && plot.Axis.Units.IsLoaded && plot.IsOperatingCondition == false)
                        {
                            IYaxis overlayYaxis = plot.Axis;
                            // The colour follows the overlay display index, so only overlay 0 is
                            // drawn in C2.
                            overlayYaxis.CurveColor = n == 0 ? NorsaVex.Compass.CompassColor.C2 : NorsaVex.Compass.CompassColor.C3;
                            if (plot.ManualOverride)
                            {
                                overlayYaxis.ManualOverride = true;
                                overlayYaxis.Size = new ScaleSize(plot.ScaleMin, plot.ScaleMax);
                            }
                            overlayYaxis.PreferedChartYaxis = axisIndex;
                            DefineOverlayChartYaxis(overlayYaxis);

                            PlotSerieSettingEx axissettings = new PlotSerieSettingEx(overlayYaxis.CurveColor, axisIndex)
                                                                  { curveindex = plotserie++ };
                            ICurve curve = new Curve(axissettings);
                            MainSetup.Curves.Add(curve);

                            // Recorded before the points are added, so the index points at this
                            // plot's own list and not at its limit or reference curves.
                            if (axisIndex == 0) firstMeasurementPoints = overlayPoints.Count;
                            else if (axisIndex == 1) secondMeasurementPoints = overlayPoints.Count;
                            if (plot.Displayable)
                            {
                                overlayPoints.Add(GetCurvePoints(XFrom, XTo, plot.Data));
                            }
                            else
                            {                                
                                overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
                            }
                            // Unless the scale is manual, the common axis is widened to contain
                            // the limit plot.
                            if (plot.ShowLimits && plot.Limits != null)
                            {
                                LimitPlot limitplot = new LimitPlot(plot.Limits, plotresolution);
                                if (!plot.ManualOverride)
                                {
                                    ((IYaxis) commonAxis[overlayYaxis.PreferedChartIndex]).Size = new ScaleSize(
                                        Math.Min(((IYaxis) commonAxis[overlayYaxis.PreferedChartIndex]).Size.Min,
                                                 limitplot.Size.Min),
                                        Math.Max(((IYaxis) commonAxis[overlayYaxis.PreferedChartIndex]).Size.Max,
                                                 limitplot.Size.Max));
                                }
                                // More than one limit draws five bands, danger high down to danger
                                // low, each as a curve on this plot's axis; a single limit goes to
                                // SetScalarLimits instead.
                                if (plot.Limits.Count > 1)
                                {
                                    overlayPoints.Add(limitplot.GetDangerHighPoints(overlayYaxis));
                                    axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Danger,
                                                                          axisIndex)
                                                       {curveindex = plotserie++};
                                    curve = new Curve(axissettings);
                                    MainSetup.Curves.Add(curve);

                                    overlayPoints.Add(limitplot.GetAlertHighPoints(overlayYaxis));
                                    axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Alert, axisIndex)
                                                       {curveindex = plotserie++};
                                    curve = new Curve(axissettings);
                                    MainSetup.Curves.Add(curve);

                                    overlayPoints.Add(limitplot.GetReferencePoints(overlayYaxis));
                                    axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Ok, axisIndex)
                                                       {curveindex = plotserie++};
                                    curve = new Curve(axissettings);
                                    MainSetup.Curves.Add(curve);

                                    overlayPoints.Add(limitplot.GetAlertLowPoints(overlayYaxis));
                                    axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Alert, axisIndex)
                                                       {curveindex = plotserie++};
                                    curve = new Curve(axissettings);
                                    MainSetup.Curves.Add(curve);

                                    overlayPoints.Add(limitplot.GetDangerLowPoints(overlayYaxis));
                                    axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Danger, axisIndex)
                                                       {curveindex = plotserie++};
                                    curve = new Curve(axissettings);
                                    MainSetup.Curves.Add(curve);
                                }
                                else if (plot.Limits.Count == 1)
                                {
                                    SetScalarLimits(plot.Limits, (IYaxis) commonAxis[overlayYaxis.PreferedChartIndex],
                                                    axisIndex);
                                }
                            }
                            if (plot.ShowSnapShot && plot.RefPlot != null)
                            {
                                plot.RefPlot.ReferenceSettings.PreferedChartYaxis = axisIndex;
                                DefineOverlayChartYaxis(plot.RefPlot.ReferenceSettings);
                                overlayPoints.Add(GetCurvePoints(XFrom, XTo, plot.RefPlot.ReferenceData));
                                axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Ok, axisIndex)
                                                   {curveindex = plotserie++};
                                curve = new Curve(axissettings);
                                MainSetup.Curves.Add(curve);
                            }
                            // Performance maps stretch the axis to their range: the plot on axis 0
                            // by the maps' Y extent, any later plot by their X extent, matching
                            // the roles in the XY chart.
                            if (!plot.ManualOverride)
                            {
                                foreach (PerformanceMap perfmap in performanceMaps)
                                {
                                    overlayYaxis.Size = (axisIndex == 0)
                                                            ? new ScaleSize(Math.Min(overlayYaxis.Size.Min, perfmap.Min.Y),
                                                                            Math.Max(overlayYaxis.Size.Max, perfmap.Max.Y))
                                                            : new ScaleSize(Math.Min(overlayYaxis.Size.Min, perfmap.Min.X),
                                                                            Math.Max(overlayYaxis.Size.Max, perfmap.Max.X));
                                }
                            }
                            axisIndex++;
                            // The pane takes the series from paneindex up to the current
                            // plotserie, and the next pane starts where this one ends. Example: if
                            // plotserie is 3 before a plot with five limit bands, the pane spans 3
                            // to 9 and the next one starts at 9.
                            IPane pane = new ChartPane(new PaneSetting(paneindex, plotserie, overlayYaxis));
                            MainSetup.Panes.Add(pane);
                            paneindex = plotserie;
                        }
                    }
                }
            }
            axisIndex = 0;
            // With exactly two measurements, the panes are annotated Y and X, the roles the two
            // curves take in the auxiliary chart.
            if (NumberOfDisplayedPlots == 2)
            {
                driver.SetPaneAnnotationNoGridlines(1, 0, "Y");
                driver.SetPaneAnnotationNoGridlines(1, 1, "X");
            }

            MainSetup.xaxis = XAxis;
            driver.Setup = MainSetup;
            driver.LoadSetup();
            // Must run after the loop, because it reads firstMeasurementPoints,
            // secondMeasurementPoints and the overlayPoints just built.
            AuxiliaryRefresh();
            driver.PlotdataArray = (ArrayList)chartFXData;
            // SetupAuxiliaryAxes assigns the setup only when there are exactly two common axes.
            if (driver.AuxDriver.Setup != null)
            {
                driver.AuxDriver.LoadSetup();
                driver.AuxDriver.PlotdataArray = xyPoints;
                ((XY)driver.AuxDriver).ReformatXaxis();
            }
		}

		protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
		{
			IScalarData selectedData=GetSelection(fromIndex, toIndex, data);			
			ArrayList drawpoints=new ArrayList();
			// One value per plot point: YLast whenever either extreme is valid, and
			// compass_null_value only when both are invalid.
			for (int i=0;i<xAxis.PlotPoints;i++) 
			{
				if(selectedData[i].YMax.Invalid)
				{
					if(selectedData[i].YMin.Invalid) 
					{
						drawpoints.Add(compass_null_value);
						continue;
					}					
				}
				drawpoints.Add(Convert.ToDouble((float)selectedData[i].YLast));
			}
			return drawpoints;
		}
		
		/// <summary>
		/// Readouts for visible measurements, keyed by DisplayNumber; a plot with no data or not
		/// displayable gets the no-data text in its axis colour. SortedList.Add throws on a
		/// repeated DisplayNumber.
		/// </summary>
		public override SortedList GetOverlayValues(double index)
		{
			SortedList results=new SortedList();
            
			foreach (IScalarPlot plot in overlays.Values)
			{
				if(plot.Axis.Visible && plot.IsOperatingCondition==false)
				{
					if(plot.Data.Count==0 || (index<plot.Data.MinX && index>plot.Data.MaxX || plot.Displayable==false))
					{
						CursorString noData;
						noData.col = plot.Axis.CurveColor;
						noData.text = TextRepository.Instance.GetText("Plot.NoData.Text");
                        results.Add(plot.Axis.DisplayNumber, noData);
					} else
					{
						results.Add(plot.Axis.DisplayNumber,plot.Axis.GetCursorReadOut(GetYValue(plot.Data,index)));
					}
				}				
			}
			return results;
		}

		public SortedList GetOperatingConditionValues(double index)
		{
			SortedList results=new SortedList();
			foreach(IScalarPlot plot in overlays.Values)
			{
				if(plot.Axis.Visible && plot.IsOperatingCondition==true) {
					// Operating conditions are keyed after the measurements: with two displayed
					// measurements, DisplayNumber 3 gives key 1.
					int axisindex=plot.Axis.DisplayNumber-NumberOfDisplayedPlots;
					if(plot.Data.Count==0 || (index<plot.Data.MinX && index>plot.Data.MaxX || plot.Displayable==false))
					{
						CursorString noData;
						noData.col = plot.Axis.CurveColor;
						noData.text = TextRepository.Instance.GetText("Plot.NoData.Text");
                        results.Add(axisindex, noData);
					} else
					{
						results.Add(axisindex,plot.Axis.GetCursorReadOut(GetYValue(plot.Data,index)));
					}
				}
			}
			return results;
		}
		
		/// <summary>
		/// Draws the expected curve of the active map, the first non-passive one, at the operating
		/// point read from the interpolation plot at the cursor index.
		/// </summary>
		public void PerformanceMapInterpolation(double index)
		{
			PerformanceMap activePerfMap=null;
			foreach(PerformanceMap perfmap in performanceMaps)
			{
				if(perfmap.Passive==false) 
				{
					activePerfMap=perfmap;
					break;
				}
			}
			// Returns unless a map is active and the auxiliary chart has at least four curves.
			if(activePerfMap==null || auxPlotSerie<4) return;
            double xvalue = double.NaN;
            foreach (IScalarPlot plot in overlays.Values)
			{
                // If several plots qualify, the last one in overlays wins.
                if (plot.IsOperatingCondition && plot.IsUsedForInterpolation)
                {
                    xvalue = GetYValue(plot.Data, index).YLast.Value;
                }
			}

			if( double.IsNaN(xvalue)) return;
			// Drops any expected curve from a previous call and keeps only the pairs
			// AuxiliaryRefresh wrote.
			xyPoints.RemoveRange(2*auxPlotSerie,xyPoints.Count-2*auxPlotSerie);
			ArrayList expectedxpoints=new ArrayList();
			ArrayList expectedypoints=new ArrayList();
			IBaselineData expected=activePerfMap.GetExpected(xvalue, NorsaVex.Compass.CompassColor.LightGreen);
			if(expected.Count>1) 
			{
				foreach(IBaselinePoint point in expected)
				{
					expectedxpoints.Add(point.X);
					expectedypoints.Add(point.Y);
				} 
				xyPoints.Add(expectedypoints);
				xyPoints.Add(expectedxpoints);
			} 
			else 
			{
				// Empty placeholders fill the pair slot when the expected curve has one point or
				// none.
				xyPoints.Add(GetCurvePoints(XFrom,XTo, new EmptyCollection()));
				xyPoints.Add(GetCurvePoints(XFrom,XTo, new EmptyCollection()));
			}
			// The expected curve is added to AuxSetup only on the first call, with that call's
			// colour; later calls only push new data.
			if(AuxSetup.Curves.Count<=auxPlotSerie) 
			{
				PlotSerieSettingEx axissettings = new PlotSerieSettingEx(expected.CurveColor, 0)
				                                      {curveindex = auxPlotSerie, gallery = ChartFX.WinForms.Gallery.Lines};
                ICurve curve=new Curve(axissettings);
				AuxSetup.Curves.Add(curve);
				driver.AuxDriver.LoadSetup();
				driver.AuxDriver.PlotdataArray=xyPoints;
				((XY) driver.AuxDriver).ReformatXaxis();

			} 
			else 
			{
				driver.AuxDriver.PlotdataArray=xyPoints;
				((XY) driver.AuxDriver).ReformatXaxis();
			}
        }

		/// <summary>
		/// Snaps a cursor position to the samples of the plot at display index 0, if that plot is a
		/// measurement with loaded units.
		/// </summary>
		public CursorEventArgs AdjustCursorPosition(CursorEventArgs e)
		{
            System.Collections.IDictionaryEnumerator plotenum= GetOverLayFromDisplayIndex(0);
            if (plotenum != null)
            {
                IScalarPlot plot = plotenum.Value as IScalarPlot;
                if (plot != null)
                {
                    if (plot.Axis.Units.IsLoaded && plot.IsOperatingCondition == false)
                    {
                        NorsaVex.Compass.DataModel.IScalarData periodicalData = plot.Data;
                        
                        double lx=e.Position;
                        double hx=e.Position;
                        // lx and hx become the samples on either side of the position: the first
                        // sample beyond it and the one before. Past the last sample, both stay at
                        // the position.
                        for (int n=1; n< periodicalData.Count; n++)
                        {
                            if(periodicalData[n].X>e.Position)
                            {
                                lx=periodicalData[n-1].X;
                                hx=periodicalData[n].X;
                                break;
                            }
                        }
                        if(e.MovedByKey) {
                            // Keys step to a neighbour: left to lx, right to hx, and left from
                            // beyond the data returns to the last sample. Example: with samples
                            // 10, 20, 30, position 35 moves left to 30.
                            e.Position= e.LeftDirection && periodicalData.Count>0 ? Math.Min(lx, periodicalData[periodicalData.Count-1].X) : hx;
                        } else 
                        {
                            // The mouse snaps to the nearer neighbour, with ties going to lx:
                            // position 14 between 10 and 20 goes to 10.
                            e.Position=(e.Position-lx > hx-e.Position) ? hx : lx;
                        }
                        e.PositionValue=GetXLabel(GetXIndexFromValue(e.Position));
                    }
                }
            }
			return e;
		}		

		/// <summary>
		/// Returns the latest sample at or before xvalue with its YLast in all three slots, or an
		/// invalid point.
		/// </summary>
		protected override IScalarPoint GetYValue(IScalarData data, double xvalue)
		{
			IScalarPoint point=new DefaultScalarPoint(data.Count>0 ? data[0].X : xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
			int i=0;
			bool skippedMissingValues=false;
			while((i<data.Count && data[i].X<=xvalue))
			{
				if(data[i].YMin.Invalid) 
				{
					// A sample with both extremes invalid gives an invalid point, unless the last
					// sample taken lay within plotsteps of xvalue; in that case later samples are
					// taken as they are.
					if(data[i].YMax.Invalid==true && skippedMissingValues==false) 
					{
						point=new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
						i++;	continue;
					}					
				}
				point=new DefaultScalarPoint(xvalue, new MeasurementValue((float)data[i].YLast), new MeasurementValue((float)data[i].YLast), new MeasurementValue((float)data[i].YLast));
				skippedMissingValues = data[i].X >= xvalue - plotsteps;
				i++;
			}
			bool validAfter=i>0 ? !data[i-1].YLast.Invalid : false;
			// On a RealTime axis, the last value is held past the data only up to the request
			// time.
			validAfter=validAfter && (i<data.Count || xAxis.Id!=Xtype.RealTime || xvalue<=UnixTime.FromDateTime(RequestTime));
			// The walked value is returned if its sample lies within plotsteps of xvalue, or if it
			// is valid and may be held; otherwise the result is invalid.
			if(i>0 && (xvalue - plotsteps <= data[i - 1].X || validAfter))
			{
				return point;
			}
			return new DefaultScalarPoint(xvalue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
		}
		
		
		private void SetupAuxiliaryAxes()
		{
			// Only with exactly two axes: the second becomes the horizontal axis and the first the
			// vertical one, matching the Y-then-X order of xyPoints.
			if(commonAxis.Count==2) 
			{
				((XYChartSetup)AuxSetup).HorisontalAxis=(IYaxis)commonAxis[1];
				AuxSetup.yaxes.Add((IYaxis)commonAxis[0]);
				driver.AuxDriver.Setup=AuxSetup;
			}
		}
		
		private void AuxiliaryRefresh()
		{			
			// Rebuilt on each Refresh; curve 0 is the measurement pair.
			AuxSetup=new XYChartSetup(DisplayDriverType.XY);
			xyPoints=new ArrayList();
			auxPlotSerie=0;
            PlotSerieSettingEx axissettings = new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.C1, 0)
                                                  {
                                                      curveindex = auxPlotSerie++,
                                                      lineWidth = 1
                                                  };
            ICurve curve=new Curve(axissettings);
			AuxSetup.Curves.Add(curve);
			if(firstMeasurementPoints>=0 && secondMeasurementPoints>=0) 
			{
				ArrayList xPoints=new ArrayList();
				ArrayList yPoints=new ArrayList();
				// Pairs the two measurements by plot point, up to the shorter list. The local
				// xPoints collects the second measurement, which is drawn horizontally, and
				// yPoints the first.
				for(int n=0;n<((IList)overlayPoints[firstMeasurementPoints]).Count && n<((IList)overlayPoints[secondMeasurementPoints]).Count;n++)
				{
					double xp=(double)((IList)overlayPoints[firstMeasurementPoints])[n];
					double yp=(double)((IList)overlayPoints[secondMeasurementPoints])[n];
					// A null in either list nulls both, so the two lists stay aligned and the gap
					// appears in both.
					if(yp!=compass_null_value && xp!=compass_null_value) 
					{
						xPoints.Add(yp);
						yPoints.Add(xp);
					} else
					{
						xPoints.Add(compass_null_value);
						yPoints.Add(compass_null_value);
					}
				}
				xyPoints.Add(yPoints);
				xyPoints.Add(xPoints);
			} else
			{
				// Without both measurements, two empty lists hold the slot of curve 0.
				xyPoints.Add(GetCurvePoints(XFrom,XTo, new EmptyCollection()));
				xyPoints.Add(GetCurvePoints(XFrom,XTo, new EmptyCollection()));
			}
			driver.AuxDriver.ClearCurveAnnotations();
			// Each baseline adds one curve and one pair; a baseline with fewer than two points
			// gets empty lists, so the pair index still matches its curve index.
			foreach(PerformanceMap map in performanceMaps)
			{
				foreach(IBaselineData baseline in map.BaselineCurves) 
				{
					ArrayList xpoints=new ArrayList();
					ArrayList ypoints=new ArrayList();
                    axissettings = new PlotSerieSettingEx(baseline.CurveColor, 0)
                                       {curveindex = auxPlotSerie++, gallery = ChartFX.WinForms.Gallery.Lines};
                    curve=new Curve(axissettings);
					AuxSetup.Curves.Add(curve);
					if(baseline.Count>1) 
					{
						foreach(IBaselinePoint point in baseline)
						{
							xpoints.Add(point.X);
							ypoints.Add(point.Y);
						}
						// The parameter value is written at the baseline's last point unless the
						// map hides values.
						if(!map.HideValues)
						{
							((XY) driver.AuxDriver).SetCurveAnnotation((double) xpoints[xpoints.Count-1],(double) ypoints[ypoints.Count-1],baseline.CurveColor, baseline.ParameterValue.ToString());
						}
						xyPoints.Add(ypoints);
						xyPoints.Add(xpoints);
					} 
					else 
					{
						xyPoints.Add(GetCurvePoints(XFrom,XTo, new EmptyCollection()));
						xyPoints.Add(GetCurvePoints(XFrom,XTo, new EmptyCollection()));
					}
				}
			}
			SetupAuxiliaryAxes();
		}
		
		/// <summary>
		/// Counts visible plots that are not operating conditions, whether or not their units are
		/// loaded.
		/// </summary>
		private int NumberOfDisplayedPlots
		{
			get{
				int i=0;
				foreach (IScalarPlot plot in overlays.Values)
				{
					if(plot.Axis.Visible && plot.IsOperatingCondition==false)
					{
						i++;
					}
				}
				return i;
			}
		}
		#endregion
	}
}
