#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;

using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.DataModel;

#endregion

namespace NorsaVex.Compass.Plot.Displays
{
    /// <summary>
    /// Curve-point extraction and time-to-index conversion for plotted scalar data.
    /// </summary>
    internal class DutDisplayAlgorithms
    {
        public ArrayList GetCurvePoints(IScalarData sdata, IXaxis xAxis) 
        {
            ArrayList list = new ArrayList();
            // Reads exactly xAxis.PlotPoints entries, so sdata must hold at least that many
            // points.
            for (int i = 0; i < xAxis.PlotPoints; ++i) 
            {
                if (sdata[i].YMax.Invalid)
                {
                    if (sdata[i].YMin.Invalid)
                    {
                        // 1e+108 marks a point whose YMax and YMin are both invalid; a point with
                        // only one of them invalid still yields YLast.
                        list.Add(1e+108);
                        continue;
                    }
                }
                list.Add(Convert.ToDouble((float)sdata[i].YLast));
            }
            return list;
        }

        public ArrayList GetCurvePoints(int fromIndex, int toIndex, IScalarData data, IXaxis xAxis)
        {
            // The selection holds toIndex - fromIndex points, and the loop below needs at least
            // xAxis.PlotPoints of them.
            IScalarData source = GetSelection(fromIndex, toIndex, data);

            ArrayList list = new ArrayList();
            for (int i = 0; i < xAxis.PlotPoints; ++i)
            {
                if (source[i].YMax.Invalid)
                {
                    if (source[i].YMin.Invalid)
                    {
                        list.Add(1e+108);
                        continue;
                    }
                }
                list.Add(Convert.ToDouble((float)source[i].YLast));
            }
            return list;
        }

        /// <summary>Return the subrange of the data as defined by from and to indexes.</summary>
        /// <param name="fromIndex">Index start value that should be used on the input data.</param>
        /// <param name="toIndex">Index end value that should be used on the input data.</param>
        /// <param name="data">Data input.</param>
        public static IScalarData GetSelection(int fromIndex, int toIndex, IScalarData data)
        {
            ScalarDataWrapper dataCopy = new ScalarDataWrapper(data);
            IList newData = new ArrayList();

            // Half-open range: fromIndex is included and toIndex is not; the selection is empty
            // when toIndex <= fromIndex.
            for (Int32 i = fromIndex; i < toIndex; ++i)
            {
                newData.Add(new DefaultScalarPoint(data[i].X,
                                                   new MeasurementValue((float)data[i].YMin),
                                                   new MeasurementValue((float)data[i].YMax),
                                                   new MeasurementValue((float)data[i].YLast)));
            }

            dataCopy.List = newData;
            dataCopy.XResolution = data.XResolution;

            return dataCopy;
        }

        /// <summary>Return the index for the given value, based on the start time offset of source and cilsteps.</summary>
        /// <param name="value">Position (in time) that we want to convert to index.</param>
        /// <param name="CILsource">Data that must be non-empty for an index to be computed.</param>
        /// <param name="source">The data we get the start time offset from.</param>
        /// <param name="cilsteps">Data resolution per second.</param>
        public double GetXIndexFromValue(double value, IScalarData CILsource, IScalarData source, double cilsteps)
        {
            if (CILsource is EmptyCollection)
            {
                return 0;
            }

            // CILsource only has to be non-empty; the index is computed from source, whose first
            // point must then exist.
            if (CILsource != null && CILsource.Count > 0)
            {
                // For example, source[0].X = 10, value = 12.5 and cilsteps = 0.5 give index 5.
                return (value - source[0].X) / cilsteps;
            }
            return 0;
        }

        public IScalarPoint GetXValue(double index, IScalarData CILsource, IScalarData source, double cilsteps)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even one
            // (2.5 gives 2, 3.5 gives 4); the result must lie within CILsource.
            int i = Convert.ToInt32(GetXIndexFromValue(index, CILsource, source, cilsteps));
            return CILsource[i];
        }

        public IScalarPoint GetYValue(double index, IScalarData CILsource, IScalarData source, double cilsteps, int plotresolution)
        {
            int i = Convert.ToInt32(GetXIndexFromValue(index, CILsource, source, cilsteps));
            // Reads the point plotresolution entries after the one GetXValue returns for the same
            // position.
            return CILsource[i + plotresolution];
        }
    }
}
