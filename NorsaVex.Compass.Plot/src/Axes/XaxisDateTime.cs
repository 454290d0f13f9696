/*
 * Time axis whose labels are timestamps formatted by UnixTime. It has no unit text and uses five
 * labels instead of ten, which doubles the base label spacing: 400 points give a step of 80.
 */
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
    public class XaxisDateTime : Xaxis
    {
        public XaxisDateTime(int plotPoints) : base(plotPoints) { }

        public override string UnitText
        {
            get
            {
                return "";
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
                return TextRepository.Instance.GetText("Plot.Time.Text");
            }
            set
            {
                physicalParameter = value;
            }
        }

        /// <summary>
        /// Zero or negative values show a date-only rendering of 0 instead of the full timestamp
        /// with hundredths of a second.
        /// </summary>
        public override string GetXLabel(double xData)
        {
            if (xData > 0)
            {
                return (UnixTime.Format2String(xData, "yyyy-MM-dd HH:mm:ss.ff"));
            }
            else
            {
                return UnixTime.Format2String(0, "yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Adds one label per plot point, so data must hold at least PlotPoints entries.
        /// </summary>
        public override IList GetXLabels(IScalarData data)
        {
            IList ret = new ArrayList();
            for (int i = 0; i < PlotPoints; i++)
            {
                ret.Add(UnixTime.Format2LineString(data[i].X));
            }
            return ret;
        }

        public override int LabelsOnAxis
        {
            get
            {
                return 5;
            }
        }
    }
}
