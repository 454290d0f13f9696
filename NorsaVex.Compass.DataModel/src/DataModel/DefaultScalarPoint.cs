/*
 * A serializable scalar sample at one X position. It carries the smallest, largest and last
 * measured values for that position. All four fields can be read and replaced through the
 * IScalarPoint properties, and the constructor sets them all at once.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
    [Serializable]
    public class DefaultScalarPoint : IScalarPoint
    {
        private double x;
        private MeasurementValue minY;
        private MeasurementValue maxY;
        /// <summary>
        /// The measurement values are stored exactly as passed in; the constructor does not check
        /// that the minimum is below the maximum.
        /// </summary>
        private MeasurementValue lastY; 

        public DefaultScalarPoint(double x,
            MeasurementValue minY, MeasurementValue maxY, MeasurementValue lastY)
        {
            this.x = x;
            this.minY = minY;
            this.maxY = maxY;
            this.lastY = lastY;
        }

        #region IScalarPoint Members

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public MeasurementValue YMin
        {
            get { return minY; }
            set { minY = value; }
        }

        public MeasurementValue YMax
        {
            get { return maxY; }
            set { maxY = value; }
        }

        public MeasurementValue YLast
        {
            get { return lastY; }
            set { lastY = value; }
        }
        #endregion
    }
}
