/*
 * Extends the scalar data collection so that points read by index are scaled by a displacement gap
 * converter's factor. The index space puts the combined plot points first and the event plot
 * points after them. With a converter, each returned point is a private struct holding the raw
 * point and the factor; it multiplies every valid Y value on read and passes invalid values
 * through. Without a converter, the unscaled combined and event point types are returned. X, the
 * time, is never scaled.
 */
using NorsaVex.Compass.PlotInternals;
using System;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    class DCScalarDataCollection : ScalarDataCollection
    {
        /// <summary>
        /// Optional; when null the indexer returns unconverted points.
        /// </summary>
        DataModel.Plot.DisplacementGapConverter gapConverter;
        public DCScalarDataCollection(NorsaVex.Compass.CommonDataModel.NodeKey key, DateTime start, DateTime end, Point[] points, CPoint[] cPoints, DataModel.Plot.DisplacementGapConverter gapConverter)
            : base(key, start, end, points, cPoints)
        {
            this.gapConverter = gapConverter;
        }

        /// <summary>
        /// override to return a converted point if value is not MeasurementValue.InvalidValue
        /// </summary>
        public override IScalarPoint this[int index]
        {
            get
            {
                // A null combined array counts as zero, so every index then goes to the event
                // data. Example: 5 combined and 3 event points make index 6 read EventPlotData[1].
                int standardDataCount = CombinedPlotData == null ? 0 : CombinedPlotData.Length;
                if (this.gapConverter != null)
                {
                    if (index < standardDataCount)
                    {
                        // The factor is read from the converter at each index access and copied
                        // into the returned struct, so a point keeps the factor that held when it
                        // was fetched.
                        return new DCCombinedScalarPoint(CombinedPlotData[index], gapConverter.GetConversionFactor());
                    }
                    return new DCEventScalarPoint(EventPlotData[index - standardDataCount], gapConverter.GetConversionFactor());
                }
                if (index < standardDataCount)
                {
                    return new CombinedScalarPoint(CombinedPlotData[index]);
                }
                return new EventScalarPoint(EventPlotData[index - standardDataCount]);
            }
        }

        #region private structs
        /// <summary>
        /// Scaled view of a combined point with separate min, max and last values; each getter
        /// converts on every read.
        /// </summary>
        [Serializable]
        private struct DCCombinedScalarPoint : IScalarPoint
        {
            CPoint point;
            float conversionFactor;

            internal DCCombinedScalarPoint(CPoint point, float conversionFactor)
            {
                this.point = point;
                this.conversionFactor = conversionFactor;
            }

            #region IScalarPoint Member

            public double X
            {
                get { return point.pTime; }
            }

            public MeasurementValue YMin
            {
                get { return ConvertedMeasurementValue(new MeasurementValue(point.pMin)); }
            }

            public MeasurementValue YMax
            {
                get { return ConvertedMeasurementValue(new MeasurementValue(point.pMax)); }
            }

            public MeasurementValue YLast
            {
                get
                {
                    return ConvertedMeasurementValue(new MeasurementValue(point.pLast));
                }
            }

            /// <summary>
            /// Example: a value of 2.5 with factor 1000 becomes 2500. Invalid values are returned
            /// as they are, so the invalid marker is never multiplied into an ordinary number.
            /// </summary>
            private MeasurementValue ConvertedMeasurementValue(MeasurementValue val)
            {
                if (!val.Invalid)
                {
                    // multiply the value with conversion factor
                    return new MeasurementValue((val.Value) * conversionFactor);
                }
                else
                {
                    // keep the InvalidValue
                    return val;
                }
            }
            #endregion
        }

        /// <summary>
        /// Scaled view of an event point, which carries a single value, so YMin, YMax and YLast all
        /// return the same converted number.
        /// </summary>
        [Serializable]
        private struct DCEventScalarPoint : IScalarPoint
        {
            NorsaVex.Compass.WebServiceDef.PlotServer.Point point;

            float conversionFactor;
            internal DCEventScalarPoint(NorsaVex.Compass.WebServiceDef.PlotServer.Point point, float conversionFactor)
            {
                this.point = point;
                this.conversionFactor = conversionFactor;
            }

            #region IScalarPoint Member

            public double X
            {
                get { return point.pTime; }
            }

            public MeasurementValue YMin
            {
                get { return ConvertedMeasurementValue(new MeasurementValue(point.pVal)); }
            }

            public MeasurementValue YMax
            {
                get { return ConvertedMeasurementValue(new MeasurementValue(point.pVal)); }
            }

            public MeasurementValue YLast
            {
                get { return ConvertedMeasurementValue(new MeasurementValue(point.pVal)); }
            }

            /// <summary>
            /// Same rule as the combined point: only valid values are multiplied.
            /// </summary>
            private MeasurementValue ConvertedMeasurementValue(MeasurementValue val)
            {
                if (!val.Invalid)
                {
                    // multiply the value with conversion factor
                    return new MeasurementValue((val.Value) * conversionFactor);
                }
                else
                {
                    // keep the InvalidValue
                    return val;
                }
            }
            #endregion
        }
        #endregion
    }
}
