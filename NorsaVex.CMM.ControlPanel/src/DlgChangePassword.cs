/*
 * A dialog that collects a new password twice and exposes the first entry through NewPassword. The
 * Closing handler compares the two entries only when the dialog closes with an OK result, and
 * keeps it open while they differ. The Load handler clears both boxes each time the form loads,
 * and the constructor replaces the designer texts with localized ones.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel
{
	/// <summary>
	/// Summary description for DlgChangePassword.
	/// </summary>
	public class DlgChangePassword : System.Windows.Forms.Form
	{
		#region Fields

		private System.Windows.Forms.Label lblRepeatPW;
		private System.Windows.Forms.Label lblNewPW;
		private System.Windows.Forms.TextBox tbNewPW;
		private System.Windows.Forms.TextBox tbRepeatPW;

		private ButtonLine buttonLine;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Properties

		/// <summary>
		/// the new password entered
		/// </summary>
		public string NewPassword
		{
			// Read after the dialog closed with OK, this equals the repeated entry; it can be
			// empty, since two empty boxes are equal.
			get {return tbNewPW.Text;}
		}
		#endregion

		#region Constructor
		public DlgChangePassword()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Runs after InitializeComponent so the localized texts replace the fixed English ones
			// set by the designer code.
			UpdateLabels();
		}
		#endregion Constructor

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgChangePassword));
			this.lblRepeatPW = new System.Windows.Forms.Label();
			this.tbRepeatPW = new System.Windows.Forms.TextBox();
			this.lblNewPW = new System.Windows.Forms.Label();
			this.tbNewPW = new System.Windows.Forms.TextBox();
			this.buttonLine = new NorsaVex.CMM.ControlPanel.ButtonLine();
			this.SuspendLayout();
			// 
			// lblRepeatPW
			// 
			resources.ApplyResources(this.lblRepeatPW, "lblRepeatPW");
			this.lblRepeatPW.Name = "lblRepeatPW";
			this.lblRepeatPW.Text = "Repeat Password";
			// 
			// tbRepeatPW
			// 
			resources.ApplyResources(this.tbRepeatPW, "tbRepeatPW");
			this.tbRepeatPW.Name = "tbRepeatPW";
			// 
			// lblNewPW
			// 
			resources.ApplyResources(this.lblNewPW, "lblNewPW");
			this.lblNewPW.Name = "lblNewPW";
			this.lblNewPW.Text = "New Password";
			// 
			// tbNewPW
			// 
			resources.ApplyResources(this.tbNewPW, "tbNewPW");
			this.tbNewPW.Name = "tbNewPW";
			// 
			// buttonLine
			// 
			this.buttonLine.CancelButtonEnabled = true;
			resources.ApplyResources(this.buttonLine, "buttonLine");
			this.buttonLine.Name = "buttonLine";
			this.buttonLine.OKButtonEnabled = true;
			// 
			// DlgChangePassword
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.buttonLine);
			this.Controls.Add(this.lblNewPW);
			this.Controls.Add(this.tbNewPW);
			this.Controls.Add(this.lblRepeatPW);
			this.Controls.Add(this.tbRepeatPW);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "DlgChangePassword";
			this.ShowInTaskbar = false;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DlgChangePassword_Closing);
			this.Load += new System.EventHandler(this.DlgChangePassword_Load);
			this.ResumeLayout(false);
			this.Text = "Change Password";
			this.PerformLayout();
        }
		#endregion Windows Form Designer generated code

		#region Implementation

		#region Methods
		/// <summary>
		/// sets the localized texts
		/// </summary>
		private void UpdateLabels()
		{
			this.lblNewPW.Text		=	KResManager.GetResString("dlgChangePassword.lblNewPW.Text");
			this.lblRepeatPW.Text	=	KResManager.GetResString("dlgChangePassword.lblRepeatPW.Text");
			this.Text				=	KResManager.GetResString("dlgChangePassword.Caption.Text");
		}
		#endregion

		#region Event Handlers
		private void DlgChangePassword_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancel or a window close skips the check, so mismatched entries never block leaving
			// the dialog that way.
			if (DialogResult != DialogResult.OK)
			{
				return;
			}
			if (tbNewPW.Text != tbRepeatPW.Text)
			{
				MessageBox.Show(this, KResManager.GetResString("PW_NOT_EQUAL"),
					KResManager.GetResString("CTRL_PANEL_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				tbNewPW.Focus();
				// Cancelling keeps the form open with focus on the first box so the user can
				// retype.
				e.Cancel = true;
			}
		}

		private void DlgChangePassword_Load(object sender, System.EventArgs e)
		{
			// Cleared on every load so a reused form does not show earlier entries.
			tbNewPW.Text = String.Empty;
			tbRepeatPW.Text = String.Empty;
			this.ActiveControl = tbNewPW;
		}
		#endregion
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
	}
}
