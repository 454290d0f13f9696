using System.Collections;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Computes the limit curves for a plot
    /// </summary>
    public class LimitComputer
    {
        /// <summary>
        ///  
        /// <p>Default constructor.</p> 
        /// 
        /// @param limits The limits, one per data point.
        /// @param xMin Minimum x-value. xMax Maximum x-value.
        ///  
        /// </summary>
        ///
        public LimitComputer(ILimits limits, int resolution, double xMin, double xMax)
        {
            this.limits = limits;
            // With 11 limits over 0..1000 the step is 100; a single limit divides by zero and
            // gives a NaN or infinite step.
            double stepSize = (xMax - xMin) / (limits.Count - 1);
            x = new double[limits.Count];
            for (int i = 0; i < limits.Count; i++)
            {
                x[i] = i * stepSize + xMin;
            }
            // Every curve method reuses this single wrapper, so the data returned by an earlier
            // call is replaced by the next one.
            wrapper = new ScalarDataWrapper(null);
            wrapper.CPBOffset = 0;
            wrapper.Rpm = 0;
            wrapper.XResolution = stepSize;
        }

        public IScalarData DangerHighPoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].HighHigh, limits[i].HighHigh, limits[i].HighHigh));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            wrapper.List = plotPoints;
            return wrapper;
        }

        public IScalarData AlertHighPoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].High, limits[i].High, limits[i].High));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            wrapper.List = plotPoints;
            return wrapper;
        }

        public IScalarData ReferencePoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].RefValue, limits[i].RefValue, limits[i].RefValue));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            wrapper.List = plotPoints;
            return wrapper;
        }

        public IScalarData AlertLowPoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].Low, limits[i].Low, limits[i].Low));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            wrapper.List = plotPoints;
            return wrapper;
        }

        public IScalarData DangerLowPoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].LowLow, limits[i].LowLow, limits[i].LowLow));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            wrapper.List = plotPoints;
            return wrapper;
        }

        private ScalarDataWrapper wrapper;
        private ILimits limits;
        private double[] x;
    }
}
