/*
 * Builds the blade-tip trend profile as a polar outline. For each gap, it draws a raised arc at
 * the adjusted sensor-to-tip distance, followed by a low arc shared by all blades at 20 percent of
 * the adjusted mean distance. Points go into real and imag lists in blade order, and null entries
 * mark blades that fail the display condition. UpdateAuxplot rebuilds the auxiliary chart setup
 * and writes its title, adding the selected pole number when poleX holds entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using static NorsaVex.Compass.DataModel.Plot.PlotModel;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using log4net;

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// Display class for trend page blade tip (continuous profile)
    /// </summary>
    public class BladeTipDisplay : ProfileDisplay
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int plotSerie;
        private ArrayList xyPoints;

        private double[] angularPositions;
        private XYPlotModes plotMode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="source"></param>
        /// <param name="xAxis"></param>
        /// <param name="angles"></param>
        /// <param name="selectedPoles"></param>
        public BladeTipDisplay(ChartDriver chart, IScalarData source, IXaxis xAxis, List<SensorAngles> angles, int selectedPoles)
            : base(chart, source, xAxis, angles, selectedPoles) 
        {
            isSuppressNegativeValues = true;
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
            // gapWidth acts as a ratio, not an angle: the low arc after each blade spans gapWidth
            // times angularIncrement. Each blade's sector is therefore gapWidth + 1 increments
            // wide.
            double gapWidth = 2;    // (in degrees)
            // Example: 12 gaps give 360 / (3 * 12) = 10, so the raised arc covers 10 and the low
            // arc 20. The 12 sectors of 30 add up to 360.
            double angularIncrement = 360.0 / ((gapWidth + 1) * gaps.Length);
            int count = 0;

            // The mean of all gaps sets one common lower radius for every blade, so the low arcs
            // form a single reference level. With an empty array the loop never runs and both
            // lists stay empty.
            double avgGap = gaps.Sum() / gaps.Length;
            // The 0.2 factor places the low arc at a fifth of the adjusted mean distance, the same
            // for every blade.
            double ma_adjusted_min = 0.2 * MagnitudeAdjusted(statorRadius - avgGap); // lower line at no damage; set at 20% (this corresponds to "To next tooth" plot)
            foreach (float gap in gaps)
            {
                // A gap that fails the display condition adds a single null pair instead of two
                // arcs. count still advances, so the following blades keep their angular
                // positions.
                if (!IsDisplayConditionSatisfied(gap)) 
                {
                    real.Add(compass_null_value);
                    imag.Add(compass_null_value);
                    count++;
                    continue;
                }

                // Centre angle of this blade, taken from its index among gaps.Length blades; the
                // raised arc reaches half an increment on either side of it.
                double phaseCenter = GetAngularPosition(count, gaps.Length);
                
                //convert from mils to magnitude (avgGap is in mils)
                double ma_adjusted_max = MagnitudeAdjusted(statorRadius - gap); // upper line is distance from sensor to blade tip (mag)

                ArrayList tmpReal;
                ArrayList tmpImag;
                // Clockwise numbering walks from the higher edge down to the lower edge and then
                // continues the low arc further down. The counter-clockwise branch mirrors this,
                // so the low arc follows the blade in the numbering direction.
                if (poleNumberClockwise)
                {
                    CreateBladeStyleCW(
                        phaseCenter + angularIncrement / 2, 
                        phaseCenter - angularIncrement / 2, 
                        ma_adjusted_min, ma_adjusted_max, 
                        gapWidth * angularIncrement, 
                        out tmpReal, out tmpImag);
                }
                else
                {
                    CreateBladeStyleCCW(
                        phaseCenter - angularIncrement / 2,
                        phaseCenter + angularIncrement / 2,
                        ma_adjusted_min, ma_adjusted_max, 
                        gapWidth * angularIncrement, 
                        out tmpReal, out tmpImag);
                }

                // Appending after the earlier blades' points keeps one continuous outline in blade
                // order, broken only at null entries.
                real.AddRange(tmpReal);
                imag.AddRange(tmpImag);
                
                count++;
                // Stops after gaps.Length entries, with skipped gaps counted too.
                if (count >= gaps.Length) //then we have calculated for each blade
                    break;
            }
        }

        /// <summary>
        /// Update Aux plot portion
        /// </summary>
        /// <param name="index"></param>
        public override void UpdateAuxplot(double index)
        {
            // Each call replaces AuxSetup with a fresh EGT setup before the titles are written.
            AuxSetup = new XYChartSetup(DisplayDriverType.EGT);
            string plotTitle = TextRepository.Instance.GetText("Plot.Hydro.Trend.Text");
            //Add here the description of plot 
            string plotTitle2 = TextRepository.Instance.GetText("Plot.AirGapReadOut.Blade.Text");
            
            //Set the title font and color
            driver.AuxDriver.SetTitleSettings(1, new TitleSettings(
                new System.Drawing.Font("Tahoma", 8), System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Black),
                DockArea.Top, System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Near));

            // The pole number is added only when poleX has entries. Otherwise the format leaves a
            // trailing space, giving "A B " instead of "A B 7".
            string corr_Point_No = poleX.Count == 0 ? string.Empty : selectedPoleNo.ToString();
            driver.AuxDriver.SetPlotTitle(1, string.Format("{0} {1} {2}", plotTitle, plotTitle2, corr_Point_No));
        }

        /// <summary>
        /// Traces the raised arc at maMax from startPhase down to stopPhase in 0.1 steps, then the
        /// low arc at maMin from stopPhase down by gap. stopPhase is emitted at both radii, which
        /// draws the radial edge between them. startPhase must not be below stopPhase, or the first
        /// loop adds nothing. A 10-wide arc yields about 101 points, and accumulated rounding of
        /// the step can drop the final endpoint.
        /// </summary>
        private void CreateBladeStyleCW(double startPhase, double stopPhase,
                        double maMin, double maMax, double gap,
                        out ArrayList real, out ArrayList imag)
        {

            double startAngle = startPhase;
            double stopAngle = stopPhase;

            real = new ArrayList();
            imag = new ArrayList();

            PolarPoint point;

            double step = 0.1; // x << 1 deg

            for (double phase = startAngle; phase >= stopAngle; phase -= step)
            {
                point = new PolarPoint(maMax, phase);
                real.Add(point.X);
                imag.Add(point.Y);
            }

            for (double phase = stopAngle; phase >= (stopAngle - gap); phase -= step)
            {
                point = new PolarPoint(maMin, phase);
                real.Add(point.X);
                imag.Add(point.Y);
            }
        }

        /// <summary>
        /// Mirror of CreateBladeStyleCW with increasing phase: the raised arc runs from startPhase
        /// up to stopPhase, then the low arc from stopPhase up to stopPhase + gap. startPhase must
        /// not exceed stopPhase, or the raised arc stays empty.
        /// </summary>
        private void CreateBladeStyleCCW(double startPhase, double stopPhase,
                                         double maMin, double maMax, double gap,
                                         out ArrayList real, out ArrayList imag)
        {

            double startAngle = startPhase;
            double stopAngle = stopPhase;

            real = new ArrayList();
            imag = new ArrayList();

            PolarPoint point;

            double step = 0.1; // x << 1 deg

            for (double phase = startAngle; phase <= stopAngle; phase += step)
            {
                point = new PolarPoint(maMax, phase);
                real.Add(point.X);
                imag.Add(point.Y);
            }

            for (double phase = stopAngle; phase <= (stopAngle + gap); phase += step)
            {
                point = new PolarPoint(maMin, phase);
                real.Add(point.X);
                imag.Add(point.Y);
            }
        }
        
    }
}
