/*
 * Draws an orbit (XY) chart from the first displayed overlay. Refresh takes two index ranges of
 * the same data, 0 to plotresolution and plotresolution to 2 × plotresolution, plus matching
 * snapshot reference ranges when enabled. It builds an XY setup whose horizontal axis copies the
 * first common axis. It then rotates the paired ranges by the sensor angles and appends two marker
 * lines. DutDisplayAlgorithms supplies the curve points, the cursor x/y values and the
 * value-to-index lookup used here.
 */
using System;
using System.Collections;
using System.Drawing;
using NorsaVex.Compass.DataModel;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass;

namespace NorsaVex.Compass.Plot.Displays
{
	/// <summary>
	/// The dislay of a Orbit chart
	/// </summary>
	public class OrbitDisplay :  Display
	{

		/// <summary>
		/// Used by both GetCurvePoints overloads, GetOverlayValue and GetXIndexFromValue.
		/// </summary>
		private DutDisplayAlgorithms			calculator;		// calculation potato

        private SensorAngles sensorAngles;

        /// <summary>
        /// Picks YaxisFilteredOrbit instead of YaxisDC for the horizontal axis built in Refresh.
        /// </summary>
        readonly bool isUserDefinedScaling;

        /// <summary>
        /// Set at the start of each Refresh from the first overlay. It decides whether reference
        /// point lists and the extra reference curve are added, and how point lists are paired for
        /// rotation.
        /// </summary>
        public bool SnapShotEnabled { get; private set; }

		/// <summary>
		/// driver is cast to Orbit here, so passing any other ChartDriver throws
		/// InvalidCastException.
		/// </summary>
		public OrbitDisplay(ChartDriver driver, IScalarData source, IXaxis xAxis, SensorAngles angles, bool userDefinedScaling = false)
            : base( driver, source, xAxis)
		{
            sensorAngles = angles;

			commonAxis = new ArrayList();
			definedAxis = new SortedList();
            MainSetup = new XYChartSetup(DisplayDriverType.Orbit);
			driver.Init();
			((Orbit)driver).LoadBackgroundImage();
			calculator = new DutDisplayAlgorithms();

            isUserDefinedScaling = userDefinedScaling;
        }

		public override void Refresh()
		{
			int overlayindex = 0;
			IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex( overlayindex );

            SnapShotEnabled = ((IScalarPlot)enumerator.Value).ShowSnapShot &&
                              ((IScalarPlot)enumerator.Value).RefPlot != null;
			
			// Draw each overlay that is shown		
			if( enumerator != null && ((IScalarPlot)enumerator.Value).Axis.Units.IsLoaded )
			{				
				IYaxis axis = ((IScalarPlot)enumerator.Value).Axis;

				// give manual range, if manual
				if( ((IScalarPlot)enumerator.Value).ManualOverride )
				{
                    axis.ManualOverride = true;
					axis.Size = new ScaleSize(((IScalarPlot)enumerator.Value).ScaleMin, ((IScalarPlot)enumerator.Value).ScaleMax );
				}			
				
				// Display index 0 always goes on chart y-axis 0.
				axis.PreferedChartYaxis = overlayindex;		// The first curve is drawed on first the yAxis
				DefineOverlayChartYaxis( axis );

				if( ((IScalarPlot)enumerator.Value).Displayable == true)
				{
					// With a snapshot, overlayPoints is data range 1, reference range 1, data
					// range 2, reference range 2 (positions 0 to 3); without one it is just the
					// two data ranges (positions 0 and 1).
					overlayPoints.Add(GetCurvePoints(0, plotresolution, ((IScalarPlot)enumerator.Value).Data));
                    if (SnapShotEnabled)
                    { 
                        overlayPoints.Add(GetCurvePoints(0, plotresolution, ((IScalarPlot)enumerator.Value).RefPlot.ReferenceData));
                    }
					overlayPoints.Add(GetCurvePoints(plotresolution, 2 * plotresolution, ((IScalarPlot)enumerator.Value).Data));
                    if (SnapShotEnabled)
                    { 
                        overlayPoints.Add(GetCurvePoints(plotresolution, 2 * plotresolution, ((IScalarPlot)enumerator.Value).RefPlot.ReferenceData));
                    }
                }
				else
				{
					// The empty lists keep the same count and positions as the displayable case,
					// so the rotation step below finds the entries it reads.
					overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
                    overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
                    if (SnapShotEnabled)
                    {
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
                        overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection(XFrom, XTo, plotresolution)));
                    }
				}
			}
            
            // The horizontal axis is a copy of the first common axis with its caption cleared; the
            // unit text is shown instead as plot title 1, docked left.
            IYaxis axisX = (IYaxis) commonAxis[0];

		    IYaxis axisY;
            if (isUserDefinedScaling)
                axisY = new YaxisFilteredOrbit();
            else
                axisY = new YaxisDC();
            axisY.CopyFrom(axisX);
        
            axisY.CaptionText = "";
 			driver.SetTitleSettings( 1, new TitleSettings(new Font("Tahoma",8), Color.FromKnownColor(KnownColor.Black), ChartFX.WinForms.DockArea.Left, StringAlignment.Near, StringAlignment.Center)  );
			driver.SetPlotTitle( 1, axisX.UnitText );
            
            ((XYChartSetup)MainSetup).HorisontalAxis = axisY;		// the Yaxis in orbit is horizontal
            MainSetup.yaxes.Add(axisY);
            
			// Curve order: C1 data line, then the Ok-coloured reference curve only with a
			// snapshot, then the C2 and C3 marker lines at width 5. Indices run 0 to 2, or 0 to 3
			// with a snapshot.
			int curveIndex = 0;
			PlotSerieSettingEx psetting1 = new PlotSerieSettingEx( CompassColor.C1, 0, ChartFX.WinForms.Gallery.Lines ) ;					
            psetting1.Border = ChartFX.WinForms.Border.Plain; 
			psetting1.curveindex = curveIndex++;
			MainSetup.Curves.Add( new Curve(psetting1) );

            if (SnapShotEnabled)
            {
                PlotSerieSettingEx psetting3 = new PlotSerieSettingEx(CompassColor.Ok, 0) { curveindex = curveIndex++ };
                MainSetup.Curves.Add(new Curve(psetting3));
            }

			PlotSerieSettingEx psetting2 = new PlotSerieSettingEx( CompassColor.C2, 0 );
			psetting2.curveindex = curveIndex++;
			psetting2.lineWidth = 5;
            MainSetup.Curves.Add( new Curve(psetting2) );

			PlotSerieSettingEx psetting4 = new PlotSerieSettingEx( CompassColor.C3, 0 );
			psetting4.curveindex = curveIndex;
			psetting4.lineWidth = 5;
            MainSetup.Curves.Add( new Curve(psetting4) );



            driver.Setup = MainSetup;
			driver.LoadSetup();

			ArrayList data = new ArrayList();
		    double angle1, angle2;
            sensorAngles.TryGetSensorAngles(out angle1, out angle2);
			// rotate every curve
		    if (SnapShotEnabled)
		    {
                // Each data range is rotated together with the other range of the same source:
                // positions 0 with 2 for the data and 1 with 3 for the reference. Without a
                // snapshot, positions 0 and 1 are paired.
                foreach (IList values in PlotRotationUtility.GetRotatedValues((IList)OrbitDataList[0], (IList)OrbitDataList[2], angle1, angle2))
                {
                    data.Add(values);
                }
                foreach (IList values in PlotRotationUtility.GetRotatedValues((IList)OrbitDataList[1], (IList)OrbitDataList[3], angle1, angle2))
                {
                    data.Add(values);
                }
		    }
		    else
		    {
                foreach (IList values in PlotRotationUtility.GetRotatedValues((IList)OrbitDataList[0], (IList)OrbitDataList[1], angle1, angle2))
                {
                    data.Add(values);
                }
		    }
            // Marker points use the horizontal axis maximum with each sensor angle; the angle2
            // marker goes in before the angle1 marker.
            foreach (IList values in GetMarker(axisY.Size.Max, angle2))
            {
                data.Add(values);
            }
            foreach (IList values in GetMarker(axisY.Size.Max, angle1))
            {
                data.Add(values);
            }
			
			
			driver.PlotdataArray = data;

			// The x axis is reformatted only after the plot data is in place.
			driver.ReformatXaxis();
		}

        /// <summary>
        /// Builds a new outer list on each read; the inner point lists are the same objects held in
        /// overlayPoints.
        /// </summary>
        public IList OrbitDataList
        {
            get
            {
                ArrayList data = new ArrayList();
                foreach (IList curvepoints in overlayPoints)
                {
                    data.Add(curvepoints);
                }
                return data;
            }
        }

		/// <summary>
		/// return the cursor tekst
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
        public SortedList GetOverlayValue( double index, bool isWithoutDetector)
		{					
			// Each overlay writes key "1" (y readout) and key "2" (x readout). No data or a
			// non-displayable plot gives the NoData text in the curve colour, an index inside the
			// data's x range gives calculator values formatted by the axis, and anything else
			// gives " - ".
			SortedList overlayValues = new SortedList();
			foreach( IScalarPlot plot in overlays.Values )
			{														
				if( plot.Data.Count == 0 || (index < plot.Data.MinX && index > plot.Data.MaxX) || !plot.Displayable )
				{					
					CursorString str = new CursorString();					
					str.col = plot.Axis.CurveColor;
					str.text = TextRepository.Instance.GetText("Plot.NoData.Text");
					overlayValues.Add( (1).ToString(), str);
					overlayValues.Add( (2).ToString(), str);
				}
				else if( index >= plot.Data.MinX && index <= plot.Data.MaxX )
				{					
                    if (isWithoutDetector)
                    {
                        overlayValues.Add((1).ToString(), plot.Axis.GetCursorReadOutWithoutDetector(calculator.GetYValue(index, CILsource, source, cilsteps, plotresolution)));
                        overlayValues.Add((2).ToString(), plot.Axis.GetCursorReadOutWithoutDetector(calculator.GetXValue(index, CILsource, source, cilsteps)));
                    }
                    else
                    {
                        overlayValues.Add((1).ToString(), plot.Axis.GetCursorReadOut(calculator.GetYValue(index, CILsource, source, cilsteps, plotresolution)));
                        overlayValues.Add((2).ToString(), plot.Axis.GetCursorReadOut(calculator.GetXValue(index, CILsource, source, cilsteps)));
                    }
				}
				else
				{
					CursorString str = new CursorString();
					str.col = plot.Axis.CurveColor;
					str.text = " - ";
					overlayValues.Add( (1).ToString(), str);
					overlayValues.Add( (2).ToString(), str);
				}
			}
			
			return overlayValues;
		}

		public override double GetXIndexFromValue(double value)
		{		
            // Returns 0 when no calculator exists.
            return calculator == null ? 0 : calculator.GetXIndexFromValue(value, CILsource, source, cilsteps);
		}

		/// <summary>
		/// A fractional index is rounded by Convert.ToInt32 to the nearest integer, with halves
		/// going to the even one: 2.5 reads point 2 and 3.5 reads point 4. Negative or too-large
		/// indices give 0.
		/// </summary>
		public double GetXval(double index)
		{
			if( CILsource != null && index < CILsource.Count && index >= 0 )
				return CILsource[Convert.ToInt32(index)].X;
			else
				return 0;
		}

		/// <summary>
		/// Returns the display's own overlay table, not a copy, so changes made through it affect
		/// the display.
		/// </summary>
		public Hashtable GetPlotArray()
		{
			return overlays;
		}

		/// <summary>
		/// returns the "snap short" reference plot
		/// </summary>
		public IScalarReference ScalarReference
		{
			get
			{
				// Null when there is no first overlay or it has no reference plot.
				IDictionaryEnumerator enumerator = GetOverLayFromDisplayIndex(0);			// always first

				if (enumerator != null && ((IScalarPlot) enumerator.Value).RefPlot != null)
					return ((IScalarPlot) enumerator.Value).RefPlot;
				else
					return null;
			}
		}

		#region Calculation of data - method overloading

		protected override ArrayList GetCurvePoints(double fromIndex, double toIndex, IScalarData data)
		{
			// Narrows data to the from/to range through GetSelection before the calculator builds
			// the points.
			IScalarData selecteddata = GetSelection(fromIndex, toIndex, data);
			return calculator.GetCurvePoints(selecteddata, xAxis);			
		}

		/// <summary>
		/// Chosen by overload resolution when both bounds are int; the indices go straight to the
		/// calculator with no GetSelection step.
		/// </summary>
		protected ArrayList GetCurvePoints(int fromIndex, int toIndex, IScalarData data)
		{
			return calculator.GetCurvePoints(fromIndex, toIndex, data, xAxis);
		}

		#endregion Calculation of data
	}

}
