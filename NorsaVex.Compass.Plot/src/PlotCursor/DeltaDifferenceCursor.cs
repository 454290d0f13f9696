using System;
using System.Drawing;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Implementation of DeltaDiffEventArgs for marking two cursor positions and emitting events of this kind.
    /// </summary>
    public class DeltaDiffEventArgs : EventArgs
    {
        public double Position1;
        public string Position1Value;
        public double Position2;
        public string Position2Value;
        /// <summary>
        /// Tells which of the two positions arrow keys move.
        /// </summary>
        public bool FirstSelected;

        public DeltaDiffEventArgs(double pos1, double pos2, bool firstSelected)
        {
            Position1 = pos1;
            Position2 = pos2;
            FirstSelected = firstSelected;
        }
    }

    /// <summary>
    /// Implementation of IDeltaDiffCursor for displaying difference in two x value point on y dim.
    /// </summary>
    public class DeltaDiffCursor : IDeltaDiffCursor
    {
        #region Class variables

        /// <summary>
        /// Forwards the two-position difference cursor events with this wrapper as the sender.
        /// </summary>
        private UIDeltaDiffCursor uiddcursor;
        private int cursorIndex; //Row number allocated in readout matrix

        #endregion

        #region  Class Properties and Methods

        public DeltaDiffCursor(UIDeltaDiffCursor uiddcursor, double initValue)
        {            
            this.uiddcursor = uiddcursor;
            uiddcursor.DeltaDChanged +=  new DeltaDiffEventHandler(uiddcursor_DeltaDiffChanged);
            // The UI cursor is initialised with the first position only; the factory's Refresh
            // sets both positions.
            cursorIndex = uiddcursor.InitCursor(initValue);
        }
        public void Clear()
        {
            // Unsubscribe before removal so that removing the UI cursor raises no event through
            // this wrapper.
            uiddcursor.DeltaDChanged -= new DeltaDiffEventHandler(uiddcursor_DeltaDiffChanged);
            uiddcursor.RemoveCursor();
        }
        
        public event DeltaDiffEventHandler DeltaDiffChanged;

        /// <summary>
        /// Refresh the cursor. Determine wether first of the two cursor is selected.
        /// </summary>
        /// <param name="pos1">x value position of the first cursor</param>
        /// <param name="pos2">x value position of the second cursor</param>
        /// <param name="firstSelected">Wether first cusror is selected. Only move that when press left right</param>
        /// <param name="notify">Notification to any clients of change.</param>
        public void Refresh(double pos1, double pos2, bool firstSelected, bool notify)
        {
            uiddcursor.RefreshCursor(pos1, pos2, firstSelected, notify);
        }
        public void WriteLine(Color col, int index, string text)
        {
            uiddcursor.WriteLine(col, index, text);
        }
        #endregion

        #region Event handler wrapper

        private void uiddcursor_DeltaDiffChanged(Object sender, DeltaDiffEventArgs dde)
        {            
            if (DeltaDiffChanged != null)
                DeltaDiffChanged.Invoke(this, dde);
        }

        #endregion
    }
}
