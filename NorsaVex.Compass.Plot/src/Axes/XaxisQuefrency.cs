/*
 * Supplies x-axis captions and tick labels for cepstrum plots. Values are shown with engineering
 * prefixes. When Id is Quefrency, the unit is seconds or hertz depending on HZRatherThanCPM; any
 * other Id uses UNIT_RODER. If HZratherthanCPM is false, each x value is shown as its reciprocal,
 * so the axis reads in hertz.
 */
using System.Collections;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for XAxisQuefrency.	
	/// </summary>
	public class XaxisQuefrency : Xaxis
	{
        public XaxisQuefrency(int plotPoints)
            : base(plotPoints)
		{
		}

        public override string UnitText
        {
            get
            {
                if (Id == DataModel.Plot.Xtype.Quefrency)
                {
                    if (HZRatherThanCPM)
                        return TextRepository.Instance.GetText("PhysUnit.UNIT_SECOND.Text");
                    return TextRepository.Instance.GetText("PhysUnit.UNIT_HERTZ.Text");
                }
                return TextRepository.Instance.GetText("PhysUnit.UNIT_RODER.Text");
            }
            set { unittext = value; }
        }

        public override string PhysicalParameter
        {
            get {
                if (Id == DataModel.Plot.Xtype.Quefrency)
                    return TextRepository.Instance.GetText("Plot.Quef.Text");
                return TextRepository.Instance.GetText("Plot.Roder.Text");
            }
            set { physicalParameter = value; }
        }

        public override int FirstLabel
        {
            get { return 0; }
        }

        /// <summary>
        /// A fixed count of ten labels is reported for this axis.
        /// </summary>
        public override int LabelsOnAxis
        {
            get { return 10; }
        }

        public override string GetXLabel(double xData)
        {
            EngineeringUnit eu;
            // The value, or its reciprocal, goes to EngineeringUnit, and the label joins its
            // ValueString with the Prefix it chose.
            if (HZratherthanCPM)
                eu = new EngineeringUnit(xData, 5);
            else
                eu = new EngineeringUnit(1/xData, 5);
            return eu.ValueString + eu.Prefix;
        }

        public override IList GetXLabels(IScalarData data)
        {
            ArrayList ar = new ArrayList();

            // Labels are taken every reductionFactor points, starting at index reductionFactor -
            // 1. For example, a factor of 4 visits indices 3, 7, 11 and so on.
            int iPos = reductionFactor - 1;
            while (iPos < PlotPoints)
            {
                // Builds the same text as GetXLabel, applied to each visited point.
                EngineeringUnit eu;
                if (HZratherthanCPM)
                    eu = new EngineeringUnit(data[iPos].X, 5);
                else
                    eu = new EngineeringUnit(1/data[iPos].X, 5);
                ar.Add(eu.ValueString + eu.Prefix);
                iPos += reductionFactor;
            }

            return ar;
        }
    }
}
