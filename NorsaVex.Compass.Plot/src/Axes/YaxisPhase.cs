/*
 * Y axis for phase angles. Its range snaps outward to multiples of 90. Cursor values use phase
 * formatting, while differences use the base formatting.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System;
    using Compass.DataModel;

    /// <summary>
    /// Zusammenfassung für YaxisPhase.
    /// </summary>
    public class YaxisPhase : Yaxis
    {
        public YaxisPhase()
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
                    value.Max *= 1.0001f;
                    value.Min *= 0.9999f;
                }

                var calculatedScaleSize = CalculateSize(value);

                if (ManualOverride)
                {
                    if (calculatedScaleSize.Min != value.Min || calculatedScaleSize.Max != value.Max)
                    {
                        SetUserDefinedSize(value);   
                    }
                    else
                    {
                        // Format is not touched here, because CalculateSize has already set it to
                        // 0.
                        size.Max = calculatedScaleSize.Max;
                        size.Min = calculatedScaleSize.Min;
                    }
                }
                else
                {
                    size.Max = calculatedScaleSize.Max;
                    size.Min = calculatedScaleSize.Min;
                }

                // No engineering prefix is applied; the caption is the plain unit text.
                captiontext = unittext;
            }
        }

        protected override ScaleSize CalculateSize(ScaleSize scaleSize)
        {
            ScaleSize s = new ScaleSize();
        
            // Limits round outward to multiples of 90; for example, -100 and 200 become -180 and
            // 270. Labels fall every 10, with no decimal places.
            s.Max = 90 * Math.Ceiling(scaleSize.Max / 90);
        
            s.Min = 90 * Math.Floor(scaleSize.Min / 90);
            LabelValue = 10;
            Format = 0;

            return s;
        }

        protected override string Formatted(double val, string unit)
        {
            return Common.Formatter.FormatPhase(val, unit);
        }

        /// <summary>
        /// A difference between two phases goes through base formatting instead of FormatPhase.
        /// </summary>
        public override string FormattedDiff(double val, string unit)
        {
            return base.Formatted(val, unit);
        }
    }
}
