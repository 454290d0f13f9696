/*
 * Numeric y axis with adjustable scaling. Setting Size widens a zero-height range and rounds the
 * limits outward through CalculateSize. The user's limits are kept only under ManualOverride when
 * they differ from the rounded ones. The setter also derives the label format, the engineering
 * prefix, LabelScaling and the caption from the resulting range.
 */
using System;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for YAxisDC.
	/// </summary>
	public class YaxisDC : Yaxis
	{
        public YaxisDC()
        {}

        public YaxisDC(IYaxis other)
        {
            // CopyFrom runs first, and Units and CurveColor are then taken from the same source.
            CopyFrom(other);
            Units = other.Units;
            CurveColor = other.CurveColor;
        }

        public override bool CanOverride
        {
            get { return true; }
        }

        public override ScaleSize Size
        {
            get { return size; }
            set
			{
                // A zero-height range is widened by 1/10000 of each limit, and by at least 1e-18.
                // For example, 5..5 becomes 4.9995..5.0005, which keeps Log10 of the span finite
                // in CalculateSize.
                if( value.Max == value.Min )
                {
                    value.Max += Math.Max( 1E-18, Math.Abs(value.Max / 10000));
                    value.Min -= Math.Max( 1E-18, Math.Abs(value.Min / 10000));
                }
                
                ScaleSize temp = CalculateSize( value );

                // Allow some tolerance when comparing floating point values
                double minTolerance = Math.Max(Math.Abs(temp.Min), Math.Abs(value.Min)) / 100000000;
                double maxTolerance = Math.Max(Math.Abs(temp.Max), Math.Abs(value.Max)) / 100000000;

                // A relative tolerance of 1e-8 stops tiny rounding differences from being read as
                // a manual range.
                if (ManualOverride &&
                    (Math.Abs(temp.Min - value.Min) > minTolerance || Math.Abs(temp.Max - value.Max) > maxTolerance))
                {
                    SetUserDefinedSize(value);
                }
                else
                {
                    size.Max = temp.Max;
                    size.Min = temp.Min;
                    Format = GetFormat(Math.Max(Math.Abs(size.Max), Math.Abs(size.Min)));
                }
                if (meas != null && !meas.IsCmm)
                {
                    // The prefix is chosen from the larger absolute limit, and labels are
                    // multiplied by 1/Scaling to match it.
                    eng = new EngineeringUnit(Math.Max(Math.Abs(size.Max), Math.Abs(size.Min)));
                    LabelScaling = 1 / eng.Scaling;
                    unitprefix = eng.Prefix;
                }
                captiontext = unitprefix + unittextextended;
            }
        }

        protected override ScaleSize CalculateSize(ScaleSize scaleSize)
        {
            ScaleSize tempSize = new ScaleSize();
            // The step is the larger of the span's decade and one tenth of the largest magnitude's
            // decade. For example, 0.3..7.2 gives a span decade of 1 and 10^0/10 = 0.1, so the
            // step is 1. The limits become 0..8 and LabelValue becomes 0.2.
            double fracSize = Math.Pow(10, Math.Floor(Math.Log10(scaleSize.Max - scaleSize.Min)));
            double fracMinMax = Math.Max(Math.Pow(10, Math.Floor(Math.Log10(Math.Max(Math.Abs(scaleSize.Max), Math.Abs(scaleSize.Min))))) / 10, fracSize);
            tempSize.Max = (fracMinMax) * (Math.Ceiling(scaleSize.Max / fracMinMax));
            tempSize.Min = (fracMinMax) * (Math.Floor(scaleSize.Min / fracMinMax));
            // Sets LabelValue as a side effect, so ticks fall every fifth of a step.
            LabelValue = (fracMinMax) / 5;
            return tempSize;
        }
    }
}
