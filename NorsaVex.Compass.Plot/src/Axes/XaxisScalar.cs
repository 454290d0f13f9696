/*
 * Labels an x axis whose values come from another measurement. Its unit, parameter and label
 * scaling are all borrowed from YAxisHorizontal. Without that axis, captions are empty and values
 * use the default number text. One label is built per plot point, and five labels are shown.
 */
using System.Collections;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	public class XaxisScalar : Xaxis
	{
        public XaxisScalar(int plotPoints)
            : base(plotPoints)
		{
		}

        public override string UnitText
        {
            // The unit shown is YAxisHorizontal's caption, which may carry an engineering prefix.
            get { return YAxisHorizontal == null ? "" : YAxisHorizontal.CaptionText; }
            set { unittext = value; }
        }

        public override string PhysicalParameter
        {
            get { return YAxisHorizontal == null ? "" : YAxisHorizontal.Units.PhysicalParameter; }
            set { physicalParameter = value; }
        }

        public override int FirstLabel
        {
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
            // Scaling by LabelScaling matches the horizontal axis's prefix. For example, a scaling
            // of 1000 and x = 0.00125 give "1.25", with at most three decimals.
            if (YAxisHorizontal != null)
			    return (YAxisHorizontal.LabelScaling * xData).ToString("###0.###");
            else
                return xData.ToString(); ;
        }

        public override IList GetXLabels(IScalarData data)
        {
            ArrayList ar = new ArrayList();
            // The null check sits outside the loop, so the whole list uses one formatting branch.
            if (YAxisHorizontal != null)
            {
                for (int iLabelNr = 0; iLabelNr < PlotPoints; iLabelNr++)
                {
                    ar.Add((YAxisHorizontal.LabelScaling * data[iLabelNr].X).ToString("###0.###"));
                }
            }
            else
            {
                for (int iLabelNr = 0; iLabelNr < PlotPoints; iLabelNr++)
			    {
                    ar.Add(data[iLabelNr].X.ToString());
			    }
            }
            return ar;
        }
    }
}
