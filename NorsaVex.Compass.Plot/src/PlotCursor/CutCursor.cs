using System.Drawing;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Implementation of the ICursor class.
    /// </summary>
    public class CutCursor : IDeltaCursor, ICursor
    {
        /// <summary>
        /// Cut cursor over two x positions; it raises both a delta event and a single-position
        /// event.
        /// </summary>
        private UICutCursor uicut;
        private string captiontext;
        private double from, to;
        
        public CutCursor(UICutCursor uicut, double initFrom, double initTo)
        {
            this.uicut = uicut;
            this.uicut.CutChanged +=
                new DeltaEventHandler(uicut_CutChanged);
            this.uicut.CursorChanged +=
                new CursorEventHandler(uicut_CursorChanged);
            this.uicut.InitCursor(initFrom, initTo);
        }

        public void Clear()
        {
            // Only CutChanged is unsubscribed here, so the CursorChanged subscription stays on the
            // UI cursor.
            uicut.CutChanged -= new DeltaEventHandler(uicut_CutChanged);
            uicut.RemoveCursor();
        }

        public event CursorEventHandler CursorChanged;
        public event DeltaEventHandler DeltaChanged;

        public void Refresh(double pos, bool notify)
        {
            uicut.RefreshCursor(pos, notify);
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

        /// <summary>
        /// This method is much needed if user accidentaly off cursor positions one cut outside other.
        /// Stateless class. Its hard to keep track of what  previously was the cursor position.
        /// </summary>
        /// <param name="from">Cursor 1 position.</param>
        /// <param name="to">Cursor 2 position.</param>
        /// <param name="notify">Whether to notify changes to clients.</param>
        public void Refresh(double from, double to, bool notify)
        {
            uicut.RefreshCursor(from, to, notify);
        }

        /// <summary>
        /// Write line at specified line with specified color.
        /// </summary>
        /// <param name="col">color of the text.</param>
        /// <param name="index">Line the text should appear.</param>
        /// <param name="text">The text.</param>
        public void WriteLine(Color col, int index, string text)
        {
            uicut.WriteLine(col, index, text);
        }
        

        #region Handling eventtransactions

        private void uicut_CutChanged(object sender, DeltaEventArgs e)
        {
            // From and To are cached before listeners run, so handlers that read them see the new
            // range.
            From = e.FromValue; To = e.ToValue;
            if (DeltaChanged != null)
                DeltaChanged.Invoke(this, e);
        }

        private void uicut_CursorChanged(object sender, CursorEventArgs e)
        {
            if (CursorChanged != null)
                CursorChanged.Invoke(this, e);
        }
        #endregion
    } //end class declaration 
}
