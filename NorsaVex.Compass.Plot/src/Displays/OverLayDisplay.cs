/*
 * Draws every loaded overlay in one shared chart area, with limit bands and snapshot curves added
 * next to each overlay's curve. Refresh walks the overlays in display order. For each curve it
 * adds a Curve to MainSetup.Curves, takes the next plotserie index, and adds one point list to
 * overlayPoints; these three must stay in step for the driver to match data to curves. Once all
 * overlays are processed, SetupYAxes builds the y axes from definedAxis. Only after that is the
 * setup loaded into the driver and chartFXData handed over.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass;

namespace NorsaVex.Compass.Plot.Displays
{
	public class OverLayDisplay : Display
	{
		/// <summary>
		/// STANDARD sends data through GetCurvePoints; any other value routes it through
		/// GetSmoothCurvePoints with this value.
		/// </summary>
		private SmoothType smooth;

		public OverLayDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, SmoothType smooth)
            :base( chart, source, xAxis )
		{
			this.smooth = smooth;
        
			// These collections start empty for each display. DefineOverlayChartYaxis fills them
			// during Refresh, and definedAxis is what SetupYAxes reads at the end.
			commonAxis = new ArrayList();
			definedAxis = new SortedList();
		    MainSetup = new ChartSetup(DisplayDriverType.Overlay);
			chart.Init();
		}

		public override void Refresh()
		{
			PlotSerieSettingEx psetting;

			for( int i = 0; i < overlays.Count; ++i )
			{
				IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex( i );
				
				if( enumerator != null  && ((IScalarPlot)enumerator.Value).Axis.Units.IsLoaded)
				{					
					// Draw each overlay that is shown
					IYaxis axis = ((IScalarPlot)enumerator.Value).Axis;

					// converting profile scalar to classic plot
					YaxisProfile axisProfile = axis as YaxisProfile;					
					// Only the local variable is replaced. The overlay's own Axis still holds the
					// profile axis, so the manual range below is set on the new DC axis.
					if( axisProfile != null )
					{
						// Profile axes are replaced by a plain DC axis built from them, so they
						// plot as classic scalar curves.
						axis = new YaxisDC( axisProfile );
					}

					// give manual range, if manual
					if( ((IScalarPlot)enumerator.Value).ManualOverride )
					{
                        axis.ManualOverride = true;
                        axis.Size = new ScaleSize(((IScalarPlot)enumerator.Value).ScaleMin, ((IScalarPlot)enumerator.Value).ScaleMax );
					}					


					// Only displayable overlays claim a y axis. Hidden ones keep whatever
					// PreferedChartYaxis they had from before.
					if( ((IScalarPlot)enumerator.Value).Displayable )
					{
						// Every curve of this overlay below, including the limit bands, is drawn
						// on this index.
						axis.PreferedChartYaxis = GetAxisIndex( axis );
						DefineOverlayChartYaxis( axis );
					}

                    // This is an exact type match, so a type derived from YaxisMS falls into the
                    // scalar branch.
                    if (axis.GetType() == typeof(YaxisMS))
					{
							MachineStateDisplayHelper stateHelper = new MachineStateDisplayHelper( XAxis, RequestTime );

							// A machine-state overlay always adds six curves and six point lists,
							// one per state index j, even when hidden.
							for( int j = 0; j < 6; ++j )
							{																					
								psetting = new PlotSerieSettingEx( axis.CurveColor, axis.PreferedChartYaxis, ChartFX.WinForms.Gallery.Lines ) ;								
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
						// The placeholder is added only when i is 0; if the first overlay is not
						// loaded, no placeholder is added.
						if( i == 0 ) // only once
						{						
							// This empty placeholder takes the first curve index, so the first
							// overlay's data curve takes the next one.
							overlayPoints.Add( GetCurvePoints(XFrom, XTo, new EmptyCollection()) );		// nil plot
							psetting = new PlotSerieSettingEx( CompassColor.DarkSlateBlue, axis.PreferedChartYaxis ) ;							
							psetting.curveindex = plotserie++;
							MainSetup.Curves.Add(new Curve(psetting) );								
						}

						// The data curve is added whether or not the overlay is displayable; a
						// hidden overlay gets an empty point list below.
						psetting = new PlotSerieSettingEx( axis.CurveColor, axis.PreferedChartYaxis ) ;
						psetting.curveindex = plotserie++;
						MainSetup.Curves.Add(new Curve(psetting) );										

						
						if( ((IScalarPlot)enumerator.Value).Displayable )
						{
							// Smoothing applies only to the main data curve; limit and snapshot
							// curves are never smoothed.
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
							if( commonAxis.Count > 0 && ((IScalarPlot)enumerator.Value).ManualOverride == false )
							{
								((IYaxis)commonAxis[axis.PreferedChartIndex]).Size = new ScaleSize(
									Math.Min(((IYaxis)commonAxis[axis.PreferedChartIndex]).Size.Min, limitPlot.Size.Min),
									Math.Max(((IYaxis)commonAxis[axis.PreferedChartIndex]).Size.Max, limitPlot.Size.Max) );
							}

							// Two or more limits add five curves, from top to bottom: danger high,
							// alert high, reference, alert low and danger low. Each band follows
							// the same order: points, then the matching curve.
							if( ((IScalarPlot)enumerator.Value).Limits.Count > 1 )
							{								
								// With a reference measurement, the bands span the horizontal axis
								// range; otherwise they span the data's own X range.
								double XmaxLimit = ((IScalarPlot)enumerator.Value).Axis.Units.ReferenceMeasurement != null ? this.XAxis.YAxisHorizontal.Size.Max : ((IScalarPlot)enumerator.Value).Data.MaxX;
								double XminLimit = ((IScalarPlot)enumerator.Value).Axis.Units.ReferenceMeasurement != null ? this.XAxis.YAxisHorizontal.Size.Min : ((IScalarPlot)enumerator.Value).Data.MinX;
								
								LimitComputer limitComputer = new LimitComputer( ((IScalarPlot)enumerator.Value).Limits, plotresolution, XminLimit, XmaxLimit); 
                      
								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.DangerHighPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Danger, axis.PreferedChartYaxis ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );								

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.AlertHighPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Alert, axis.PreferedChartYaxis ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );							

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.ReferencePoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Ok, axis.PreferedChartYaxis ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );												

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.AlertLowPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Alert, axis.PreferedChartYaxis ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );												

								overlayPoints.Add( GetCurvePoints(XFrom, XTo, limitComputer.DangerLowPoints()) );
								psetting = new PlotSerieSettingEx( CompassColor.Danger, axis.PreferedChartYaxis ) ;
								psetting.curveindex = plotserie++;
								MainSetup.Curves.Add(new Curve(psetting) );												
							}
							else if( ((IScalarPlot)enumerator.Value).Limits.Count == 1 )
							{
								// A single limit adds no curve and no point list here. It goes to
								// one of three setters, chosen by exact axis type, which are given
								// this overlay's axis and its y axis index.
								if( axis.GetType() == typeof(YaxisDI))
								{
									SetDigitalLimits( ((IScalarPlot)enumerator.Value).Limits,axis, axis.PreferedChartYaxis );
								}
								else if( axis.GetType() == typeof(YaxisLogic))
								{
									SetLogicLimits( ((IScalarPlot)enumerator.Value).Limits,axis, axis.PreferedChartYaxis );
								}
								else										
									SetScalarLimits( ((IScalarPlot)enumerator.Value).Limits,axis, axis.PreferedChartYaxis);									
							}
						}


						// The snapshot curve gets its y axis index from GetAxisIndex on the
						// reference settings, not from the overlay's axis, so it may land on a
						// different y axis.
						if( ((IScalarPlot)enumerator.Value).ShowSnapShot && ((IScalarPlot)enumerator.Value).RefPlot != null )
						{
							((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings.PreferedChartYaxis = GetAxisIndex( ((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings );
							DefineOverlayChartYaxis( ((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings );
							overlayPoints.Add( GetCurvePoints(XFrom, XTo, ((IScalarPlot)enumerator.Value).RefPlot.ReferenceData));
							psetting = new PlotSerieSettingEx( CompassColor.Ok, ((IScalarPlot)enumerator.Value).RefPlot.ReferenceSettings.PreferedChartYaxis ) ;
							psetting.curveindex = plotserie++;
							MainSetup.Curves.Add(new Curve(psetting) );
						}

					}
				}
			}

			// Axes are built from all defined axes once all overlays are processed, and before the
			// setup is loaded.
			SetupYAxes( definedAxis );
			
			// The x axis is set on the setup before the setup is given to the driver.
			MainSetup.xaxis = XAxis;			
			driver.Setup = MainSetup;
			// LoadSetup runs after the setup is assigned and before the data is handed over, so
			// the curves exist when the point lists arrive.
			driver.LoadSetup();		
			driver.PlotdataArray = (ArrayList)chartFXData;
		}
	}
}
