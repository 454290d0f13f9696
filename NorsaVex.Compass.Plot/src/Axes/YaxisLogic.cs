/*
 * Y axis for a two-state logic signal. The range is fixed at -0.2..1.2, with passive and active
 * labels from Units. Points use the logic formatter, while differences use plain numbers.
 */
using System.Collections;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for YAxisLogic.
	/// </summary>
	public class YaxisLogic : Yaxis
	{
		public YaxisLogic()
		{}

        public override ScaleSize Size
        {
            get
            {
                return size;
            }
            set
            {
                // The margins around 0 and 1 keep both states clear of the plot edges, whatever
                // value was passed.
                size.Max = 1.2;
                size.Min = -0.2;
            }
        }

        public override IList Labels
        {
            get 
            {
                // The shared list is rebuilt on each read with exactly two entries.
                labels.Clear();
                labels.Add(Units.DigitalInput.Passive);
                labels.Add(Units.DigitalInput.Active);
                return labels;
            }
        }

        protected override string Formatted(double val, string unit)
        {
            return Compass.Plot.Common.Formatter.FormatLogic(val, unit, Units);
        }

        public override string FormattedDiff(double val, string unit)
        {
            // A difference between states is shown as a plain number through the base formatting.
            return base.Formatted(val, unit);
        }
    }
}
