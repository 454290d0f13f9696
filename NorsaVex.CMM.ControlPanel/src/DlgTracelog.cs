/*
 * Windows Forms dialog that reads the trace log settings through a KCMMCtrl instance when it
 * loads, lets the user edit them, and writes them back when it is closed with OK. Load fills the
 * level and size-unit lists from CMMCtrl before it applies the stored values. It falls back to
 * ERROR, 1 MB and 10 rollbacks when a read reports a message or a value does not fit. An OK close
 * validates the path and then saves the file, level, rollbacks and size in that order. Every
 * CMMCtrl load and save call reports failure through a non-empty out message rather than a return
 * value.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using NorsaVex.Common.Util;

using NorsaVex.CMM.ControlPanel.Config;

namespace NorsaVex.CMM.ControlPanel
{
	/// <summary>
	/// Modal editor for the trace log file, rollbacks, maximum size with unit, and level; CMMCtrl
	/// must be set before the form loads, since Load reads every setting through it.
	/// </summary>
	public class DlgTraceLog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label      lblTraceLogFile;
		private System.Windows.Forms.TextBox    tbTraceLog;
		private System.Windows.Forms.Button     btnTraceLogFile;
		private System.Windows.Forms.ComboBox   cbTraceLogLevel;
		private System.Windows.Forms.Label      lblTraceLogLevel;
		private System.Windows.Forms.Label      lblTraceLogFileRollbacks;
		private System.Windows.Forms.NumericUpDown nudTraceLogFileRollbacks;
		private System.Windows.Forms.Label      lblTraceLogFileSize;
		private NorsaVex.CMM.ControlPanel.ButtonLine btnLine;
		private NumericUpDown nudFileSize;
		private OpenFileDialog OFD;
		private ComboBox cbFileSizeUnit;

		/// <summary>
		/// The save path on an OK close also calls through this field, so a null value makes both
		/// Load and the OK close throw.
		/// </summary>
		public KCMMCtrl CMMCtrl;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DlgTraceLog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This must follow InitializeComponent, because it writes into controls that only
			// exist after that call, and it overwrites the designer texts.
			UpdateLabels();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.lblTraceLogFile = new System.Windows.Forms.Label();
			this.tbTraceLog = new System.Windows.Forms.TextBox();
			this.btnTraceLogFile = new System.Windows.Forms.Button();
			this.cbTraceLogLevel = new System.Windows.Forms.ComboBox();
			this.lblTraceLogLevel = new System.Windows.Forms.Label();
			this.lblTraceLogFileRollbacks = new System.Windows.Forms.Label();
			this.nudTraceLogFileRollbacks = new System.Windows.Forms.NumericUpDown();
			this.nudFileSize = new System.Windows.Forms.NumericUpDown();
			this.lblTraceLogFileSize = new System.Windows.Forms.Label();
			this.btnLine = new ButtonLine();
			this.cbFileSizeUnit = new System.Windows.Forms.ComboBox();
			this.OFD = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.nudTraceLogFileRollbacks)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudFileSize)).BeginInit();
			this.SuspendLayout();
			// 
			// lblTraceLogFile
			// 
			this.lblTraceLogFile.AutoSize = true;
			this.lblTraceLogFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTraceLogFile.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTraceLogFile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblTraceLogFile.Location = new System.Drawing.Point(8, 11);
			this.lblTraceLogFile.Name = "lblTraceLogFile";
			this.lblTraceLogFile.Size = new System.Drawing.Size(26, 16);
			this.lblTraceLogFile.TabIndex = 14;
			this.lblTraceLogFile.Text = "File:";
			// 
			// tbTraceLog
			// 
			this.tbTraceLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tbTraceLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbTraceLog.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tbTraceLog.Location = new System.Drawing.Point(96, 9);
			this.tbTraceLog.Name = "tbTraceLog";
			this.tbTraceLog.Size = new System.Drawing.Size(288, 20);
			this.tbTraceLog.TabIndex = 13;
			this.tbTraceLog.Text = "";
			// 
			// btnTraceLogFile
			// 
			this.btnTraceLogFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnTraceLogFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnTraceLogFile.ForeColor = System.Drawing.SystemColors.ControlText;
			this.btnTraceLogFile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.btnTraceLogFile.Location = new System.Drawing.Point(396, 8);
			this.btnTraceLogFile.Name = "btnTraceLogFile";
			this.btnTraceLogFile.Size = new System.Drawing.Size(22, 22);
			this.btnTraceLogFile.TabIndex = 15;
			this.btnTraceLogFile.Text = "...";
			this.btnTraceLogFile.Click += new System.EventHandler(this.btnTraceLogFile_Click);
			// 
			// cbTraceLogLevel
			// 
			this.cbTraceLogLevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTraceLogLevel.ItemHeight = 13;
			this.cbTraceLogLevel.Location = new System.Drawing.Point(96, 72);
			this.cbTraceLogLevel.Name = "cbTraceLogLevel";
			this.cbTraceLogLevel.Size = new System.Drawing.Size(112, 21);
			this.cbTraceLogLevel.TabIndex = 17;
			// 
			// lblTraceLogLevel
			// 
			this.lblTraceLogLevel.AutoSize = true;
			this.lblTraceLogLevel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTraceLogLevel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTraceLogLevel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblTraceLogLevel.Location = new System.Drawing.Point(8, 74);
			this.lblTraceLogLevel.Name = "lblTraceLogLevel";
			this.lblTraceLogLevel.Size = new System.Drawing.Size(78, 16);
			this.lblTraceLogLevel.TabIndex = 16;
			this.lblTraceLogLevel.Text = "Logging Level:";
			// 
			// lblTraceLogFileRollbacks
			// 
			this.lblTraceLogFileRollbacks.AutoSize = true;
			this.lblTraceLogFileRollbacks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTraceLogFileRollbacks.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTraceLogFileRollbacks.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblTraceLogFileRollbacks.Location = new System.Drawing.Point(8, 42);
			this.lblTraceLogFileRollbacks.Name = "lblTraceLogFileRollbacks";
			this.lblTraceLogFileRollbacks.Size = new System.Drawing.Size(78, 16);
			this.lblTraceLogFileRollbacks.TabIndex = 19;
			this.lblTraceLogFileRollbacks.Text = "File Rollbacks:";
			// 
			// nudTraceLogFileRollbacks
			// 
			this.nudTraceLogFileRollbacks.Location = new System.Drawing.Point(96, 40);
			this.nudTraceLogFileRollbacks.Maximum = new decimal(new int[] {
																			  1000,
																			  0,
																			  0,
																			  0});
			this.nudTraceLogFileRollbacks.Minimum = new decimal(new int[] {
																			  1,
																			  0,
																			  0,
																			  0});
			this.nudTraceLogFileRollbacks.Name = "nudTraceLogFileRollbacks";
			this.nudTraceLogFileRollbacks.Size = new System.Drawing.Size(72, 20);
			this.nudTraceLogFileRollbacks.TabIndex = 20;
			this.nudTraceLogFileRollbacks.Value = new decimal(new int[] {
																			1000,
																			0,
																			0,
																			0});
			this.nudTraceLogFileRollbacks.Leave += new System.EventHandler(this.nud_Leave);
			// 
			// nudFileSize
			// 
			this.nudFileSize.Location = new System.Drawing.Point(272, 40);
			this.nudFileSize.Maximum = new decimal(new int[] {
																 100000,
																 0,
																 0,
																 0});
			this.nudFileSize.Minimum = new decimal(new int[] {
																 1,
																 0,
																 0,
																 0});
			this.nudFileSize.Name = "nudFileSize";
			this.nudFileSize.Size = new System.Drawing.Size(88, 20);
			this.nudFileSize.TabIndex = 22;
			this.nudFileSize.Value = new decimal(new int[] {
															   1,
															   0,
															   0,
															   0});
			this.nudFileSize.Leave += new System.EventHandler(this.nud_Leave);
			// 
			// lblTraceLogFileSize
			// 
			this.lblTraceLogFileSize.AutoSize = true;
			this.lblTraceLogFileSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTraceLogFileSize.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblTraceLogFileSize.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lblTraceLogFileSize.Location = new System.Drawing.Point(216, 42);
			this.lblTraceLogFileSize.Name = "lblTraceLogFileSize";
			this.lblTraceLogFileSize.Size = new System.Drawing.Size(51, 16);
			this.lblTraceLogFileSize.TabIndex = 21;
			this.lblTraceLogFileSize.Text = "File Size:";
			// 
			// btnLine
			// 
			this.btnLine.CancelButtonEnabled = true;
			this.btnLine.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnLine.Location = new System.Drawing.Point(0, 94);
			this.btnLine.Name = "btnLine";
			this.btnLine.OKButtonEnabled = true;
			this.btnLine.Size = new System.Drawing.Size(432, 40);
			this.btnLine.TabIndex = 24;
			// 
			// cbFileSizeUnit
			// 
			this.cbFileSizeUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFileSizeUnit.ItemHeight = 13;
			this.cbFileSizeUnit.Items.AddRange(new object[] {
																"MB",
																"GB"});
			this.cbFileSizeUnit.Location = new System.Drawing.Point(374, 40);
			this.cbFileSizeUnit.Name = "cbFileSizeUnit";
			this.cbFileSizeUnit.Size = new System.Drawing.Size(44, 21);
			this.cbFileSizeUnit.TabIndex = 25;
			// 
			// OFD
			// 
			this.OFD.CheckFileExists = false;
			this.OFD.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
			this.OFD.Title = "Select log file";
			// 
			// DlgTraceLog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(432, 134);
			this.Controls.Add(this.cbFileSizeUnit);
			this.Controls.Add(this.btnLine);
			this.Controls.Add(this.nudFileSize);
			this.Controls.Add(this.lblTraceLogFileSize);
			this.Controls.Add(this.nudTraceLogFileRollbacks);
			this.Controls.Add(this.lblTraceLogFileRollbacks);
			this.Controls.Add(this.lblTraceLogFile);
			this.Controls.Add(this.tbTraceLog);
			this.Controls.Add(this.btnTraceLogFile);
			this.Controls.Add(this.cbTraceLogLevel);
			this.Controls.Add(this.lblTraceLogLevel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(440, 160);
			this.Name = "DlgTraceLog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Tracelog Options";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DlgTraceLog_Closing);
			this.Load += new System.EventHandler(this.DlgTraceLog_Load);
			((System.ComponentModel.ISupportInitialize)(this.nudTraceLogFileRollbacks)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudFileSize)).EndInit();
			this.ResumeLayout(false);

		}
#endregion

		/// <summary>
		/// Only the labels, the picker title and the caption are localized here; the unit and level
		/// entries come from CMMCtrl at load time.
		/// </summary>
		private void UpdateLabels()
		{
			this.lblTraceLogFile.Text				= KResManager.GetResString("dlgTraceLog.lblTraceLogFile.Text");
			this.lblTraceLogLevel.Text				= KResManager.GetResString("dlgTraceLog.lblTraceLogLevel.Text");
			this.lblTraceLogFileRollbacks.Text		= KResManager.GetResString("dlgTraceLog.lblTraceLogFileRollbacks.Text");
			this.lblTraceLogFileSize.Text			= KResManager.GetResString("dlgTraceLog.lblTraceLogFileSize.Text");
			this.OFD.Title							= KResManager.GetResString("dlgTraceLog.OFD.Text");
			this.Text								= KResManager.GetResString("dlgTraceLog.Caption.Text");
		}

		private void DlgTraceLog_Load(object sender, System.EventArgs e)
		{
			// Reading settings in Load rather than in the constructor lets the caller assign
			// CMMCtrl after constructing the dialog.
			LoadTracelogSettings();

			// Focus goes to the button line rather than the first text box.
			ActiveControl = btnLine;
		}

		/// <summary>
		/// Only an OK close saves; if saving fails the close is cancelled so the user can correct
		/// the input, while Cancel closes without saving.
		/// </summary>
		private void DlgTraceLog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.DialogResult==DialogResult.OK)
				e.Cancel = ! SaveTracelogSettings();
		}

		/// <summary>
		/// Clamps the typed value into Minimum..Maximum when focus leaves the control, so
		/// out-of-range text is not kept.
		/// </summary>
		private void nud_Leave(object sender, System.EventArgs e)
		{
			NumericUpDown	nud = sender as NumericUpDown;

			if (nud.Value > nud.Maximum)
				nud.Value = nud.Maximum;
			else if (nud.Value < nud.Minimum)
				nud.Value = nud.Minimum;
		}

		private void btnTraceLogFile_Click(object sender, System.EventArgs e)
		{
			SelectLogFile();
		}

		#region private methods
		private void LoadTracelogSettings()
		{
			string message;

			// A non-empty message means the read failed; the box is then left empty instead of
			// showing whatever path came back.
			string logFile = CMMCtrl.LoadLogFileFromConfig(out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				tbTraceLog.Text = string.Empty;
			}
			else 
				tbTraceLog.Text = logFile;

			cbTraceLogLevel.Items.Clear();
			// The levels are loaded before any selection is made, because assigning SelectedItem
			// only succeeds for an entry already in Items.
			cbTraceLogLevel.Items.AddRange(CMMCtrl.GetAvailableLogLevels());

			message = string.Empty;
			string logLevel = CMMCtrl.LoadLogLevelFromConfig(out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				// A level that is not in the list loaded above leaves the selection unchanged.
				cbTraceLogLevel.SelectedItem = "ERROR";
			}
			else
				cbTraceLogLevel.SelectedItem = logLevel;

			// This is a two-step fallback: ERROR if the list contains it, otherwise the first
			// entry. An empty list leaves nothing selected.
			if (cbTraceLogLevel.SelectedItem == null)
				cbTraceLogLevel.SelectedItem = "ERROR";
			if (cbTraceLogLevel.SelectedItem == null && cbTraceLogLevel.Items.Count > 0)
				cbTraceLogLevel.SelectedIndex = 0;

			// The bounds are set again here so that the stored values below are checked against
			// 1..100000 before they are assigned.
			nudFileSize.Maximum = 100000;
			nudFileSize.Minimum = 1;
			cbFileSizeUnit.Items.Clear();
			// This list replaces the designer's MB/GB entries, so the "MB" fallbacks below only
			// take effect if CMMCtrl supplies "MB".
			cbFileSizeUnit.Items.AddRange(CMMCtrl.GetAvailableLogFileSizeUnits());

			message = string.Empty;
			string[] logFileSize = CMMCtrl.LoadLogFileSizeFromConfig(out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				nudFileSize.Value = 1;
				cbFileSizeUnit.SelectedItem = "MB";
			}
			else
			{
				try
				{
					// Convert.ToInt32 or the Value setter can throw when the stored size is
					// malformed or outside 1..100000; any such failure falls back to 1 MB.
					nudFileSize.Value = Convert.ToInt32(logFileSize[0]);
					// If the stored unit is not in the unit list, the selection is not changed
					// rather than an error being raised.
					cbFileSizeUnit.SelectedItem = logFileSize[1];
				}
				catch
				{
					nudFileSize.Value = 1;
					cbFileSizeUnit.SelectedItem = "MB";
				}
			}

			// This uses the same fallback as the level: MB if listed, otherwise the first unit,
			// and no selection on an empty list.
			if (cbFileSizeUnit.SelectedItem == null)
				cbFileSizeUnit.SelectedItem = "MB";
			if (cbFileSizeUnit.SelectedItem == null && cbFileSizeUnit.Items.Count > 0)
				cbFileSizeUnit.SelectedIndex = 0;

			// For example, a stored "0" or "5000" makes the Value setter throw, and the catch
			// below sets 10.
			nudTraceLogFileRollbacks.Maximum = 1000;
			nudTraceLogFileRollbacks.Minimum = 1;

			message = string.Empty;
			string fileRollbacks = CMMCtrl.LoadLogFileRollbacksFromConfig(out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				// A failed read uses the same default of 10 as a stored value that does not parse
				// or fit.
				nudTraceLogFileRollbacks.Value = 10;
			}
			else
			{
				try
				{
					// A stored count outside 1..1000 or one that is not numeric throws and falls
					// back to 10.
					nudTraceLogFileRollbacks.Value = Convert.ToInt32(fileRollbacks);
				}
				catch
				{
					nudTraceLogFileRollbacks.Value = 10;
				}
			}
		}

		private bool SaveTracelogSettings()
		{
			// An empty path is rejected before anything is saved, so nothing is written.
			if (tbTraceLog.Text.Length <= 0)
			{
				ShowErrorMessageBox(KResManager.GetResString("ENTER_LOG_FILE"));
				return false;
			}

			string dirs;
			try
			{
				// GetDirectoryName throws ArgumentException on invalid path characters; a bare
				// file name yields an empty string, which skips the existence check below.
				dirs = Path.GetDirectoryName(tbTraceLog.Text);
			}
			catch(ArgumentException)
			{
				ShowErrorMessageBox(KResManager.GetResFormatString("INVALID_DIR", tbTraceLog.Text));
				return false;
			}

			// For example, "C:\logs\trace.txt" checks that "C:\logs" exists, while "trace.txt"
			// gives an empty directory and passes without a check.
			if (dirs.Length > 0 && ! Directory.Exists(dirs))
			{
				ShowErrorMessageBox(KResManager.GetResFormatString("DIR_NOT_EXISTS", dirs));
				return false;
			}

			string message;

			// Settings are saved one at a time and the method stops at the first failure, so the
			// settings before it stay saved.
			CMMCtrl.SaveLogFileToConfig(tbTraceLog.Text, out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				return false;
			}

			// SelectedItem can be null only if no levels were available during load, and then ToString throws.
			CMMCtrl.SaveLogLevelToConfig(cbTraceLogLevel.SelectedItem.ToString(), out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				return false;
			}

			CMMCtrl.SaveLogFileRollbacksToConfig(nudTraceLogFileRollbacks.Value.ToString(), out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				return false;
			}

			string[] logFileSize = new string[2];
			// The size goes out as a two-element array, number first and unit second, the same
			// layout LoadLogFileSizeFromConfig is read back with; a value of 250 becomes "250".
			logFileSize[0] = nudFileSize.Value.ToString();
			logFileSize[1] = cbFileSizeUnit.SelectedItem.ToString();

			CMMCtrl.SaveLogFileSizeToConfig(logFileSize, out message);

			if (message.Length > 0)
			{
				ShowErrorMessageBox(message);
				return false;
			}

			return true;
		}

		private void SelectLogFile()
		{
			// The picker is seeded only when a path is already typed; otherwise it opens with its
			// own defaults.
			if (tbTraceLog.Text.Length > 0)
			{
				// GetFullPath resolves a relative name against the current directory, so the
				// picker opens where that file would be.
				OFD.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(tbTraceLog.Text));
				OFD.FileName = Path.GetFileName(tbTraceLog.Text);
			}

			// CheckFileExists is false, so a log file that does not exist yet can be chosen.
			// Cancelling the picker leaves the text box unchanged.
			if (OFD.ShowDialog() == DialogResult.OK)
				tbTraceLog.Text = OFD.FileName;
		}

		private void ShowErrorMessageBox(string text)
		{
			// Passing this as owner keeps the box above the dialog, and every error box shares the
			// CTRL_PANEL_TITLE caption.
			MessageBox.Show(this, text, KResManager.GetResString("CTRL_PANEL_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion
	}
}
