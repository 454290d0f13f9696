/*
 * Provides a scatter-plot x axis that borrows its unit text and labels from YAxisHorizontal.
 * Because there is no null check, YAxisHorizontal must be set before UnitText or GetXLabels is
 * used.
 */
using System.Collections;
using NorsaVex.Compass;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot;
using DUTime = NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime;

namespace NorsaVex.Compass.Plot.Axes
{
    public class XaxisScatter : Xaxis
    {
        public XaxisScatter(int PlotPoints)
            : base(PlotPoints)
        { }

        public override string UnitText
        {
            get { return YAxisHorizontal.UnitText; }
            set { YAxisHorizontal.UnitText = value; }
        }

        public override string GetXLabel(double xData)
        {
            // The x value is read as a Unix time and formatted to hundredths of a second.
            return DUTime.Format2String(xData, "yyyy-MM-dd HH:mm:ss.ff");
        }

        public override IList GetXLabels(IScalarData data)
        {
            // The data argument is ignored; the labels are those the horizontal axis already
            // built.
            return YAxisHorizontal.Labels;
        }

    }
}
