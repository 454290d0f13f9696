/*
 * Base Z axis holding one label list. Add does nothing here, and subclasses append one label per
 * added plot.
 */
namespace NorsaVex.Compass.Plot.Axes
{
    using System.Collections;
    using Compass.DataModel;

    public class Zaxis : IZaxis
    {
        protected ArrayList labels = new ArrayList();

        public Zaxis()
        {
            labels.Clear();
        }

        public virtual IList Labels
        {
            get { return labels; }
        }

        public virtual void Add(IScalarPlot plot)
        {
        }
    }
}
