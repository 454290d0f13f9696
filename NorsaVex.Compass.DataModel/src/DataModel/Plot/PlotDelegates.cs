/*
 * Event handler signatures for measurement-on-demand availability changes and show-measurement
 * changes.
 */
namespace NorsaVex.Compass.DataModel.Plot
{
    public delegate void MoDAvailibilityChanged(object sender, MoDEventArgs e);

    public delegate void ShowMeasurementChanged(object sender, ShowMeasurementChangedEventArgs e);
}
