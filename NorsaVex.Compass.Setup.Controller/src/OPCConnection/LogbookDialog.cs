/*
 * Shows a window that reads a device logbook through an ILogbookReader one page at a time, lists
 * the entries and saves them as CSV. OnLoad starts a worker thread that polls the total entry
 * count every 3 seconds. UpdateScrollbar and UpdateReadRangeLabel turn that count, the page size
 * and the scrollbar position into a 1-based range and store its length in m_OnlyTheNumberToRead.
 * Read starts ReadEntries on its own thread, which fetches that range and fills the list through
 * InvokeCall. _MaxNumber, readThread and the blocking flag are shared between the worker threads
 * and the UI thread.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using NorsaVex.Compass;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
	/// <summary>Form to read a logbook</summary>
	public class LogbookDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Display names for an entry's numeric group, looked up by the group value in ReadEntries,
		/// so the array order is the mapping.
		/// </summary>
		private static readonly string[] GroupTexts = new string[]
		{
			"Unknown",
			"System Message",
			"Parameter Change",
			"Monitor Message",
			"Serious System Message",
			"Config Error"
		};

		private System.ComponentModel.Container components;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnSave;
		private WaitDialog.WaitProgressBar waitProgress;
		private WaitPanel waitPanel;
		private System.Windows.Forms.ListView entriesList;
		private System.Windows.Forms.ColumnHeader columnHeaderDateTime;
		private System.Windows.Forms.ColumnHeader columnHeaderSource;
		private System.Windows.Forms.ColumnHeader columnHeaderGroupInfo;
		private System.Windows.Forms.ColumnHeader columnHeaderMessage;
		private System.Windows.Forms.ColumnHeader columnHeaderItem;
		private System.Windows.Forms.Button btnRead;
		private System.Windows.Forms.ComboBox cbReadNumber;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblNumberOfEntries;
		private System.Windows.Forms.HScrollBar entriesRange;
		private System.Windows.Forms.Label lblToReadRange;

		/// <summary>
		/// With a null reader the dialog does nothing: OnLoad starts no count thread, and Read and
		/// Save return at once.
		/// </summary>
		private ILogbookReader _OPCReader = null;
		/// <summary>
		/// Total entry count from the last poll. The count thread writes it and UI code reads it;
		/// zero or less means no count is known yet.
		/// </summary>
		private int _MaxNumber = 0;
		/// <summary>
		/// The count thread checks IsAlive on this thread and skips its refresh while a read runs.
		/// </summary>
		private System.Threading.Thread readThread = null;

		/// <summary>
		/// Shown in place of the total while no positive count is known.
		/// </summary>
		private const string DefaultMaxString = "---";

		private bool m_IgnoreTooManyUserInformationBecouseTheyComplain = false;
		/// <summary>
		/// How many entries the next read fetches, set by UpdateReadRangeLabel so it matches the
		/// range on screen.
		/// </summary>
		private int m_OnlyTheNumberToRead = 0;

		public LogbookDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The parameterless constructor leaves _OPCReader null, so only this one gives a working
		/// dialog.
		/// </summary>
		public LogbookDialog(ILogbookReader reader)
			: this()
		{
			_OPCReader = reader;
		}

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
		#endregion

		/// <summary>
		/// The list fills the middle and stretches with the form; Read, Save As, Close and the
		/// hidden wait panel are anchored bottom right. The combo starts at "100", which sets the
		/// first page size.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnSave = new System.Windows.Forms.Button();
			this.entriesList = new System.Windows.Forms.ListView();
			this.columnHeaderItem = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderDateTime = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderSource = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderGroupInfo = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderMessage = new System.Windows.Forms.ColumnHeader();
			this.cbReadNumber = new System.Windows.Forms.ComboBox();
			this.btnRead = new System.Windows.Forms.Button();
			this.entriesRange = new System.Windows.Forms.HScrollBar();
			this.label2 = new System.Windows.Forms.Label();
			this.lblNumberOfEntries = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lblToReadRange = new System.Windows.Forms.Label();
			this.waitPanel = new WaitPanel();
			this.waitProgress = new WaitDialog.WaitProgressBar();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.waitPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// btnOK
			//
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(592, 401);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(70, 24);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "Close";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			//
			// btnSave
			//
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSave.Location = new System.Drawing.Point(516, 401);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(70, 24);
			this.btnSave.TabIndex = 2;
			this.btnSave.Text = "Save As";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			//
			// entriesList
			//
			this.entriesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.entriesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
		   this.columnHeaderItem,
		   this.columnHeaderDateTime,
		   this.columnHeaderSource,
		   this.columnHeaderGroupInfo,
		   this.columnHeaderMessage});
			this.entriesList.Location = new System.Drawing.Point(8, 70);
			this.entriesList.Name = "entriesList";
			this.entriesList.Size = new System.Drawing.Size(656, 322);
			this.entriesList.TabIndex = 5;
			this.entriesList.UseCompatibleStateImageBehavior = false;
			this.entriesList.View = System.Windows.Forms.View.Details;
			//
			// columnHeaderItem
			//
			this.columnHeaderItem.Text = "Item";
			this.columnHeaderItem.Width = 70;
			//
			// columnHeaderDateTime
			//
			this.columnHeaderDateTime.Text = "Date Time";
			this.columnHeaderDateTime.Width = 142;
			//
			// columnHeaderSource
			//
			this.columnHeaderSource.Text = "Source";
			this.columnHeaderSource.Width = 155;
			//
			// columnHeaderGroupInfo
			//
			this.columnHeaderGroupInfo.Text = "Group (ID)";
			this.columnHeaderGroupInfo.Width = 120;
			//
			// columnHeaderMessage
			//
			this.columnHeaderMessage.Text = "Message";
			this.columnHeaderMessage.Width = 240;
			//
			// cbReadNumber
			//
			this.cbReadNumber.Items.AddRange(new object[] {
																	  "50",
																	  "100",
																	  "500",
																	  "1000",
																	  "All"});
			this.cbReadNumber.Location = new System.Drawing.Point(8, 24);
			this.cbReadNumber.Name = "cbReadNumber";
			this.cbReadNumber.Size = new System.Drawing.Size(80, 21);
			this.cbReadNumber.TabIndex = 6;
			this.cbReadNumber.Text = "100";
			this.cbReadNumber.TextChanged += new System.EventHandler(this.cbReadNumber_TextChanged);
			//
			// btnRead
			//
			this.btnRead.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRead.Location = new System.Drawing.Point(440, 401);
			this.btnRead.Name = "btnRead";
			this.btnRead.Size = new System.Drawing.Size(70, 24);
			this.btnRead.TabIndex = 3;
			this.btnRead.Text = "Read";
			this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
			//
			// entriesRange
			//
			this.entriesRange.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.entriesRange.Location = new System.Drawing.Point(11, 32);
			this.entriesRange.Name = "entriesRange";
			this.entriesRange.Size = new System.Drawing.Size(520, 15);
			this.entriesRange.TabIndex = 8;
			this.entriesRange.MouseLeave += new System.EventHandler(this.EntriesRangeMouseLeave);
			this.entriesRange.Scroll += new System.Windows.Forms.ScrollEventHandler(this.entriesRange_Scroll);
			this.entriesRange.MouseEnter += new System.EventHandler(this.EntriesRangeMouseEnter);
			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(8, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 9;
			this.label2.Text = "1";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// lblNumberOfEntries
			//
			this.lblNumberOfEntries.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblNumberOfEntries.Location = new System.Drawing.Point(424, 16);
			this.lblNumberOfEntries.Name = "lblNumberOfEntries";
			this.lblNumberOfEntries.Size = new System.Drawing.Size(104, 16);
			this.lblNumberOfEntries.TabIndex = 9;
			this.lblNumberOfEntries.Text = DefaultMaxString;
			this.lblNumberOfEntries.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			// groupBox1
			//
			this.groupBox1.Controls.Add(this.cbReadNumber);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(112, 56);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Number of Entries";
			//
			// groupBox2
			//
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Controls.Add(this.entriesRange);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.lblNumberOfEntries);
			this.groupBox2.Location = new System.Drawing.Point(128, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(536, 56);
			this.groupBox2.TabIndex = 11;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Entry Range";
			//
			// lblToReadRange
			//
			this.lblToReadRange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblToReadRange.Location = new System.Drawing.Point(9, 403);
			this.lblToReadRange.Name = "lblToReadRange";
			this.lblToReadRange.Size = new System.Drawing.Size(179, 20);
			this.lblToReadRange.TabIndex = 12;
			this.lblToReadRange.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// waitPanel
			//
			this.waitPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.waitPanel.BackColor = System.Drawing.SystemColors.Control;
			this.waitPanel.Controls.Add(this.waitProgress);
			this.waitPanel.Location = new System.Drawing.Point(226, 399);
			this.waitPanel.Name = "waitPanel";
			this.waitPanel.Size = new System.Drawing.Size(208, 26);
			this.waitPanel.TabIndex = 4;
			this.waitPanel.Visible = false;
			//
			// waitProgress
			//
			this.waitProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.waitProgress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.waitProgress.Location = new System.Drawing.Point(8, 11);
			this.waitProgress.Name = "waitProgress";
			this.waitProgress.Size = new System.Drawing.Size(192, 8);
			this.waitProgress.TabIndex = 0;
			//
			// LogbookDialog
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(672, 430);
			this.Controls.Add(this.waitPanel);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnRead);
			this.Controls.Add(this.entriesList);
			this.Controls.Add(this.lblToReadRange);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(416, 280);
			this.Name = "LogbookDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Logbook Reader";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.waitPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Read stays disabled until UpdateScrollbar has seen a positive entry count.
			btnRead.Enabled = false;
			if (_OPCReader == null)
			{
				return;
			}

			// With no SMM the title gets empty brackets.
			string equipmentName = (_OPCReader.SMM != null) ? _OPCReader.SMM.NodeName : "";
			Text = string.Format("{0}   [{1}]", Text, equipmentName);

			// The count query runs off the UI thread, and the loop ends once the form is no longer
			// Visible.
			Thread thread = new Thread(new ThreadStart(ReadEntriesCount));
			thread.Start();
		}

		private void cbReadNumber_TextChanged(object sender, EventArgs e)
		{
			// A new page size changes both the scrollbar length and the range shown.
			GlobalDelegates.InvokeCall(new GlobalDelegates.SimpleDelegate(UpdateScrollbar));
			GlobalDelegates.InvokeCall(new GlobalDelegates.SimpleDelegate(UpdateReadRangeLabel));
		}

		private void entriesRange_Scroll(object sender, ScrollEventArgs e)
		{
			UpdateReadRangeLabel();
		}

		private void btnRead_Click(object sender, EventArgs e)
		{
			if (_OPCReader == null)
			{
				return;
			}

			// Read is not disabled here; ReadEntries does that from the new thread.
			readThread = new Thread(new ThreadStart(ReadEntries));
			readThread.Start();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			try
			{
				// Without a reader or its SMM there is no node name or identifiers to write, so
				// nothing is saved.
				if (_OPCReader == null || _OPCReader.SMM == null)
				{
					return;
				}

				SaveFileDialog saveFileDialog = new SaveFileDialog();

				saveFileDialog.Title = CLTextRepository.Instance.GetText("File.Logbook.Name");
				saveFileDialog.Filter = CLTextRepository.Instance.GetText("File.CSVfile.Mask");
				saveFileDialog.FilterIndex = 1;
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.FileName = _OPCReader.SMM.NodeName;

				if (saveFileDialog.ShowDialog(CLController.Instance.WindowService.ApplicationWindow) != DialogResult.OK)
				{
					return;
				}

				StreamWriter str = new StreamWriter(saveFileDialog.FileName);
				// Uses the culture's list separator so spreadsheet programs in that culture split
				// the columns.
				string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

				// The file holds a header line, one line of equipment identifiers with the save
				// time, the column titles, then one line per list row.
				str.WriteLine("EquipmentId{0}ApplicationID{0}Timestamp", separator);
				str.WriteLine("\"\t{1}\"{0}{2}{0}{3}", separator, _OPCReader.SMM.EquipmentId, _OPCReader.SMM.ApplicationId, DateTime.Now);
				str.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}", separator, columnHeaderItem.Text, columnHeaderDateTime.Text, columnHeaderSource.Text, columnHeaderGroupInfo.Text, columnHeaderMessage.Text);

				// Exports the rows the list shows now, so only the last range that was read is
				// saved, not the whole logbook.
				for (int i = 0; i < entriesList.Items.Count; i++)
				{
					ListViewItem item = entriesList.Items[i];
					// Turns the "dd-MM-yyyy" display format into dot-separated dates for the CSV.
					string dateTimeStr = item.SubItems[1].Text.Replace("-", ".");
					str.WriteLine("{1}{0}{2}{0}{3}{0}{4}{0}{5}", separator, item.SubItems[0].Text, dateTimeStr, item.SubItems[2].Text, item.SubItems[3].Text, item.SubItems[4].Text);
				}

				str.Flush();
				str.Close();
			}
			catch (IOException ex)
			{
				ShowErrorMessageBox(ex.Message);
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Shows the box through InvokeCall, so it can be called from any thread.
		/// </summary>
		private void ShowErrorMessageBox(string message)
		{
			GlobalDelegates.InvokeCall(delegate ()
				{
					MessageBox.Show(CLController.Instance.WindowService.ApplicationWindow, message, CLTextRepository.Instance.GetText("MessageBox.Error.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			);
		}

		private void ReadEntriesCount()
		{
			// Refreshes the total count every 3 seconds while the form is visible. It skips a
			// refresh while a read thread is alive.
			while (Visible)
			{
				if ((readThread == null) || (readThread.IsAlive == false))
				{
					_MaxNumber = _OPCReader.GetTotalEntriesCount();
					if (lblToReadRange.Text != String.Empty)
					{
						// While the background count refresh runs, this flag blocks
						// UpdateReadRangeLabel, so the range label and m_OnlyTheNumberToRead keep
						// what the user last chose. It is only set once the label has text, so the
						// first refresh still fills the label.
						m_IgnoreTooManyUserInformationBecouseTheyComplain = true;
					}
					// The wait panel is visible during a read, and the scrollbar is left alone
					// then.
					if (waitPanel.Visible == false)
					{
						GlobalDelegates.InvokeCall(new GlobalDelegates.SimpleDelegate(UpdateScrollbar));
					}
					m_IgnoreTooManyUserInformationBecouseTheyComplain = false;
				}
				Thread.Sleep(3000);
			}
		}

		/// <summary>
		/// Runs on the UI thread. With a positive count it shows the total, fits the scrollbar to
		/// the number of pages and enables Read; otherwise it shows the placeholder. In both cases
		/// it then refreshes the range label.
		/// </summary>
		private void UpdateScrollbar()
		{
			if (_MaxNumber > 0)
			{
				lblNumberOfEntries.Text = _MaxNumber.ToString();

				if (ToReadNumber > 0)
				{
					// Scrollbar Value can only reach Maximum - LargeChange + 1, and LargeChange
					// defaults to 10, so adding 9 keeps the last page reachable. Example: 250
					// entries, 100 per page gives 2 + 9 = 11, so Value runs 0..2 and the pages
					// start at 1, 101 and 201.
					entriesRange.Maximum = ((int)((double)_MaxNumber / (double)ToReadNumber)) + 9;
				}
				else
				{
					// For "All" (0) or unparsable text (-1) the scrollbar has a single position.
					entriesRange.Maximum = 1;
				}
				// If the selected page now starts past the end of the logbook, go back to the
				// first page. Example: Value 5, 100 per page, 300 entries gives 500 > 300, so
				// Value becomes 0.
				if (entriesRange.Value * ToReadNumber > _MaxNumber)
				{
					entriesRange.Value = 0;
				}
				btnRead.Enabled = true;
			}
			else
			{
				lblNumberOfEntries.Text = DefaultMaxString;
			}
			UpdateReadRangeLabel();
		}

		/// <summary>
		/// Works out the 1-based range from the scrollbar position and page size and shows it.
		/// </summary>
		private void UpdateReadRangeLabel()
		{
			if (m_IgnoreTooManyUserInformationBecouseTheyComplain)
			{
				return;
			}

			//If the max number of entries is 0 (zero) show the defalt text.
			if (_MaxNumber <= 0)
			{
				lblToReadRange.Text = CLTextRepository.Instance.GetText("Logbook.Reader.SelectedRangeLabel.Default.Text");
				return;
			}

			int startNumber = StartReadNumber;
			int endNumber = startNumber + ToReadNumber - 1;

			if (endNumber > _MaxNumber)
			{
				endNumber = _MaxNumber;
			}
			if (ToReadNumber == 0)
			{
				// With "All" selected, ToReadNumber is 0, so the start is always 1 and the count
				// becomes the whole logbook.
				endNumber = _MaxNumber;	//"All" selected
			}

			// ReadEntries passes this count, so a read always covers the range shown in the label.
			// Example: start 201, 100 per page, 250 entries gives end 250 and a count of 50.
			m_OnlyTheNumberToRead = endNumber - startNumber + 1;

			lblToReadRange.Text = string.Format(CLTextRepository.Instance.GetText("Logbook.Reader.SelectedRangeLabel.Value.Text"), startNumber, endNumber);
			lblToReadRange.AutoSize = true;
		}

		/// <summary>
		/// Returns -1 for empty or unparsable text, 0 for "All", and otherwise the typed number. It
		/// is also called from the read thread, so the combo text is read through InvokeCall.
		/// </summary>
		private int ToReadNumber
		{
			get
			{
				string strVal;
				try
				{
					strVal = string.Empty;
					// strVal is read right after this call, so the code relies on InvokeCall
					// running the delegate before it returns.
					GlobalDelegates.InvokeCall(delegate()
						{
							strVal = cbReadNumber.Text;
						});
					if (strVal == string.Empty)
					{
						return -1;
					}
					if (strVal == "All")
					{
						return 0;
					}
					// Text that is not a whole number throws, and the catch turns that into -1.
					return Convert.ToInt32(strVal);
				}
				catch
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// Computed again on each access from the current scrollbar value and combo text.
		/// </summary>
		private int StartReadNumber
		{
			get
			{
				// 1-based entry number. Example: Value 2 with 100 per page gives 201.
				return entriesRange.Value * ToReadNumber + 1;
			}
		}

		private void ReadEntries()
		{
			// Invoke is synchronous, so the panel and disabled controls are in place before the
			// read starts.
			this.Invoke(new GlobalDelegates.SimpleDelegate(ShowWaitPanel));
			Cursor.Current = Cursors.WaitCursor;
			GlobalDelegates.InvokeCall(new GlobalDelegates.SimpleDelegate(delegate()
			{
				btnRead.Enabled = false;
			}));
			bool listFrozen = false;
			try
			{
				ArrayList logBookItems = new ArrayList();
				// The start and count are the ones the range label shows.
				_OPCReader.ReadLogbook(StartReadNumber, m_OnlyTheNumberToRead, logBookItems);
				entriesList.SuspendLayout();
				GlobalDelegates.InvokeCall(delegate()
				{
					entriesList.BeginUpdate();
				});
				// Set only after BeginUpdate has run, so the finally calls EndUpdate only when it
				// is needed.
				listFrozen = true;
				GlobalDelegates.InvokeCall(delegate()
				{
					entriesList.Items.Clear();
				});
				foreach (object o in logBookItems)
				{
					LogBookItem item = o as LogBookItem;
					if (item != null)
					{
						// Cells go in column order: index, timestamp, source, group text,
						// description. btnSave_Click reads them back by that order through
						// SubItems[0..4].
						ListViewItem listItem = new ListViewItem(item.Index.ToString());
						listItem.SubItems.Add(item.DateTime.ToString("dd-MM-yyyy HH:mm:ss.fff"));
						listItem.SubItems.Add(item.Source);
						// The numeric GroupInfo indexes GroupTexts, so it has to lie in 0..5. The
						// raw value is shown in brackets.
						listItem.SubItems.Add(string.Format("{0} ({1})",GroupTexts[(int)item.GroupInfo], item.GroupInfo));
						listItem.SubItems.Add(item.Description);
						
						GlobalDelegates.InvokeCall(delegate()
						{
							entriesList.Items.Add(listItem);
						});
					}
				}
				//Place list so the last entry will appear at the bottom
				GlobalDelegates.InvokeCall(delegate()
					{
						if (entriesList.Items.Count > 0)
						{
							entriesList.EnsureVisible(entriesList.Items.Count - 1);
						}
					}
				);

			}
			catch (BaseException ex)
			{
				// Reader errors of type BaseException are shown to the user; any other error goes
				// to the error handler.
				MessageBox.Show("Error reading logbook\n" + ex.Message);
			}
			catch (Exception ex)
			{
				ErrorHandler.GetInstance().Error("Error reading logfile", ex);
			}
			finally
			{
				if (listFrozen)
				{
					GlobalDelegates.InvokeCall(delegate()
					{
						entriesList.EndUpdate();
					});
					entriesList.ResumeLayout(true);
				}
				try
				{
					// The form may be closed or its handle gone by now. Those two exceptions are
					// swallowed so the cursor and the Read button are still reset.
					this.Invoke(new GlobalDelegates.SimpleDelegate(HideWaitPanel));
				}
				catch (ObjectDisposedException)
				{
				}
				catch (InvalidOperationException)
				{
				}
				Cursor.Current = Cursors.Default;
				GlobalDelegates.InvokeCall(delegate()
					{
						btnRead.Enabled = true;
					}
				);
			}
		}

		/// <summary>
		/// Shows the progress overlay and locks the range, page size and Save while a read runs;
		/// HideWaitPanel undoes each of these steps.
		/// </summary>
		private void ShowWaitPanel()
		{
			waitPanel.Visible = true;
			waitPanel.Invalidate();
			waitProgress.Start();
			entriesRange.Enabled = false;
			cbReadNumber.Enabled = false;
			btnSave.Enabled = false;
		}

		private void HideWaitPanel()
		{
			waitProgress.Stop();
			waitPanel.Visible = false;
			entriesRange.Enabled = true;
			cbReadNumber.Enabled = true;
			btnSave.Enabled = true;
		}

		/// <summary>
		/// Shows a hand cursor over the range scrollbar, and the leave handler puts it back.
		/// </summary>
		private void EntriesRangeMouseEnter(object sender, EventArgs e)
		{
			this.Cursor = Cursors.Hand;
		}

		private void EntriesRangeMouseLeave(object sender, EventArgs e)
		{
			this.Cursor = Cursors.Default;
		}
	}

	/// <summary>
	/// A panel that paints a see-through fill of its first back colour over the controls beneath
	/// it; here it sits behind the progress bar during a read.
	/// </summary>
	internal class WaitPanel : Panel
	{
		private SolidBrush bgBrush;

		public WaitPanel() : base()
		{
			Init();
		}

		private void Init()
		{
			// The brush is built from BackColor before BackColor becomes Transparent. With alpha
			// 190 of 255, it gives a translucent overlay in the original colour.
			bgBrush = new SolidBrush(Color.FromArgb(190, BackColor));
			this.BackColor = Color.Transparent;
		}

		protected override CreateParams CreateParams
		{
			get 
			{
				CreateParams cp = base.CreateParams;
				// Siblings beneath the panel paint first, so the translucent fill lies over them.
				cp.ExStyle = cp.ExStyle | 0x20; // WS_EX_TRANSPARENT
				return cp;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Paints nothing when there is no clip area or no brush.
			if (e.ClipRectangle != Rectangle.Empty && bgBrush != null)
			{
				e.Graphics.FillRectangle(bgBrush, e.ClipRectangle);
			}
		}	
	}
}
