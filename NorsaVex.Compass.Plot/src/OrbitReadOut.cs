/*
 * Shows rows of text in an owner-drawn list box. Each row is painted on its own background color
 * and split into tab-separated fields placed at two fixed x positions. Callers insert rows with
 * AddValue and can pass a sorted list whose entries, matched to rows by position, supply the
 * colors. listBox_DrawItem reads that list for each row it paints, and Draw lays out the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorsaVex.Compass.Plot
{
    public partial class OrbitReadOut : UserControl
    {
        /// <summary>
        /// Draw uses this font both to draw all row text and to measure it, so right-aligned fields
        /// line up only while the two share it.
        /// </summary>
        private Font cFont = new Font("Tahoma", 8f);

        /// <summary>
        /// The three-argument AddValue replaces this list on every call, and the two-argument one
        /// leaves it alone. Entry n colors row n, and each value must be a CursorString.
        /// </summary>
        SortedList colorList;
        public OrbitReadOut()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pixel offsets. A field ending at a stop is right-aligned to it, and the field after it
        /// starts there.
        /// </summary>
        private int[] tabstop = new int[] { 61, 134 };

        public void AddValue(int index, string val)
        {
            listBox.Items.Insert(index, val);            
        }

        public void AddValue(int index, string val, SortedList yval)
        {
            colorList = yval;
            listBox.Items.Insert(index, val);

        }

        public void ClearAllvalues()
        {
            listBox.Items.Clear();

        }

        private void listBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            Color color = Color.White;
            if (e.Index == -1)
                return;
            // Rows past the end of the color list stay white, and so does every row when no list
            // was given.
            if (colorList != null && colorList.Count > e.Index)
            {
                color = ((CursorString)colorList.GetByIndex(e.Index)).col;
            }
            e.DrawBackground();
            e.Graphics.FillRectangle(new SolidBrush(color), e.Bounds);
            Draw(e.Graphics, e.Bounds, listBox.Items[e.Index].ToString(), color);
            e.DrawFocusRectangle();

        }

        public void Draw(Graphics g, Rectangle b, string cString, Color color)
        {
            string[] a = cString.Split('\t');
            // Text is white on the CompassColor.Danger background and black on any other color.
            Brush brush = (color == CompassColor.Danger)? Brushes.White :Brushes.Black;
            // Only 1, 3 or 5 fields are drawn, and any other count leaves just the background. For
            // example, "Amp\t1.2\t" splits into three fields: "Amp" ends at x=134, "1.2" starts
            // there, and the empty third field is ignored.
            if (a.Length == 1)
            {
                // A lone field wider than the stop is clamped to start at x=0.
                g.DrawString(a[0], cFont, brush, Math.Max(0f, tabstop[1] - g.MeasureString(a[0], cFont).Width), b.Y);
            }
            else
                if (a.Length == 3)
                {
                    g.DrawString(a[0], cFont, brush, tabstop[1] - g.MeasureString(a[0], cFont).Width, b.Y);
                    g.DrawString(a[1], cFont, brush, tabstop[1], b.Y);
                }
                else
                    if (a.Length == 5)
                    {
                        g.DrawString(a[0], cFont, brush, tabstop[0] - g.MeasureString(a[0], cFont).Width, b.Y);
                        g.DrawString(a[1], cFont, brush, tabstop[0], b.Y);
                        g.DrawString(a[2], cFont, brush, tabstop[1] - g.MeasureString(a[2], cFont).Width, b.Y);
                        g.DrawString(a[3], cFont, brush, tabstop[1], b.Y);
                    }
        }
    }
}
