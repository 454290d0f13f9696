namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Raised when plot data changes; the arguments carry the update mode.
    /// </summary>
    public delegate void PlotDataHandler(object sender, DisplayUpdateArgs mode);

    /// <summary>
    /// Controls how much of the display is refreshed.
    /// </summary>
    public enum PlotDataUpdateMode
    {
        All, // Update Everything
        Selector, // Just store the Axis
        AnythingElse // Usually  coming from a driven link or something plots have to update themselfs   
    }
}
