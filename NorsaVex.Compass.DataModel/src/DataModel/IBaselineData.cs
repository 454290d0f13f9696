/*
 * Read-only interfaces for baseline curves: a list of curves, each an indexed and enumerable
 * sequence of X/Y points with a parameter value and a curve color.
 */
using System.Collections;
using System.Drawing;

namespace NorsaVex.Compass.DataModel
{
    public interface IBaselineData : IEnumerable
    {
        int Count { get; }

        IBaselinePoint this[int index] { get; }

        double ParameterValue { get; }

        /// <summary>
        /// The only settable member in these interfaces, so callers can recolor a curve without
        /// changing its points.
        /// </summary>
        Color CurveColor { get; set; }
    }

    public interface IBaselineDataList : IEnumerable
    {
        int Count { get; }

        IBaselineData this[int index] { get; }
    }

    public interface IBaselinePoint
    {
        double X { get; }

        double Y { get; }
    }
}
