/*
 * Holds a set of scalar measurement overlays, keyed by measurement, and turns them into chart
 * data, cursor readouts and limit feedback. Readout methods find an overlay's value at an x
 * position through the base GetYValue, or through MachineStateDisplayHelper for machine-state
 * axes. GetValueIndex ranks that value against the overlay's limits into a slot of the colors
 * list, and GetLimitValueAlgorithm uses that slot to place the readout among the limit rows. The
 * y-axis helpers merge axes that share category and unit into commonAxis/definedAxis, and the
 * Set*Limits methods add limit lines to MainSetup, which must be assigned first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;

namespace NorsaVex.Compass.Plot.Displays {
  public class Display: DisplayBase {
    /// <summary>The value of a point that is not drawn.</summary>
    protected const double compass_null_value = 1e108;

    #region Private Members

    /// <summary>
    /// Display number of the overlay that GetValueIndex classifies. Only GetLimitValueAlgorithm
    /// sets it, to each index it visits before calling GetValueIndex, so a direct GetPinColor call
    /// uses whatever index was last visited (0 at start).
    /// </summary>
    private int measIndex;

    #endregion

    #region Protected Members

    /// <summary>
    ///  Overlay points
    /// </summary>
    protected ArrayList overlayPoints;

    /// <summary>
    ///  Defined axis used for overlay scaling
    /// </summary>
    protected ArrayList commonAxis;

    /// <summary>
    ///  A mapping between assigned values on a yaxis and single yaxis on chartfx
    /// </summary>
    protected SortedList definedAxis;

    /// <summary>
    ///  Defines the reference to use
    /// </summary>
    protected IScalarReference reference;

    /// <summary>
    ///  The index to be used for assigning overlay to chart by default used or both chartPf or scope
    /// </summary>
    protected int chartAxis;

    protected int plotserie;

    /// <summary>
    ///  Hold the last constant lines added
    /// </summary>
    protected int clines;
    protected IZaxis zAxis;

    /// <summary>
    /// Set*Limits and SetupYAxes append to this setup's lines and yaxes without creating it, so it
    /// must be assigned before they run.
    /// </summary>
    protected ChartSetup MainSetup;
    protected ChartSetup AuxSetup;
    /// <summary>
    /// Indexed by GetValueIndex: 0 danger high, 1 alert high, 2 reference reached, 3 normal, 4 no
    /// valid value (gray), 5 alert low, 6 danger low. The seven entries must stay in step with
    /// those return values.
    /// </summary>
    protected List<Color> colors = new List<Color> { CompassColor.Danger, CompassColor.Alert, CompassColor.Ok, CompassColor.Ok, Color.Gray, CompassColor.Alert, CompassColor.Danger };

    #endregion

    #region Initializations

    /// <summary>
    /// ChartInitialize creates the overlay table and point list right after the base constructor,
    /// so overlay methods work at once; commonAxis and definedAxis are not created here.
    /// </summary>
    public Display(ChartDriver driver, IScalarData source, IXaxis xAxis): base(driver, source, xAxis) {
      ChartInitialize();
    }

    #endregion

    #region Public Members (Methods / Properties / Sub)

    /// <summary>
    /// The selection is always cut from CILsource, not from the current source, so zooming out
    /// again is possible after zooming in.
    /// </summary>
    public void Zoom(double from, double to) {
      XFrom = from;
      XTo = to;
      this.source = GetSelection(from, to, CILsource);
    }

    /// <summary>
    /// A key that is already present is ignored; the first overlay added for it stays.
    /// </summary>
    public void OverlayAdd(object key, IScalarPlot ovl) {
      if (!overlays.Contains(key)) {
        overlays.Add(key, ovl);
      }
    }

    /// <summary>
    /// Returns null for an unknown key instead of throwing.
    /// </summary>
    public IScalarPlot OverlayGet(object key) {
      if (overlays.Contains(key)) {
        return (IScalarPlot) overlays[key];
      }

      return null;
    }

    public void OverlayRemove(object key) {
      if (overlays.Contains(key)) {
        overlays.Remove(key);
      }
    }

    public IZaxis ZAxis {
      get => zAxis;
      set => zAxis = value;
    }

    /// <summary>
    /// Overlays are keyed by measurement, so the axis comes straight from the matching overlay, or
    /// null if the measurement has none.
    /// </summary>
    public virtual IYaxis GetYAxis(ITreeElement measurement) {
      if (overlays.Contains(measurement)) {
        return ((IScalarPlot) overlays[measurement]).Axis;  
      }

      return null;
    }

    /// <summary>
    /// Return axis label values for a given x value position.
    /// key = axisLabel, value = y
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public virtual SortedList GetOverlayValues(double index) {
      // Keys are axis display numbers and SortedList.Add throws on a duplicate key, so two visible
      // overlays with the same DisplayNumber make this throw. Hidden axes are left out.
      SortedList coll = new SortedList();
      // CursorString is a value type, so reusing this one local for several entries stores
      // independent copies.
      CursorString cs;

      foreach (IScalarPlot ovl in overlays.Values) {
        if (ovl.Axis.Visible) {
          if (ovl.Axis.Meas.IsProfile) {
            // A profile measurement can only be read against an RPM horizontal axis; otherwise a
            // fixed text is shown and the later checks are skipped.
            if (XAxis.YAxisHorizontal == null || !(XAxis.YAxisHorizontal is YaxisRPM)) {
              cs.col  = ovl.Axis.CurveColor;
              cs.text = TextRepository.Instance.GetText("Plot.NoTimebasedProfile.Text");
              coll.Add(ovl.Axis.DisplayNumber, cs);

              continue;
            }
          }

          // Empty data, a position outside MinX..MaxX, a non-displayable overlay or an
          // EmptyCollection all give the no-data text in the curve colour.
          if (ovl.Data.Count == 0 || (index < ovl.Data.MinX || index > ovl.Data.MaxX) || !ovl.Displayable || ovl.Data is EmptyCollection) { // No data in measurement or Xposition is outside the bounds of the datacollection
            cs.col  = ovl.Axis.CurveColor;
            cs.text = TextRepository.Instance.GetText("Plot.NoData.Text");
            coll.Add(ovl.Axis.DisplayNumber, cs);
          } else if (!ovl.Axis.Meas.IsProfile && ovl.SelectorNode != null && ovl.SelectorNode.MeasType.IsProfile) {
            cs.col  = ovl.Axis.CurveColor;
            cs.text = TextRepository.Instance.GetText("Plot.SelectNotRpm.Text");
            coll.Add(ovl.Axis.DisplayNumber, cs);
          } else if (ovl.Axis.GetType() == typeof(YaxisMS)) {
            // Machine-state axes are read through MachineStateDisplayHelper, which uses the
            // request time and plot steps; other axes use the base GetYValue.
            MachineStateDisplayHelper msDisplayHelper = new MachineStateDisplayHelper(XAxis, RequestTime, plotsteps);
            coll.Add(ovl.Axis.DisplayNumber, ovl.Axis.GetCursorReadOut(msDisplayHelper.GetYValue(ovl.Data, index)));
          } else {
            coll.Add(ovl.Axis.DisplayNumber, ovl.Axis.GetCursorReadOut(this.GetYValue(ovl.Data, index)));
          }
        }
      }

      return coll;
    }

    public override CursorString GetValueFromPosition(ITreeElement measurement, double index) {
      IScalarPlot ovl;
      CursorString cs;
      // Unlike GetOverlayValues, this looks up one measurement and returns an empty readout for a
      // null or unknown one, with no visibility check.
      if (measurement == null || !overlays.ContainsKey(measurement)) {
        return new CursorString();
      }

      ovl = overlays[measurement] as IScalarPlot;
      if (ovl.Axis.Meas.IsProfile) {
        if (XAxis.YAxisHorizontal == null || !(XAxis.YAxisHorizontal is YaxisRPM)) {
          return new CursorString();
        }
      }

      if (ovl.Data.Count == 0 || (index < ovl.Data.MinX || index > ovl.Data.MaxX) || !ovl.Displayable || ovl.Data is EmptyCollection) {
        // No data in measurement or Xposition is outside the bounds of the datacollection
        if (ovl.Data.Count == 0 && ovl.Axis.GetType() == typeof(YaxisMS) && !ovl.Axis.Visible) {
          return new CursorString { text = ((YaxisMS) ovl.Axis).Labels[5] as string };
        }

        return new CursorString();
      } else if (!ovl.Axis.Meas.IsProfile && ovl.SelectorNode != null && ovl.SelectorNode.MeasType.IsProfile) {
        return new CursorString();
      } else if (ovl.Axis.GetType() == typeof(YaxisMS)) {
        MachineStateDisplayHelper msDisplayHelper = new MachineStateDisplayHelper(XAxis, RequestTime, plotsteps);
        return ovl.Axis.GetCursorReadOut(msDisplayHelper.GetYValue(ovl.Data, index));
      } else {

        return ovl.Axis.GetCursorReadOut(this.GetYValue(ovl.Data, index));
      }
    }

    /// <summary>
    /// clear labels from chart - only used when mouse is not over the chart
    /// </summary>
    public void HideDataLabels() {
      // Clears the text of every plot point on series 0 of the auxiliary chart, one point per x
      // plot point.
      driver.AuxDriver.HideDataPointLabels();
      for (int i = 0; i < xAxis.PlotPoints; i++)
        driver.AuxDriver.SetDataPointLabels(0, i, "");
    }

    public void SetDataLabels() {
      // Labels are shown only when every overlay is displayable; with no overlays they are shown.
      bool showLabels = true;
      foreach (object obj in overlays.Values) {
        if (! (((IScalarPlot) obj).Displayable)) {
          showLabels = false;
          break;
        }
      }

      if (showLabels) {
        SetLabels();
      } else {
        HideDataLabels();
      }
    }

    private void SetLabels() {
      driver.AuxDriver.SetPointLabels();

      int counter = 0;
      if (xAxis.PlotPoints > 0) {
        // Labels every jump-th point. With 100 plot points jump is 5, giving labels at points 5,
        // 10, …, 95. With fewer than 20 points jump is 0, target stays 0 and only point 0 is
        // labelled.
        int jump   = xAxis.PlotPoints / 20;
        int target = jump;

        for (; counter < xAxis.PlotPoints; counter++) {
          // The x label must convert to a number; it is floored, so 12.7 is shown as 12.
          var value = Math.Floor(Convert.ToDouble(GetXLabel(counter)));
          string date  = value.ToString();
          if (counter == target) {
            driver.AuxDriver.SetDataPointLabels(0, counter, date);
            target = jump + counter;
          } else {
            driver.AuxDriver.SetDataPointLabels(0, counter, "");
          }
        }
      }
    }

    /// <summary>
    /// Return axis label values for a given x value position.
    /// key = axisLabel, value = y
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public virtual SortedList GetOverlayValuesWU(double index) {
      // Returns plain strings keyed by display number and, unlike GetOverlayValues, includes
      // hidden axes and does not test for EmptyCollection; every failing check gives the
      // invalid-value text.
      SortedList coll = new SortedList();
      string     value = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
      foreach (IScalarPlot ovl in overlays.Values) {
        if (ovl.Axis.Meas.IsProfile && (XAxis.YAxisHorizontal == null || !(XAxis.YAxisHorizontal is YaxisRPM))) {
          value = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
        } else if (ovl.Data.Count == 0 || (index < ovl.Data.MinX || index > ovl.Data.MaxX) || !ovl.Displayable) { // No data in measurement or Xposition is outside the bounds of the datacollection
          value = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
        } else if (!ovl.Axis.Meas.IsProfile && ovl.SelectorNode != null && ovl.SelectorNode.MeasType.IsProfile) {
          value = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
        } else {
          IScalarPoint p;
          if (ovl.Axis.GetType() == typeof(YaxisMS)) {
            MachineStateDisplayHelper msDisplayHelper = new MachineStateDisplayHelper(XAxis, RequestTime, plotsteps);
            p = msDisplayHelper.GetYValue(ovl.Data, index);
          } else {
            p = this.GetYValue(ovl.Data, index);
          }

          // When min and max are both invalid the last value is shown. Differing min and max are
          // shown as "min;max", for example 2 and 5 give "2;5". Equal min and max give the last
          // value, or min if last is invalid.
          if (p.YMin.Invalid && p.YMax.Invalid) {
            value = p.YLast.ToString();
          } else if (p.YMin != p.YMax) {
            value = string.Format("{0};{1}", Convert.ToString(p.YMin.Value), Convert.ToString(p.YMax.Value));
          } else {
            if (p.YLast.Invalid) {
              value = Convert.ToString(p.YMin.Value);
            } else {
              value = Convert.ToString(p.YLast.Value);
            }
          }
        }

        coll.Add(ovl.Axis.DisplayNumber, value);
      }

      return coll;
    }

    public virtual int GetValueIndex(double position) {
      IScalarPoint currentPoint;
      // Classifies the overlay at display number measIndex; if none is visible there, the result
      // is 3 (normal).
      IDictionaryEnumerator ovl = GetOverLayFromDisplayIndex(measIndex);
      if (ovl != null) {
        ScalarPlot currentMeas     = ovl.Value as ScalarPlot;
        ILimits    limits = ((IScalarPlot) ovl.Value).Limits;
        IScalarPoint p        = this.GetYValue(currentMeas.Data, position);

        // A point with no valid value at all maps to the gray slot before limits are looked at.
        if (p.YLast.Invalid && p.YMax.Invalid && p.YMin.Invalid) {
          return 4; //grey
        }


        if (limits != null) {
          // With a reference measurement, the limit curve spans the horizontal axis size instead
          // of the data's x range.
          double dataMaxX = currentMeas.Axis.Units.ReferenceMeasurement != null ? XAxis.YAxisHorizontal.Size.Max : currentMeas.Data.MaxX;
          double dataMinX = currentMeas.Axis.Units.ReferenceMeasurement != null ? XAxis.YAxisHorizontal.Size.Min : currentMeas.Data.MinX;
          LimitComputer lc = new LimitComputer(limits, plotresolution, dataMinX, dataMaxX);
          // With at most one limit set, the constant HighHigh from limits[0] is used; with more,
          // the danger-high curve is sampled at this position. The test holds when YMax is at or
          // above the limit, because Max then returns YMax itself.
          currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].HighHigh, limits[0].HighHigh, limits[0].HighHigh) : this.GetYValue(lc.DangerHighPoints(), position);
          if (!currentPoint.YMin.Invalid && p.YMax == MeasurementValue.Max(p.YMax, currentPoint.YMin)) {
            return 0; //red
          }


          // Checks run in the order danger high, danger low, alert high, alert low, reference, and
          // the first match wins. Example: HighHigh 10, LowLow 1, High 8, Low 2, YMin and YMax 9
          // fail both danger tests and the alert-low test, then hit alert high and return 1.
          currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].LowLow, limits[0].LowLow, limits[0].LowLow) : this.GetYValue(lc.DangerLowPoints(), position);
          if (!currentPoint.YMax.Invalid && p.YMin == MeasurementValue.Min(p.YMin, currentPoint.YMax)) {
            return 6; //red
          }


          currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].High, limits[0].High, limits[0].High) : this.GetYValue(lc.AlertHighPoints(), position);
          if (!currentPoint.YMin.Invalid && p.YMax == MeasurementValue.Max(p.YMax, currentPoint.YMin)) {
            return 1; //alert
          }


          currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].Low, limits[0].Low, limits[0].Low) : this.GetYValue(lc.AlertLowPoints(), position);
          if (!currentPoint.YMax.Invalid && p.YMin == MeasurementValue.Min(p.YMin, currentPoint.YMax)) {
            return 5;
          }


          currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].RefValue, limits[0].RefValue, limits[0].RefValue) : this.GetYValue(lc.ReferencePoints(), position);
          if (!currentPoint.YMin.Invalid && p.YMax == MeasurementValue.Max(p.YMax, currentPoint.YMin)) {
            return 2; //green
          }
          // Limits exist but none was reached, so the value is normal.
          return 3;
        }
      }
      return 3; //green
    }

    public virtual Color GetPinColor(double position) {
      return colors[GetValueIndex(position)];
    }

    /// <summary>
    /// Returns the string to be used in the cursor readout
    /// Only first value returned in readout label
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public virtual SortedList GetLimitValues(double position) {
      // Only display number 0 is reported.
      return GetLimitValueAlgorithm(position, 1);
    }

    protected SortedList GetLimitValueAlgorithm(double position, int measCount) {
      SortedList coll = new SortedList();
      // tmp holds the measured readout and csv each limit readout. Keys come from a running
      // counter, so rows read top to bottom.
      CursorString tmp = default(CursorString);
      CursorString csv = default(CursorString);
      IScalarPoint currentPoint;
      int counter = 0;

      // measIndex is set before GetValueIndex runs, so the classification refers to the same
      // overlay as the rows built here.
      for (int index = 0; index < measCount; index++) {
        measIndex = index;
        IDictionaryEnumerator ovl = GetOverLayFromDisplayIndex(index);
        if (ovl != null) {
          ScalarPlot currentMeas     = ovl.Value as ScalarPlot;
          ILimits    limits = ((IScalarPlot) ovl.Value).Limits;
          if (currentMeas.Data.Count == 0 || (position < currentMeas.Data.MinX || position > currentMeas.Data.MaxX) || !currentMeas.Displayable) {
            // No data in measurement or Xposition is outside the bounds of the datacollection
            tmp.col  = currentMeas.Axis.CurveColor;
            tmp.text = TextRepository.Instance.GetText("Plot.NoData.Text");
          } else {
            tmp     = currentMeas.Axis.GetCursorReadOut(this.GetYValue(currentMeas.Data, position));
            // A real value is always shown in C1, whatever the curve colour.
            tmp.col = CompassColor.C1;
          }

          // Without limits nothing, not even the measured value, is added for this overlay.
          if (limits != null) {
            double dataMaxX = currentMeas.Axis.Units.ReferenceMeasurement != null ? XAxis.YAxisHorizontal.Size.Max : currentMeas.Data.MaxX;
            double dataMinX = currentMeas.Axis.Units.ReferenceMeasurement != null ? XAxis.YAxisHorizontal.Size.Min : currentMeas.Data.MinX;
            LimitComputer lc    = new LimitComputer(limits, plotresolution, dataMinX, dataMaxX);
            int           valIdx  = GetValueIndex(position);
            bool          found   = false;
            // Limit rows run from danger high down to danger low, and tmp is placed next to the
            // limit it crossed. Example: all five limits valid and slot 1 gives danger high,
            // value, alert high, reference, alert low, danger low, six rows.
            currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].HighHigh, limits[0].HighHigh, limits[0].HighHigh) : this.GetYValue(lc.DangerHighPoints(), position);
            if (!currentPoint.YMin.Invalid && !currentPoint.YMax.Invalid) {
              csv = currentMeas.Axis.GetCursorReadOut(currentPoint);
              csv.col = CompassColor.Danger;
              if (valIdx == 0) {
                coll.Add(counter++, tmp); //danger high
                found = true;
              }

              coll.Add(counter++, csv);
            }

            currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].High, limits[0].High, limits[0].High) : this.GetYValue(lc.AlertHighPoints(), position);
            if (!currentPoint.YMin.Invalid && !currentPoint.YMax.Invalid) {
              csv = currentMeas.Axis.GetCursorReadOut(currentPoint);
              csv.col = CompassColor.Alert;
              if (valIdx == 1) {
                coll.Add(counter++, tmp); //alert high
                found = true;
              }

              coll.Add(counter++, csv);
            }

            currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].RefValue, limits[0].RefValue, limits[0].RefValue) : this.GetYValue(lc.ReferencePoints(), position);
            if (!currentPoint.YMin.Invalid && !currentPoint.YMax.Invalid) {
              csv = currentMeas.Axis.GetCursorReadOut(currentPoint);
              csv.col = CompassColor.Ok;
              // At or above the reference, the value goes above the reference row; for normal or
              // gray (3 or 4) it goes below.
              if (valIdx == 2) {
                coll.Add(counter++, tmp); //reference level
                coll.Add(counter++, csv);
                found = true;
              } else if (valIdx == 3 || valIdx == 4) { //normal or no relevant limits
                coll.Add(counter++, csv);
                coll.Add(counter++, tmp);
                found = true;
              } else {
                coll.Add(counter++, csv);
              }
            } else {
              // With no valid reference row, a value not yet placed and not below a low limit
              // (slot under 5) takes the reference row's place.
              if (found == false && valIdx < 5) {
                coll.Add(counter++, tmp); //still nothing found so show normal!!
              }
            }

            currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].Low, limits[0].Low, limits[0].Low) : this.GetYValue(lc.AlertLowPoints(), position);
            if (!currentPoint.YMin.Invalid && !currentPoint.YMax.Invalid) {
              csv = currentMeas.Axis.GetCursorReadOut(currentPoint);
              csv.col = CompassColor.Alert;
              coll.Add(counter++, csv);
              if (valIdx == 5) {
                coll.Add(counter++, tmp); //alert low
              }
            }

            currentPoint = limits.Count <= 1 ? new DefaultScalarPoint(position, limits[0].LowLow, limits[0].LowLow, limits[0].LowLow) : this.GetYValue(lc.DangerLowPoints(), position);
            if (!currentPoint.YMin.Invalid && !currentPoint.YMax.Invalid) {
              csv = currentMeas.Axis.GetCursorReadOut(currentPoint);
              csv.col = CompassColor.Danger;
              coll.Add(counter++, csv);
              if (valIdx == 6) {
                coll.Add(counter++, tmp); //danger low
              }
            }

            // Pads with empty C1 rows until the counter reaches 6, so one overlay yields at least
            // six rows; later overlays whose counter is already 6 or more get no padding.
            for (int ctr = counter; ctr < 6; ctr++) {
              csv.text = "";
              csv.col  = CompassColor.C1;
              coll.Add(counter++, csv);
            }
          }
        }
      }

      return coll;
    }

    #endregion

    #region Protected Members (Init, Others)

    protected void SetScalarLimits(ILimits limit, IYaxis axis, int axisIndex) {
      // Range checks use the common axis at axisIndex when one exists, else the overlay's own
      // axis. Only the first limit set is drawn, and each value is cast to float before comparing.
      IYaxis assigned = commonAxis.Count > axisIndex ? (IYaxis) commonAxis[axisIndex] : axis;
      // A limit outside the assigned axis range, for example HighHigh 12 on a 0..10 axis, gets no
      // line.
      if (!limit[0].HighHigh.Invalid && (float) limit[0].HighHigh <= assigned.Size.Max && (float) limit[0].HighHigh >= assigned.Size.Min) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Danger, Convert.ToDouble((float) limit[0].HighHigh)));
        MainSetup.lines.Add(l);
      }
      if (!limit[0].High.Invalid && (float) limit[0].High <= assigned.Size.Max && (float) limit[0].High >= assigned.Size.Min) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Alert, Convert.ToDouble((float) limit[0].High)));
        MainSetup.lines.Add(l);
      }
      if (!limit[0].RefValue.Invalid && (float) limit[0].RefValue <= assigned.Size.Max && (float) limit[0].RefValue >= assigned.Size.Min) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Ok, Convert.ToDouble((float) limit[0].RefValue)));
        MainSetup.lines.Add(l);
      }
      if (!limit[0].Low.Invalid && (float) limit[0].Low <= assigned.Size.Max && (float) limit[0].Low >= assigned.Size.Min) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Alert, Convert.ToDouble((float) limit[0].Low)));
        MainSetup.lines.Add(l);
      }
      if (!limit[0].LowLow.Invalid && (float) limit[0].LowLow <= assigned.Size.Max && (float) limit[0].LowLow >= assigned.Size.Min) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Danger, Convert.ToDouble((float) limit[0].LowLow)));
        MainSetup.lines.Add(l);
      }
    }

    protected void SetDigitalLimits(ILimits limit, IYaxis axis, int axisIndex) {
      if (!limit[0].HighHigh.Invalid) {
        // The rounded limit is read as a bit mask. HighHigh 5 sets bits 1 and 4 and adds danger
        // lines at 1.05 and 2.95.
        int value = (int) Math.Round((float) limit[0].HighHigh);
        if ((value & 0x1) == 0x1) {
          Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Danger, 1.05));
          MainSetup.lines.Add(l);
        }
        if ((value & 0x2) == 0x2) {
          Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Danger, 2.05));
          MainSetup.lines.Add(l);
        }
        if ((value & 0x4) == 0x4) {
          Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Danger, 2.95));
          MainSetup.lines.Add(l);
        }
      }
      if (!limit[0].High.Invalid) {
        // Alert lines use the same bits at 1.10, 1.95 and 2.90, heights distinct from the danger
        // lines.
        int value = (int) Math.Round((float) limit[0].High);
        if ((value & 0x1) == 0x1) {
          Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Alert, 1.10));
          MainSetup.lines.Add(l);
        }
        if ((value & 0x2) == 0x2) {
          Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Alert, 1.95));
          MainSetup.lines.Add(l);
        }
        if ((value & 0x4) == 0x4) {
          Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Alert, 2.90));
          MainSetup.lines.Add(l);
        }
      }
    }

    protected void SetLogicLimits(ILimits limit, IYaxis axis, int axisIndex) {
      // A trip relay gets a danger line at 0.95 and an alert relay an alert line there; trip relay
      // is checked first, so only one line is added.
      if (axis.Units.IsTripRelay) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Danger, 0.95));
        MainSetup.lines.Add(l);
      } else if (axis.Units.IsAlertRelay) {
        Line l = new Line(new ConstantYLineSetting(axisIndex, axis.DisplayNumber, true, CompassColor.Alert, 0.95));
        MainSetup.lines.Add(l);
      }
    }

    /// <summary>
    /// Creates a triangle marker dimension (2,1)
    /// </summary>
    /// <param name="radius"></param>
    /// <param name="angle"></param>
    /// <returns></returns>
    protected IList GetMarker(double radius, double angle) {
      // Returns a two-element list, the x list then the y list, each holding two points at the
      // given radius placed at the marker angle minus 2 and plus 2, in the degree units of PH.
      IList returner = new ArrayList();
      IList markerX = new ArrayList();
      IList markerY = new ArrayList();

      // For a positive radius PH is 0, so the points sit directly around the given angle.
      CartesianPoint pos = new CartesianPoint(radius, 0);

      PolarPoint topPoint = new PolarPoint(pos.R, pos.PH + angle - 2);
      markerX.Add(topPoint.X);
      markerY.Add(topPoint.Y);
      PolarPoint rightPoint = new PolarPoint(pos.R, pos.PH + angle + 2);
      markerX.Add(rightPoint.X);
      markerY.Add(rightPoint.Y);

      returner.Add(markerX);
      returner.Add(markerY);

      return returner;
    }

    protected bool IsPlotVisible(ITreeElement element) {
      // A measurement with no matching ShowMeasurement entry counts as visible; the first entry
      // with the same PlotKey decides.
      ShowMeasurement[] showMeas = driver.Settings.ShowMeasurements;
      bool returner = true;
      foreach (ShowMeasurement show in showMeas) {
        if (show.Measurement.PlotKey == element.PlotKey) {
          returner = show.Visible;
          break;
        }
      }
      return returner;
    }

    protected static IList GetLimitCircle(double limit) {
      IList returner = new ArrayList();
      IList markerX = new ArrayList();
      IList markerY = new ArrayList();

      // Steps one unit at a time from 0 through 360 inclusive, giving 361 points, so the list ends
      // one full turn after where it starts.
      for (double i = 0; i <= 360; i ++) {
        PolarPoint point = new PolarPoint(limit, i);
        markerX.Add(point.X);
        markerY.Add(point.Y);
      }

      returner.Add(markerX);
      returner.Add(markerY);

      return returner;
    }

    /// <summary>
    /// Converts real/imaginary parts into a magnitude and an angle in degrees. A negative real part
    /// adds 180, so -1,0 gives angle 180 and results fall in -90..270.
    /// </summary>
    protected class CartesianPoint {
      private double r;
      private double ph;

      public CartesianPoint(double real, double imag) {
        r = Math.Sqrt(real * real + imag * imag);
        ph = (Math.Atan(imag / real) * 180 / Math.PI);
        if (real < 0) {
          ph += 180;
        }
      }

      public double R {
        get => r;
      }

      public double PH {
        get => ph;
      }
    }

    /// <summary>
    /// Keyed by measurement (ITreeElement) and holding IScalarPlot values. Hashtable order is not
    /// defined, so searches by display number return the first match in hash order.
    /// </summary>
    protected Hashtable overlays {
      get => _overlays;
      set => _overlays = value;
    }

    private Hashtable _overlays;

    protected void ChartInitialize() {
      overlays = new Hashtable();
      overlayPoints      = new ArrayList();
      overlayPoints.Clear();
    }
    
    /// <summary>
    /// Entry 0 is the x labels for the current source, and each following entry is one
    /// overlayPoints list in its order, so chart series i comes from overlayPoints[i-1].
    /// </summary>
    internal override IList chartFXData {
      get {
        ArrayList returner = new ArrayList();
        returner.Add(XAxis.GetXLabels(source));
        
        foreach (IList timeStepData in overlayPoints) {
          returner.Add(timeStepData);
        }
        
        return returner;
      }
    }

    /// <summary>
    /// Returns the y axis index assigned to a given y axis for a given display
    /// </summary>
    /// <param name="yaxis"></param>
    /// <returns></returns>
    protected int GetAxisIndex(IYaxis yaxis) {
      // An axis with the same category and extended unit text as a defined one shares its chart
      // y-axis. Otherwise chartAxis is returned and then incremented, so every unmatched call
      // allocates a new index until the axis is registered in definedAxis.
      IDictionaryEnumerator enumerator = definedAxis.GetEnumerator();
      while (enumerator.MoveNext()) {
        if (yaxis.Meas.Category == ((IYaxis) enumerator.Value).Meas.Category && yaxis.UnitTextExtended == ((IYaxis) enumerator.Value).UnitTextExtended) {
          return ((IYaxis) enumerator.Value).PreferedChartYaxis;
        }
      }
      return chartAxis++;
    }

    /// <summary>
    /// Where defines it in the yaxis collection
    /// </summary>
    /// <param name="yaxis"></param>
    protected void DefineOverlayChartYaxis(IYaxis yaxis) {

      // The first axis with a new PreferedChartYaxis is appended to commonAxis, and the entry at
      // PreferedChartIndex is then mapped, so that index must point at the slot just filled.
      if (!definedAxis.ContainsKey(yaxis.PreferedChartYaxis)) {
        commonAxis.Add(yaxis);
        definedAxis.Add(yaxis.PreferedChartYaxis, commonAxis[yaxis.PreferedChartIndex]);
      }
      IYaxis setValue = (IYaxis) commonAxis[yaxis.PreferedChartIndex];
      // Widens the common axis to cover both ranges; common 0..10 plus new -5..4 gives -5..10.
      setValue.Size                                          = new ScaleSize(Math.Min(setValue.Size.Min, yaxis.Size.Min), Math.Max(setValue.Size.Max, yaxis.Size.Max));
      // Math.Min and Math.Max return NaN when either range bound is NaN, so that case falls back
      // to a 1..1 scale.
      if (double.IsNaN(setValue.Size.Min) || double.IsNaN(setValue.Size.Max)) {
        setValue.Size = new ScaleSize(1, 1);
      }
    }

    /// <summary>
    /// Returns the enumerator positioned on the first visible overlay with this display number, for
    /// callers to read .Value, or null. Changing overlays makes a returned enumerator unusable.
    /// </summary>
    public virtual IDictionaryEnumerator GetOverLayFromDisplayIndex(int index) {
      IDictionaryEnumerator enumerator = overlays.GetEnumerator();
      enumerator.Reset();
      while (enumerator.MoveNext()) {
        IScalarPlot overlay = (IScalarPlot) enumerator.Value;
        if (overlay.Axis.DisplayNumber == index && overlay.Axis.Visible) {
          return enumerator;
        }
      }
      return null;
    }

    protected void SetupYAxes(SortedList definedAxis) {
      // Axes are added in SortedList key order (ascending PreferedChartYaxis), and axes whose
      // units are not loaded are left out.
      IDictionaryEnumerator enumerator = definedAxis.GetEnumerator();
      while (enumerator.MoveNext()) {
        if (((IYaxis) enumerator.Value).Units.IsLoaded) {
          MainSetup.yaxes.Add((IYaxis) enumerator.Value);
        }
      }
    }

    protected int VisibleOverlayCount {
      get {
        int count = 0;
        // Only display numbers 0 to overlays.Count-1 are probed; three overlays numbered 0, 1 and
        // 5 count as 2.
        for (int i = 0; i < overlays.Count; i++) {
          if (GetOverLayFromDisplayIndex(i) != null) {
            count ++;
          }
        }
        return count;
      }
    }

    #endregion
  }
}
