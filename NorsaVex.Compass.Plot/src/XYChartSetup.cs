namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// XY Chart setup structure.
    /// </summary>
    public class XYChartSetup : ChartSetup
    {
        #region Public Fields

        /// <summary>
        /// The horizontal axis.
        /// </summary>
        public IYaxis HorisontalAxis;

        #endregion Public Fields

        #region Constructors and Destructors
                /// <summary>
        /// Initializes a new instance of the <see cref="XYChartSetup"/> class.
        /// Constructor.
        /// </summary>
        /// <param name="displaytype">The display type.</param>
        public XYChartSetup(DisplayDriverType displaytype) : base(displaytype)
        {
        }

        #endregion Constructors and Destructors
    }
}
