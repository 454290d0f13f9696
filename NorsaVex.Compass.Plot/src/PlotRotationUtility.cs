using System;
using System.Collections;
using System.Collections.Generic;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Turns the readings of two probes mounted at angle1 and angle2 (degrees, in the plot's
    /// frame as SensorAngles gives them) into the displacement's components along 0 and 90
    /// degrees. Each reading is the projection of the shaft displacement on its probe's
    /// direction, so the order of the two probes does not matter as long as each reading comes
    /// with its own probe's angle. Hidden points (1e108) stay hidden.
    /// </summary>
    public static class PlotRotationUtility
    {
        private const double Hidden = 1e108;

        /// <summary>
        /// Returns a list of two ArrayLists of doubles: the components along 0 and along 90
        /// degrees, which the XY drivers take as a (value, x value) pair.
        /// </summary>
        public static IList GetRotatedValues(IList valuesX, IList valuesY, double angle1, double angle2)
        {
            ArrayList x = new ArrayList();
            ArrayList y = new ArrayList();
            int n = Math.Min(valuesX.Count, valuesY.Count);
            for (int i = 0; i < n; i++)
            {
                double h, v;
                Rotate(Convert.ToDouble(valuesX[i]), Convert.ToDouble(valuesY[i]), angle1, angle2, out h, out v);
                x.Add(h);
                y.Add(v);
            }
            return new ArrayList { x, y };
        }

        /// <summary>
        /// The shaft centreline's form: the same two components, horizontal (along 90) first and
        /// vertical (along 0) second, as the shaft centreline display names them.
        /// </summary>
        public static IList GetRotatedSclValues(IList valuesX, IList valuesY, double angleX, double angleY)
        {
            IList rotated = GetRotatedValues(valuesX, valuesY, angleX, angleY);
            return new ArrayList { rotated[1], rotated[0] };
        }

        private static void Rotate(double p1, double p2, double angle1, double angle2, out double h, out double v)
        {
            double a1 = angle1 * Math.PI / 180.0, a2 = angle2 * Math.PI / 180.0;
            double det = Math.Sin(a2 - a1);
            if (p1 >= Hidden || p2 >= Hidden || Math.Abs(det) < 1e-9)
            {
                h = p1;
                v = p2;
                return;
            }
            h = (p1 * Math.Sin(a2) - p2 * Math.Sin(a1)) / det;
            v = (p2 * Math.Cos(a1) - p1 * Math.Cos(a2)) / det;
        }
    }
}
