using System;
using System.Windows.Forms;
using System.Drawing;
using ChartFX.WinForms;
using ChartFX.WinForms.Adornments;
using ChartFX.WinForms.Annotation;
using ChartFX.WinForms.Data;
using NorsaVex.Compass.Plot.Displays;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Cursor of the 3D waterfall display
    /// </summary>
    public class UI3DWaterfallCursor : UISingleCursor
    {
        /// <summary>
        /// Holds the shape of a check that a z index has data.
        /// </summary>
        public delegate bool DelegateGetZLabelValid(int x);

        #region member definition

        private int s3DPoint = -1;

        private int s3DSerie = -1;

        /// <summary>
        /// reduction factor from x-Axis
        /// </summary>
        double reductionFactor;

        /// <summary>
        /// section
        /// </summary>
        AxisSection section = new AxisSection();

        /// <summary>
        /// color of time cursor section  when in focus
        /// </summary>
        public readonly Color ColorOnFocus = CompassColor.SlateBlue;

        /// <summary>
        /// color of time cursor section  when losed focus
        /// </summary>
        public readonly Color ColorOutFocus = CompassColor.DarkGreyBlue;

        NorsaVex.Compass.Plot.Displays.WaterfallDisplay waterfalldisp;
        #endregion

        public event Cursor3DWaterEventHandler Cursor3DWChanged;

        #region construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="readout"></param>
        /// <param name="waterfallDisplay"></param>
        public UI3DWaterfallCursor(Chart chart,CursorReadOut readout, WaterfallDisplay waterfallDisplay)
        {
            this.chart = chart;
            this.readout = readout;
            // This class sets up the chart, the readout and the pin here instead of going through
            // a base constructor with those arguments.
            this.line = new PhysicalPin3D(chart, waterfallDisplay.XAxis);
            this.isnearDelta = 5;

            this.reductionFactor = waterfallDisplay.XAxis.ReductionFactor;
            this.s3DSerie = 0;

            waterfalldisp = waterfallDisplay;

            //add section to waterfall display
            chart.AxisX.Sections.Add(section);
            // The section's colour shows whether this cursor currently has keyboard focus.
            section.BackColor = keyCursor ? ColorOnFocus : ColorOutFocus;
            line.pin.ShowLine = false;
            line.pin.ShowText = false;
        }

        /// <summary>
        /// notifies when our cursor moves on any of the plots
        /// </summary>
        /// <param name="cursor"></param>
        /// <param name="dde"></param>
        public void Cursor3DWNotify(object cursor, Cursor3DWaterEventArgs dde)
        {
            if (Cursor3DWChanged != null)
            {
                Cursor3DWChanged(this, dde);
            }
        }

        #endregion

        //================================
        #region public methods

        /// <summary>
        /// Initial the cursor according the given double here. It will return the cursorIndex of the created cursor
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override int InitCursor(double position)
        {
            cursorIndex = readout.AddCursor(40);
            chart.Cursor = Cursors.Default;
            // A position below reductionFactor, or NaN, falls back to one tenth of the way into
            // [XFrom, XTo]. For XFrom 0 and XTo 100 that is 10.
            if (!double.IsNaN(position) && position >= reductionFactor)
            {
                s3DPoint = Convert.ToInt32(position);
            }
            else
            {
                s3DPoint = Convert.ToInt32(waterfalldisp.XFrom + (waterfalldisp.XTo - waterfalldisp.XFrom) / 10);
            }

            readout.ClearArea(cursorIndex);
            return cursorIndex;
        }

        /// <summary>
        /// Method used to change cursor data in extern classes
        /// </summary>
        /// <param name="initPos"></param>
        /// <param name="serie"></param>
        /// <param name="notify"></param>
        public void RefreshCursor(double initPos, int serie, bool notify)
        {
            // An empty series is replaced by the next one with data above it, and failing that by
            // the one below. If neither is found, serie stays unchanged.
            if (!ValidData(serie))
            {
                serie = GetSpectrumIndex(serie, Keys.Up);
            }
            if (!ValidData(serie))
            {
                serie = GetSpectrumIndex(serie, Keys.Down);
            }
            SetPinValue(s3DPoint);
            // The pin value is divided by reductionFactor to get a spectrum index. A value of 50
            // with factor 5 gives index 10.
            int[] newIndex = new int[] { -1, Convert.ToInt32(Pin.Value / reductionFactor) };

       
            s3DPoint = newIndex[1];
            s3DSerie = serie;

            if (notify == true)
            {
                Cursor3DWNotify(this, new Cursor3DWaterEventArgs(Pin.Value, s3DSerie, -1, newIndex, keyCursor));
            }
        }

        /// <summary>
        /// remove current cursor
        /// </summary>
        public override void RemoveCursor()
        {
            if (s3DPoint != -1 && s3DSerie != -1)
            {
                for (int serie = 0; serie < chart.Series.Count; serie++)
                {
                    chart.Points[serie, s3DPoint].Color = chart.Series[serie].Color;
                }
            }
            readout.ClearCursors();
        }

        /// <summary>
        /// sets wether is key cursor or not
        /// </summary>
        public override bool KeyCursor
        {
            set
            {
                keyCursor = value;
                section.BackColor = keyCursor ? ColorOnFocus : ColorOutFocus;
                int[] newIndex = new int[] { -1, s3DPoint };
                Cursor3DWNotify(this, new Cursor3DWaterEventArgs(Pin.Value, s3DSerie, -1, newIndex, keyCursor));
            }
        }

        /// <summary>
        /// Event from the chart to find the new hit when a mouse buttondown is pressed on
        /// the chart
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chart_MouseDown(object sender, HitTestEventArgs e)
        {
            if (((Chart)sender).Data.Points == 0)
            {
                return;
            }
            if (e.HitType == HitType.XAxisLabel || e.HitType == HitType.XAxisTitle)
            {
                return;
            }

            HitTestEventArgs hit = chart.HitTest(e.X, e.Y);
            if (hit.Point != -1 && hit.Series != -1)
            {
                if (!chart.Zoom || s3DPoint == hit.Point + 1)
                {
                    moving = true;
                    e.Handled = true;
                    readout.ClearArea(cursorIndex);

                    int newSpectrum = hit.Point + 1;
                    // Hit points are zero-based while spectra are counted from 1, so hit point 3
                    // with factor 2 puts the pin at 8.
                    double newYVal = newSpectrum * reductionFactor;
                    SetPinValue(newYVal);

                    // The index array is {old, new}, so listeners can un-highlight the previous
                    // spectrum.
                    int[] newIndex = new int[] { s3DPoint, newSpectrum };

                    Cursor3DWNotify(this, new Cursor3DWaterEventArgs(Pin.Value, hit.Series, s3DSerie, newIndex, keyCursor));

                    s3DSerie = hit.Series;
                    s3DPoint = newSpectrum;
                    s3DSerie = hit.Series;
                }
            }
        }

        /// <summary>
        /// Eventhandler for the chart mouse move event
        /// </summary>
        /// <param name="sender">the chart control</param>
        /// <param name="e">contains the mouse movement information</param>
        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {
        }

        /// <summary>
        /// keyup eventhandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chart_KeyUp(object sender, KeyEventArgs e)
        {
            keyactive = false;
        }

        /// <summary>
        /// keydown eventhandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chart_KeyDown(object sender, KeyEventArgs e)
        {

            if (chart.Data.Points == 0)
            {
                return;
            }

                if (e.KeyData == Keys.Down || e.KeyData == Keys.Up)
                {
                    int previousIndex = s3DSerie;
                    // Serie changes only within [0, 60); the event still fires with the unchanged
                    // index.
                    if (s3DSerie >= 0 && s3DSerie < 60)
                    {
                        s3DSerie = GetSpectrumIndex(s3DSerie, e.KeyData);
                    }
                    int[] newIndex = new int[] { s3DPoint, s3DPoint };
                    Cursor3DWNotify(this, new Cursor3DWaterEventArgs(Pin.Value, s3DSerie, previousIndex, newIndex, keyCursor));
                }

                if (!keyactive)
                {
                    if (e.KeyData == Keys.Left || e.KeyData == Keys.Right)
                    {
                        keyactive = true;
                        leftdirection = (e.KeyData == Keys.Left);
                        starttime = DateTime.Now;
                    }
                }

                #region Original
                if (keyactive)
                {
                    if (leftdirection)
                    {
                        if (starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                        {
                            line.StepBack();
                        }
                        else
                        {
                            line.StepBackFast();
                        }
                    }
                    else
                    {
                        if (starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                        {
                            line.Step();
                        }
                        else
                        {
                            line.StepFast();
                        }
                    }

                    // The new spectrum index is the stepped line value divided by reductionFactor,
                    // rounded half to even.
                    int newSpectroIndex = Convert.ToInt32(line.Value / reductionFactor);
                    SetPinValue(Pin.Value);
                    int[] newIndex = new int[] { s3DPoint, newSpectroIndex };
                    Cursor3DWNotify(this, new Cursor3DWaterEventArgs(Pin.Value, s3DSerie, s3DSerie, newIndex, keyCursor));

                    s3DPoint = newSpectroIndex;
                }
                #endregion
        }

        #endregion 

        #region private methods

        /// <summary>
        /// sets the new pin value and updates the section limits
        /// </summary>
        /// <param name="val"></param>
        private void SetPinValue(double val)
        {
            Pin.SetValue(val);
            // The section is a band 0.1 wide centred on the pin, in index units, marking the
            // selected spectrum.
            section.From = Pin.Value / reductionFactor - 0.05;
            section.To = Pin.Value / reductionFactor + 0.05;
        }

        /// <summary>
        /// Check if there are any data in the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool ValidData(int index)
        {
            return waterfalldisp.GetZLabelValid(index);
        }

        /// <summary>
        /// Get the index of which with data
        /// </summary>
        /// <param name="index"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private int GetSpectrumIndex(int index, Keys key)
        {
            int ret = index;

            if (key == Keys.Down || key == Keys.Up)
            {
                // The search starts one step past the current index, so the current series is
                // never returned unless nothing with data is found.
                if (index > 0 && key == Keys.Down)
                {
                    index--;
                }
                else if (index < 60 && key == Keys.Up)
                {
                    index++;
                }

                // The scan stops when it leaves [0, 60). It then returns the starting index, so
                // the cursor stays put when no series has data.
                do
                {
                    if (ValidData(index))
                    {
                        return index;
                    }
                    index = key == Keys.Down ? index - 1 : index + 1;
                }
                while ((index < 60) && (index >= 0));
            }

            return ret;
        }
        #endregion 
    }
}
