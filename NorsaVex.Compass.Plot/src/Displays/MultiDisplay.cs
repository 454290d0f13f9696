/*
 * Builds a stacked multi-pane chart from the display's overlays. Refresh walks the overlays in
 * display order and skips any that are missing or whose units are not loaded. For each drawn
 * overlay it adds curve settings to MainSetup.Curves and point lists to overlayPoints in step,
 * then closes a pane over the curves added since the previous pane. The finished setup goes to the
 * chart driver. GetYValue reads one overlay's value at an x position, tagged with its axis display
 * number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass;

namespace NorsaVex.Compass.Plot.Displays
{
	public class MultiDisplay : Display
	{
		/// <summary>
		/// Chart y-axis number given to every curve of the overlay being drawn; it moves on by one
		/// per drawn overlay and, being a field, is not reset at the start of Refresh.
		/// </summary>
		private int axisIndex = 0;	// common axis can be used several times by different curves
		private SmoothType smooth;

		/// <summary>
		/// The chart is initialised before MainSetup is created; the axis collections start empty
		/// and are filled by DefineOverlayChartYaxis during Refresh.
		/// </summary>
		public MultiDisplay( ChartDriver chart, IScalarData source, IXaxis xAxis, SmoothType smooth )
            : base( chart, source, xAxis )
		{
			this.smooth = smooth;

			commonAxis = new ArrayList();
			definedAxis = new SortedList();
			chart.Init();
            MainSetup = new ChartSetup(DisplayDriverType.Multi);
		}

		public override void Refresh()
		{
			PlotSerieSettingEx psetting;
			int paneBegin = 0;

			// i is a display index, not a key; GetOverLayFromDisplayIndex returns null for indices
			// with nothing to draw, and those are skipped.
			for( int i = 0; i < overlays.Count; ++i )
			{
				IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex( i );
				
				if( enumerator != null && ((IScalarPlot)enumerator.Value).Axis.Units.IsLoaded )
				{							
					// Draw each overlay that is shown
					IYaxis axis = ((IScalarPlot)enumerator.Value).Axis;
					
					// give manual range, if manual
					if( ((IScalarPlot)enumerator.Value).ManualOverride )
					{
						// The plot's own ScaleMin/ScaleMax replace the axis range whenever the
						// plot is manually scaled.
						axis.ManualOverride = true;
						axis.Size = new ScaleSize(((IScalarPlot)enumerator.Value).ScaleMin, ((IScalarPlot)enumerator.Value).ScaleMax );
					}					

					// The limit code below indexes commonAxis by axis.PreferedChartIndex, so the
					// axis is registered here first.
					axis.PreferedChartYaxis = axisIndex;
					DefineOverlayChartYaxis( axis );

					// Exact type match, so a subclass of YaxisMS takes the scalar branch.
					if( axis.GetType() == typeof(YaxisMS) )
					{
						MachineStateDisplayHelper stateHelper = new MachineStateDisplayHelper( XAxis, RequestTime );

						// A machine-state overlay always yields six line curves, one per state
						// index j from 0 to 5; a non-displayable plot still adds six empty point
						// lists so curves and point lists stay paired.
						for( int j = 0; j < 6; ++j )
						{						
							psetting = new PlotSerieSettingEx( axis.CurveColor, axisIndex, ChartFX.WinForms.Gallery.Lines);						
							// plotserie is the running curve count that the pane bounds below are
							// built from.
							psetting.curveindex = plotserie++;
							MainSetup.Curves.Add(new Curve(psetting) );
							
							if( ((IScalarPlot)enumerator.Value).Displayable )
							{
								overlayPoints.Add( stateHelper.GetCurvePoints( XFrom, XTo, ((IScalarPlot)enumerator.Value).Data, j ) );
							}
							else
							{
								overlayPoints.Add( GetCurvePoints( XFrom, XTo, new EmptyCollection() ) );
							}							
						}
					}
					else
					{
						// axis can be undefined, since only scalar must be defined
						if( i == 0 ) // only once
						{
							// An empty leading curve is added only when display index 0 is a
							// non-machine-state overlay.
							overlayPoints.Add( GetCurvePoints(XFrom, XTo, new EmptyCollection()) );		// nil plot
							psetting = new PlotSerieSettingEx( CompassColor.DarkSlateBlue, axisIndex );							
							psetting.curveindex = plotserie++;
							MainSetup.Curves.Add(new Curve(psetting) );								
						}

						psetting = new PlotSerieSettingEx( axis.CurveColor, axisIndex );						
						psetting.curveindex = plotserie++;
						MainSetup.Curves.Add(new Curve(psetting) );										

						
						if( ((IScalarPlot)enumerator.Value).Displayable )
						{
							// Only SmoothType.STANDARD uses raw points; every other value goes
							// through the smoothing path.
							if( smooth == SmoothType.STANDARD )
								overlayPoints.Add( GetCurvePoints(XFrom, XTo, ((IScalarPlot)enumerator.Value).Data));							
							else
								overlayPoints.Add( GetSmoothCurvePoints(XFrom, XTo, ((IScalarPlot)enumerator.Value).Data, smooth));							
						}
						else
						{
							overlayPoints.Add( GetCurvePoints(XFrom, XTo, new EmptyCollection()) );							
						}												


						// limits
						if( ((IScalarPlot)enumerator.Value).ShowLimits && ((IScalarPlot)enumerator.Value).Limits != null )
						{							

							
							// draw limits
							LimitPlot limitPlot = new LimitPlot(((IScalarPlot)enumerator.Value).Limits, plotresolution);
														
							// change scale
							if( ((IScalarPlot)enumerator.Value).ManualOverride == false )
							{
								((IYaxis)commonAxis[axis.PreferedChartIndex]).Size = new ScaleSize(
									Math.Min(((IYaxis)commonAxis[axis.PreferedChartIndex]).Size.Min, limitPlot.Size.Min),
									Math.Max(((IYaxis)commonAxis[axis.PreferedChartIndex]).Size.Max, limitPlot.Size.Max) );
							}

							// With more than one limit, five band curves are added in the order
							// danger high, alert high, reference, alert low, danger low. Their x
							// span is the horizontal axis range when the units have a reference
							// measurement, else the data's own min and max x.
							if( ((IScalarPlot)enumerator.Value).Limits.Count > 1 )
							{								
								double XmaxLimit = ((IScalarPlot)enumerator.Value).Axis.Units.ReferenceMeasurement != null ? this.XAxis.YAxisHorizontal.Size.Max : ((IScalarPlot)enumerator.Value).Data.MaxX;
								double XminLimit = ((IScalarPlot)enumerator.Value).Axis.Units.ReferenceMeasurement != null ? this.XAxis.YAxisHorizontal.Size.Min : ((IScalarPlot)enumerator.Value).Data.MinX;
								
								LimitComputer limitComputer = new LimitComputer( ((IScalarPlot)enumerator.Value).Limits, plotresolution, XminLimit, XmaxLimit); 								
								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.DangerHighPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Danger, axisIndex ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );								

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.AlertHighPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Alert, axisIndex ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );														

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.ReferencePoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Ok, axisIndex ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );												

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.AlertLowPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Alert, axisIndex ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );												

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.DangerLowPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Danger, axisIndex ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );												

							}
							else if( ((IScalarPlot)enumerator.Value).Limits.Count == 1 )
							{
								// A single limit adds no curves; it is applied to the shared axis
								// by a setter chosen by the exact axis type.
								if( axis.GetType() == typeof(YaxisDI))
								{
									SetDigitalLimits( ((IScalarPlot)enumerator.Value).Limits,(IYaxis) commonAxis[axis.PreferedChartIndex], axisIndex );
								}
								else if( axis.GetType() == typeof(YaxisLogic))
								{
									SetLogicLimits( ((IScalarPlot)enumerator.Value).Limits,(IYaxis) commonAxis[axis.PreferedChartIndex], axisIndex );
								}
								else
								{
									SetScalarLimits( ((IScalarPlot)enumerator.Value).Limits,(IYaxis) commonAxis[axis.PreferedChartIndex], axisIndex );
								}
							}
						}


						// The snapshot reference is registered on the same y-axis number as its
						// overlay, so it shares the overlay's pane.
						if( ((IScalarPlot)enumerator.Value).ShowSnapShot && ((IScalarPlot)enumerator.Value).RefPlot != null )
						{
							((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings.PreferedChartYaxis = axisIndex;
							DefineOverlayChartYaxis( ((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings );
							overlayPoints.Add( GetCurvePoints(XFrom, XTo, ((IScalarPlot)enumerator.Value).RefPlot.ReferenceData));
							psetting = new PlotSerieSettingEx( CompassColor.Ok, axisIndex ) ;
							psetting.curveindex = plotserie++;
							MainSetup.Curves.Add(new Curve(psetting) );
						}

					}
					
					axisIndex++;
					// The pane spans curves from paneBegin up to plotserie. Example: a first
					// overlay with a snapshot and no limits, starting from plotserie 0, adds the
					// nil, data and reference curves, so the pane covers 0 to 3 and the next pane
					// begins at 3.
					ChartPane pane = new ChartPane(new PaneSetting( paneBegin, plotserie, axis));
					MainSetup.Panes.Add( pane );
					paneBegin = plotserie;
				}
			}

			MainSetup.xaxis = XAxis;			
			// The setup must be loaded before the y-axis ends are adjusted and the point data
			// assigned.
			driver.Setup = MainSetup;
			driver.LoadSetup();
			driver.AdjustYAxisEnds();
			driver.PlotdataArray = (ArrayList)chartFXData;
		}

		/// <summary>
		/// When element is not among the overlays, the default pair is returned: key 0 and a null
		/// point.
		/// </summary>
		public KeyValuePair<int,IScalarPoint> GetYValue( ITreeElement element, double xValue )
		{
			KeyValuePair<int,IScalarPoint> keyValue = new KeyValuePair<int, IScalarPoint>();

			// Not all overlays are to be drawn
			if(overlays.Contains(element))
			{
				int indexID = (overlays[element] as IScalarPlot).Axis.DisplayNumber;
				IScalarPoint point = GetYValue( (overlays[element] as IScalarPlot).Data, xValue );
				keyValue = new KeyValuePair<int, IScalarPoint>( indexID, point );
			}
			
			return keyValue;
		}


	}

}
