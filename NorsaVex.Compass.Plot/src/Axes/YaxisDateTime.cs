/*
 * Y axis whose values are Unix times. Setting Size rounds the range outward to tenths of its
 * decade and fixes five ticks per step. Labels then formats each tick as a date/time line.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;
using DUTime = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime;

namespace NorsaVex.Compass.Plot.Axes
{
	/// <summary>
	/// Summary description for YAxisDateTime.
	/// </summary>
	public class YaxisDateTime : Yaxis
	{
		public YaxisDateTime()
		{}

        public override ScaleSize Size
        {
            get
            {
                return size; 
            }
            set
            {
                if (value.Max == value.Min)
                {
                    // Widening a zero range by 5 on each side keeps the Log10 of the span finite.
                    value.Max += 5;
                    value.Min -= 5;
                }
				double temp = Math.Pow(10, Math.Floor(Math.Log10(value.Max - value.Min)))/10;
				// Rounding to four places first stops floating noise such as 12.0000001 from
				// pushing a limit a whole step outward. For example, 1000..4600 keeps those limits
				// with a step of 100 and a LabelValue of 20.
				size.Max = (temp)*(Math.Ceiling(Math.Round(value.Max/temp, 4)));
				size.Min = (temp)*(Math.Floor(Math.Round(value.Min/temp, 4)));
                LabelValue = temp/5;
                captiontext = "";
            }
        }

        public override IList Labels
        {
            get 
            {
                labels.Clear();
                // Limits beyond 1e18 get a single blank label instead of a huge tick list.
                if (Math.Abs(Size.Max) > 1e18 || Math.Abs(Size.Min) > 1e18)
                    labels.Add(" ");
                else
                {
                    // Convert.ToInt32 rounds the tick count. For example, 3600 / 20 + 1 gives 181
                    // labels.
                    for (int i = 0, n = Convert.ToInt32((Size.Max - Size.Min) / LabelValue) + 1; i < n; i++)
                        labels.Add(DUTime.Format2LineString(i*LabelValue + Size.Min));
                }
                return labels;
            }
        }
	}
}
