/*
 * Appends one label per added plot: its formatted timestamp, or a blank when the plot is not
 * displayable, keeping one entry per plot.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using CompassCore.DataCollectorFacade.DataModel;
    using Compass.DataModel;

    public class ZaxisTime : Zaxis
    {
        public override void Add(IScalarPlot plot)
        {
            if (plot.Displayable)
            {
                labels.Add(UnixTime.Format2String(plot.Data.TimeStamp));
            }
            else
            {
                labels.Add(" ");
            }
        }
    }

}
