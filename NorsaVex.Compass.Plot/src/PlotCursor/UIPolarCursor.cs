/*
 * A single-cursor variant for polar plots that keeps no visible pin and no readout text. Mouse
 * moves are ignored. A click reports both the x and y values under the pointer, and Left/Right
 * keys report only a direction. The owner of the CursorNotify event turns these into positions.
 */
using System;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.Plot.Displays;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    public class UIPolarCursor : UISingleCursor
    {
        public UIPolarCursor(Chart chart, CursorReadOut readout, IXaxis xAxis, int xPlotpoints)
            : base(chart, readout, xAxis, xPlotpoints)
        { }
        public override int InitCursor(double position)
        {
            cursorIndex = readout.AddCursor(50); //Create a blank frame at row 50
            // Readout row is cleared straight after it is added, and the pin is hidden.
            readout.ClearArea(cursorIndex); //Initially we don't want any info so clear it.

            Pin.Show = false;
            CursorNotify(this, new CursorEventArgs(position));

            return 0;
        }
        /// <summary>
        /// Left empty so dragging over the chart never moves this cursor.
        /// </summary>
        public override void chart_MouseMove(System.Object sender, HitTestEventArgs e)
        {

        }

        public override void  chart_MouseDown(System.Object sender, HitTestEventArgs e)
        {
            // Clicks that hit nothing, or hit an accessibility row, are ignored.
            if (e.HitType == HitType.None || e.HitType == HitType.AccessibilityRow) return;
            double xval, yval;
            // Pixels are converted through both axes, so the event carries a two-element {x, y}
            // array instead of a single position.
            xval = chart.AxisX.PixelToValue(e.X);
            yval = chart.AxisY.PixelToValue(e.Y);
            double[] vals = { xval, yval };
            CursorNotify(this, new CursorEventArgs(vals));
        }

        public override void chart_KeyDown(System.Object sender, KeyEventArgs e)
        {
            //Enter only if the cursor has been initialised
            if (chart.Data.Points == 0) return;
            // KeyData includes modifier flags, so only unmodified Left or Right presses match;
            // Shift+Left, for example, is ignored.
            if ((e.KeyData == Keys.Left || e.KeyData == Keys.Right))
            {
                keyactive = true;
                leftdirection = (e.KeyData == Keys.Left);
                // No position is sent; the receiver must use LeftDirection to step the cursor.
                CursorEventArgs arg = new CursorEventArgs((double[])null);
                arg.LeftDirection = leftdirection;
                arg.MovedByKey = true;
                arg.FastMove = false;
                CursorNotify(this, arg);
            }
        }
    }
}
