/*
 * Returns the latest measurement of a tree element, multiplied by a gap conversion factor. The
 * base provider supplies the cache key. Value reads the cached plot-server point and scales it
 * with the converter, if one has been assigned.
 */
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public class LastConvertedMeasurementProvider : LastMeasurementProvider
    {
        private NorsaVex.Compass.DataModel.Plot.DisplacementGapConverter gapConverter;

        #region public
        public NorsaVex.Compass.DataModel.Plot.DisplacementGapConverter GapConverter
        {
            set
            {
                this.gapConverter = value;
            }
        }
        #endregion

        #region inner
        public LastConvertedMeasurementProvider(ITreeElement element) :
            base(element)
        {
        }

        public override MeasurementValue Value
        {
            get
            {
                // The factor is read again on each Value read, so assigning GapConverter later
                // affects the next read. With no converter, the factor is 1. Example: pVal 2.0
                // with factor 0.5 gives 1.0.
                float conversionFactor = gapConverter != null ? gapConverter.GetConversionFactor() : 1.0f;
                var pt = DataCache.Get(cacheKey) as WebServiceDef.PlotServer.Point;
                if (pt != null)
                {
                    return ConvertedMeasurementValue(new MeasurementValue(pt.pVal), conversionFactor);
                }
                return MeasurementValue.InvalidValue;
            }
        }

        private MeasurementValue ConvertedMeasurementValue(MeasurementValue val, float conversionFactor)
        {
            // Invalid values are passed through unscaled, so they stay marked invalid instead of
            // being multiplied.
            return val.Invalid
                ? val
                : new MeasurementValue(val.Value*conversionFactor);
        }

        #endregion
    }
}
