/*
 * Y axis that mirrors another axis's top limit into a symmetric range. CopyFrom stores the range
 * -Max..Max and keeps the source limits in localSize. Labels maps tick positions back onto
 * localSize, leaving ticks below localSize.Min blank.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for YAxisEGT.
	/// </summary>
	public class YaxisEGT : Yaxis
	{
        /// <summary>
        /// Holds the copied Min and Max, which the Labels formula uses to relabel the symmetric
        /// range.
        /// </summary>
        private ScaleSize localSize;

        public YaxisEGT()
        {}

        public override bool CanOverride
        {
            get{ return true;}
        }

        public override void CopyFrom(IYaxis copy)
        {
            // Only the copy's Max is used here, giving a range centred on zero.
            size = new ScaleSize(-copy.Size.Max, copy.Size.Max);
            localSize = new ScaleSize(copy.Size.Min, copy.Size.Max);
            Format = copy.Format;
            LabelScaling = copy.LabelScaling;
            LabelValue = copy.LabelValue;
            Meas = copy.Meas;
            CaptionText = "";
            UnitText = copy.UnitText;
            UnitTextExtended = copy.UnitTextExtended;
        }

        public override IList Labels
        {
            get 
            {
                labels.Clear();
                // On a log scale no numeric labels are produced.
                if( Log )
                    labels.Add(" ");
                else
                {
                    if (Math.Abs(Size.Max) > 1e18 || Math.Abs(Size.Min) > 1e18)
                        labels.Add(" ");
                    else
                    {
                        double tempVal;
                        for(int i=0, n=Convert.ToInt32((Size.Max-Size.Min)/LabelValue)+1; i<n; i++)
                        {
                            // Maps tick i from the symmetric axis onto localSize.Min..Max. For
                            // example, with copied limits 2..10, a size of -10..10, LabelValue 2
                            // and LabelScaling 1, this gives 11 ticks. Tick 0 is -6, which is
                            // blank; tick 5 is 2; tick 10 is 10.
                            tempVal = LabelScaling * (i*LabelValue*(1-localSize.Min/Size.Max) + 2*localSize.Min - Size.Max);
                            labels.Add(tempVal >= LabelScaling*localSize.Min ? tempVal.ToString("###0.###"):"");
                        }
                    }
                }
                return labels;
            }
        }
	}
}
