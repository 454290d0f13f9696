/*
 * An immutable, serializable X/Y point: both values are set once in the constructor and can only
 * be read after that.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    public class BaselinePoint : IBaselinePoint
    {
        private double x;
        private double y;

        public BaselinePoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }
    }
}
