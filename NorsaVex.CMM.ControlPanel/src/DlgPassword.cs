/*
 * A top-most dialog that asks for a password and compares it with PasswordInFile, which the caller
 * sets before showing it. The OK button and the Enter key both run the same check. A match sets
 * DialogResult to OK and closes the form; a mismatch sets Retry and shows an error. Escape closes
 * the form without checking.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using NorsaVex.Common.Util;
using NorsaVex.CMM.ControlPanel;

namespace NorsaVex.CMM.ControlPanel
{
	/// <summary>
	/// Asks for the password.
	/// </summary>
	public class DlgPassword : System.Windows.Forms.Form
	{
		#region Fields
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox tbPassword;
		private ButtonLine btnLine;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Properties
		/// <summary>
		/// Compared by exact, case-sensitive string equality; if left null it never matches,
		/// because the text box text is never null.
		/// </summary>
		public string PasswordInFile { get; set; }
		#endregion

		#region Constructor
		public DlgPassword()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// set delegate to set focus to password box when window is shown
			this.Shown += DlgPassword_Shown;
		}

		void DlgPassword_Shown(object sender, EventArgs e)
		{
			// Puts the caret in the password box once the form is visible, so typing can start
			// without a click.
			this.tbPassword.Focus();
		}
		#endregion
		
		#region Dispose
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
		#endregion Dispose

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgPassword));
			this.lblPassword = new System.Windows.Forms.Label();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.btnLine = new ButtonLine();
			this.SuspendLayout();
			// 
			// lblPassword
			// 
			resources.ApplyResources(this.lblPassword, "lblPassword");
			this.lblPassword.Name = "lblPassword";
			// 
			// tbPassword
			// 
			resources.ApplyResources(this.tbPassword, "tbPassword");
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbPassword_KeyDown);
			// 
			// btnLine
			// 
			this.btnLine.CancelButtonEnabled = true;
			resources.ApplyResources(this.btnLine, "btnLine");
			this.btnLine.Name = "btnLine";
			this.btnLine.OKButtonEnabled = true;
			this.btnLine.btnOK.Click += new System.EventHandler(this.BtnOkOnClick);
			// 
			// DlgPassword
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnLine);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.lblPassword);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgPassword";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.DlgPassword_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion Windows Form Designer generated code

		#region Implementation
		#region OK Button Handler
		/// <summary>
		/// called if the button OK was clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void BtnOkOnClick(object sender, EventArgs eventArgs)
		{
			if (this.tbPassword.Text == this.PasswordInFile)
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			else
			{
				// If the form was shown with ShowDialog, setting Retry ends the dialog with that
				// result once the message box is closed, so the caller sees Retry.
				this.DialogResult = DialogResult.Retry;
				MessageBox.Show(this, KResManager.GetResString("PW_INVALID"),
					KResManager.GetResString("CTRL_PANEL_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
		#region Load Handler

		private void DlgPassword_Load(object sender, System.EventArgs e)
		{
			// Cleared on every load so a reused form does not show the previous entry.
			tbPassword.Text = string.Empty;
			this.ActiveControl = tbPassword;
		}
		#endregion

		#region Handler for all Key down events on the password box
		private void tbPassword_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Escape and Enter are checked separately; Escape closes with no password check and
			// leaves DialogResult as the form sets it on close.
			if (e.KeyCode == System.Windows.Forms.Keys.Escape)
			{
				this.Close();
			}
			if (e.KeyCode == System.Windows.Forms.Keys.Enter)
			{
				BtnOkOnClick(sender, e);
			}
		}
		#endregion
		#endregion
	}
}
