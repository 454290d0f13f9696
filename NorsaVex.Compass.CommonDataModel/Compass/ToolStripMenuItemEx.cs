using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.Compass
{
    /// <summary>
    /// Menu item of the Compass menus. Plug-ins give their top-level menus an order; the main menu
    /// places them by it (kept in MergeIndex).
    /// </summary>
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        public ToolStripMenuItemEx(string text) : base(text)
        {
        }

        public ToolStripMenuItemEx(string text, EventHandler onClick) : base(text, null, onClick)
        {
        }

        public ToolStripMenuItemEx(string text, Image image, EventHandler onClick) : base(text, image, onClick)
        {
        }

        public ToolStripMenuItemEx(string text, EventHandler onClick, string name) : base(text, null, onClick, name)
        {
        }

        public ToolStripMenuItemEx(string text, Image image, EventHandler onClick, string name) : base(text, image, onClick, name)
        {
        }

        public ToolStripMenuItemEx(string text, Image image, EventHandler onClick, string name, int order) : base(text, image, onClick, name)
        {
            MergeIndex = order;
        }

        public ToolStripMenuItemEx(string text, string name, int order) : base(text)
        {
            Name = name;
            MergeIndex = order;
        }

        /// <summary>Place of a top-level menu in the main menu.</summary>
        public int Order
        {
            get { return MergeIndex; }
            set { MergeIndex = value; }
        }
    }
}
