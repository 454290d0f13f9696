/*
 * Builds the x-axis text for spectrum plots: the unit and parameter names, and the tick labels for
 * frequency or order values. When Id is Fourier, values are shown in hertz or in cycles per
 * minute, depending on the HZ flags. Otherwise the axis is an order axis. GetXLabels walks the
 * data at a stride of reductionFactor and formats each visited point through GetXLabel, so both
 * share one number format.
 */
using System.Collections;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot;

namespace NorsaVex.Compass.Plot.Axes
{
	public class XaxisFrequency : Xaxis
	{
        public XaxisFrequency(int plotPoints)
            : base(plotPoints)
		{
		}

        public override string UnitText
        {
            get
            {
                // Only a Fourier axis has a hertz/CPM choice; every other Id falls through to the
                // order unit.
                if (Id == DataModel.Plot.Xtype.Fourier)
                {
                    if (HZRatherThanCPM)
                        return TextRepository.Instance.GetText("PhysUnit.UNIT_HERTZ.Text");
                    return TextRepository.Instance.GetText("PhysUnit.UNIT_CPM.Text");
                }
                return TextRepository.Instance.GetText("PhysUnit.UNIT_ORDER.Text");
            }
            set { unittext = value; }
        }

        public override string PhysicalParameter
        {
            get {
                if (Id == DataModel.Plot.Xtype.Fourier)
                    return TextRepository.Instance.GetText("Plot.Freq.Text");
                return TextRepository.Instance.GetText("Plot.Order.Text");
            }
            set { physicalParameter = value; }
        }

        /// <summary>
        /// Labels start at the first tick position, with no offset.
        /// </summary>
        public override int FirstLabel
        {
            get { return 0; }
        }

        /// <summary>
        /// Label for one frequency value; negative values give a blank.
        /// </summary>
        public override string GetXLabel(double xData)
        {
			if (xData < 0)
			{
				return " ";
			}
			// Hertz labels keep about seven significant digits: the larger the value, the fewer
			// decimals are allowed. For example, 0.5 uses "#0.#######" and gives "0.5", while
			// 1234.5678 uses "#0.###" and gives "1234.568".
			if (HZratherthanCPM)
			{
				if (xData < 1)
					return xData.ToString("#0.#######");
				if (xData < 10)
					return xData.ToString("#0.######");
				if (xData < 100)
					return xData.ToString("#0.#####");
				if (xData < 1000)
					return xData.ToString("#0.####");
				if (xData < 10000)
					return xData.ToString("#0.###");
				return xData.ToString("#0.##");
			}

			// CPM is per minute, so the value is scaled by 60 before formatting. For example, 2.5
			// becomes 150 and is shown as "150".
			xData = xData * 60;
			if (xData < 100)
				return xData.ToString("#0.#####");
			if (xData < 1000)
				return xData.ToString("#0.####");
			if (xData < 10000)
				return xData.ToString("#0.###");
			if (xData < 100000)
				return xData.ToString("#0.##");
			if (xData < 1000000)
				return xData.ToString("#0.#");
			return xData.ToString("#0");
        }

        public override IList GetXLabels(IScalarData data)
        {
            ArrayList ar = new ArrayList();

            // By default the first label sits on the last point of the first block of
            // reductionFactor points.
            int iPos = reductionFactor - 1;
            int newPos;

            // When several points share one spectrum pin, the start moves back by half a pin so
            // labels centre on it. For example, reductionFactor 8 and PointsPerSpectrumPin 4 give
            // newPos 6, so labels land on indices 6, 14, 22 and so on. A negative newPos keeps the
            // default start.
            if ((PointsPerSpectrumPin > 2) && (data.Count > 2) && (reductionFactor > 1))
            {
                newPos = reductionFactor - (PointsPerSpectrumPin / 2);
                if (newPos >= 0)
                    iPos = newPos;
            }

            // data must hold at least PlotPoints entries, since indices run up to PlotPoints - 1.
            while (iPos < PlotPoints)
            {
                ar.Add(GetXLabel(data[iPos].X));
                iPos += reductionFactor;
            }

            return ar;
        }
    }
}
