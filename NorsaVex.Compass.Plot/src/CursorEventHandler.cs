/*
 * Event delegates for the plot cursors. Each takes the sender and the matching event-arguments
 * type nested in PlotCursor, and the cursor interfaces expose events of these types.
 */
namespace NorsaVex.Compass.Plot
{

    public delegate void TrendEventHandler(object sender, PlotCursor.TrendEventArgs e);

    public delegate void CursorEventHandler(object sender, PlotCursor.CursorEventArgs e);

    public delegate void DeltaDiffEventHandler(object sender, PlotCursor.DeltaDiffEventArgs e);

    public delegate void DeltaEventHandler(object sender, PlotCursor.DeltaEventArgs e);

    public delegate void Cursor3DWaterEventHandler(object sender, PlotCursor.Cursor3DWaterEventArgs e);

    public delegate void HarmonicEventHandler(object sender, PlotCursor.HarmonicEventArgs e);

    public delegate void SidebandEventHandler(object sender, PlotCursor.SidebandEventArgs e);
}
