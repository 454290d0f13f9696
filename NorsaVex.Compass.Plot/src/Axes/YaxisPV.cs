/*
 * Y axis with the same range, prefix and label rules as the magnitude axis, but without filtering
 * negative cursor values. Assigning Size widens equal limits, rounds them through the inherited
 * CalculateSize and keeps a differing manual range. It then updates Format, LabelScaling, the unit
 * prefix and the caption. Labels then builds decade or linear labels from the stored Size.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System;
    using System.Collections;
    using NorsaVex.Compass.DataModel;

    /// <summary>
    /// Summary for YaxisPV.
    /// </summary>
    public class YaxisPV : Yaxis
    {
        public YaxisPV()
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
                    // Widening keeps the range non-empty: limits of 4 and 4 become about 4.0004
                    // and 3.9996, while zero limits remain equal.
                    value.Max *= 1.0001f;
                    value.Min *= 0.9999f;
                }

                var calculatedScaleSize = CalculateSize(value);

                if (ManualOverride)
                {
                    // With ManualOverride set, a requested range that differs from its rounded
                    // form goes to SetUserDefinedSize unchanged. Format is recomputed only on the
                    // paths that store the calculated limits.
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
                    if (!Meas.IsCmm)
                    {
                        // The engineering unit is derived from the final size.Max, so the prefix
                        // matches whichever range was just stored.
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
                    // Log labels need a finite, positive range. Otherwise a single blank label is
                    // added, so the list is not left empty.
                    if (Math.Abs(Size.Max) > 1e18 || Size.Max <= 0 || Double.IsNaN(Size.Max) || Math.Abs(Size.Min) > 1e18 || Size.Min <= 0 || Double.IsNaN(Size.Min))
                    {
                        labels.Add(" ");
                    }
                    else
                    {
                        // Convert.ToInt32 rounds the decade count: for example, a Max/Min of 500
                        // gives Log10 of 2.7, rounded to 3, so four labels.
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
                        int n = Convert.ToInt32((Size.Max - Size.Min) / LabelValue) + 1;
                        double f;

                        for (int i = 0; i < n; i++)
                        {
                            f = LabelScaling * (i * LabelValue + Size.Min);
                            // Values below zero are left blank instead of printed; for example,
                            // Min -2 with LabelValue 1 and LabelScaling 1 gives blank labels for
                            // -2 and -1.
                            labels.Add(f >= 0 ? f.ToString("###0.###") : "");
                        }
                    }
                }

                return labels;
            }

        }
    }
}
