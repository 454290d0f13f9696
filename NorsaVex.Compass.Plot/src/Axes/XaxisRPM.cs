/*
 * Labels an x axis that carries shaft speed in RPM. The unit and parameter come from
 * TextRepository. Speeds are formatted as whole numbers. One label is produced per plot point, and
 * LabelStep spreads five visible labels evenly over PlotPoints.
 */
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for XAxisRPM.
	/// </summary>
	public class XaxisRPM : Xaxis
	{
        public XaxisRPM(int plotPoints)
            : base(plotPoints)
		{
		}

        public override string UnitText
        {
            get { return TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text"); }
            set { unittext = value; }
        }

        public override string PhysicalParameter
        {
            get { return TextRepository.Instance.GetText("Plot.Speed.Text"); }
            set { physicalParameter = value; }
        }

        public override int FirstLabel
        {
            // Labels start from position 1 rather than 0.
            get { return 1; }
        }

        public override int LabelsOnAxis
        {
            get { return 5; }
        }

		public override double LabelStep
		{
			get {return PlotPoints / LabelsOnAxis;}
		}

        public override string GetXLabel(double xData)
        {
			// "#####0" rounds to a whole number, so 1499.6 becomes "1500".
			return xData.ToString("#####0");
        }

        public override IList GetXLabels(IScalarData data)
        {
            ArrayList ar = new ArrayList();

            // Every point gets a label, unlike the frequency axes, which skip by reductionFactor.
            for (int i = 0; i < PlotPoints; i++)
            {
                ar.Add(data[i].X.ToString("#####0"));
            }

            return ar;
        }
    }
}
