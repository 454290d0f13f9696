using System;

namespace NorsaVex.Compass.DataModel.Plot
{
    /// <summary>
    /// Serialization-class for the Performance-Map.
    /// </summary>
    /// <remarks>
    /// The attribut Serializable has been used to enable serialization with binaryFormatter.
    /// It means that all properties only should implement basic types.
    /// </remarks>
    [Serializable] 
    public class PerformanceMarker
    {
        /// <summary>
        /// Different MarkerTypes used to plot the MarkerType property
        /// </summary>
        public enum MarkerType
        {
            /// <summary>
            /// None is 0, so an unset field means no marker. The rest follow as 1 to 12, so
            /// reordering them changes values already serialized.
            /// </summary>
            None = 0, Rect, Circle, Triangle, Diamond, Marble, HorizontalLine, VerticalLine, Cross, InvertedTriangle, X, Picture, Many
        };

        /// <summary>
        /// MarkerType in which type the Performance-Map Point should be plotted
        /// </summary>
        public MarkerType Marker;

        /// <summary>
        /// Size of the performance marker
        /// </summary>
        public Int16 Size;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceMarker"/> class.
        /// </summary>
        public PerformanceMarker()
        {
        }
    }
}
