/*
 * Y axis for a three-state digital input. Its range is fixed whatever Size is given, with a label
 * for each state taken from Units. Point values use the digital-input formatter, while differences
 * use plain numeric formatting.
 */
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for YAxisDI.
	/// </summary>
	public class YaxisDI : Yaxis
	{
		public YaxisDI()
		{}

        public override ScaleSize Size
        {
            get
            {
                return size;
            }
            set
            {
                // The incoming value is ignored, and the range 0.8..3.2 is always used.
                size.Max = 3.2;
                size.Min = 0.8;
            }
        }

        public override IList Labels
        {
            get 
            {
                // The shared list is cleared and refilled on each read, so earlier returned
                // references change too.
                labels.Clear();
                labels.Add(Units.DigitalInput.Passive);
                labels.Add(Units.DigitalInput.Delayed);
                labels.Add(Units.DigitalInput.Active);
                return labels;
            }
        }

        protected override string Formatted(double val, string unit)
        {
            return Compass.Plot.Common.Formatter.FormatDI(val, unit, Units);
        }

        public override string FormattedDiff(double val, string unit)
        {
            // A difference is a plain number, not a state, so the base formatting is used.
            return base.Formatted(val, unit);
        }
	}


}
