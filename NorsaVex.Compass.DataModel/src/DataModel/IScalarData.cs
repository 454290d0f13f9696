/*
 * Interfaces for scalar plot data: a series of points along X, each with minimum, maximum and last
 * Y values, plus time stamps, X range, resolution and speed figures; lists of such series with a Z
 * range and tracking flag; and a provider exposing one series with Refresh. Lists and series
 * extend IModel, so they also report Changed and IsLoaded.
 */
using System;
using System.Collections;

namespace NorsaVex.Compass.DataModel
{
    public interface IScalarData : IEnumerable, IModel
    {
        int Count { get; }

        IScalarPoint this[int index] { get; }

        double MinX { get; }

        double MaxX { get; }

        DateTime TimeStamp { get; }

        DateTime LastTimeStamp { get; }

        double XResolution { get; }

        float Rpm { get; }

        float MaxRpm { get; }

        int CPBOffset { get; }
    }

    public interface IScalarDataList : IEnumerable, IModel
    {
        int Count { get; }

        bool IsTracking { get; }

        double MinZ { get; }

        double MaxZ { get; }

        IScalarData this[int index] { get; }
    }

    public interface IScalarPlotProvider
    {
        IScalarData PlotData { get; }

        void Refresh();
    }

    public interface IScalarPoint
    {
        double X { get; }

        MeasurementValue YMin { get; }

        MeasurementValue YMax { get; }

        MeasurementValue YLast { get; }
    }

    public interface ISegDataList : IEnumerable, IModel
    {
        int Count { get; }

        bool IsTracking { get; }

        double MinZ { get; }

        double MaxZ { get; }

        PlotInternals.SingleSegData this[int index] { get; }
    }
}
