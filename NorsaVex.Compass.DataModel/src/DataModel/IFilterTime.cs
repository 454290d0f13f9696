/*
 * Cloneable filter settings: a relative span counted back in a chosen unit, or an absolute time,
 * each with an Applicable switch.
 */
using System;

namespace NorsaVex.Compass.DataModel
{
    public interface IFilterBackTime : ICloneable
    {
        int TimeSpan { get; set; }

        FilterBackTimeSpanUnitEnum TimeSpanUnit { get; set; }

        string TimeSpanUnitText { get; }

        bool Applicable { get; set; }
    }

    public interface IFilterTime : ICloneable
    {
        DateTime Time { get; set; }

        bool Applicable { get; set; }
    }
}
