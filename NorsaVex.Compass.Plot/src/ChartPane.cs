namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Wraps pane settings, which are fixed when the pane is built.
    /// </summary>
    public class ChartPane : IPane
    {
        public ChartPane(PaneSetting panesetting)
        {
            this.PaneSetup = panesetting;
        }

        /// <summary>
        /// Gets or sets the setup.
        /// </summary>
        /// <value>The setup.</value>
        public PaneSetting PaneSetup { get; private set; }

    }
}
