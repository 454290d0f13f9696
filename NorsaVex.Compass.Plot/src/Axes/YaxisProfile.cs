/*
 * Y axis for profile data that takes the requested range exactly as given and shows no tick
 * labels.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System.Collections;
    using Compass.DataModel;

    /// <summary>
    /// Summary for YaxisProfile.
    /// </summary>
    public class YaxisProfile : YaxisDC
    {
        protected override ScaleSize CalculateSize(ScaleSize s)
        {
            // Returns a copy with the same limits, so no rounding is applied.
            var p = new ScaleSize { Min = s.Min, Max = s.Max };

            return p;
        }

        public override IList Labels
        {
            get
            {
                labels.Clear();

                return labels;
            }

        }

        public YaxisProfile()
        {
        }
    }
}
