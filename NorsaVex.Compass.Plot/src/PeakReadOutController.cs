/*
 * Fills an OrbitReadOut with one line per entry of plotArray, in the array's order. CalculatePeak
 * first picks a single Y axis for formatting. It then splits each DualTime at the display's
 * PlotPoints, computes the spread of each part with PeakToPeak, and writes both values as text. It
 * depends on the display, read-out and plot model given to the constructor and keeps no other
 * state.
 */
using System;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Axes;
using NorsaVex.Compass.PlotInternals;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Writes the peak-to-peak values of each orbit into the peak read-out: one row per orbit with
    /// the peak-to-peak of the X channel (the first PlotPoints samples of the orbit's series) and of
    /// the Y channel (the rest), as the SMax read-out splits them.
    /// </summary>
    class PeakReadOutController
    {
        private readonly ArrayList plotArray;
        private readonly Displays.Display userDisplay;
        private readonly OrbitReadOut readOut;
        private readonly PlotModel setting;

        public PeakReadOutController(ArrayList/*of DualTime*/ plotArray, Displays.Display display, OrbitReadOut readOutPeak, PlotModel model)
        {
            this.plotArray = plotArray;
            this.userDisplay = display;
            this.readOut = readOutPeak;
            this.setting = model;
        }

        public void CalculatePeak()
        {
            readOut.ListboxVisible = true;
            readOut.lblTitle.Text = TextRepository.Instance.GetText("Plot.TogglePeakCommand.Text");
            readOut.ClearAllvalues();
            IYaxis axis = null;
            // Every line is formatted with the axis of the last loaded measurement that has one.
            // If no measurement has one, values are printed with G4.
            foreach (ShowMeasurement measurement in setting.ShowMeasurements)
            {
                if (((IModel)measurement.Measurement).IsLoaded && userDisplay.GetYAxis(measurement.Measurement) != null)
                    axis = userDisplay.GetYAxis(measurement.Measurement);
            }
            int index = 0;
            foreach (DualTime data in plotArray)
            {
                int points = userDisplay.XAxis.PlotPoints;
                // A series needs more than PlotPoints samples, or the Y part would be empty.
                // Otherwise the row gets the no-data text and the row index still advances, so
                // rows stay matched to orbits.
                if (data.GetDut() == null || data.Count <= points)
                {
                    readOut.AddValue(index++, TextRepository.Instance.GetText("Plot.NoData.Text"));
                    continue;
                }
                // Example: with PlotPoints 4 and 8 samples, X covers indexes 0 to 3 and Y covers 4
                // to 7.
                double ppX = PeakToPeak(data, 0, points);
                double ppY = PeakToPeak(data, points, data.Count);
                string x = axis != null ? axis.FormattedDiff(ppX, axis.UnitText) : ppX.ToString("G4");
                string y = axis != null ? axis.FormattedDiff(ppY, axis.UnitText) : ppY.ToString("G4");
                readOut.AddValue(index++, (TextRepository.Instance.GetText("Plot.SMaxReadOutController.ChannelX.Text") + ": " + x + " "
                                           + TextRepository.Instance.GetText("Plot.SMaxReadOutController.ChannelY.Text") + ": " + y).Replace("\t", " "));
            }
        }

        private static double PeakToPeak(DualTime data, int from, int to)
        {
            double min = double.MaxValue, max = double.MinValue;
            for (int i = from; i < to; i++)
            {
                // Each YLast is narrowed to float before use, so the result has float precision.
                double v = (float)data[i].YLast;
                // Samples at or above 1e108 are left out of both extremes.
                if (v >= 1e108) continue;
                min = Math.Min(min, v);
                max = Math.Max(max, v);
            }
            // If every sample is skipped, max stays below min and the result is 0. Example:
            // samples 2, -1 and 5 give 5 - (-1) = 6.
            return max >= min ? max - min : 0;
        }
    }
}
