/*
 * Value type holding the zoom state, zoom factor, axis offset, x range and bin resolution used to
 * lay out an x axis. Cursor factories read its range and resolution.
 */
namespace NorsaVex.Compass.Plot.PlotCursor
{
    /*Structure for retaining data needed to calc a xaxis display*/
    public struct XAxisData
    {
        public bool _zoom;
        public double _zoomfactor;
        public double _xAxisOffset;
        public double _maxXValue;
        public double _minXValue;
        /// <summary>
        /// Used as the auto-adjust step by the sideband and harmonic cursors.
        /// </summary>
        public double Resolution;

        /// <summary>
        /// A struct constructor must assign every field, so this overload sets Resolution to 0.
        /// </summary>
        public XAxisData(bool zoom, double zoomfactor, double xAxisOffset, double minXValue, double maxXValue)
        {
            _zoom = zoom;
            _zoomfactor = zoomfactor;
            _xAxisOffset = xAxisOffset;
            _maxXValue = maxXValue;
            _minXValue = minXValue;
            Resolution = 0;
        }

        public XAxisData(bool zoom, double zoomfactor, double xAxisOffset, double minXValue, double maxXValue, double resolution)
        {
            _zoom = zoom;
            _zoomfactor = zoomfactor;
            _xAxisOffset = xAxisOffset;
            _maxXValue = maxXValue;
            _minXValue = minXValue;
            Resolution = resolution;
        }
    }
}
