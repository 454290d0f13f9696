/*
 * Turns a set of limits into five plot curves: danger high, alert high, reference, alert low and
 * danger low. The constructor spaces the limits evenly in X from xMin, keeps those positions and
 * sets up a template of curve settings. Each curve method builds one point per limit at those
 * positions from one limit field and hands the list to NewCurve, which wraps it with the
 * template's settings. Curves are rebuilt on every call.
 */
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
            // With 11 limits over 0..1000 the step is 100; a single limit uses the full range
            // as its step and sits at xMin.
            double stepSize = limits.Count > 1 ? (xMax - xMin) / (limits.Count - 1) : xMax - xMin;
            x = new double[limits.Count];
            for (int i = 0; i < limits.Count; i++)
            {
                // Limit i sits at xMin + i * stepSize, so with two or more limits the last one
                // lands exactly on xMax.
                x[i] = i * stepSize + xMin;
            }
            // Template settings; every curve method returns its own wrapper with these settings.
            wrapper = new ScalarDataWrapper(null);
            wrapper.CPBOffset = 0;
            wrapper.Rpm = 0;
            // XResolution carries the spacing between neighbouring limit points to every curve.
            wrapper.XResolution = stepSize;
        }

        public IScalarData DangerHighPoints()
        {
            ArrayList plotPoints = new ArrayList();
            // All three Y values take the HighHigh field, and the YLast of the final point is then
            // set to the invalid value.
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].HighHigh, limits[i].HighHigh, limits[i].HighHigh));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            return NewCurve(plotPoints);
        }

        public IScalarData AlertHighPoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].High, limits[i].High, limits[i].High));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            return NewCurve(plotPoints);
        }

        public IScalarData ReferencePoints()
        {
            ArrayList plotPoints = new ArrayList();
            // Same pattern as the other curve methods, using RefValue for all three Y values.
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].RefValue, limits[i].RefValue, limits[i].RefValue));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            return NewCurve(plotPoints);
        }

        public IScalarData AlertLowPoints()
        {
            ArrayList plotPoints = new ArrayList();
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].Low, limits[i].Low, limits[i].Low));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            return NewCurve(plotPoints);
        }

        public IScalarData DangerLowPoints()
        {
            ArrayList plotPoints = new ArrayList();
            // Same pattern as the other curve methods, using LowLow for all three Y values.
            for (int i = 0; i < limits.Count; i++) plotPoints.Add(new DefaultScalarPoint(
                x[i], limits[i].LowLow, limits[i].LowLow, limits[i].LowLow));
            ((DefaultScalarPoint)plotPoints[limits.Count - 1]).YLast = new MeasurementValue((float)MeasurementValue.InvalidValue);
            return NewCurve(plotPoints);
        }

        private IScalarData NewCurve(ArrayList plotPoints)
        {
            // Each call builds a new wrapper, so returned curves do not share settings objects
            // with the template or with each other.
            ScalarDataWrapper curve = new ScalarDataWrapper(null);
            curve.CPBOffset = wrapper.CPBOffset;
            curve.Rpm = wrapper.Rpm;
            curve.XResolution = wrapper.XResolution;
            curve.List = plotPoints;
            return curve;
        }

        /// <summary>
        /// Holds only settings with no points; NewCurve copies CPBOffset, Rpm and XResolution from
        /// it.
        /// </summary>
        private ScalarDataWrapper wrapper;
        private ILimits limits;
        /// <summary>
        /// X position of each limit, at the same index as in limits.
        /// </summary>
        private double[] x;
    }
}
