/*
 * An indexed, enumerable list of limit points, each holding low-low, low, reference, high and
 * high-high values as MeasurementValue.
 */
using System.Collections;

namespace NorsaVex.Compass.DataModel
{
    public interface ILimitPoint
    {
        MeasurementValue LowLow { get; }

        MeasurementValue Low { get; }

        MeasurementValue RefValue { get; }

        MeasurementValue High { get; }

        MeasurementValue HighHigh { get; }
    }

    public interface ILimits : IEnumerable
    {
        int Count { get; }

        ILimitPoint this[int index] { get; }
    }
}
