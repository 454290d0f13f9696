/*
 * The commit code drives this dialog: it calls ShowHeader, then a step method per saved unit, and
 * finally enables CloseBtn. Every update calls Refresh so the form repaints straight away rather
 * than waiting for the message loop. The bar's range and step size are not set here, so
 * ProgressBar's defaults apply unless the caller changes them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Progress dialog of a commit: a header, a progress bar stepped once per saved unit, the list of
	/// step messages (errors in red, warnings in orange) and a Close button the commit enables when
	/// it has finished.
	/// </summary>
	public class CommitProgress : Form
	{
		/// <summary>
		/// Public so the caller can set Maximum and Step to match the number of units before
		/// stepping.
		/// </summary>
		public ProgressBar progressBar1;
		public ListView Message;
		/// <summary>
		/// Disabled when created; only the caller enables it, so the dialog cannot be closed with
		/// this button mid-commit.
		/// </summary>
		public Button CloseBtn;
		private Label header;
		private ColumnHeader textColumn;

		public CommitProgress()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.header = new Label();
			this.progressBar1 = new ProgressBar();
			this.Message = new ListView();
			this.textColumn = new ColumnHeader();
			this.CloseBtn = new Button();
			this.SuspendLayout();
			// 
			// header
			// 
			this.header.Location = new Point(12, 9);
			this.header.Size = new Size(460, 20);
			this.header.Name = "header";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new Point(12, 32);
			this.progressBar1.Size = new Size(460, 20);
			this.progressBar1.Name = "progressBar1";
			// 
			// Message
			// 
			this.textColumn.Width = 440;
			this.Message.Columns.Add(this.textColumn);
			this.Message.HeaderStyle = ColumnHeaderStyle.None;
			this.Message.View = View.Details;
			this.Message.FullRowSelect = true;
			this.Message.Location = new Point(12, 60);
			this.Message.Size = new Size(460, 220);
			this.Message.Name = "Message";
			// 
			// CloseBtn
			// 
			this.CloseBtn.Enabled = false;
			this.CloseBtn.Location = new Point(397, 290);
			this.CloseBtn.Size = new Size(75, 23);
			this.CloseBtn.Name = "CloseBtn";
			this.CloseBtn.Text = "Close";
			this.CloseBtn.Click += new EventHandler(this.CloseBtn_Click);
			// 
			// CommitProgress
			// 
			this.ClientSize = new Size(484, 322);
			this.Controls.Add(this.header);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.Message);
			this.Controls.Add(this.CloseBtn);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "CommitProgress";
			this.Text = "Save setup";
			this.ResumeLayout(false);
		}

		public void ShowHeader(string text)
		{
			header.Text = text;
			Refresh();
		}

		/// <summary>Adds a message line without stepping the progress bar.</summary>
		public void ShowTextLine(string text)
		{
			AddLine(text, SystemColors.WindowText);
		}

		public void StepProgressBar()
		{
			Step();
		}

		public void StepProgressBar(string text)
		{
			AddLine(text, SystemColors.WindowText);
			Step();
		}

		public void StepProgressBarError(string text)
		{
			AddLine(text, Color.Red);
			Step();
		}

		public void StepProgressBarWarning(string text)
		{
			AddLine(text, Color.DarkOrange);
			Step();
		}

		private void AddLine(string text, Color color)
		{
			ListViewItem line = new ListViewItem(text);
			line.ForeColor = color;
			Message.Items.Add(line);
			// Scrolls the list so the newest line is always in view.
			line.EnsureVisible();
			Refresh();
		}

		private void Step()
		{
			// Once Value reaches Maximum, further steps are ignored, so more messages than
			// expected units leave the bar full.
			if (progressBar1.Value < progressBar1.Maximum)
				progressBar1.PerformStep();
			Refresh();
		}

		private void CloseBtn_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
