/*
 * Labels an x axis of either time or revolutions. Which one is decided by Id: only Xtype.Time
 * counts as time, and every other Id is treated as revolutions. Unit and parameter text come from
 * TextRepository. Single labels depend on Id, while the label list formats every point the same
 * way.
 */
using System.Collections;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot;
using DUTime = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Plot with x-axis either time or revolutions.
	/// </summary>
	public class XaxisTime : Xaxis
	{
        public XaxisTime(int plotPoints)
            : base(plotPoints)
        {
        }

        public override string UnitText
        {
            get
            {
                if (Id == DataModel.Plot.Xtype.Time)
                    return TextRepository.Instance.GetText("PhysUnit.UNIT_SECOND.Text");
                return TextRepository.Instance.GetText("PhysUnit.UNIT_REVOLUTIONS.Text");
            }
            set { unittext = value; }
        }

        public override string PhysicalParameter
        {
            get
            {
                if (Id == DataModel.Plot.Xtype.Time)
                    return TextRepository.Instance.GetText("Plot.Time.Text");
                return TextRepository.Instance.GetText("Plot.Revolution.Text");
            }
            set { physicalParameter = value; }
        }

        public override int FirstLabel
        {
            // Labels start from position 1.
            get { return 1; }
        }

		public override int LabelsOnAxis
		{
			get { return 5; }
		}

		public override double LabelStep
		{
			get { return PlotPoints / LabelsOnAxis; }
		}

        public override string GetXLabel(double xData)
        {
            // Time values pass through EngineeringUnit, but only ValueString is returned, without
            // the prefix. Revolutions keep up to three decimals.
            if (Id == DataModel.Plot.Xtype.Time)
                return new EngineeringUnit(xData).ValueString;
            return xData.ToString("0.###");
        }

        public override IList GetXLabels(IScalarData data)
        {
            ArrayList ar = new ArrayList();

            // Every point gets a label with at most two decimals, whichever Id is set. For
            // example, 1.234 becomes "1.23".
            for (int i = 0; i < PlotPoints; i++)
            {
                ar.Add(data[i].X.ToString("0.##"));
            }

            return ar;
        }
    }
}
