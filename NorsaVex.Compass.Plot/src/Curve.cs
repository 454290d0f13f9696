namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Wraps curve settings, which are fixed when the curve is built.
    /// </summary>
    public class Curve : ICurve
    {
        public Curve(PlotSerieSettingEx curvesettings)
        {
            this.Setup = curvesettings;
        }

        /// <summary>
        /// Gets or sets the setup.
        /// </summary>
        /// <value>The setup.</value>
        public PlotSerieSettingEx Setup { get; private set; }
    }
}
