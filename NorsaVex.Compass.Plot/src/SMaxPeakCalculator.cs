using System;
using System.Collections;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Finds SMax of an orbit: the largest distance sqrt(x*x + y*y) from the centre over the
    /// samples, given as two lists (the X samples, then the Y samples), and the sample index of it.
    /// </summary>
    class SMaxPeakCalculator
    {
        public int SMaxIndex { get; private set; }

        public double CalculateSMax(ArrayList dataList)
        {
            SMaxIndex = 0;
            double smax = 0;
            IList x = (IList)dataList[0];
            IList y = (IList)dataList[1];
            int n = Math.Min(x.Count, y.Count);
            for (int i = 0; i < n; i++)
            {
                double xv = (float)((NorsaVex.Compass.DataModel.IScalarPoint)x[i]).YLast;
                double yv = (float)((NorsaVex.Compass.DataModel.IScalarPoint)y[i]).YLast;
                double s = Math.Sqrt(xv * xv + yv * yv);
                if (s > smax)
                {
                    smax = s;
                    SMaxIndex = i;
                }
            }
            return smax;
        }
    }
}
