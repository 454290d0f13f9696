/*
 * ListView that hosts child controls inside cells and locks its column headers. Controls
 * registered with AddEmbeddedControl are kept in _embeddedControls. On every WM_PAINT in Details
 * view they are moved to the cell bounds from GetSubItemBounds, which uses GetColumnOrder so that
 * reordered columns still line up. WndProc also refuses header resize tracking, while HeaderWindow
 * subclasses the header window found at WM_CREATE to swallow cursor changes and double-clicks. The
 * View setter and WM_PAINT together keep embedded controls visible only in Details view.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.CMM.ControlPanel.Performance.Controls
{
    public class ListViewEx : System.Windows.Forms.ListView
    {
        const int LVM_FIRST = 0x1000;
        const int LVM_GETCOLUMNORDERARRAY = (LVM_FIRST + 59);

        const Int32 WM_CREATE = 0x01;
        const Int32 WM_DESTROY = 0x02;
        const Int32 WM_PAINT = 0x0F;
        const Int32 WM_SETCURSOR = 0x20;
        const Int32 WM_NOTIFY = 0x4E;
        const Int32 WM_LBUTTONDBLCLICK = 0x0203;
        const Int32 LVM_GETHEADER = 0x101F;
        /// <summary>
        /// HDN_BEGINTRACK works out to -326, the notification code compared against NMHDR.code
        /// below.
        /// </summary>
        const Int32 HDN_FIRST = (0 - 300);
        const Int32 HDN_BEGINTRACK = (HDN_FIRST - 26);

        /// <summary>
        /// Subclass of the native header; it is released and cleared on WM_DESTROY so that it never
        /// keeps a destroyed handle.
        /// </summary>
        private HeaderWindow mHeader = null;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd,Int32 msg,IntPtr wPar,IntPtr lPar);

        #region "Embedded controls"

        struct EmbeddedControl
        {
            public Control Control;
            public int Column;
            public int Row;
            public DockStyle Dock;
            public ListViewItem Item;
        }

        /// <summary>
        /// Holds boxed EmbeddedControl structs; the loops only read them, so the boxed copies are
        /// never modified.
        /// </summary>
        private ArrayList _embeddedControls = new ArrayList();

        private void EmbeddedControlClick(object sender,EventArgs e)
        {
            // Clicking a hosted control selects the row it was added to and deselects all other
            // rows.
            foreach (EmbeddedControl ec in _embeddedControls)
            if (ec.Control == (Control)sender)
            {
                SelectedItems.Clear();
                ec.Item.Selected = true;
            }
        }

        public void AddEmbeddedControl(Control c,int col,int row)
        {
            AddEmbeddedControl(c,col,row,DockStyle.Fill);
        }

        public void AddEmbeddedControl(Control c,int col,int row,DockStyle dock)
        {
            if (c == null)
                throw new ArgumentNullException();

            // The row's item is stored now, so the control stays with that item object even if
            // rows are later sorted or inserted.
            if (col >= Columns.Count || row >= Items.Count)
                throw new ArgumentOutOfRangeException();

            EmbeddedControl ec;
            ec.Control = c;
            ec.Column = col;
            ec.Row = row;
            ec.Dock = dock;
            ec.Item = Items[row];

            _embeddedControls.Add(ec);

            c.Click += new EventHandler(EmbeddedControlClick);
            Controls.Add(c);
        }

        public void RemoveEmbeddedControl(Control c)
        {
            if (c == null) 
                throw new ArgumentNullException();

            // Removes only the first registration of the control and throws if the control was
            // never added.
            for (int ixControl = 0; ixControl < _embeddedControls.Count; ixControl++)
                if (((EmbeddedControl)_embeddedControls[ixControl]).Control == c)
                {
                    c.Click -= new EventHandler(EmbeddedControlClick);
                    Controls.Remove(c);
                    _embeddedControls.RemoveAt(ixControl);
                    return;
                }
            throw new Exception("Control not found!");
        }

        public Control GetEmbeddedControl(int col,int row)
        {
            // Returns the first match by stored column and row, or null when no control was
            // registered there.
            foreach (EmbeddedControl ec in _embeddedControls)
            if (ec.Row == row && ec.Column == col)
                return ec.Control;

            return null;
        }

        /// <summary>
        /// Mirrors the notification header carried in the lParam of WM_NOTIFY; only code is read.
        /// </summary>
        private struct NMHDR
        {
            public Int32 hWndFrom;
            public Int32 idFrom;
            public Int32 code;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_PAINT:
                    if (View == View.Details)
                    {
                        foreach (EmbeddedControl ec in _embeddedControls)
                        {
                            Rectangle rect = this.GetSubItemBounds(ec.Item, ec.Column);

                            // A cell whose top lies within one font height of the control's top is
                            // treated as lying under the header and is hidden.
                            if (HeaderStyle != ColumnHeaderStyle.None && rect.Top < Font.Height)
                            {
                                ec.Control.Visible = false;
                            }
                            else
                            {
                                ec.Control.Visible = true;

                                switch (ec.Dock)
                                {
                                    case DockStyle.Top:
                                        rect.Height = ec.Control.Height;
                                        break;

                                    case DockStyle.Left:
                                        rect.Width = ec.Control.Width;
                                        break;

                                    case DockStyle.Bottom:
                                        // Example: a 20-pixel cell and a 16-pixel control give an
                                        // offset of 4, so the control sits on the cell's bottom
                                        // edge.
                                        rect.Offset(0, rect.Height - ec.Control.Height);
                                        rect.Height = ec.Control.Height;
                                        break;

                                    case DockStyle.Right:
                                        rect.Offset(rect.Width - ec.Control.Width, 0);
                                        rect.Width = ec.Control.Width;
                                        break;

                                    // DockStyle.None keeps the control's own size at the cell's
                                    // top-left corner, while Fill uses the whole cell.
                                    case DockStyle.None:
                                        rect.Size = ec.Control.Size;
                                        break;

                                    case DockStyle.Fill:
                                        break;
                                }

                                ec.Control.Bounds = rect;
                            }
                        }
                    }
                    break;

                case WM_DESTROY:
                    if (mHeader != null)
                        mHeader.ReleaseHandle();
                    mHeader = null;
                    // Base handling runs here and the method returns, so base.WndProc is not
                    // called a second time.
                    base.WndProc(ref m);
                    return;

                case WM_NOTIFY:
                    NMHDR hdr = (NMHDR)m.GetLParam(typeof(NMHDR));

                    if (hdr.code == HDN_BEGINTRACK)
                    {
                        // Returning 1 for HDN_BEGINTRACK cancels the drag, so users cannot resize
                        // columns.
                        m.Result = (IntPtr)1;
                        return;
                    }
                    base.WndProc(ref m);

                    return;

                case WM_CREATE:
                    // The header is looked up on each WM_CREATE; when its handle has changed, the
                    // existing HeaderWindow releases the old handle and attaches to the new one.
                    IntPtr hWndHeader = SendMessage(Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

                    if (mHeader == null || mHeader.Handle != hWndHeader)
                    {
                        if (mHeader != null)
                            mHeader.ReleaseHandle();
                        else
                            mHeader = new HeaderWindow();

                        mHeader.AssignHandle(hWndHeader);
                    }
                    break;
            }

            base.WndProc(ref m);
        }

        private class HeaderWindow : NativeWindow
        {
            protected override void WndProc(ref Message m)
            {
                // Marking WM_SETCURSOR as handled keeps the header from setting its own cursors,
                // and left double-clicks are dropped without reaching the header.
                if (m.Msg == WM_SETCURSOR)
                    m.Result = (IntPtr)1;
                else if (m.Msg == WM_LBUTTONDBLCLICK)
                {}
                else
                    base.WndProc(ref m);
            }
        }

        private int[] GetColumnOrder()
        {
            // The buffer holds one int per column, for the display order that the control writes
            // into it.
            IntPtr lPar = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(int)) * Columns.Count);
            IntPtr res = SendMessage(Handle,LVM_GETCOLUMNORDERARRAY,new IntPtr(Columns.Count),lPar);

            // A zero result means failure; the buffer is freed before returning null.
            if (res.ToInt32() == 0)		// Something went wrong
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(lPar);
                return null;
            }

            int[] order = new int[Columns.Count];
            System.Runtime.InteropServices.Marshal.Copy(lPar,order,0,Columns.Count);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(lPar);

            return order;
        }

        private Rectangle GetSubItemBounds(ListViewItem Item,int SubItem)
        {
            Rectangle subItemRect = Rectangle.Empty;

            if (Item == null)  throw new ArgumentNullException("Item");

            int[] order = GetColumnOrder();

            if (order == null) // No Columns
                return subItemRect;

            if (SubItem >= order.Length) throw new IndexOutOfRangeException("SubItem " + SubItem + " out of range");

            // Retrieve the bounds of the entire ListViewItem (all subitems)
            Rectangle lviBounds = Item.GetBounds(ItemBoundsPortion.Entire);
            int subItemX = lviBounds.Left;

            // Calculate the X position of the SubItem.
            // Because the columns can be reordered we have to use Columns[order[i]] instead of Columns[i] !
            ColumnHeader col;
            int i;
            // Example: display order {2,0,1}, widths 50, 80 and 30 for columns 0, 1 and 2, and
            // SubItem 1. The loop adds 30, then 50, then stops, giving an x offset of 80 and a
            // width of 80.
            for (i = 0; i < order.Length; i++)
            {
                col = Columns[order[i]];
                if (col.Index == SubItem)
                    break;
                subItemX += col.Width;
            }

            subItemRect = new Rectangle(subItemX, lviBounds.Top, Columns[order[i]].Width, lviBounds.Height);

            return subItemRect;
        }

        #endregion

        [System.ComponentModel.DefaultValue(View.LargeIcon)]
        public new View View
        {
            get
            {
                return base.View;
            }
            // The loop below runs before the view changes, hiding hosted controls when leaving
            // Details and showing them on entering it; WM_PAINT then repositions them.
            set
            {
                // Hide embedded controls if view mode is not Details
                foreach (EmbeddedControl ec in _embeddedControls)
                    ec.Control.Visible = (value == View.Details);

                base.View = value;
            }
        }

    }
}
