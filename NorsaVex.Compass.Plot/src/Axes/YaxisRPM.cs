/*
 * Y axis for speed values, rounded outward to whole hundreds or thousands, with RPM formatting for
 * cursor values. Use as the horizontal axis is treated like a manual override, so a requested
 * range is kept as given there.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System;
    using Common;
    using DataModel;

    /// <summary>
    /// Zusammenfassung für YaxisRPM.
    /// </summary>
    public class YaxisRPM : Yaxis
    {
        public YaxisRPM()
        {
        }

        public override bool CanOverride
        {
            get { return true; }
        }

        /// <summary>
        /// Defines the minimum/maximum values of the Y axis.
        /// </summary>
        public override ScaleSize Size
        {
            get { return size; }

            set
            {

                // is scale undefined?
                if (value.Max == value.Min)
                {
                    // Two zero limits would stay zero after widening, so Max becomes 1 first,
                    // giving a range of 0 to 1.0001.
                    if (value.Max == 0)
                    {
                        value.Max = 1;
                    }
                    value.Max *= 1.0001f;
                    value.Min *= 0.9999f;
                }
           
                var calculatedScaleSize = CalculateSize(value);
       
                // On a manual override or horizontal use, a range that rounding would change is
                // kept through SetUserDefinedSize.
                if (ManualOverride || UsedAsHorizontal)
                {
                    if (calculatedScaleSize.Min != value.Min || calculatedScaleSize.Max != value.Max)
                    {
                        SetUserDefinedSize(value);
                    }
                    else
                    {
                        size.Max = calculatedScaleSize.Max;
                        size.Min = calculatedScaleSize.Min;
                    }
                }
                else
                {
                    size.Max = calculatedScaleSize.Max;
                    size.Min = calculatedScaleSize.Min;
                }

                captiontext = unittext;
            }
        }

        protected override ScaleSize CalculateSize(ScaleSize scaleSize)
        {
            var s = new ScaleSize();
            // The step is 1000 once either limit exceeds 10000 in magnitude, otherwise 100. For
            // example, 1234 to 2950 becomes 1200 to 3000, and 12345 to 20000 becomes 12000 to
            // 20000.
            var mult = (System.Math.Max(System.Math.Abs(scaleSize.Max),System.Math.Abs(scaleSize.Min)) > 10000 ? 1000 : 100);
            s.Max = mult * Math.Ceiling(scaleSize.Max / mult);
            s.Min = mult * Math.Floor(scaleSize.Min / mult);
            LabelValue = mult;
            Format = 0;

            return s;
        }

        protected override string Formatted(double val, string unit)
        {
            return Formatter.FormatRpm(val, unit);
        }

        /// <summary>
        /// Differences are formatted by the base rule instead of FormatRpm.
        /// </summary>
        public override string FormattedDiff(double val, string unit)
        {
            return base.Formatted(val, unit);
        }
    }
}
