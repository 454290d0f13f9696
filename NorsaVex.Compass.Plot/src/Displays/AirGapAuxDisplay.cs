/*
 * Draws an auxiliary polar air-gap chart in which each overlay that passes its checks contributes
 * one point. The point sits at that overlay's angle, at a distance of the display radius minus its
 * value at the cursor. The constructor fixes a cloned scale axis whose upper bound becomes that
 * radius, and setting CursorPosition is what triggers a rebuild. Refresh builds a fresh chart
 * setup of curves and a matching list of data arrays: measured points, per-point label lines, a
 * closed outline (smoothed in compare mode) and limit circles. It then hands both to the driver
 * through SetupAuxiliaryAxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;

using ChartFX.WinForms;
using System.Drawing;

namespace NorsaVex.Compass.Plot.Displays {
    public class AirGapAuxDisplay : Display {
        /// <summary>
        /// Upper scale bound used when the given axis has no positive maximum.
        /// </summary>
        private const int defaultSize = 20;
        /// <summary>
        /// Data arrays for the driver, appended in step with the curves added to AuxSetup.Curves;
        /// keep that order when adding or removing a curve.
        /// </summary>
        private ArrayList xyPoints;
        /// <summary>
        /// Angle in degrees per overlay index; when empty, GetAngularPosition spaces overlays
        /// evenly instead.
        /// </summary>
        private double[] angularPositions;
        private PlotModel.XYPlotModes xyPlotMode;
        /// <summary>
        /// Multiplier on the source axis maximum, e.g. a maximum of 5 gives the display a 0..10
        /// scale.
        /// </summary>
        private const int scalingFactor = 2;   //should be property in axes
        private int axisIndex;

        #region "C( | } )'R'!"
        public AirGapAuxDisplay(ChartDriver auxChartDriver, IScalarData source, IXaxis xAxis,
            PlotModel.XYPlotModes plotMode, ArrayList commonAx, Hashtable data, double[] angPos, DateTime reqTime)
            : base(auxChartDriver, source, xAxis) {
            commonAxis = new ArrayList();
            // Only the first common axis is used, and it is cloned so the caller's axis keeps its
            // own range. The lower bound is forced to 0 and the upper bound is twice the source
            // maximum, or 20 when that maximum is not positive, so the clone always has a positive
            // span.
            if (commonAx != null && commonAx.Count > 0) {
                IYaxis yaxis = commonAx[0] as IYaxis;
                IYaxis clonedYaxis = new Yaxis();
                clonedYaxis.CopyFrom(yaxis);

                double max = (yaxis.Size.Max > 0) ? scalingFactor * yaxis.Size.Max : defaultSize;
                clonedYaxis.Size = new ScaleSize(0, max);
                commonAxis.Add(clonedYaxis);
            }

            if (auxChartDriver != null) auxChartDriver.Init();
            xyPlotMode = plotMode;
            overlays = data;
            angularPositions = angPos;
            requestTime = reqTime;
        }
        #endregion


        #region "Properties G;S"
        /// <summary>
        /// Write-only: each assignment rebuilds the whole chart for the new cursor X position.
        /// </summary>
        public double CursorPosition {
            set {
                Refresh(value);
            }
        }

        #endregion


        #region "Methods"
        /// <summary>
        /// Starts from an empty setup and data list on every call. Curves are added in this order:
        /// one scatter curve for the measured points, one line curve per point for its label
        /// marker, the outline curve, then up to five limit circles per overlay. Each curve takes a
        /// curveindex equal to the curve count before it is added.
        /// </summary>
        private void Refresh(double cursorPos) {
            xyPoints = new ArrayList();

            AuxSetup = new XYChartSetup(DisplayDriverType.EGT);

            // our plots
            ArrayList aX = new ArrayList();
            ArrayList aY = new ArrayList();
            ArrayList angles = new ArrayList();
            List<String> labels = new List<String>();

            // Compare mode with at least one overlay draws the outline as a curve through smoothed
            // points rather than as plain scatter points.
            bool compare2PrevCycles = (overlays.Count > 0 && xyPlotMode.Equals(PlotModel.XYPlotModes.Compare));

            double radius = GetRadius();

            Curve curve;

            #region "Data Markers"
            for (int i = 0; i < overlays.Count; i++) {
                double ang = GetAngularPosition(i);
                IDictionaryEnumerator entry = GetOverLayFromDisplayIndex(i);
                
                // An overlay contributes a point only if its units are loaded, it has data, it is
                // displayable and the cursor lies within its data X range.
                if (entry != null && ((IScalarPlot)entry.Value).Axis.Units.IsLoaded
                    && ((IScalarPlot)entry.Value).Data.Count > 0
                    && ((IScalarPlot)entry.Value).Displayable) {

                    if (cursorPos >= ((IScalarPlot)entry.Value).Data.MinX
                        && cursorPos <= ((IScalarPlot)entry.Value).Data.MaxX) {

                        #region "plot values"
                        IScalarPoint src = GetYValue(((IScalarPlot)entry.Value).Data, cursorPos); 

                        MeasurementValue nv = src.YLast;
                        // Invalid values and overlays with no known angle (NaN) are skipped, so
                        // aX, aY and angles stay the same length. The distance from the centre is
                        // radius minus the value: with radius 10 and a value of 3 the point sits
                        // at 7, so a larger value lands nearer the centre.
                        if (!nv.Invalid && !Double.IsNaN(ang)) {
                            PolarPoint p = new PolarPoint(
                                    MagnitudeAdjusted(radius - nv.Value), ang);

                            aX.Add(p.X);
                            aY.Add(p.Y);
                            angles.Add(ang);
                            labels.Add(Convert.ToString(i + 1));
                        }
                        #endregion
                    }
                }
            }


            // The scatter curve and its X/Y arrays are added only when at least one point exists,
            // keeping curves and data in step.
            if (aX.Count > 0 && aY.Count > 0) {
                curve = new Curve(new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.C1, 0) {
                    curveindex = AuxSetup.Curves.Count,
                    gallery = Gallery.Scatter,
                    markerShape = MarkerShape.Circle,
                    marker = 3 // square marker
                });

                AuxSetup.Curves.Add(curve);
                xyPoints.Add(aX);
                xyPoints.Add(aY);
            }
            #endregion


            #region "Data Labels"
            // One thick line curve per plotted point, coloured by its position i, fed with
            // whatever series GetMarker returns for that point's angle.
            for (int i = 0; i < angles.Count; i++) {
                curve = new Curve(new PlotSerieSettingEx(GetMeasurementColor(i), 0) {
                    curveindex = AuxSetup.Curves.Count,
                    gallery = Gallery.Lines,
                    lineWidth = 5
                });

                AuxSetup.Curves.Add(curve);

                foreach (IList plot in GetMarker(radius, (double)angles[i])) {
                    xyPoints.Add(plot);
                }
            }
            #endregion

            #region "Cursor Marker"
            curve = new Curve(new PlotSerieSettingEx(System.Drawing.Color.CadetBlue, 0) {
                curveindex = AuxSetup.Curves.Count,
                markerShape = MarkerShape.Circle, // it was just marker in ChartFx
                gallery = compare2PrevCycles?Gallery.Curve:Gallery.Scatter
            });

            AuxSetup.Curves.Add(curve);

            // aX and aY are rebound to the lists CreateSmoothPoints returns; the arrays already
            // added for the scatter curve stay referenced in xyPoints.
            if (compare2PrevCycles && aX.Count > 0) {
                ArrayList xNew;
                ArrayList yNew;
                CreateSmoothPoints(aX, aY, angles, out xNew, out yNew);
                aX = xNew;
                aY = yNew;
            }

            // Appending the first point again closes the outline. Everything below, including the
            // push to the driver, runs only when there is at least one point; otherwise the driver
            // is not updated on this call.
            if (aX.Count > 0 && aY.Count > 0) {
                aX.Add(aX[0]); // close polygon
                aY.Add(aY[0]); // close polygon

                xyPoints.Add(aX);
                xyPoints.Add(aY);
            #endregion


                for (int i = 0; i < overlays.Count; i++) {
                    IDictionaryEnumerator entry = GetOverLayFromDisplayIndex(i);
                    // Limit circles are drawn only for overlays that show limits and have exactly
                    // one limit set, with one curve per valid level.
                    if (entry != null && ((IScalarPlot)entry.Value).Axis.Units.IsLoaded 
                        && ((IScalarPlot)entry.Value).ShowLimits && ((IScalarPlot)entry.Value).Limits != null && ((IScalarPlot)entry.Value).Limits.Count == 1) {


                        #region "high high limits"

                        // Each limit becomes a circle radius the same way a data value becomes a
                        // point distance, radius minus the limit, so circles and points share one
                        // scale.
                        MeasurementValue mv = ((IScalarPlot)entry.Value).Limits[0].HighHigh;
                        if (!mv.Invalid) {
                            curve = new Curve(new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Danger, 0) {
                                curveindex = AuxSetup.Curves.Count,
                                markerShape = MarkerShape.Circle, // it was just marker in ChartFx
                                gallery = Gallery.Curve
                            });
                            AuxSetup.Curves.Add(curve);
                            foreach (IList al in GetLimitCircle(MagnitudeAdjusted(radius - ((IScalarPlot)entry.Value).Limits[0].HighHigh.Value))) {
                                xyPoints.Add(al);
                            }
                        }
                        #endregion


                        #region "high limits"

                        mv = ((IScalarPlot)entry.Value).Limits[0].High;
                        if (!mv.Invalid) {
                            curve = new Curve(new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Alert, 0) {
                                curveindex = AuxSetup.Curves.Count,
                                markerShape = MarkerShape.Circle, // it was just marker in ChartFx
                                gallery = Gallery.Curve
                            });
                            AuxSetup.Curves.Add(curve);
                            foreach (IList al in GetLimitCircle(MagnitudeAdjusted(radius - ((IScalarPlot)entry.Value).Limits[0].High.Value))) {
                                xyPoints.Add(al);
                            }
                        }
                        #endregion


                        #region "ref limits"

                        mv = ((IScalarPlot)entry.Value).Limits[0].RefValue;
                        if (!mv.Invalid) {
                            curve = new Curve(new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Ok, 0) {
                                curveindex = AuxSetup.Curves.Count,
                                markerShape = MarkerShape.Circle, // it was just marker in ChartFx
                                gallery = Gallery.Curve
                            });
                            AuxSetup.Curves.Add(curve);
                            foreach (IList al in GetLimitCircle(MagnitudeAdjusted(radius - ((IScalarPlot)entry.Value).Limits[0].RefValue.Value))) {
                                xyPoints.Add(al);
                            }
                        }
                        #endregion


                        #region "low limits"

                        mv = ((IScalarPlot)entry.Value).Limits[0].Low;
                        if (!mv.Invalid) {
                            curve = new Curve(new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Alert, 0) {
                                curveindex = AuxSetup.Curves.Count,
                                markerShape = MarkerShape.Circle, // it was just marker in ChartFx
                                gallery = Gallery.Curve
                            });
                            AuxSetup.Curves.Add(curve);
                            foreach (IList al in GetLimitCircle(MagnitudeAdjusted(radius - ((IScalarPlot)entry.Value).Limits[0].Low.Value))) {
                                xyPoints.Add(al);
                            }
                        }
                        #endregion


                        #region "low low limits"

                        mv = ((IScalarPlot)entry.Value).Limits[0].LowLow;
                        if (!mv.Invalid) {
                            curve = new Curve(new PlotSerieSettingEx(NorsaVex.Compass.CompassColor.Danger, 0) {
                                curveindex = AuxSetup.Curves.Count,
                                markerShape = MarkerShape.Circle, // it was just marker in ChartFx
                                gallery = Gallery.Curve
                            });
                            AuxSetup.Curves.Add(curve);
                            foreach (IList al in GetLimitCircle(MagnitudeAdjusted(radius - ((IScalarPlot)entry.Value).Limits[0].LowLow.Value))) {
                                xyPoints.Add(al);
                            }
                        }
                        #endregion
                    }
                }

                // SetupAuxiliaryAxes assigns and loads the setup before the data array is assigned
                // and the X axis is reformatted.
                if (driver != null) {
                    SetupAuxiliaryAxes();
                    driver.PlotdataArray = xyPoints;
                    driver.ReformatXaxis();
                }
            }
        }

        /// <summary>
        /// Equals the upper bound set in the constructor, so a source maximum of 5 gives a radius
        /// of 10; 0 when no common axis was given.
        /// </summary>
        private double GetRadius() {
            return (commonAxis.Count > 0) ? (commonAxis[0] as IYaxis).Size.Max : 0;
        }

        /// <summary>
        /// Clones the display axis into a YaxisEGT and uses it both as the horizontal axis and as a
        /// Y axis of AuxSetup. It sets title slot 1 from the source axis caption, and only then
        /// assigns and loads the setup on the driver. Does nothing without a common axis or a
        /// driver.
        /// </summary>
        private void SetupAuxiliaryAxes() {
            if (commonAxis.Count > 0 && driver != null) {
                IYaxis yaxis = commonAxis[0] as IYaxis;
                IYaxis clonedYaxis = new YaxisEGT();
                clonedYaxis.CopyFrom(yaxis);
                driver.SetTitleSettings(1, new TitleSettings(new Font("Tahoma", 8),
                    Color.FromKnownColor(KnownColor.Black), DockArea.Bottom,
                    StringAlignment.Near, StringAlignment.Center));
                if (yaxis != null) driver.SetPlotTitle(1, yaxis.CaptionText);

                ((XYChartSetup)AuxSetup).HorisontalAxis = clonedYaxis;

                AuxSetup.yaxes.Add(clonedYaxis);

                driver.Setup = AuxSetup;

                driver.LoadSetup();
            }
        }


        /// <summary>
        /// Linearly maps a value from the axis range [Min, Max] onto [0, Max] and clamps negatives
        /// to 0, so a point or circle never crosses the centre. With the constructor's 0 lower
        /// bound it reduces to a clamp: with Max 10, a magnitude of 7 gives 7 and a magnitude of -2
        /// gives 0. It reads commonAxis[0] without checking, so a common axis must exist.
        /// </summary>
        private double MagnitudeAdjusted(double magnitude) {
            ScaleSize scale = new ScaleSize((commonAxis[0] as IYaxis).Size.Min,
                    (commonAxis[0] as IYaxis).Size.Max);

            return Math.Max(scale.Max * (magnitude - scale.Min) / (scale.Max - scale.Min), 0);
        }

        /**
         * Get the angular position of the overlay, 
         * when the magnitude is with respect to the reference sensor.
         * Not with reference to the previous sensor.
         */
        private double GetAngularPosition(int index) {
            // Without explicit positions, overlays are spread evenly over 360 degrees by index:
            // with 4 visible overlays, index 1 gives 90. With explicit positions, an index past
            // the end of the array returns NaN, which makes Refresh skip that overlay.
            if (angularPositions.Length == 0) {
                return (index * 360) / VisibleOverlayCount;
            } else {
                if (index < angularPositions.Length)
                    return angularPositions[index];
                else
                    return Double.NaN;
            }
        }
        #endregion
    }
}
