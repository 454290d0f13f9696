using System;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Event argument for a marked region from one x value to another.
    /// </summary>
    public class DeltaEventArgs : EventArgs
    {
        public double FromValue;
        public double ToValue;
        public string FromLabel;
        public string ToLabel;
        /// <summary>
        /// Defaults to true; only the three-argument constructor can suppress the display update.
        /// </summary>
        public bool displayUpdate;
        public bool zoom;

        public DeltaEventArgs(double from, double to)
        {
            FromValue = from;
            ToValue = to;
            displayUpdate = true;
            zoom = false;
        }

        public DeltaEventArgs(bool zoom, double from, double to)
        {
            FromValue = from;
            ToValue = to;
            displayUpdate = true;
            this.zoom = zoom;
        }

        public DeltaEventArgs(double from, double to, bool display)
        {
            FromValue = from;
            ToValue = to;
            displayUpdate = display;
            zoom = false;
        }
    }

    /// <summary>
    /// This class is for marking a region on the display (e.g. for later zooming)
    /// It is similar in function to CutCursor, but is
    /// not part of the cursor manager.
    /// </summary>
    public class DeltaCursor : IDeltaCursor
    {
        /// <summary>
        /// Not registered with CursorManager, so it gets no routed mouse or key input from it.
        /// </summary>
        private double from, to;
        private UIDeltaCursor uidelta;
        private string captiontext;

        public event DeltaEventHandler DeltaChanged;

        public DeltaCursor(UIDeltaCursor uidelta)
        {
            this.uidelta = uidelta;
            this.uidelta.DeltaChanged +=
                new DeltaEventHandler(select_Changed);
        }
        public virtual void Clear()
        {
            // Clear only unsubscribes and does not remove the UI cursor from the display.
            uidelta.DeltaChanged -= new DeltaEventHandler(select_Changed);
        }

        public string CaptionText
        {
            get { return captiontext; }
            set
            {
                captiontext = value;
            }
        }

        public double To
        {
            get { return to; }
            set { to = value; }
        }

        public double From
        {
            get { return from; }
            set { from = value; }
        }


        #region Handling eventtransactions

        private void select_Changed(object sender, DeltaEventArgs e)
        {
            // The range is stored before notifying, so listeners see the current From and To.
            From = e.FromValue; To = e.ToValue;
            if (DeltaChanged != null)
                DeltaChanged.Invoke(this, e);
        }

        #endregion
    } //end class declaration 
}
