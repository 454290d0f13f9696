/*
 * An About dialog that shows the installed version and a list of installed patches, both read
 * through KRegistryHandling in the constructor. It opens the link label's text when the link is
 * clicked. A non-empty error message from either registry call is logged and replaced by a
 * fallback: the assembly version, or a single localized no-patches entry.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using log4net;
using NorsaVex.Common.Util;

namespace NorsaVex.CMM.ControlPanel
{
	/// <summary>
	/// About dialog showing the version and the installed patches.
	/// </summary>
	public class DlgAbout : System.Windows.Forms.Form
	{
		#region Fields
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.LinkLabel llNorsaVex;
		private System.Windows.Forms.PictureBox pbLogo;
		private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.ListBox lstBoxInstalledPatches;

		private System.ComponentModel.Container components = null;

		private readonly ILog Log = log4net.LogManager.GetLogger(typeof(frmCMMPanel));

		#endregion
		#region Constructor
		public DlgAbout()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

            string errMsg;
            Version regversion = KRegistryHandling.GetVersion(out errMsg);
            // A non-empty errMsg marks a failed read; this check relies on errMsg coming back
            // non-null.
            if (errMsg.Length > 0)
            {
                Log.ErrorFormat("Error while reading installed version information from registry. " +
                    "Message: " + errMsg);
                regversion = this.GetType().Assembly.GetName().Version;
            }
        	// Keeps only the first three version parts, so 2.5.1.1234 is shown as 2.5.1; a version
        	// with fewer parts is shown whole.
        	this.lblVersion.Text = string.Join (".", regversion.ToString().Split('.').Take(3));
            object[] strInstalledPatches = GetInstalledPatchList();
            // An empty but error-free patch list is also replaced by the localized no-patches
            // entry, so the list box gets at least one item.
            this.lstBoxInstalledPatches.Items.AddRange(strInstalledPatches.Any()
                ? strInstalledPatches
                : new object[] { NorsaVex.Common.Util.KResManager.GetResString("REG_VALUE_NO_PATCHES") });
		}
		#endregion
		#region Implementation

        #region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgAbout));
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.llNorsaVex = new System.Windows.Forms.LinkLabel();
            this.btnOK = new System.Windows.Forms.Button();
            this.lstBoxInstalledPatches = new System.Windows.Forms.ListBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // pbLogo
            // 
            resources.ApplyResources(this.pbLogo, "pbLogo");
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.TabStop = false;
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.Name = "lblTitle";
            // 
            // lblVersion
            // 
            resources.ApplyResources(this.lblVersion, "lblVersion");
            this.lblVersion.Name = "lblVersion";
            // 
            // llNorsaVex
            // 
            resources.ApplyResources(this.llNorsaVex, "llNorsaVex");
            this.llNorsaVex.Name = "llNorsaVex";
            this.llNorsaVex.TabStop = true;
            this.llNorsaVex.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LlNorsaVex_LinkClicked);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Name = "btnOK";
            // 
            // lstBoxInstalledPatches
            // 
            this.lstBoxInstalledPatches.FormattingEnabled = true;
            resources.ApplyResources(this.lstBoxInstalledPatches, "lstBoxInstalledPatches");
            this.lstBoxInstalledPatches.Name = "lstBoxInstalledPatches";
            // 
            // DlgAbout
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lstBoxInstalledPatches);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.llNorsaVex);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pbLogo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgAbout";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        private void LlNorsaVex_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Starts whatever the link label's text holds; any failure to start it is ignored
                // without a message.
                System.Diagnostics.Process.Start(this.llNorsaVex.Text);
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// method for Determining Installed Patches non-registered
        /// </summary>
        /// <returns>if non-registered patches are installed it returns the list of patches, otherwise a no-patch-list text</returns>
        private object[] GetInstalledPatchList()
        {
            string errMsg;
            object[] strInstalledPatches = KRegistryHandling.GetCmmRegInstalledPatchesValue(out errMsg);
            // On error the placeholder entry is returned in place of whatever the registry call
            // gave back.
            if (errMsg.Length > 0)
            {
                Log.ErrorFormat("Error while reading latest selected language from registry. " +
                    "Message: " + errMsg);
                object[] noInstalledPatches = { NorsaVex.Common.Util.KResManager.GetResString("REG_VALUE_NO_PATCHES") };
                return noInstalledPatches;
            }
            return strInstalledPatches;
        }
        #endregion

        #region Dispose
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
        #endregion Dispose
    }
}
