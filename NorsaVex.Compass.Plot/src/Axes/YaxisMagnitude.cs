/*
 * Y axis for magnitude values, with negative compensated cursor readings suppressed. Assigning
 * Size rounds the requested range through CalculateSize and keeps a manual range when the user's
 * limits differ from the rounded ones. It then derives an engineering prefix and label scaling
 * from the new maximum. Labels reads the stored Size, LabelValue and LabelScaling, so Size has to
 * be set before Labels is read.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System;
    using System.Collections;
    using NorsaVex.Compass.DataModel;

    /// <summary>
    /// Summary for YaxisMagnitude.
    /// </summary>
    public class YaxisMagnitude : Yaxis
    {
        public YaxisMagnitude()
        {
        }

        public override bool CanOverride
        {
            get { return true; }
        }
        
        protected override CursorString GetCursorValues(string unitTextExtended, IScalarPoint point)
        {
            var point1 = point;

            // AllowNegativeValues is false in this class, so filtering happens whenever
            // Compensated is set. Each of YMin, YMax and YLast that is valid but below zero
            // becomes invalid; invalid or non-negative values pass through unchanged.
            if (Compensated && !AllowNegativeValues)
            {
                float yMin;
                if (point.YMin.Invalid || !(point.YMin.Value < 0.0))
                {
                    yMin = point.YMin.Value;
                }
                else
                {
                    yMin = (float)MeasurementValue.InvalidValue;
                }
                float yMax;
                if (point.YMax.Invalid || !(point.YMax.Value < 0.0))
                {
                    yMax = point.YMax.Value;
                }
                else
                {
                    yMax = (float)MeasurementValue.InvalidValue;
                }
                float yLast;
                if (point.YLast.Invalid || !(point.YLast.Value < 0.0))
                {
                    yLast = point.YLast.Value;
                }
                else
                {
                    yLast = (float)MeasurementValue.InvalidValue;
                }
                point1 = new DefaultScalarPoint(point.X, new MeasurementValue(yMin), new MeasurementValue(yMax), new MeasurementValue(yLast));
            }

            return base.GetCursorValues(unitTextExtended, point1);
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
                    // A manual range that rounding would change is kept as the user entered it.
                    // Only when the range is already in rounded form are the calculated limits and
                    // the decimal Format applied.
                    if (calculatedScaleSize.Min != value.Min || calculatedScaleSize.Max != value.Max)
                    {
                        SetUserDefinedSize(value);
                    }
                    else
                    {
                        size.Min = calculatedScaleSize.Min;
                        size.Max = calculatedScaleSize.Max;
                        Format = GetFormat(System.Math.Abs(size.Max));
                    }
                }
                else
                {
                    size.Min = calculatedScaleSize.Min;
                    size.Max = calculatedScaleSize.Max;
                    Format = GetFormat(System.Math.Abs(size.Max));
                }

                if (Meas != null)
                {
                    // The prefix and LabelScaling follow size.Max as stored above. For CMM
                    // measurements, or when there is no measurement, the previous prefix and
                    // scaling stay in place.
                    if (!Meas.IsCmm)
                    {
                        eng = new EngineeringUnit(size.Max);

                        LabelScaling = 1 / eng.Scaling;
                        unitprefix = eng.Prefix;
                    }
                }

                captiontext = unitprefix + unittextextended;
            }
        }

        public override IList Labels
        {
            get
            {
                labels.Clear();
                if (this.Log)
                {
                    if (Math.Abs(Size.Max) > 1e18 || Size.Max <= 0 || Double.IsNaN(Size.Max) || Math.Abs(Size.Min) > 1e18 || Size.Min <= 0 || Double.IsNaN(Size.Min))
                    {
                        labels.Add(" ");
                    }
                    else
                    {
                        // One label per decade: with Min 0.01 and Max 10, Log10(1000) is 3, so
                        // four labels are built from LabelValue times 1, 10, 100 and 1000, each
                        // scaled by LabelScaling.
                        int n = Convert.ToInt32(Math.Log10(Size.Max / Size.Min)) + 1;
                        double f;

                        for (int i = 0; i < n; i++)
                        {
                            f = LabelScaling * Math.Pow(10, i) * LabelValue;
                            labels.Add(f.ToString("###0.##########"));
                        }
                    }
                }
                else
                {
                    if (Math.Abs(Size.Max) > 1e18 || Math.Abs(Size.Min) > 1e18)
                    {
                        labels.Add(" ");
                    }
                    else
                    {
                        // Linear labels step by LabelValue from Min; for example, Min 0, Max 5 and
                        // LabelValue 0.5 give Convert.ToInt32(10) + 1 = 11 labels. A negative
                        // scaled value is shown as an empty string.
                        int n = Convert.ToInt32((Size.Max-Size.Min) / LabelValue) + 1;
                        double f;

                        for (int i = 0; i < n; i++)
                        {
                            f = LabelScaling * (i * LabelValue + Size.Min);
                            labels.Add(f >= 0 ? f.ToString("###0.###") : "");
                        }
                    }
                }

                return labels;
            }

        }

        public override bool AllowNegativeValues
        {
            get { return false; }
        }

    }
}
