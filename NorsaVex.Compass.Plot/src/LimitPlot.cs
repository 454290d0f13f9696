/*
 * Builds plotting data from a series of limit records. The constructor scans every valid threshold
 * and reference value to find the vertical range. Five getters each turn one of those values into
 * a flat list of doubles, and each limit fills an equal share of the plot resolution, so the list
 * steps from one limit's value to the next across the plot width. Fields are set only in the
 * constructor, so the getters can run in any order, and each returns a new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot
{
    public class LimitPlot
    {
        /// <summary>
        /// Vertical range covering every valid value of every limit, exposed through Size.
        /// </summary>
        private ScaleSize size;
        private ILimits limits;
        /// <summary>
        /// Upper bound on the points a getter produces, shared evenly among the limits.
        /// </summary>
        private int plotresolution;

        public LimitPlot(ILimits limits, int resolution)
        {
            this.limits = limits;
            plotresolution = resolution;

            // Seeded inverted so the first valid value replaces both bounds; if no value is valid,
            // Max stays below Min.
            size.Max = float.MinValue;
            size.Min = float.MaxValue;

            for (int i = 0; i < limits.Count; i++)
            {
                #region for
                // The ternaries skip invalid values so they never widen the range. Example:
                // HighHigh invalid, High 80, RefValue 50, Low 20 and LowLow 10 give Max 80 here
                // and Min 10 below.
                size.Max = limits[i].HighHigh.Invalid ? size.Max : Math.Max(size.Max, (float)limits[i].HighHigh);
                size.Max = limits[i].High.Invalid ? size.Max : Math.Max(size.Max, (float)limits[i].High);
                size.Max = limits[i].RefValue.Invalid ? size.Max : Math.Max(size.Max, (float)limits[i].RefValue);
                size.Max = limits[i].Low.Invalid ? size.Max : Math.Max(size.Max, (float)limits[i].Low);
                size.Max = limits[i].LowLow.Invalid ? size.Max : Math.Max(size.Max, (float)limits[i].LowLow);

                size.Min = limits[i].HighHigh.Invalid ? size.Min : Math.Min(size.Min, (float)limits[i].HighHigh);
                size.Min = limits[i].High.Invalid ? size.Min : Math.Min(size.Min, (float)limits[i].High);
                size.Min = limits[i].RefValue.Invalid ? size.Min : Math.Min(size.Min, (float)limits[i].RefValue);
                size.Min = limits[i].Low.Invalid ? size.Min : Math.Min(size.Min, (float)limits[i].Low);
                size.Min = limits[i].LowLow.Invalid ? size.Min : Math.Min(size.Min, (float)limits[i].LowLow);
                #endregion
            }
        }

        /// <summary>
        /// True when there is more than one limit, which is when the getters' lists change value
        /// along the plot.
        /// </summary>
        public bool IsCurveLimit()
        {
            return limits.Count > 1;
        }

        /// <summary>
        /// Repeats each limit's HighHigh value resolution / Count times, using integer division.
        /// With resolution 100 and 3 limits, each limit adds 33 points and the list holds 99. With
        /// no limits the outer loop never runs, so the division is never reached and the list is
        /// empty.
        /// </summary>
        public IList GetDangerHighPoints(IYaxis axis)
        {
            ArrayList alimitValue = new ArrayList();
            for (int i = 0; i < limits.Count; i++)
            {
                //这部分是按照画图精度而定，然h后重复.
                for (int j = 0; j < plotresolution / limits.Count; j++)
                {
                    // An invalid value becomes 1e108, which is above float.MaxValue and so outside
                    // any range Size can report. The slot is still filled, so positions in this
                    // list line up with the other getters' lists.
                    if ( limits[i].HighHigh.Invalid)
                    {
                        alimitValue.Add(1e108);
                    }
                    else
                    {
                        alimitValue.Add(Convert.ToDouble(limits[i].HighHigh.Value));
                    }
                }
                // Stops taking further limits once the list holds more than the resolution.
                if (alimitValue.Count>plotresolution)
                {
                    break;
                }
            }
            return alimitValue;
        }

        /// <summary>
        /// Same layout as GetDangerHighPoints, built from each limit's High value.
        /// </summary>
        public IList GetAlertHighPoints(IYaxis axis)
        {
            ArrayList alimitValue = new ArrayList();
            for (int i = 0; i < limits.Count; i++)
            {
                //这部分是按照画图精度而定，然h后重复.
                for (int j = 0; j < plotresolution / limits.Count; j++)
                {
                    if ( limits[i].High.Invalid)
                    {
                        alimitValue.Add(1e108);
                    }
                    else
                    {
                        alimitValue.Add(Convert.ToDouble(limits[i].High.Value));
                    }
                }
                if (alimitValue.Count > plotresolution)
                {
                    break;
                }
            }
            return alimitValue;
        }

        /// <summary>
        /// Same layout as GetDangerHighPoints, built from each limit's RefValue.
        /// </summary>
        public IList GetReferencePoints(IYaxis axis)
        {
            ArrayList alimitValue = new ArrayList();
            for (int i = 0; i < limits.Count; i++)
            {
                //这部分是按照画图精度而定，然h后重复.
                for (int j = 0; j < plotresolution / limits.Count; j++)
                {
                    if (limits[i].RefValue.Invalid)
                    {
                        alimitValue.Add(1e108);
                    }
                    else
                    {
                        alimitValue.Add(Convert.ToDouble(limits[i].RefValue.Value));
                    }
                }
                if (alimitValue.Count > plotresolution)
                {
                    break;
                }
            }
            return alimitValue;
        } 

        /// <summary>
        /// Same layout as GetDangerHighPoints, built from each limit's Low value.
        /// </summary>
        public IList GetAlertLowPoints(IYaxis axis)
        {
            ArrayList alimitValue = new ArrayList();
            for (int i = 0; i < limits.Count; i++)
            {
                //这部分是按照画图精度而定，然h后重复.
                for (int j = 0; j < plotresolution / limits.Count; j++)
                {
                    if ( limits[i].Low.Invalid)
                    {
                        alimitValue.Add(1e108);
                    }
                    else
                    {
                        alimitValue.Add(Convert.ToDouble(limits[i].Low.Value));
                    }
                }
                if (alimitValue.Count > plotresolution)
                {
                    break;
                }
            }
            return alimitValue;
        }

        /// <summary>
        /// Same layout as GetDangerHighPoints, built from each limit's LowLow value.
        /// </summary>
        public IList GetDangerLowPoints(IYaxis axis)
        {
            ArrayList alimitValue = new ArrayList();
            for (int i = 0; i < limits.Count; i++)
            {
                //这部分是按照画图精度而定，然h后重复.
                for (int j = 0; j < plotresolution / limits.Count; j++)
                {
                    if ( limits[i].LowLow.Invalid)
                    {
                        alimitValue.Add(1e108);
                    }
                    else
                    {
                        alimitValue.Add(Convert.ToDouble(limits[i].LowLow.Value));
                    }
                }
                if (alimitValue.Count > plotresolution)
                {
                    break;
                }
            }
            return alimitValue;
        }

        /// <summary>
        /// Bounds found by the constructor; nothing changes them afterwards.
        /// </summary>
        public ScaleSize Size
        {
            get{return size;}
        }
    }
}
