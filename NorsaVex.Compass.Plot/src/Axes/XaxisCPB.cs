/*
 * Logarithmic frequency axis: labels fall at fixed intervals of LogFactor plot points and show Hz,
 * or cycles per minute (the value times 60) when HZRatherThanCPM is false. Unit and parameter
 * names are fetched from TextRepository on every read. Start index, maximum index and step count
 * are looked up from Id.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
    public class XaxisCPB : Xaxis
    {
        public XaxisCPB(int plotPoints) : base(plotPoints) { }
        public override string UnitText
        {
            get
            {
                if (this.HZRatherThanCPM)
                {
                    return TextRepository.Instance.GetText("PhysUnit.UNIT_HERTZ.Text");
                }
                return TextRepository.Instance.GetText("PhysUnit.UNIT_CPM.Text");
            }
            set
            {
                unittext = value;
            }
        }

        public override string PhysicalParameter
        {
            get
            {
                return TextRepository.Instance.GetText("Plot.Freq.Text");
            }
            set
            {
                physicalParameter = value;
            }
        }

        public override int FirstLabel
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Uses double division followed by Convert.ToInt32 rounding. A reductionFactor of 1 gives
        /// 199, and 2 gives 99.5, which rounds to the even 100. A reductionFactor of 0 gives
        /// infinity, which Convert.ToInt32 rejects with OverflowException.
        /// </summary>
        public override double LabelStep
        {
            get
            {
                return Convert.ToInt32(LogFactor / reductionFactor);
            }
        }

        public override double LogFactor
        {
            get
            {
                return 199.0f;
            }
        }

        /// <summary>
        /// Negative input gives a single space in both modes. Otherwise 25 Hz shows as 25 in Hz
        /// mode and 1500 in CPM mode, with at most two decimals and no trailing zeros.
        /// </summary>
        public override string GetXLabel(double xData)
        {
            if (this.HZratherthanCPM)
            {
                if (xData >= 0)
                {
                    return xData.ToString("######.##");
                }
            }
            else
            {
                if (xData >= 0)
                {
                    return (xData * 60f).ToString("######.##");
                }
            }
            return " ";
        }

        /// <summary>
        /// Adds a label when the index is a multiple of LogFactor, then LabelStep - 1 blanks, so
        /// each label takes LabelStep slots. With reductionFactor 1, the label at index 0 is
        /// followed by 198 blanks. data must have an entry at each such index below PlotPoints.
        /// </summary>
        public override IList GetXLabels(IScalarData data)
        {
            IList ret = new ArrayList();
            for (int i = 0; i < PlotPoints; i++)
            {
                if (i % LogFactor == 0.0f)
                {
                    if (this.HZRatherThanCPM)
                    {
                        ret.Add(data[i].X.ToString("######.##"));
                    }
                    else
                    {
                        ret.Add((data[i].X * 60.0).ToString("######.##"));
                    }
                    // needed: the measurement points do not start at 0 Hz since it would not be logarithmic! thus labels shifted by one
                    for (int j = 0; j < LabelStep - 1; j++) 
                    {
                        ret.Add(" ");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Decided by Id alone: Ids other than HEX25 and HEX50 give 0, and a value assigned through
        /// the inherited setter is not read.
        /// </summary>
        public override int StartIndex
        {
            get
            {
                if (Id == Xtype.HEX25) { return 30; }
                if (Id == Xtype.HEX50) { return 10; }
                return 0;
            }
        }

        /// <summary>
        /// Ids not listed give 0, as in Steps.
        /// </summary>
        public override int MaxIndex
        {
            get
            {
                if (Id == Xtype.HEX25) { return 15; }
                if (Id == Xtype.HEX50) { return 46; }
                if (Id == Xtype.HEX100) { return 186; }
                return 0;
            }
        }

        public override int Steps
        {
            get
            {
                if (Id == Xtype.HEX25) { return 60; }
                if (Id == Xtype.HEX50) { return 20; }
                if (Id == Xtype.HEX100) { return 5; }
                return 0;
            }
        }
    }
}
