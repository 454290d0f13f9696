using System;
using System.Drawing;
using System.Windows.Forms;
using ChartFX.WinForms;
using NorsaVex.Compass.Plot.Displays;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Sideband cursor base on a own implementation
    /// </summary>
    public class SidebandCursor:ISidebandCursor
    {
        /// <summary>
        /// Wraps a UI sideband cursor: the constructor subscribes to its SidebandChanged event, and
        /// Clear must run to unsubscribe, or the UI cursor keeps this wrapper alive and keeps
        /// raising events through it.
        /// </summary>
        UISidebandCursor uisbcursor;
        int cursorIndex;
        public event SidebandEventHandler SidebandChanged;

        public SidebandCursor(UISidebandCursor uisbcursor, double initValue)
        {
            this.uisbcursor = uisbcursor;
            // register a handler for the cursor changed event
            uisbcursor.SidebandChanged += new SidebandEventHandler(uihcursor_SidebandChanged);
            // The handler is attached before InitCursor, so any SidebandChanged raised during
            // initialisation is already forwarded to this wrapper's listeners.
            cursorIndex = uisbcursor.InitCursor(initValue);
        }

        /// <summary>
        /// Remove the cursor
        /// </summary>
        public void Clear()
        {
            // remove the registered eventhandler
            uisbcursor.SidebandChanged -= new SidebandEventHandler(uihcursor_SidebandChanged);
            // remove a cursor in the plot
            uisbcursor.RemoveCursor();
        }

        /// <summary>
        /// Update cursor position and sideband distance
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="delta"></param>
        /// <param name="notify"></param>
        public void Refresh(double pos, double delta, bool notify)
        {

            uisbcursor.RefreshCursor(pos, delta, notify);
        }

        /// <summary>
        /// Writes a line into cursor
        /// </summary>
        /// <param name="col">Color of the text</param>
        /// <param name="index">Index of the text</param>
        /// <param name="text">Text to be written</param>
        public void WriteLine(Color col, int index, string text)
        {
            uisbcursor.WriteLine(col, index, text);
        }

        /// <summary>
        /// Forwards the sideband changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void uihcursor_SidebandChanged(object sender, SidebandEventArgs e)
        {
            // The null check skips the forward when no listener is attached; re-raising with this
            // wrapper as sender lets listeners tell which wrapper moved.
            if (SidebandChanged != null)
            {
                SidebandChanged(this, e);
            }
        }
    }

    /// <summary>
    /// Argument of a cursor event
    /// </summary>
    public class CursorEventArgs : EventArgs
    {
        /// <summary>
        /// Array index
        /// </summary>
        public int ArrayIndex;
        /// <summary>
        /// Position
        /// </summary>
        public double Position;
        /// <summary>
        /// Position value
        /// </summary>
        public string PositionValue;
        /// <summary>
        /// Cursor moved by key
        /// </summary>
        public bool MovedByKey;
        /// <summary>
        /// Left direction
        /// </summary>
        public bool LeftDirection;
        /// <summary>
        /// Fast move
        /// </summary>
        public bool FastMove;

        /// <summary>
        /// Position in x and y
        /// </summary>
        public double[] XYPosition;

        /// <summary>
        /// Only Position is set here; XYPosition stays null, so listeners must check which
        /// constructor was used before reading it.
        /// </summary>
        public CursorEventArgs(double pos)
        {
            Position = pos;
        }

        /// <summary>
        /// Only XYPosition is set here; Position stays 0, so a listener cannot tell a real zero
        /// position from an unset one.
        /// </summary>
        public CursorEventArgs(double[] xy)
        {
            XYPosition = xy;
        }
    }

    /// <summary>
    /// Base cursor on cursor implementation
    /// </summary>
    public class SingleCursor : ICursor
    {
        /// <summary>
        /// Same wrapper pattern as the sideband cursor: subscribe in the constructor, unsubscribe
        /// and remove the plot cursor in Clear.
        /// </summary>
        IuiCursor uicursor;
        int cursorIndex;
        string captiontext;

        public SingleCursor(IuiCursor uicursor, double initValue)
        {
            this.uicursor = uicursor;
            // register a handler for the cursor changed event
            uicursor.CursorChanged += new CursorEventHandler(uicursor_CursorChanged);
            // InitCursor is called after subscribing, so changes raised while the cursor is
            // created reach CursorChanged.
            cursorIndex = uicursor.InitCursor(initValue);
        }

        public void Clear()
        {
            // remove the registered eventhandler
            uicursor.CursorChanged -= new CursorEventHandler(uicursor_CursorChanged);

            // remove a cursor in the plot
            uicursor.RemoveCursor();
        }

        public event CursorEventHandler CursorChanged;

        /// <summary>
        /// Update cursor position
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="notify"></param>
        public void Refresh(double pos, bool notify)
        {
            uicursor.RefreshCursor(pos, notify);
        }

        /// <summary>
        /// Writes a line into cursor
        /// </summary>
        /// <param name="col">Color of the text</param>
        /// <param name="index">Index of the text</param>
        /// <param name="text">Text to be written</param>
        public void WriteLine(Color col, int index, string text)
        {
            uicursor.WriteLine(col, index, text);
        }

        /// <summary>
        /// The caption is only stored on this wrapper and is never passed to the UI cursor.
        /// </summary>
        public string CaptionText {
            get
            {
                return captiontext;
            }
            set
            {
                captiontext = value;
            }
        }

        /// <summary>
        /// Forwards the cursor changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void uicursor_CursorChanged(object sender, CursorEventArgs e)
        {
            
            // Forwards with this wrapper as sender instead of the UI cursor.
            if (CursorChanged != null)
            {
                CursorChanged(this, e);
            }
            
        }
    }
    /// <summary>
    /// Polar cursor
    /// </summary>
    public class PolarCursor : SingleCursor
    {
        /// <summary>
        /// Adds nothing to SingleCursor; all behaviour comes from the IuiCursor that is passed in.
        /// </summary>
        public PolarCursor(IuiCursor uicursor, double initValue)
            : base(uicursor, initValue)
        {
        }
    }

    /// <summary>
    /// Argument of a trend(2cursors) event
    /// </summary>
    public class TrendEventArgs : EventArgs
    {
        /// <summary>
        /// the position of the first cursor
        /// </summary>
        public double Position1;

        public string Position1Value;
        /// <summary>
        /// the position of the second cursor
        /// </summary>
        public double Position2;

        public string Position2Value;

        /// <summary>
        /// if shall compute the trend
        /// </summary>
        public bool ComputeTrend;

        /// <summary>
        /// CurSelected carries the firstSelected flag given to TrendCursor.Refresh.
        /// </summary>
        public bool CurSelected;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pos1"></param>
        /// <param name="pos2"></param>
        /// <param name="computeTrend"></param>
        /// <param name="curSelected"></param>
        public TrendEventArgs(double pos1, double pos2, bool computeTrend, bool curSelected)
        {
            Position1 = pos1;
            Position2 = pos2;
            ComputeTrend = computeTrend;
            CurSelected = curSelected;
        }
    }

    /// <summary>
    /// Cursor implementation for the trend display
    /// </summary>
    public class TrendCursor : ITrendCursor
    {
        /// <summary>
        /// The UI cursor raises TrendCChanged, which this wrapper re-raises as TrendChanged with
        /// itself as sender.
        /// </summary>
        UITrendCursor uitcursor;
        int cursorIndex;
        /// <summary>
        /// Trend cursor changed event, which will be invoked when the trend cursor changed
        /// </summary>
        public event TrendEventHandler TrendChanged;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="uitcursor"></param>
        /// <param name="initValue"></param>
        public TrendCursor(UITrendCursor uitcursor, double initValue)
        {
            this.uitcursor = uitcursor;
            // register a handler for the cursor changed event
            uitcursor.TrendCChanged += new TrendEventHandler(uitcursor_TrendChanged);
            cursorIndex = uitcursor.InitCursor(initValue);
        }

        /// <summary>
        /// removes the cursor or cursors from the attached control
        /// </summary>
        public void Clear()
        {

            // remove the registered eventhandler
            uitcursor.TrendCChanged -= new TrendEventHandler(uitcursor_TrendChanged);
            // remove a cursor in the plot
            uitcursor.RemoveCursor();
        }

        /// <summary>
        /// Update cursor position 
        /// </summary>
        /// <param name="pos1"></param>
        /// <param name="pos2"></param>
        /// <param name="firstSelected"></param>
        /// <param name="notify"></param>
        public void Refresh(double pos1, double pos2, bool firstSelected, bool notify)
        {
            uitcursor.RefreshCursor(pos1, pos2, firstSelected, notify);
        }

        /// <summary>
        /// Writes a line into cursor
        /// </summary>
        /// <param name="col">Color of the text</param>
        /// <param name="index">Index of the text</param>
        /// <param name="text">Text to be written</param>
        public void WriteLine(Color col, int index, string text)
        {
            uitcursor.WriteLine(col, index, text);
        }

        /// <summary>
        /// eventhandler for the cursor changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="te">Trend event</param>
        void uitcursor_TrendChanged(object sender, TrendEventArgs te)
        {
            if (TrendChanged != null)
            {
                TrendChanged(this, te);
            }
        }
    }

    /// <summary>
    /// Class handling the specific 3D1 cursor stuff.
    /// </summary>
    public class UI3DCursor : UISingleCursor
    {
        //==============================
        #region member definition

        private int s3DPoint = -1;

        private int s3DSerie = -1;

        #endregion

        //================================
        #region public methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="readout"></param>
        /// <param name="xAxis"></param>
        public UI3DCursor(Chart chart, CursorReadOut readout, IXaxis xAxis):base(chart, readout, xAxis)
        {}

        /// <summary>
        /// Initial the cursor handle, if position is in bands, initial it with position, otherwise, initial it with default band
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override int InitCursor(double position)
        {
            // The readout slot is reserved first, so its index is valid even when the position
            // below is rejected and nothing is highlighted.
            cursorIndex = readout.AddCursor(40);
            Pin.Show = false;
            // Only a non-NaN position in [0, Points) is used. Otherwise s3DPoint and s3DSerie stay
            // -1, and RemoveCursor and the mouse and key handlers then restore no colours.
            if (!double.IsNaN(position) && position >= 0 && position < chart.Data.Points)
            {
                // Convert.ToInt32 rounds half to even, so 2.5 selects point 2 and 3.5 selects
                // point 4.
                s3DPoint = Math.Min(Convert.ToInt32(position), chart.Data.Points - 1);
                if (chart.Series.Count > 0)
                {
                    s3DSerie = 0;
                    for (int serie = 0; serie < chart.Series.Count; serie++)
                    {
                        chart.Points[serie, s3DPoint].Color = Color.Red;
                    }
                }
            }

            readout.ClearArea(cursorIndex);
            return cursorIndex;
        }

        /// <summary>
        /// Update cursor position
        /// </summary>
        /// <param name="initPos"></param>
        /// <param name="notify"></param>
        public override void RefreshCursor(double initPos, bool notify)
        {
            if (!double.IsNaN(initPos) && initPos >= 0 && initPos < chart.Data.Points)
            {
                if (s3DPoint >= 0 && s3DSerie != -1 && s3DPoint < chart.Data.Points)
                {
                    for (int serie = 0; serie < chart.Series.Count; serie++)
                    {
                        chart.Points[serie, s3DPoint].Color = chart.Series[serie].Color;
                    }
                }
                s3DPoint = Math.Min(Convert.ToInt32(initPos), chart.Data.Points - 1);
                s3DSerie = Math.Max(s3DSerie, 0);
            }
            // The range check keeps a stale index from indexing past the data after the chart's
            // points have shrunk.
            if(s3DPoint >= 0 && s3DPoint < chart.Data.Points)
            {
                for (int serie = 0; serie < chart.Series.Count; serie++)
                {
                    chart.Points[serie, s3DPoint].Color = Color.Red;
                }
            }

            if (notify == true)
            {
                // initPos is passed through as given, even though the highlighted point is
                // s3DPoint.
                CursorNotify(this, new CursorEventArgs(initPos));
            }
        }

        /// <summary>
        /// Remove this cursor
        /// </summary>
        public override void RemoveCursor()
        {
            if (s3DPoint != -1 && s3DSerie != -1)
            {
                for (int serie = 0; serie < chart.Series.Count; serie++)
                {
                    // Each point gets its series colour back, undoing the red highlight.
                    chart.Points[serie, s3DPoint].Color = chart.Series[serie].Color;
                }
            }

            readout.ClearCursors();
        }

        /// <summary>
        /// Mouse move event, refresh cursor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chart_MouseMove(object sender, HitTestEventArgs e)
        {
            HitTestEventArgs hit = null;
            // HitTest exceptions are logged and swallowed, so a move over an awkward area leaves
            // hit null and changes nothing.
            try
            {
                hit = chart.HitTest(e.X, e.Y);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Internal chartfx hittest-exception : {0}", ex);
            }
            if (hit != null)
            {
                // The resize cursor tells the user the cursor point can be dragged.
                if (s3DPoint == hit.Point)
                {
                    chart.Cursor = Cursors.SizeWE;
                }
                else
                {
                    chart.Cursor = Cursors.Default;
                }
            }

            if(moving == true)
            {
                if(hit != null)
                {
                    if (hit.Point != -1 && hit.Series != -1)
                    {
                        // The old point is un-highlighted before the new one is painted, so only
                        // one point is red at a time. The check for an unchanged point keeps it
                        // from flickering back to its series colour.
                        if (s3DPoint != -1 && s3DSerie != -1 && s3DPoint != hit.Point)
                        {
                            for (int serie = 0; serie < chart.Series.Count; serie++)
                            {
                                chart.Points[serie, s3DPoint].Color = chart.Series[serie].Color;
                            }
                        }
                        for (int serie = 0; serie < chart.Series.Count; serie++)
                        {
                            chart.Points[serie, hit.Point].Color = Color.Red;
                        }
                        // Listeners are notified before s3DPoint is updated, so during the event
                        // the field still holds the previous point.
                        CursorNotify(this, new CursorEventArgs(hit.Point));
                        s3DPoint = hit.Point;
                        s3DSerie = hit.Series;
                    }
                    else
                    {
                        readout.ClearArea(cursorIndex);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// MouseDown event handler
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
                // While zoomed, only a click on the current cursor point starts a drag, so clicks
                // elsewhere stay with the zoom interaction.
                if (!chart.Zoom || s3DPoint == hit.Point)
                {
                    moving = true;
                    e.Handled = true;
                    if (s3DPoint != -1 && s3DSerie != -1 && s3DPoint != hit.Point)
                    {
                        for (int serie = 0; serie < chart.Series.Count; serie++)
                        {
                            chart.Points[serie, s3DPoint].Color = chart.Series[serie].Color;
                        }
                    }
                    for (int serie = 0; serie < chart.Series.Count; serie++)
                    {
                        chart.Points[serie, hit.Point].Color = Color.Red;
                    }
                    readout.ClearArea(cursorIndex);

                    CursorNotify(this, new CursorEventArgs(hit.Point));
                    s3DPoint = hit.Point;
                    s3DSerie = hit.Series;
                }
            }
        }

        /// <summary>
        /// Keyup eventhandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chart_KeyUp(object sender, KeyEventArgs e)
        {
            keyactive = false;
            // Releasing any key sends the final position, including keys that never moved the
            // cursor.
            CursorNotify(this, new CursorEventArgs(s3DPoint));
        }

        /// <summary>
        /// The cursor can be moved by using the cursor keys. When a key is held down for more
        /// than a second, the step size increases.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void chart_KeyDown(object sender, KeyEventArgs e)
        {
            if (chart.Data.Points == 0)
            {
                return;
            }

            if (!keyactive)
            {
                // Only a plain Left or Right press starts a step; modified keys and other keys are
                // ignored.
                if (e.KeyData == Keys.Left || e.KeyData == Keys.Right)
                {
                    keyactive = true;
                    leftdirection = (e.KeyData == Keys.Left);
                    starttime = DateTime.Now;
                }
            }

            if (keyactive)
            {
                int newpoint;
                if (leftdirection == true)
                {
                    // For the first second the step is 1 point, then 5. From point 7, going left
                    // fast gives 2; from point 2, it is clamped to 0.
                    if (starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                    {
                        newpoint = s3DPoint - 1;
                    }
                    else
                    {
                        newpoint = s3DPoint - 5;
                    }
                }
                else
                {
                    if (starttime + TimeSpan.FromSeconds(1) > DateTime.Now)
                    {
                        newpoint = s3DPoint + 1;
                    }
                    else
                    {
                        newpoint = s3DPoint + 5;
                    }
                }

                // The index is clamped to [0, Points-1] so the colour writes below stay within the
                // chart's data.
                if (newpoint < 0)
                {
                    newpoint = 0;
                }
                if (newpoint > (chart.Data.Points - 1))
                {
                    newpoint = chart.Data.Points - 1;
                }
                if (s3DPoint != -1 && s3DSerie != -1 && s3DPoint != newpoint)
                {
                    for (int serie = 0; serie < chart.Series.Count; serie++)
                    {
                        chart.Points[serie, s3DPoint].Color = chart.Series[serie].Color;
                    }
                }
                for (int serie = 0; serie < chart.Series.Count; serie++)
                {
                    chart.Points[serie, newpoint].Color = Color.Red;
                }

                CursorNotify(this, new CursorEventArgs(newpoint));
                s3DPoint = newpoint;
                s3DSerie = Math.Max(s3DSerie, 0);
            }
        }
        #endregion

    }
}
