/*
 * Builds a combined chart: the main chart shows each overlaid scalar curve in its own pane, with
 * optional limit lines and a reference snapshot, and an auxiliary XY chart plots the magnitude and
 * phase curves as a vector trace in the complex plane. Refresh walks the overlays in display
 * order. It fills overlayPoints and the MainSetup curves and panes, and it records which point
 * list holds magnitude and which holds phase, together with their single limit sets.
 * AuxiliaryRefresh then reads those fields to turn the pair into real and imaginary lists and to
 * draw the alert and danger sectors. Pin colouring and value lookup query the overlays at a given
 * x position, ranking limit breaches by severity.
 */
using System;
using NorsaVex.Compass.Plot.Axes;
using System.Collections;
using NorsaVex.Compass.DataModel;
using ChartFX.WinForms;
using System.Collections.Generic;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using log4net;
using System.Drawing;

namespace NorsaVex.Compass.Plot.Displays {

	/// <summary>
	/// Display showing magnitude and phase curves together with their vector plot.
	/// </summary>
	public class VectorDisplay : Display {
    /// <summary>
    /// Position in overlayPoints of the displayable magnitude curve's point list, recorded in
    /// Refresh; while it stays -1, AuxiliaryRefresh draws an empty vector trace.
    /// </summary>
    private int maIndex = -1;
    /// <summary>
    /// Same role as maIndex, for the displayable phase curve.
    /// </summary>
    private int phIndex = -1;
		/// <summary>
		/// Set only when a magnitude overlay has exactly one limit set; AuxiliaryRefresh reads
		/// element 0 of it and of phLimit, and draws sectors only when both are non-null.
		/// </summary>
		private ILimits maLimit;
		private ILimits phLimit;
		/// <summary>
		/// Running series counter for the auxiliary chart; each curve added to AuxSetup takes the
		/// next value.
		/// </summary>
		private int auxPlotSerie;
		/// <summary>
		/// Rebuilt by every AuxiliaryRefresh as a list of point lists, two per auxiliary series
		/// (real components, then imaginary components), and handed to the auxiliary driver as its
		/// plot data.
		/// </summary>
		private ArrayList vectorPoints;
		/// <summary>
		/// Main-chart y-axis number for the next overlay; it is incremented once per overlay in
		/// Refresh, so each overlay gets its own axis and pane.
		/// </summary>
		private int axisIndex = 0;
		private SmoothType smooth;

		/// <summary>
		/// Returns the data of the overlay registered under key, or null when key is not overlaid.
		/// </summary>
		public NorsaVex.Compass.DataModel.IScalarData GetOnLineScalarToExport(ITreeElement key) {
			if(overlays.ContainsKey(key)) {
				return ((IScalarPlot) overlays[key]).Data;
			} else return null;
		}

		/// <summary>
		/// The main chart is set up as a multi-pane chart and the auxiliary chart as a vector XY
		/// chart; both drivers are initialised here, before any Refresh loads a setup into them.
		/// </summary>
		public VectorDisplay(ChartDriver driver, IScalarData source, IXaxis xAxis, SmoothType smooth):base(driver, source, xAxis) {
			this.commonAxis = new ArrayList();
			this.definedAxis = new SortedList();
			this.MainSetup = new ChartSetup(DisplayDriverType.Multi);
			driver.Init();
			driver.AuxDriver.Init();
			this.AuxSetup = new XYChartSetup(DisplayDriverType.Vector);
			this.smooth = smooth;
		}

		#region drawing
		/// <summary>
		/// Refresh the vector display,
		/// i.e. setup all axes and curves,.
		/// Everything is up-to-date
		/// </summary>
		public override void Refresh() {
			int prevPlotSerie = 0;
			// Overlays are visited in display order; an entry whose lookup fails or whose axis
			// units are not loaded contributes no curve, no points and no pane.
			for(int index=0; index < overlays.Count; index++) {
				IDictionaryEnumerator overlayPair = GetOverLayFromDisplayIndex(index);
				if(overlayPair == null || !((IScalarPlot) (overlayPair.Value)).Axis.Units.IsLoaded) continue;
				{ // Single block
					IYaxis overlayer = ((IScalarPlot) (overlayPair.Value)).Axis;
					// The first overlay in display order is drawn in C2 and every later one in C3.
					overlayer.CurveColor = index == 0 ? CompassColor.C2 : CompassColor.C3;

					if(((IScalarPlot) (overlayPair.Value)).Displayable) {
						if(overlayer is YaxisMagnitude) {
							// Recorded before this overlay's points are appended below, so the
							// current count equals the index its own point list will get.
							maIndex = overlayPoints.Count;
						}
						if (overlayer is YaxisPhase) {
							phIndex = overlayPoints.Count;
						}
					}

					// With a manual override the plot's stored scale bounds replace the axis size.
					if (((IScalarPlot)(overlayPair.Value)).ManualOverride == true) {
						overlayer.ManualOverride = true;
            overlayer.Size = new ScaleSize(((IScalarPlot)(overlayPair.Value)).ScaleMin, ((IScalarPlot)(overlayPair.Value)).ScaleMax);
					}
					overlayer.PreferedChartYaxis = axisIndex;

					// Find or define reference to Axis on which to display scalar ...
          DefineOverlayChartYaxis(overlayer);

          // Add "PlotSerieSetting" to main plot ....
        
          PlotSerieSettingEx plotSeriesSetMain = new PlotSerieSettingEx(overlayer.CurveColor, axisIndex){curveindex = plotserie++};
					// Each curve series is paired with exactly one entry appended to
					// overlayPoints, in the same order, so series index and point-list index stay
					// matched.
					this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));

          // Add data points ......

					if (((IScalarPlot)(overlayPair.Value)).Displayable) {
						if (smooth == SmoothType.PointWise) {
							overlayPoints.Add(GetCurvePoints(XFrom, XTo, ((IScalarPlot)(overlayPair.Value)).Data));
						} else {
							overlayPoints.Add(GetSmoothCurvePoints(XFrom, XTo, ((IScalarPlot) (overlayPair.Value)).Data, smooth));
						}
					} else {
						// A hidden overlay still gets an empty point list, which keeps the pairing
						// between series and overlayPoints aligned.
						overlayPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
					}

          ChartPane curvePane;

          // Show Limits if present
          if (((IScalarPlot)(overlayPair.Value)).ShowLimits && ((IScalarPlot)(overlayPair.Value)).Limits != null) {
						LimitPlot limitPlot = new LimitPlot(((IScalarPlot)(overlayPair.Value)).Limits, plotresolution);
						// Unless the scale is fixed manually, the common axis is widened to cover
						// both ranges, e.g. an axis of 0..10 with limits of -2..12 becomes -2..12.
						if(!((IScalarPlot)(overlayPair.Value)).ManualOverride) {
							// Sets the new axis.
							((IYaxis) commonAxis[overlayer.PreferedChartIndex]).Size =
							                             new ScaleSize(Math.Min(((IYaxis)commonAxis[overlayer.PreferedChartIndex]).Size.Min, limitPlot.Size.Min),
							                              Math.Max(((IYaxis)commonAxis[overlayer.PreferedChartIndex]).Size.Max, limitPlot.Size.Max));
						}

						// With several limit sets, five limit curves are added on the same axis,
						// from danger-high down to danger-low, each with its own series and point
						// list.
						if(((IScalarPlot)(overlayPair.Value)).Limits.Count > 1) {
							LimitComputer limitLines = new LimitComputer(((IScalarPlot)(overlayPair.Value)).Limits, plotresolution, ((IScalarPlot)(overlayPair.Value)).Data.MinX, ((IScalarPlot)(overlayPair.Value)).Data.MaxX);
							overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitLines.DangerHighPoints()));
							plotSeriesSetMain = new PlotSerieSettingEx(CompassColor.Danger, axisIndex){curveindex = plotserie++};
							this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));
							overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitLines.AlertHighPoints()));
							plotSeriesSetMain = new PlotSerieSettingEx(CompassColor.Alert, axisIndex){curveindex = plotserie++};
							this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));
							overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitLines.ReferencePoints()));
							plotSeriesSetMain = new PlotSerieSettingEx(CompassColor.Ok, axisIndex){curveindex = plotserie++};
							this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));
							overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitLines.AlertLowPoints()));
							plotSeriesSetMain = new PlotSerieSettingEx(CompassColor.Alert, axisIndex){curveindex = plotserie++};
							this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));
							overlayPoints.Add(GetCurvePoints(XFrom, XTo, limitLines.DangerLowPoints()));
							plotSeriesSetMain = new PlotSerieSettingEx(CompassColor.Danger, axisIndex){curveindex = plotserie++};
							this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));
						} else if(((IScalarPlot)(overlayPair.Value)).Limits.Count == 1) {
							// A single limit set goes to SetScalarLimits for the axis and is kept
							// for the vector chart; a phase limit also selects the vector plot
							// background.
							SetScalarLimits(((IScalarPlot)(overlayPair.Value)).Limits, (IYaxis) (commonAxis[overlayer.PreferedChartIndex]), axisIndex);
							if(overlayer is YaxisMagnitude) {
								this.maLimit = ((IScalarPlot)(overlayPair.Value)).Limits;
							}
							if (overlayer is YaxisPhase) {
								this.phLimit = ((IScalarPlot)(overlayPair.Value)).Limits;
                UpdateBackground(this.phLimit);
							}
						}

					}

					// A snapshot reference curve is drawn on this overlay's axis in the Ok colour,
					// as one more series with its own point list.
					if (((IScalarPlot)(overlayPair.Value)).ShowSnapShot && ((IScalarPlot)(overlayPair.Value)).RefPlot != null) {
						((IScalarPlot)(overlayPair.Value)).RefPlot.ReferenceSettings.PreferedChartYaxis = axisIndex;
						DefineOverlayChartYaxis(((IScalarPlot)(overlayPair.Value)).RefPlot.ReferenceSettings);
						overlayPoints.Add(GetCurvePoints(XFrom, XTo, ((IScalarPlot)(overlayPair.Value)).RefPlot.ReferenceData));
						plotSeriesSetMain = new PlotSerieSettingEx(CompassColor.Ok, axisIndex) {curveindex = plotserie++};
						this.MainSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(plotSeriesSetMain));
					}

					axisIndex++;
					// The pane spans the series added for this overlay, from prevPlotSerie up to
					// the current plotserie, so the curve, its limit lines and its snapshot share
					// one pane.
					curvePane = new ChartPane(new PaneSetting(prevPlotSerie, plotserie, overlayer));
					this.MainSetup.Panes.Add(curvePane);
					prevPlotSerie = plotserie;
				}
			}

			MainSetup.xaxis = XAxis;
			driver.Setup = MainSetup;
			driver.LoadSetup();

      // Must run after the loop, because it reads maIndex, phIndex, maLimit and phLimit set there,
      // and before AuxSetup is loaded, because it adds the auxiliary curves and axes.
      AuxiliaryRefresh();
			driver.AuxDriver.Setup = AuxSetup;
			driver.AuxDriver.LoadSetup();
			driver.PlotdataArray = (ArrayList) chartFXData;
			driver.AuxDriver.PlotdataArray = this.vectorPoints;
		}

    /// <summary>
    /// Retrieves the right background, depending on the phaseLimits reference value
    /// </summary>
    /// <param name="phaseLimit">The phase limit object.</param>
    private void UpdateBackground(ILimits phaseLimit) {
      // Stays 0 when the reference is invalid or the sequence is empty, which selects the same
      // image as a zero reference.
      int phaseRef = 0;
      if (phaseLimit.Count > 0) {
        if (phaseLimit[0].RefValue.Invalid) {
          Log.Warn("UpdateBackground: phase reference is invalid.");
        } else {
          // The cast truncates toward zero, e.g. 45.7 becomes 45 (Q1) and -90.5 becomes -90 (Q4).
          phaseRef = (int)phaseLimit[0].RefValue.Value;
        }
      } else {
        Log.Warn("UpdateBackground: empty phase reference sequence.");
      }
      Log.Debug(string.Format("UpdateBackground: phase reference is {0}°", phaseRef));

      // Only a Vector auxiliary driver can load a background; with any other type the method warns
      // and leaves the background unchanged.
      Vector vectordriver = this.driver.AuxDriver as Vector;
      if (vectordriver == null) {
        Log.Warn(string.Format("UpdateBackground: driver.AuxDriver type is {0};", this.driver.AuxDriver.GetType()));
        return;
      }
      // The quadrant is chosen in whole degrees: 1..89 is Q1, 90..180 Q2, -1..-90 Q4 and -91..-180
      // Q3; anything beyond ±180, such as 200, logs a warning and falls back to the zero image.
      if (phaseRef == 0) {
        vectordriver.LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRef0.png");
      } else if (phaseRef <= 180 && phaseRef >= 90) {
        vectordriver.LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRefQ2.png");
      } else if (phaseRef < 90 && phaseRef > 0) {
        vectordriver.LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRefQ1.png");
      } else if (phaseRef < 0 && phaseRef >= -90) {
        vectordriver.LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRefQ4.png");
      } else if (phaseRef < -90 && phaseRef >= -180) {
        vectordriver.LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRefQ3.png");
      } else {
        Log.Warn(string.Format("UpdateBackground: unexpected phase reference: {0}°", phaseRef));
        vectordriver.LoadPlotAreaBackground("NorsaVex.Compass.Plot.Images.vectorPlotBackgroundPhaseRef0.png");
      }
    }

    /// <summary>
		///  If a series belongs to this, get y-value of the series as a KeyValuePair, with
		///  Key being the axisNumber
		/// Value being the Y value using "AND"-logic on the display
		/// </summary>
		/// <param name="element"></param>
		/// <param name="xValue"></param>
		/// <returns></returns>

		public new KeyValuePair<int, IScalarPoint> GetYValue(ITreeElement element, double xValue) {
			// This default pair (Key 0, Value null) is returned when the element is not overlaid
			// or is excluded below.
			KeyValuePair<int, IScalarPoint> val = new KeyValuePair<int, IScalarPoint>();

			if(overlays.Contains(element)) {

				var scalarPlot = (overlays[element] as IScalarPlot);
				// Excluded cases: profile measurements unless the horizontal axis is an RPM
				// y-axis, empty data, hidden plots, and non-profile axes whose selector node
				// measures a profile.
				if (scalarPlot.Axis.Meas.IsProfile && (XAxis.YAxisHorizontal == null || !(XAxis.YAxisHorizontal is YaxisRPM)) || scalarPlot.Data.Count == 0 
					|| ((xValue < scalarPlot.Data.MinX && xValue > scalarPlot.Data.MaxX) || !scalarPlot.Displayable )|| (!scalarPlot.Axis.Meas.IsProfile && scalarPlot.SelectorNode != null && scalarPlot.SelectorNode.MeasType.IsProfile))
					return val;

				// The key is the axis display number, so callers can relate each value to its
				// axis.
				int axisNbr = (overlays[element] as IScalarPlot).Axis.DisplayNumber;

        var sp = base.GetYValue((overlays[element] as IScalarPlot).Data, xValue);
				val = new KeyValuePair<int, IScalarPoint>(axisNbr, sp);
			}
			return val;
		}

		/// <summary>
		/// Scans every overlay at position and returns the colour for the worst state found: index
		/// 0 for a HighHigh or LowLow breach, 1 for High or Low, 2 for at or above the reference, 3
		/// for within limits or no limits, and 4 (the start value) when no overlay has valid data.
		/// </summary>
		public override Color GetPinColor(double position) {
			var overlayEnumerator = overlays.GetEnumerator();
			var limitColor = 4; // None, default
			while (overlayEnumerator.MoveNext()) {
				var scalarPlot = overlayEnumerator.Value as ScalarPlot;
				var limits = ((IScalarPlot)(overlayEnumerator.Value)).Limits; // Get limits for this overlayed
				var scalarValue = base.GetYValue(scalarPlot.Data, position);
				// An overlay whose three values are all invalid leaves the colour index untouched.
				if (scalarValue.YLast.Invalid && scalarValue.YMax.Invalid && scalarValue.YMin.Invalid) continue;
				// No valid data, don't change anything
				if (limits != null) {
					var highHighLimit = new DefaultScalarPoint(position, limits[0].HighHigh, limits[0].HighHigh, limits[0].HighHigh);
					var lowLowLimit = new DefaultScalarPoint(position, limits[0].LowLow, limits[0].LowLow, limits[0].LowLow);
					var highLimit = new DefaultScalarPoint(position, limits[0].High, limits[0].High, limits[0].High);
					var lowLimit = new DefaultScalarPoint(position, limits[0].Low, limits[0].Low, limits[0].Low);
					var refLimit = new DefaultScalarPoint(position, limits[0].RefValue, limits[0].RefValue, limits[0].RefValue);
					// Only limits[0] is checked; YMax equal to the larger of itself and the limit
					// means YMax >= limit, and for low limits YMin <= limit; an invalid limit
					// skips its test and the next one runs.
					if (!highHighLimit.YMin.Invalid && scalarValue.YMax == MeasurementValue.Max(scalarValue.YMax, highHighLimit.YMin)) {
						UpdateLimitColorIndex(ref limitColor, 0);
					} else if (!lowLowLimit.YMax.Invalid && scalarValue.YMin == MeasurementValue.Min(scalarValue.YMin, lowLowLimit.YMax)) {
						UpdateLimitColorIndex(ref limitColor, 0);
					} else if (!highLimit.YMin.Invalid && scalarValue.YMax == MeasurementValue.Max(scalarValue.YMax, highLimit.YMin)) {
						UpdateLimitColorIndex(ref limitColor, 1);
					} else if (!lowLimit.YMax.Invalid && scalarValue.YMin == MeasurementValue.Min(scalarValue.YMin, lowLimit.YMax)) {
						UpdateLimitColorIndex(ref limitColor, 1);
					} else if (!refLimit.YMin.Invalid && scalarValue.YMax == MeasurementValue.Max(scalarValue.YMax, refLimit.YMin)) {
						UpdateLimitColorIndex(ref limitColor, 2);
					} else {
						UpdateLimitColorIndex(ref limitColor, 3);
					}
				} else {
					UpdateLimitColorIndex(ref limitColor, 3);
				}
			}
			return colors[limitColor];
		}

		/// <summary>
		/// Keeps the lowest, most severe index seen, e.g. overlays reporting 3, then 1, then 2
		/// leave 1; once it is 0 it never changes.
		/// </summary>
		private void UpdateLimitColorIndex(ref int lcIndex, int updateVal) {
			if (lcIndex == 0) return;
			if (updateVal < lcIndex) {
				lcIndex = updateVal;
			}
		}

		#region creation of limits and axes
		/// <summary>
		/// Each magnitude axis of the main chart is copied for the vector chart and made symmetric
		/// around zero, because real and imaginary parts range from -magnitude to +magnitude; e.g.
		/// 0..8 becomes -8..8 with half the label step.
		/// </summary>
		private void SetupAuxiliaryAxes() {
			foreach (IYaxis axis in this.commonAxis) {
				if (!(axis is YaxisMagnitude))
					continue;
				var newAuxAxis = new YaxisMagnitude();
				newAuxAxis.CopyFrom(axis);
				newAuxAxis.ManualOverride = true;
				newAuxAxis.Size = new ScaleSize(-axis.Size.Max, axis.Size.Max);
				newAuxAxis.LabelValue = axis.LabelValue/2;
				// The caption is cleared on the axis and shown instead as plot title 1, docked on
				// the left.
				newAuxAxis.CaptionText = "";
				driver.AuxDriver.SetTitleSettings(1,
				                                  new TitleSettings(new Font("Tahoma", 8),
				                                                    Color.FromKnownColor(KnownColor.Black),
				                                                    DockArea.Left, StringAlignment.Near,
				                                                    StringAlignment.Center));
				driver.AuxDriver.SetPlotTitle(1, axis.CaptionText);
				((XYChartSetup)this.AuxSetup).HorisontalAxis = newAuxAxis;
				this.AuxSetup.yaxes.Add(newAuxAxis);
			}
			
		}

		private void AuxiliaryRefresh() {
      vectorPoints = new ArrayList();
      // The vector trace is always the first auxiliary series added in each refresh.
      var axSetter = new PlotSerieSettingEx(CompassColor.C1, 0, Gallery.Lines){curveindex = auxPlotSerie++};
			this.AuxSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(axSetter));
			// The trace needs both the magnitude and the phase list; otherwise two empty lists
			// still give the series its real and imaginary entries.
			if (maIndex >= 0 && phIndex >= 0) {
				foreach (var l in getVectorPoints((IList) overlayPoints[maIndex], (IList) overlayPoints[phIndex])) {
					vectorPoints.Add(l);					
				}
			} else {
				vectorPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
				vectorPoints.Add(GetCurvePoints(XFrom, XTo, new EmptyCollection()));
			}

			// Setup the Warning and alert cirkles
			if (maLimit != null && phLimit != null) {
				// The alert sector is drawn only when the magnitude High is valid; an invalid
				// magnitude Low becomes 0, so the sector reaches the origin, and invalid phase
				// bounds become NaN, which GetLimitPoints turns into full circles.
				if (!maLimit[0].High.Invalid) {
					axSetter = new PlotSerieSettingEx(CompassColor.Alert, 0, Gallery.Lines){curveindex = auxPlotSerie++, lineWidth = 2};
					this.AuxSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(axSetter));
					Double maHigh = Convert.ToDouble(maLimit[0].High.Value);
					Double maLow = (maLimit[0].Low.Invalid) ? 0 : Convert.ToDouble(maLimit[0].Low.Value);
					Double phHigh = (phLimit[0].High.Invalid) ? Double.NaN : Convert.ToDouble(phLimit[0].High.Value);
					Double phLow = (phLimit[0].Low.Invalid) ? Double.NaN : Convert.ToDouble(phLimit[0].Low.Value);
					foreach (var l in GetLimitPoints(phLow, phHigh, maLow, maHigh)) {
						vectorPoints.Add(l);
					}
				}
			}
			if (maLimit != null && phLimit != null) {
				// The danger sector follows the same rules, using HighHigh and LowLow.
				if (!maLimit[0].HighHigh.Invalid) {
					axSetter = new PlotSerieSettingEx(CompassColor.Danger, 0, Gallery.Lines){curveindex = auxPlotSerie++, lineWidth = 2};
					this.AuxSetup.Curves.Add(new NorsaVex.Compass.Plot.Curve(axSetter));
					Double maHighHigh = Convert.ToDouble(maLimit[0].HighHigh.Value);
					Double maLowLow = (maLimit[0].LowLow.Invalid) ? 0 : Convert.ToDouble(maLimit[0].LowLow.Value);
					Double phHighHigh = (phLimit[0].HighHigh.Invalid) ? Double.NaN : Convert.ToDouble(phLimit[0].HighHigh.Value);
					Double phLowLow = (phLimit[0].LowLow.Invalid) ? Double.NaN : Convert.ToDouble(phLimit[0].LowLow.Value);
					foreach (var l in GetLimitPoints(phLowLow, phHighHigh, maLowLow, maHighHigh)) {
						vectorPoints.Add(l);
					}
				}
			}

			// Axes are set up after the curves, from commonAxis as filled by Refresh.
			SetupAuxiliaryAxes();
		}

    // ReSharper disable once InconsistentNaming
    private IList getVectorPoints(IList magnitudePoints, IList phasePoints) {
	    var retArray = new ArrayList();
	    var realVals = new ArrayList();
	    var imagVals = new ArrayList();

      for (int i = 0; i < magnitudePoints.Count && i < phasePoints.Count; i++) {
        var point = new VectorPoint(Math.Max((double)magnitudePoints[i], 0.0), (double)phasePoints[i]);
        realVals.Add(point.Real);
        imagVals.Add(point.Imag);
      }
	    retArray.Add(realVals);
	    retArray.Add(imagVals);
	    return retArray;
    }

		/// <summary>
		/// Converts polar to cartesian with the phase in degrees, e.g. magnitude 2 at 90° gives
		/// real ≈0 and imag 2, and at 180° gives real -2. A compass_null_value in either input
		/// makes both parts compass_null_value.
		/// </summary>
		private  class VectorPoint {
			private double ma;
			private double ph;
			private bool valid;
			public VectorPoint(double magnitude, double phase) {
				ma = magnitude;
				ph = phase;
				valid = (ma != compass_null_value && ph != compass_null_value);
			}
			public double Real {
				get {
					if (!valid) return compass_null_value;
					return ma*Math.Cos(ph*Math.PI/180.0);
				}
			}
			public double Imag {
				get {
					if (!valid) return compass_null_value;
					return ma*Math.Sin(ph*Math.PI/180.0);
				}
			}
		}
		#endregion

		#region limits for NietValues
		public override SortedList GetLimitValues(double position) {
			return GetLimitValueAlgorithm(position, 2);
		}

		#endregion
		#endregion

		#region limits
		/// <summary>
		/// Outlines an annular sector: an inner arc at maMin from minPh to maxPh in 0.1° steps, an
		/// outer arc at maMax back again, then the point (maMin, phMin) to close it. E.g. phases
		/// -30..30 with magnitudes 0..3 collapse the inner arc to the origin, giving a pie wedge of
		/// radius 3.
		/// </summary>
		static private IList GetLimitPoints(double phMin, double phMax, double maMin, double maMax) {
			// A missing phase bound, or a span of 360° or more, gives two full circles instead of
			// a sector.
			var sector = (double.IsNaN(phMin) || double.IsNaN(phMax) || (phMax - phMin >= 360.0));
			var minPh = (sector)? 0.0 : phMin;
			var maxPh = (sector) ? 360.0 : phMax;
			var retArray = new ArrayList();
			var realArray = new ArrayList();
			var imagArray = new ArrayList();
			for (double i = minPh; i <= maxPh; i += 0.1) {
				var vec = new VectorPoint(maMin, i);
				realArray.Add(vec.Real);
				imagArray.Add(vec.Imag);
			}
			// A null entry separates the two circles so the chart does not join them with a line;
			// no closing point is added in this case.
			if (sector) {
				realArray.Add(compass_null_value);
				imagArray.Add(compass_null_value);
			}
			for (double i = maxPh; i >= minPh; i -= 0.1) {
				var vec = new VectorPoint(maMax, i);
				realArray.Add(vec.Real);
				imagArray.Add((vec.Imag));
			}
			if (!sector) {
				var vec = new VectorPoint(maMin, phMin);
				realArray.Add(vec.Real);
				imagArray.Add(vec.Imag);
			}
			retArray.Add(realArray);
			retArray.Add(imagArray);
			return retArray;
		}

		/// <summary>
		/// Shared by all instances; UpdateBackground writes its warnings and the chosen phase
		/// reference here.
		/// </summary>
		static protected ILog Log = LogManager.GetLogger(typeof(VectorDisplay));
		#endregion
	}
}
