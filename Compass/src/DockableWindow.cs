/*
 * Wraps a control as a tool window that can float or dock at the panel's edges, but never in the
 * document area. WindowService creates one window per control and forwards its calls here.
 * DockWindow restores the preferred size and docks the window. UpdateSize turns a pixel size into
 * a dock portion, and UpdateIcon builds the tab icon from the image list passed in.
 * GetPersistString names the window after its child control, so a saved layout can find the window
 * again.
 */
namespace NorsaVex.Compass
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using WeifenLuo.WinFormsUI.Docking;

    /// <summary>
    /// Summary description for CompassDockableWindow.
    /// </summary>
    public class DockableWindow : DockContent
    {        
        #region Fields

        /// <summary>
        /// This is the size given at construction; DockWindow resets the window to it each time it
        /// docks.
        /// </summary>
        Size prefferedSize;

        Control childControl;

        private IContainer components;
        
        private ContextMenuStrip contextMenuStrip1;

        private ToolStripMenuItem halloToolStripMenuItem;
        
        private ImageList imageList1;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Only reachable through the chained internal constructor, which needs the designer parts
        /// built first.
        /// </summary>
        private DockableWindow()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// The caller's image list replaces the empty one made by InitializeComponent, so
        /// UpdateIcon indexes into the caller's images. childControl must not be null, because Dock
        /// is set on it with no check.
        /// </summary>
        internal DockableWindow(string title, Size prefferedSize, Control childControl, ImageList imageList) : this()
        {            
            UpdateTitle(title);
            this.imageList1 = imageList;
            this.prefferedSize = prefferedSize;

            ((Control)this).Size = prefferedSize;
            this.childControl = childControl;
            childControl.Dock = DockStyle.Fill;
            Controls.Add(childControl);

            Icon = null;
        }

        #endregion

        #region Methods

        public Control ChildControl
        {
            get { return childControl; }
        }

        protected override void OnClosing(CancelEventArgs e)
        { 
            // The child is taken out before the base close runs, so it is no longer among this
            // window's controls if the window is then disposed.
            this.Controls.Remove(childControl);
            base.OnClosing (e);
        }

        /// <summary>
        /// Docks the window.
        /// </summary>
        /// <param name="dockStyle">Style to dock.</param>
        public void DockWindow(DockStyle dockStyle)
        {            
            ((Control)this).Size = prefferedSize;            
            ((Control)this).Show();            
            this.Visible = true;
            ((DockContent)this).DockTo(base.DockPanel,dockStyle);            
            // Control.Show leaves the docking state hidden; the window is shown in its new place.
            IsHidden = false;
        }

        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        static extern bool DestroyIcon(IntPtr handle);

        public void UpdateIcon(int imageIndex)
        {
            // imageIndex must be valid for the image list, and the image is cast to Bitmap so that
            // GetHicon can make an icon handle from it.
            Bitmap bm = (Bitmap)imageList1.Images[imageIndex];
            Icon icon = System.Drawing.Icon.FromHandle(bm.GetHicon());
            // A copy owns its own handle, so the one made by GetHicon can be destroyed.
            Icon = (Icon)icon.Clone();

            // user32 is there on Windows only.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                DestroyIcon(icon.Handle);
            }
        }
        
        public void UpdateSize(Size newSize)
        {
            // Each dock state sizes something different: a floating window takes the pixel size
            // directly, and an edge dock takes a fraction of the panel. Example: a newSize.Height
            // of 200 in a panel 800 high, docked at the top, gives DockTopPortion 0.25. The
            // Document state ignores the size.
            switch (DockState)
            {
                case DockState.Document:
                    break;

                case DockState.Float:
                    Form FloatWindow = (Form)this.FloatPane.FloatWindow;
                    FloatWindow.Size = newSize;
                    break;

                case DockState.DockTop:
                    base.DockPanel.DockTopPortion = (double)newSize.Height / base.DockPanel.Size.Height;
                    break;

                case DockState.DockBottom:
                    base.DockPanel.DockBottomPortion = (double)newSize.Height / base.DockPanel.Size.Height;
                    break;

                case DockState.DockLeft:
                    // Left and right docks use the width ratio, and top and bottom docks use the
                    // height ratio.
                    base.DockPanel.DockLeftPortion = (double)newSize.Width / base.DockPanel.Size.Width;
                    break;

                case DockState.DockRight:
                    base.DockPanel.DockRightPortion = (double)newSize.Width / base.DockPanel.Size.Width;
                    break;

                case DockState.Hidden:
                    // A hidden window that was floating still has a float pane, so its float
                    // window is resized even while hidden.
                    if (this.IsFloat)
                    {
                        FloatWindow = (Form)this.FloatPane.FloatWindow;
                        FloatWindow.Size = newSize;
                    }
                    break;

                default:
                    break;
            }
        }

        public void UpdateWindow()
        {            
            //we have to explicitly select the floating window...
            if (IsActivated != true)
            {
                this.Activate();
            }            
            Focus();
        }

        public void UpdateTitle(string toolWindowTitle)
        {
            this.Text = toolWindowTitle;
        }

        public bool IsFocused()
        {
            // Returns false without checking focus.
            return false;
        }

        public string GetName()
        {
            return GetPersistString();
        }

        protected override string GetPersistString()
        {
            // The child's Name becomes the persist string, and WindowService matches saved layouts
            // against it. Without a child, the base string is used.
            if (childControl != null)
            {
                return childControl.Name;              
            }
            return base.GetPersistString();
        }    

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the context menu and the designer's image list.
                if(components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

    #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.halloToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.halloToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(108, 26);
            // 
            // halloToolStripMenuItem
            // 
            this.halloToolStripMenuItem.Name = "halloToolStripMenuItem";
            this.halloToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.halloToolStripMenuItem.Text = "hallo";
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // DockableWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DockableWindow";
            this.Text = "DockableWindow";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    #endregion    
    #endregion
    }
}
