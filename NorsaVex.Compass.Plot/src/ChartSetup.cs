namespace NorsaVex.Compass.Plot
{
    using System.Collections.Generic;

    /// <summary>
    /// Setup structure.
    /// </summary>
    public class ChartSetup
    {
        #region Public Fields

        /// <summary>
        /// The display.
        /// </summary>
        public DisplayDriverType display;

        /// <summary>
        /// The axes.
        /// </summary>
        public List<IYaxis> yaxes;

        /// <summary>
        /// The x axis.
        /// </summary>
        public IXaxis xaxis;

        /// <summary>
        /// The panes.
        /// </summary>
        public List<IPane> Panes;

        /// <summary>
        /// The curves.
        /// </summary>
        public List<ICurve> Curves;

        /// <summary>
        /// The lines
        /// </summary>
        public List<ILine> lines;

        /// <summary>
        /// The annotations.
        /// </summary>
        public List<IAnnotation> annotations;
        #endregion Public Fields

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSetup"/> class.
        /// Constructor.
        /// </summary>
        /// <param name="displaytype">The display type.</param>
        public ChartSetup(DisplayDriverType displaytype)
        {
            this.display = displaytype;
            // All lists start empty rather than null, so callers can add to them directly; xaxis
            // stays null until it is assigned.
            yaxes = new List<IYaxis>();
            Panes = new List<IPane>();
            Curves = new List<ICurve>();
            lines = new List<ILine>();
            annotations = new List<IAnnotation>();
        }

        #endregion Constructors and Destructors
    }
}
