/*
 * Y axis whose range snaps to a maximum of 1, 2 or 5 times a power of ten with a zero minimum, or
 * to whole decades on a log scale. The Size setter follows the same manual-override and
 * engineering-prefix steps as the magnitude axis. Labels come from the base axis, using the
 * LabelValue set here.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System;
    using DataModel;

    /// <summary>
    /// Zusammenfassung für YaxisOther.
    /// </summary>
    public class YaxisOther : Yaxis
    {
        public YaxisOther()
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
                        size.Max = calculatedScaleSize.Max;
                        size.Min = calculatedScaleSize.Min;
                        Format = GetFormat(System.Math.Abs(size.Max));
                    }
                }
                else
                {
                    size.Max = calculatedScaleSize.Max;
                    size.Min = calculatedScaleSize.Min;
                    Format = GetFormat(System.Math.Abs(size.Max));
                }

                if (Meas != null)
                {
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

        protected override ScaleSize CalculateSize(ScaleSize scaleSize)
        {
            ScaleSize s = new ScaleSize();

            #region Determine scaling

            if (scaleSize.Max > 0)
            {
                // Rounds Max up to a power of ten. On a linear scale it then divides by 5 when
                // that power is at least five times the requested maximum, or by 2 when it is at
                // least twice. For example, 3.7 gives 10 with ratio 2.7, so 5; 1.5 gives 10 with
                // ratio 6.7, so 2.
                s.Max = Math.Pow(10, Math.Ceiling(Math.Log10(scaleSize.Max)));

                if (!log)
                {
                    s.Max /= s.Max / scaleSize.Max >= 5 ? 5 : (s.Max / scaleSize.Max >= 2 ? 2 : 1);
                }
            }
            else
            {
                // A non-positive maximum is replaced by a tiny positive value, so the top of the
                // range stays above zero.
                s.Max = 1.0000000458137049E-18;
            }


            if (log)
            {
                // On a log scale Min drops to the decade below, for example 0.03 becomes 0.01, and
                // the label step equals that decade.
                s.Min = Math.Pow(10, Math.Floor(Math.Log10(scaleSize.Min)));
                LabelValue = s.Min;
            }
            else
            {
                s.Min = 0;
                // A linear scale starts at zero with ten label steps; for example, Max 5 gives
                // LabelValue 0.5.
                LabelValue = s.Max / 10;
            }
            #endregion Determine scaling

            return s;

        }

    }
}
