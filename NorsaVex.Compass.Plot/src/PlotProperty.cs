using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Summary description for PlotProperty.
	/// </summary>
	public class PlotProperty : System.Windows.Forms.Form
	{
        /// <summary>
        /// Internal so code in the same assembly can set SelectedObject. The designer points it at
        /// this form, so the form's own properties show until a caller replaces it.
        /// </summary>
        internal System.Windows.Forms.PropertyGrid propertyGrid1;

		/// <summary>
		///  Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		public PlotProperty()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.CommandsVisibleIfAvailable = true;
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.LargeButtons = false;
            this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.SelectedObject = this;
            this.propertyGrid1.Size = new System.Drawing.Size(456, 390);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.Text = "propertyGrid1";
            this.propertyGrid1.ViewBackColor = System.Drawing.SystemColors.Window;
            this.propertyGrid1.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // PlotProperty
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(456, 390);
            this.Controls.Add(this.propertyGrid1);
            this.Name = "property";
            this.Text = "property";
            this.ResumeLayout(false);
		}
		#endregion
	}
}
