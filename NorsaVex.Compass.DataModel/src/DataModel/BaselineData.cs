/*
 * Holds one serializable baseline curve: a fixed parameter value, a changeable colour and a list
 * of points. Add keeps the points sorted by X, so the indexer and the enumerator return them in
 * ascending X order.
 */
using System;
using System.Collections;
using System.Drawing;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    public class BaselineData : IBaselineData
    {
        private double parameterValue;
        private Color color;
        private ArrayList points;

        public BaselineData(double parameterValue, Color color)
        {
            this.parameterValue = parameterValue;
            this.color = color;
            this.points = new ArrayList();
        }

        public void Add(IBaselinePoint point)
        {
            int i = 0;

            // A linear scan stops at the first point whose X is not smaller than the new one. With
            // X values 1, 3, 3, adding 3 inserts it at index 1, before the equal values.
            while (i < points.Count && ((IBaselinePoint)points[i]).X < point.X)
                ++i;

            points.Insert(i, point);
        }

        #region IBaselineData Members

        public double ParameterValue
        {
            get { return parameterValue; }
        }

        public Color CurveColor
        {
            get { return color; }
            set { color = value; }
        }

        public int Count
        {
            get { return points.Count; }
        }

        public IBaselinePoint this[int index]
        {
            get { return (IBaselinePoint) points[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return points.GetEnumerator();
        }

        #endregion
    }
}
