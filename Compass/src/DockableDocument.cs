/*
 * Hosts a control as a tab in the docking panel's document area, with the control filling the
 * content and a context menu shown on the tab. InitializeComponent builds the component container
 * and the menu before the title and child are set. The child is exposed through ChildControl and
 * the menu through CommandMenu.
 */
namespace NorsaVex.Compass
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;

    /// <summary>
    /// Provides the workspace of CompassApplication.
    /// </summary>
    public class DockableDocument : DockContent
    {
        #region Fields

        /// <summary>
        /// The control hosted by the tab; it stays null when the parameterless constructor or a
        /// null child is used.
        /// </summary>
        private Control childControl;

        private IContainer components;

        private ContextMenuStrip contextMenuStrip;

        #endregion

        #region Constructors

        public DockableDocument()
        {
            InitializeComponent();
        }

        public DockableDocument(string title, Control childControl) : this()
        {
            Text = title;
            this.childControl = childControl;
            // Make sure control fills dock content.
            if (childControl != null)
            {
                childControl.Dock = DockStyle.Fill;
                // The control is added after Dock is set, so it fills the client area at once; a
                // null child leaves the document empty.
                Controls.Add(childControl);
            }
            
            Icon = null;
            this.Text = title;
        }

        #endregion

        #region Properties and Indexers

        internal Control ChildControl
        {
            get { return childControl; }
        }

        internal ContextMenuStrip CommandMenu
        {
            get { return this.contextMenuStrip; }
        }
        
        #endregion

        #region Methods

        public string GetName()
        {
            return GetPersistString();
        }

        protected override string GetPersistString()
        {           
            // A null persist string gives the document no name in a saved layout, so GetName
            // returns null as well.
            return null;     
        }      

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the context menu, so disposing it also frees the menu.
                if (components != null) 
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
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip.Name = "contextMenuStrip1";
            this.contextMenuStrip.Size = new System.Drawing.Size(153, 26);
            // 
            // DockableDocument
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(531, 282);
            this.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DockableDocument";
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Document;
            this.TabPageContextMenuStrip = this.contextMenuStrip;
            this.Text = "Document";
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

    }
}
