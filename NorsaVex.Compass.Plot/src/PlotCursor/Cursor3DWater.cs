/*
 * Wraps a UI3DWaterfallCursor for the 3D waterfall plot. The constructor subscribes to the UI
 * cursor's change event and then initialises it. Later changes are re-raised with the wrapper as
 * sender, and Refresh and WriteLine pass straight through to the UI cursor. Clear unsubscribes and
 * removes the UI cursor. The event-args class carries the position, the series before and after,
 * and a two-element selection.
 */
using System;
using System.Drawing;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Implementation of Cursor3DWaterEventArgs.
    /// </summary>
    public class Cursor3DWaterEventArgs : EventArgs
    {
        public int ArrayIndex;
        public double Position;
        public string PositionValue;
        public bool MovedByKey;
        public bool LeftDirection;
        public bool FastMove;
        /// <summary>
        /// Two-element default of -1 entries; it is kept unless the constructor receives an array
        /// of the same length.
        /// </summary>
        public int[] Select = { -1, -1 };
        public int Serie = -1;
        public int OldSerie = -1;
        public bool OnFocus;

        public Cursor3DWaterEventArgs(double pos, int serie, int oldserie, int[] select, bool onFocus)
        {
            Position = pos;
            // A selection array of any other length is ignored, so Select stays {-1, -1}.
            if (select.Length == Select.Length)
                Select = select;
            Serie = serie;
            OldSerie = oldserie;
            OnFocus = onFocus;
        }
    }

    /// <summary>
    /// Implementation of Cursor3DWater class of ICursor3DWater.
    /// </summary>
    public class Cursor3DWater : ICursor3DWater
    {
        #region Class variables

        UI3DWaterfallCursor uicursor3Dw;
        int cursorIndex; //Row number allocated in readout matrix
        string captiontext;

        #endregion

        #region Class Properties and Methods

        public Cursor3DWater(UI3DWaterfallCursor uicursor, double initValue)
        {
            uicursor3Dw = uicursor;
            // Subscribing before InitCursor means any change the UI cursor raises during
            // initialisation already reaches uicursor_CursorChanged.
            uicursor.Cursor3DWChanged +=
                new Cursor3DWaterEventHandler(uicursor_CursorChanged);
            cursorIndex = uicursor.InitCursor(initValue);
        }
        public void Clear()
        {
            // A new delegate built from the same instance and method compares equal to the
            // subscribed one, so this removes the earlier subscription.
            uicursor3Dw.Cursor3DWChanged -= new Cursor3DWaterEventHandler(uicursor_CursorChanged);
            uicursor3Dw.RemoveCursor();
        }
        public event Cursor3DWaterEventHandler Cursor3DWaterChanged;

        public void Refresh(double pos, int serie, bool notify)
        {
            uicursor3Dw.RefreshCursor(pos, serie, notify);
        }
        public void WriteLine(Color col, int index, string text)
        {
            uicursor3Dw.WriteLine(col, index, text);
        }
        public string CaptionText
        {
            get { return captiontext; }
            set
            {
                captiontext = value;
            }
        }
        #endregion

        #region Event handler wrapper

        /// <summary>
        /// Re-raises with this wrapper as sender, so subscribers see the Cursor3DWater rather than
        /// the UI cursor; with no subscribers nothing is raised.
        /// </summary>
        private void uicursor_CursorChanged(object sender, Cursor3DWaterEventArgs e)
        {
            if (Cursor3DWaterChanged != null)
                Cursor3DWaterChanged.Invoke(this, e);
        }

        #endregion
    }
}
