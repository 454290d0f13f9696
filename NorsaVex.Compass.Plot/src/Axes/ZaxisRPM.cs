/*
 * Appends one label per added plot: the truncated speed with a localised unit, or a blank for
 * plots that are not displayable.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using NorsaVex.Compass.DataModel;

    public class ZaxisRPM : Zaxis
    {
        public override void Add(IScalarPlot plot)
        {
            if (plot.Displayable)
            {
                labels.Add(((int)plot.Data.Rpm) + " " + TextRepository.Instance.GetText("PhysUnit.UNIT_RPM.Text"));
            }
            else
            {
                labels.Add(" ");
            }
        }
    }
}
