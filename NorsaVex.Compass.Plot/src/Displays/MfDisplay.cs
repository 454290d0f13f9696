/*
 * Turns per-pole scalar values into polar plot data: a point profile, a stepped outline with one
 * arc per pole, and alarm-limit circles. Each of these uses MagnitudeAdjusted of the raw value as
 * its radius. Poles failing IsDisplayConditionSatisfied become compass_null_value entries, and
 * GetProfile rebuilds the inherited poleAngles list on every call.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using ChartFX.WinForms;
using log4net;
using System.Reflection;

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// Display class for scalar measurements
    /// </summary>
    public class MfDisplay : ProfileDisplay
    {
        /// <summary>
        /// Log4net for logging.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int plotSerie;
        private ArrayList xyPoints;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="source"></param>
        /// <param name="xAxis"></param>
        /// <param name="angles"></param>
        /// <param name="selectedPole"></param>
        public MfDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, List<SensorAngles> angles, int selectedPole)
            : base(chart, source, xAxis, angles, selectedPole) 
        {
            isSuppressNegativeValues = true;
            // Set after the base constructor has run, so it replaces whatever value the base left.
            ScalingFactor = 1;
        }

        /// <summary>
        /// Calculate special plot data arrays
        /// </summary>
        /// <param name="gaps"></param>
        /// <param name="statorRadius"></param>
        /// <param name="real"></param>
        /// <param name="imag"></param>
        protected override void GetSpecialStyle(float[] gaps, double statorRadius, out ArrayList real, out ArrayList imag)
        {
            real = new ArrayList();
            imag = new ArrayList();

            int count = 0;
            foreach (float gap in gaps)
            {
                // A skipped pole adds one null pair and advances count, so later poles keep their
                // angular index.
                if (!IsDisplayConditionSatisfied(gap))
                {
                    real.Add(compass_null_value);
                    imag.Add(compass_null_value);
                    count++;
                    continue;
                }

                double phase = GetAngularPosition(count, gaps.Length);
                // Half of each pole's share of the circle. With 8 poles, 360 / 8 / 2 = 22.5, so
                // each arc runs from 22.5 before its centre to 22.5 after it, 45 in all.
                double halfIncr = 360.0 / gaps.Length / 2.0;
                // The radius comes from the value itself, not from statorRadius minus the value;
                // statorRadius is not read in this method.
                double magnitude = MagnitudeAdjusted(gap);

                ArrayList tmpReal;
                ArrayList tmpImag;
                // The clockwise variant gets the higher angle first and the counter-clockwise
                // variant the lower angle first, matching the order each arc is walked in.
                if (poleNumberClockwise)
                {
                    CreateGearStyleCW(phase + halfIncr, phase - halfIncr, magnitude, out tmpReal, out tmpImag);
                }
                else
                {
                    CreateGearStyleCCW(phase - halfIncr, phase + halfIncr, magnitude, out tmpReal, out tmpImag);
                }
                
                real.AddRange(tmpReal);
                imag.AddRange(tmpImag);

                count++;
                if(count >= gaps.Length) //then we have calculated for each blade
                    break;
            }
        }

        /// <summary>
        /// Calculate profile data arrays
        /// </summary>
        /// <param name="gaps"></param>
        /// <param name="statorRadius"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="amp"></param>
        /// <param name="phase"></param>
        protected override void GetProfile(float[] gaps, double statorRadius, out ArrayList x, out ArrayList y, out ArrayList amp, out ArrayList phase)
        {
            x = new ArrayList();
            y = new ArrayList();
            amp = new ArrayList();
            phase = new ArrayList();

            PolarPoint point;
            int count = 0;

            // poleAngles is emptied and refilled with one angle per gap, skipped poles included,
            // so its indexes match gap indexes. x and y also get one entry per gap, with nulls for
            // skipped poles. amp and phase get entries only for displayed poles, so their indexes
            // fall behind after a skip.
            poleAngles.Clear();
            foreach (float gap in gaps)
            {
                double p = GetAngularPosition(count, gaps.Length);
                poleAngles.Add(p);

                if (!IsDisplayConditionSatisfied(gap))
                {
                    x.Add(compass_null_value);
                    y.Add(compass_null_value);
                    count++;
                    continue;
                }

                double magnitude = MagnitudeAdjusted(gap);

                amp.Add(magnitude);
                phase.Add(p);

                point = new PolarPoint(magnitude, p);

                x.Add(point.X);
                y.Add(point.Y);

                count++;
                if (count >= gaps.Length) //then we have calculated for each blade
                    break;
            }
        }
        /// <summary>
        /// Get scalar alarm limits
        /// </summary>
        /// <param name="statorRadius"></param>
        /// <param name="dh"></param>
        /// <param name="ah"></param>
        /// <param name="al"></param>
        /// <param name="dl"></param>
        /// <param name="reflim"></param>
        protected override void GetScalarAlarmLimits(double statorRadius, out IList dh, out IList ah, out IList al, out IList dl, out IList reflim)
        {
            dh = new ArrayList();
            ah = new ArrayList();
            dl = new ArrayList();
            al = new ArrayList();
            reflim = new ArrayList();
            // Overlays are checked in display order. Each displayable scalar overlay with limits
            // shown and exactly one limit set can set the circles. A valid limit replaces the
            // matching list, so when several overlays qualify the last one wins. An invalid limit
            // leaves the earlier circle, or the empty list.
            for (int i = 0; i < overlays.Count; i++)
            {
                IDictionaryEnumerator overLay = GetOverLayFromDisplayIndex(i);
                if (overLay != null && ((ISegPlot)overLay.Value).Displayable)
                {
                    IScalarPlot plot = overLay.Value as IScalarPlot;
                    // The cast to object makes the null test a plain reference comparison,
                    // bypassing any equality operator defined on the Limits type.
                    if (plot != null &&
                        plot.ShowLimits &&
                        (object)plot.Limits != null &&
                        plot.Limits.Count == 1)
                    {
                        // HighHigh maps to dh, High to ah, LowLow to dl, Low to al and RefValue to
                        // reflim. Each is drawn as a circle at the adjusted limit value.
                        if (!plot.Limits[0].HighHigh.Invalid)
                        {
                            dh = Display.GetLimitCircle(MagnitudeAdjusted(plot.Limits[0].HighHigh.Value));
                        }

                        if (!plot.Limits[0].High.Invalid)
                        {
                            ah = Display.GetLimitCircle(MagnitudeAdjusted(plot.Limits[0].High.Value));
                        }

                        if (!plot.Limits[0].LowLow.Invalid)
                        {
                            dl = Display.GetLimitCircle(MagnitudeAdjusted(plot.Limits[0].LowLow.Value));
                        }

                        if (!plot.Limits[0].Low.Invalid)
                        {
                            al = Display.GetLimitCircle(MagnitudeAdjusted(plot.Limits[0].Low.Value));
                        }
                        if (!plot.Limits[0].RefValue.Invalid) 
                        {
                           reflim = Display.GetLimitCircle(MagnitudeAdjusted(plot.Limits[0].RefValue.Value));
                        }
                    }
                }
            }
        }

    }
}
