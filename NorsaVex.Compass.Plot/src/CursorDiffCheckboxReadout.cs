/*
 * Shows cursor readout lines in an owner-drawn list box with two checkboxes drawn before each row
 * from a chosen row onward, and reports checkbox clicks through an event. ReadOutLine fills rows
 * and adds an unchecked ItemCheckBoxes entry to dicCheckBoxes when it grows the list. DrawItem
 * reads that dictionary to paint the checkbox states. MouseDown hit-tests the x positions the
 * constructor computed, flips the matching flag and raises On_CheckClick. All three turn a list
 * row index into a dictionary key by subtracting startingIndexForCheckBoxes, so any change must
 * keep that mapping the same everywhere.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using NorsaVex.Compass.Plot.Xplorer;

namespace NorsaVex.Compass.Plot
{
    public class CursorDiffCheckboxReadout : CursorReadOut
    {      
        /// <summary>
        /// Hashtables seems to be bad at holding an Array as the value, 
        /// either it overrides and only stores one of all entries if there are equal values,
        /// or something strange happens when trying to retrive the added value.
        /// </summary>
        Dictionary<int, ItemCheckBoxes> dicCheckBoxes = new Dictionary<int, ItemCheckBoxes>();

        /// <summary>
        /// Row offset subtracted from a list box index to form a dicCheckBoxes key; ReadOutLine
        /// adds no keys for rows at or below it, so those rows get no checkboxes from it.
        /// </summary>
        int startingIndexForCheckBoxes;

        /// <summary>
        /// Size of the clickable checkbox area.
        /// </summary>
        Size sizeCheck;
        /// <summary>
        /// Gives the location for the upper left corner of the checkbox for the first checkbox.
        /// </summary>
        int xCheck1;
        /// <summary>
        /// Gives the X-location for the second checkbox
        /// </summary>
        int xCheck2;
        
        /// <summary>
        /// Gives the actual glyph size for later usage.
        /// </summary>
        Size glyphSize;

        /// <summary>
        /// Value type holding the two checkbox flags of one row; because TryGetValue returns a
        /// copy, a changed state must be written back as a new value, as MouseDown does.
        /// </summary>
        public struct ItemCheckBoxes
        {
            private bool c1;
            public bool C1
            {
                get{return c1;}
                set{c1 = value;}
            }
            private bool c2;
            public bool C2
            {
                get{return c2;}
                set{c2 = value;}
            }

            public ItemCheckBoxes(bool c1, bool c2)
            {
                this.c1 = c1;
                this.c2 = c2;
            }
        }

        /// <summary>
        /// Event data for a checkbox click: the dictionary key of the row, which of the two boxes
        /// was toggled, and the readout's own dictionary instance, so handlers see the state after
        /// the toggle.
        /// </summary>
        public class CheckClickArg : EventArgs
        {
            public int _indexNum;
            public PlotXplorer.cursNum _chkNum;
            public Dictionary<int, ItemCheckBoxes> _dicCheckBoxes = new Dictionary<int, ItemCheckBoxes>();
            

            public CheckClickArg(int indexNum, PlotXplorer.cursNum chkNum, Dictionary<int, ItemCheckBoxes> dicCheckBoxes )
            {
                _dicCheckBoxes = dicCheckBoxes;
                _indexNum = indexNum;
                _chkNum = chkNum;
            }

            public Dictionary<int, ItemCheckBoxes> DicCheckBoxes
            {
                get { return _dicCheckBoxes; }
            }

            public int IndexNum
            {
                get { return _indexNum; }
            }

            public PlotXplorer.cursNum CheckNum
            {
                get { return _chkNum; }
            }
        }

        public delegate void CheckClickEvent(object obj, CheckClickArg e);

        public event CheckClickEvent On_CheckClick;

        /// <summary>
        /// Raises On_CheckClick only when a handler is attached.
        /// </summary>
        private void On_CheckClick_Event(CheckClickArg e)
        {
            if (On_CheckClick != null)
            {
                On_CheckClick(this, e);
            }
        }


        public CursorDiffCheckboxReadout(int startingIndexForCheckBoxes)
        {
                TimeAndSpeedVisible = false;
                InitializeComponent();
                // Measures the unchecked glyph with the control's own Graphics, so this must
                // follow InitializeComponent. The stored x positions mirror the offsets DrawItem
                // uses (Bounds.X + 1 and Bounds.X + glyph width + 5); e.g. a 13-pixel glyph and
                // clip X of 0 give hit areas 1..14 and 18..31.
                using (Graphics g = CreateGraphics())
                {
                    glyphSize = CheckBoxRenderer.GetGlyphSize(g, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal);
                    Point p = new Point((int)g.VisibleClipBounds.X, (int)g.VisibleClipBounds.Y); ;
                    p.X = (int)g.VisibleClipBounds.X + 1;
                    sizeCheck = glyphSize;
                    xCheck1 = p.X;
                    xCheck2 = xCheck1 + glyphSize.Width + 4;
                }

                this.startingIndexForCheckBoxes = startingIndexForCheckBoxes;
        }

        /// <summary>
        /// This function is called through ReadOut.Mouse_Up_Cursor. 
        /// 
        /// Not only does this fill the readout with current text both updates the dictionary with current checkboxes. 
        /// </summary>
        public override void ReadOutLine(int cIndex, Color col, int index, string text)
        {
            // The line is stored on the cursor through LineAdd and also shown in the list box;
            // index 0 is the cursor heading, and any later index maps to list row index - 1.
            CursorReadOut.UserLine userLine = new CursorReadOut.UserLine();
            userLine.CColor = col;
            userLine.CString = text;
            ((BKCursor)cursors[cIndex]).LineAdd(index, userLine);
            
            
            // Heading text goes to cursorlabel and is painted on panel1 rather than in the list.
            if (index == 0)
            {
                     cursorlabel = text;
                 panel1.Invalidate();
            }
            else
            {
                
                if (index > listBox1.Items.Count)
                {
                    // Pads with blank rows so that row index - 1 exists; e.g. 2 rows and index 5
                    // adds 3 blanks. Only the row for this index gets a checkbox entry, keyed
                    // index - 1 - startingIndexForCheckBoxes (index 5 with start 2 gives key 2),
                    // and only when index is above the start.
                    UserLine[] ul = new UserLine[index - listBox1.Items.Count];
                    for (int i = 0; i < ul.Length; i++)
                    {
                        ul[i] = new UserLine();
                    }
                    listBox1.Items.AddRange((object[])ul);

                    if (!dicCheckBoxes.ContainsKey(index - 1 - startingIndexForCheckBoxes) && index > startingIndexForCheckBoxes)
                    {
                        dicCheckBoxes.Add(index - 1 - startingIndexForCheckBoxes, new ItemCheckBoxes(false, false));
                    }
                }
                // Replaces row index - 1 by inserting before it and removing the old item, which
                // the insert pushed to index; TopIndex is restored so the view does not scroll,
                // and BeginUpdate/EndUpdate hold the redraw until both steps are done.
                listBox1.BeginUpdate();
                int tindex = listBox1.TopIndex;
                listBox1.Items.Insert(index - 1, userLine);
                listBox1.Items.RemoveAt(index);
                listBox1.TopIndex = tindex;
                listBox1.EndUpdate();
            }
            listBox1.Invalidate();
        }


        /// <summary>
        /// Returns wether the index eskes to be drawn for two checkboxes.
        /// 
        /// </summary>
        /// <param name="state1"></param>
        /// <param name="state2"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool StateSelectedIndex(out CheckBoxState state1, out CheckBoxState state2, int index)
        {
            bool retval = false;
            ItemCheckBoxes itemCheckBoxes;          
             
            state1 = CheckBoxState.UncheckedNormal;
            state2 = CheckBoxState.UncheckedNormal;

            // Uses the same row-minus-start key as MouseDown; a row without an entry returns false
            // with both states unchecked, so DrawItem draws no boxes for it.
            if (dicCheckBoxes.TryGetValue(index - startingIndexForCheckBoxes, out itemCheckBoxes))
            {
                state1 = itemCheckBoxes.C1 ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
                state2 = itemCheckBoxes.C2 ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal; 
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Draws the checkboxes in front of the text string.
        /// </summary>
        protected override void listBox1_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index == -1)
            {
                return;
            }

            Color col = ((UserLine)listBox1.Items[e.Index]).CColor;
                  
            Brush brush = col == CompassColor.Danger ? Brushes.White : Brushes.Black;
           
            e.DrawBackground();
            e.Graphics.FillRectangle(new SolidBrush(col), e.Bounds);

            CheckBoxState c1;
            CheckBoxState c2;

            if (StateSelectedIndex(out c1, out c2, e.Index) == true)
            {
                // Centers the glyph vertically, e.g. a 17-pixel row and a 13-pixel glyph give a
                // 2-pixel offset, and places the boxes at the x offsets the constructor stored for
                // hit-testing.
                Point p = e.Bounds.Location;
                p.Y = p.Y + (e.Bounds.Height - glyphSize.Height) / 2;
                p.X = e.Bounds.Location.X + 1;
                CheckBoxRenderer.DrawCheckBox(e.Graphics, p, c1);
                p.X = e.Bounds.Location.X + glyphSize.Width + 5;
                CheckBoxRenderer.DrawCheckBox(e.Graphics, p, c2);
            }
            // The first tab stop starts after both glyph widths plus 5 pixels whether or not boxes
            // were drawn, so text lines up across rows; the other two stops are fixed.
            int xshift = 5;
            int[] tab = { e.Bounds.Location.X + 2 * glyphSize.Width + xshift, 213, 320 };
            ((UserLine)listBox1.Items[e.Index]).Draw(e.Graphics, e.Bounds, tab);
            
        }

        /// <summary>
        /// Redraws the selected item by reinserting it at the same position.
        /// </summary>
        protected void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Removing and reinserting the selected item forces it to be redrawn; the handler is
            // detached meanwhile because resetting SelectedIndex would raise this event again and
            // recurse.
            CursorReadOut.UserLine userLine = new CursorReadOut.UserLine();

            if (listBox1.SelectedIndex > -1 && listBox1.SelectedIndex < listBox1.Items.Count)
            {
                userLine = (listBox1.Items[listBox1.SelectedIndex] as CursorReadOut.UserLine);
                listBox1.BeginUpdate();
                int tindex = listBox1.TopIndex;
                int selectedIndex = listBox1.SelectedIndex;
                listBox1.SelectedIndexChanged -= listBox1_SelectedIndexChanged;
                listBox1.Items.RemoveAt(selectedIndex);              
                listBox1.Items.Insert(selectedIndex, userLine);
                listBox1.SelectedIndex = selectedIndex;
                listBox1.SelectedIndexChanged += listBox1_SelectedIndexChanged;
                listBox1.TopIndex = tindex;
                listBox1.EndUpdate();               
            }            
            listBox1.Invalidate();
        }

        /// <summary>
        /// When the checkbox is clicked, dicCheckBoxes is updated.
        /// </summary>
        protected override void listBox1_MouseDown(object sender, MouseEventArgs e)
        {
            ItemCheckBoxes itemCheckBoxes;          

            // The click hit-test uses the row under the mouse pointer.
            int clickedIndex = listBox1.IndexFromPoint(e.X, e.Y);
            // Hit-tests only horizontally within the row under the pointer, using the x ranges
            // from the constructor; a row without a dictionary entry ignores the click.
            if (dicCheckBoxes.TryGetValue(clickedIndex - startingIndexForCheckBoxes, out itemCheckBoxes) == true)
            {
                if (xCheck1 + sizeCheck.Width >= e.X && e.X >= xCheck1)
                {
                    // The struct is rebuilt with one flag flipped and stored back before the event
                    // fires, so handlers read the new state.
                    dicCheckBoxes[clickedIndex - startingIndexForCheckBoxes] = new ItemCheckBoxes(!itemCheckBoxes.C1, itemCheckBoxes.C2);
                    On_CheckClick_Event(new CheckClickArg(clickedIndex - startingIndexForCheckBoxes, PlotXplorer.cursNum.first, dicCheckBoxes));
                }
                else if ( xCheck2 + sizeCheck.Width >= e.X && e.X >= xCheck2)
                {
                    dicCheckBoxes[clickedIndex - startingIndexForCheckBoxes] = new ItemCheckBoxes(itemCheckBoxes.C1, !itemCheckBoxes.C2);
                    On_CheckClick_Event(new CheckClickArg(clickedIndex - startingIndexForCheckBoxes, PlotXplorer.cursNum.second, dicCheckBoxes));
                }
            }                       
            // The base handling runs on every click, after any toggle.
            base.listBox1_MouseDown(sender, e);
        }

        /// <summary>
        /// Replaces the dictionary reference with the caller's, so later toggles change the
        /// caller's dictionary too; its keys must follow the row-minus-start mapping.
        /// </summary>
        internal void setCheckBoxes(Dictionary<int, ItemCheckBoxes> dicCheckBox)
        {            
            this.dicCheckBoxes = dicCheckBox;
        }

        /// <summary>
        /// Edits the row's UserLine text in place and assigns it back through the indexer so the
        /// list box updates that row; index must be an existing row.
        /// </summary>
        internal void setItemText(string text, int index)
        {
            CursorReadOut.UserLine line;
            line = (this.listBox1.Items[index] as CursorReadOut.UserLine);
            line.CString = text;
            listBox1.Items[index] = line;
        }

        #region Component Designer generated code
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CursorDiffCheckBoxReadout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CursorDiffCheckBoxReadout";
            this.ResumeLayout(false);
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.HorizontalExtent = 400;            
            this.listBox1.SelectedIndexChanged += new System.EventHandler(listBox1_SelectedIndexChanged);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
