/*
 * Extension helpers: one looks up whether a tree element is visible in a plot model, the other
 * switches a control's protected double buffering.
 */
using System;
using System.Reflection;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the Visible flag of the first shown measurement whose PlotKey equals the
        /// element's; an element with no matching entry counts as visible.
        /// </summary>
        public static bool IsPlotVisible(this PlotModel model, ITreeElement element)
        {
            var visible = true;
            var showMeas = model.ShowMeasurements;
            foreach (var measurement in showMeas)
            {
                if (measurement.Measurement.PlotKey.Equals(element.PlotKey))
                {
                    visible = measurement.Visible;
                    break;
                }
            }
            return visible;
        }

        /// <summary>
        /// DoubleBuffered is not public on Control, so it is set through reflection on the
        /// control's runtime type.
        /// </summary>
        public static void DoubleBuffered(this System.Windows.Forms.Control control, bool enable)
        {
            var doubleBufferPropertyInfo = control.GetType().GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            doubleBufferPropertyInfo.SetValue(control, enable, null);
        }
    }
}
