using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using NorsaVex.Compass.Plot.Displays;
using ChartFX.WinForms;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// This class manages the users cursor types. It keeps the cursors
    /// by name and passes mouse and keyboard events of the chart on
    /// to the cursor concerned.
    /// </summary>
    public class CursorManager
    {
        /// <summary>
        /// activeCursor gets the current mouse gesture. keyCursor gets key events and is the cursor
        /// most recently added or clicked.
        /// </summary>
        private IuiCursor activeCursor;
        private IuiCursor keyCursor;
        private readonly Chart chart;
        private readonly Hashtable cursorList;

        public CursorManager(Chart chart)
        {
            this.chart = chart;
            cursorList = new Hashtable();
            chart.MouseDown += new HitTestEventHandler(this.PlotMouseDown);
            chart.MouseUp += new HitTestEventHandler(this.PlotMouseUp);
            chart.MouseMove += new HitTestEventHandler(this.PlotMouseMove);
            chart.MouseLeave += new EventHandler(this.PlotMouseLeave);
            chart.KeyDown += new KeyEventHandler(this.PlotKeyDown);
            chart.KeyUp += new KeyEventHandler(this.PlotKeyUp);
        }

        /// <summary>
        /// Add a new cursor unless a cursor with the same name
        /// is already present, and make it the keyboard cursor.
        /// </summary>
        public void AddCursor(string cursorId, IuiCursor cursor)
        {
            // A duplicate name is ignored silently, so the first cursor registered under that name
            // stays.
            if (!cursorList.Contains(cursorId))
            {
                cursorList.Add(cursorId, cursor);
                cursor.Name = cursorId;
                SetKeyCursor(cursor);
            }
        }
        /// <summary>
        /// Remove a cursor based on its name.
        /// </summary>
        public void RemoveCursor(string cursorId)
        {
            if (cursorList.Contains(cursorId))
            {
                IuiCursor cursor = cursorList[cursorId] as IuiCursor;
                cursorList.Remove(cursorId); //Remove from manager list
                // The key cursor is cleared before removal so that key events never reach a
                // removed cursor.
                if (this.keyCursor != null && this.keyCursor.Equals(cursor))
                {
                    this.ClearKeyCursor();
                }
                if (cursor != null)
                {
                    cursor.RemoveCursor(); //Remove from display list
                }
            }
        }

        /// <summary>
        /// Remove all cursors.
        /// </summary>
        public void RemoveAllCursors()
        {
            // The names are copied first because RemoveCursor changes the Hashtable, and changing
            // it while enumerating its keys would throw.
            List<string> cursorIds = new List<string>();
            foreach (Object o in cursorList.Keys)
            {
                if (o is string)
                {
                    cursorIds.Add(o as string);
                }
            }
            foreach (string cursorId in cursorIds)
            {
                this.RemoveCursor(cursorId);
            }
        }

        public Chart Chart { get { return chart; } } //Used by cursorFactory.
        

        /// <summary>
        /// Get the currently most active cursor.
        /// Among cursors near the mouse point select the one
        /// with the highest priority(i.e. sorted order).
        /// Priority: 3DMarker, Sideband, Harmonic, DeltaDiff, Limmit, 3DWaterfall, Single.
        /// Priority between sideband and harmo changed by case by case basis.
        /// </summary>
        private IuiCursor GetActiveCursor(int pixel, HitType hit, bool view3D)
        {   IDictionaryEnumerator en = cursorList.GetEnumerator();
            // A 3D marker or a cursor being dragged takes precedence over proximity. Hashtable
            // order is arbitrary, so the first match wins.
            while (en.MoveNext())
            {
                //If 3Dmarker is active overrule any other cursor
                if (en.Value is UI3DCursor)
                {
                    return en.Value as IuiCursor;
                }

                if (((IuiCursor)en.Value).IsMoving)
                    return en.Value as IuiCursor;
            }

            if (view3D)
            {
                //CursorCut is active only in Modedisplay, id is 03cut and cannot be called
                //from the same function
                if (hit == HitType.Rectangle &&
                    cursorList.Contains(CursorNames.CutcursorName))
                {
                    return cursorList[CursorNames.CutcursorName] as IuiCursor;
                }
                //Cursor3DWater is in Waterfalldisplay, id is 3Dwater and cannot be called
                //from the same function
                else if (cursorList.Contains(CursorNames.Cursor3DWaterName))
                {
                    return cursorList[CursorNames.Cursor3DWaterName] as IuiCursor;
                }
            }

            // Sorting by name case-insensitively makes the proximity priority follow the
            // alphabetical order of the cursor names.
            SortedList sort = new SortedList(cursorList, new CaseInsensitiveComparer());
            foreach (DictionaryEntry de in sort)
            {
                if (((IuiCursor)de.Value).IsNear(pixel))
                {
                    return de.Value as IuiCursor;
                }
            }
            return null;
        }

        /// <summary>
        /// Activate the appropriate Cursor.
        /// </summary>
        private void PlotMouseDown(object sender, HitTestEventArgs e) 
     {
           if (e.Button == MouseButtons.Right)
            {
                return;
            }
            if (e.HitType == HitType.None)
            {
                return;
            }
            // With no cursor near the click, the key cursor gets a full click, so clicking empty
            // plot area moves it there.
            activeCursor = GetActiveCursor(e.X, e.HitType, chart.View3D.Enabled);

            //Keyboard controls the last cursor clicked in
            if (activeCursor == null && this.KeyCursor != null)
            {
                this.KeyCursor.chart_MouseDown(sender, e);
                this.KeyCursor.chart_MouseUp(sender, e);
                return;
            }

            //when only one cursor is present we don't need to calculate activecursor.  We
            //don't need to calculate MouseMove
            if (this.cursorList.Count == 1)
            {
                // When only one cursor is registered it is used even if the click is not near it.
                foreach (IuiCursor uicursor in cursorList.Values)
                {
                    activeCursor = uicursor;
                }
            }
            else
            {
                activeCursor = GetActiveCursor(e.X, e.HitType, chart.View3D.Enabled);
            }

            if (activeCursor != null)
            {
                activeCursor.chart_MouseDown(sender, e);
                SetKeyCursor(activeCursor);
            }
        }


        public IuiCursor KeyCursor
        {
            get
            {
                return keyCursor;
            }
            set
            {
                SetKeyCursor(value);
            }
        }

        public IuiCursor GetCursor (string cursorId)
        {
            if (cursorList.ContainsKey(cursorId))
            {
                return cursorList[cursorId] as IuiCursor;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Keyboard commands refer to the last cursor clicked in.
        /// </summary>
        private void SetKeyCursor(IuiCursor cursor)
        {
            if (keyCursor != null)
            {
                keyCursor.KeyCursor = false;
            }
            if (cursor != null)
            {
                keyCursor = cursor;
                keyCursor.KeyCursor = true;
            }
        }
        private void ClearKeyCursor()
        {
            if (keyCursor != null)
            {
                keyCursor.KeyCursor = false;
                keyCursor = null;
            }
        }


        /// <summary>
        /// If a cursor is active by mouse move or mouse down then it
        /// should pass this event on to the cursor.  It could also be an optimisation
        /// idea to simply pass the mouse up event on to all cursors.
        /// </summary>
        private void PlotMouseUp(object sender, HitTestEventArgs e)
        {
            if (activeCursor != null)
            {
                activeCursor.chart_MouseUp(sender,e);
            }
            // The cursor is cleared after every mouse-up, so a new gesture must find its cursor
            // again.
            activeCursor = null;
        }


        /// <summary>
        /// Here we check to see if we are over it available cursor.
        /// </summary>
        private void PlotMouseMove(object sender, HitTestEventArgs e)
        {
            //when only one cursor is present we don't need to calculate activecursor.  We
            //don't need to calculate MouseMove
            if (cursorList.Count == 1)
            {
                // With one cursor registered, that cursor is used whatever its name.
                foreach (IuiCursor uicursor in cursorList.Values)
                {
                    activeCursor = uicursor;
                }
            }
            else
            {
                activeCursor = GetActiveCursor(e.X, e.HitType, chart.View3D.Enabled);
            }
            
            if (activeCursor != null)
            {
                activeCursor.chart_MouseMove(sender,e);
            }
            else
            {
                // The pointer shape is reset when no cursor is under the mouse.
                chart.Cursor = Cursors.Default;
            }
        }
        private void PlotMouseLeave(object sender, EventArgs e)
        {
            if (activeCursor != null)
            {
                activeCursor.chart_MouseLeave(sender,e);
            }
            activeCursor = null;
        }

        /// <summary>
        /// pass Keyboard events to the last cursor (SingleCursor) clicked in.
        /// </summary>
        private void PlotKeyDown(object sender, KeyEventArgs e)
        {
            if (keyCursor != null)
            {
                keyCursor.chart_KeyDown(sender, e);
            }
        }
        
        private void PlotKeyUp(object sender, KeyEventArgs e)
        {
            if (keyCursor != null)
            {
                keyCursor.chart_KeyUp(sender, e);
            }
        }
    }
}
