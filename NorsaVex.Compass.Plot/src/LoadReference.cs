/*
 * Shows saved snapshot references in a grid and works in one of two modes set by IsLoading:
 * picking one existing snapshot to load, or naming new snapshots to save. Callers fill the grid
 * through ReferenceToSave and can narrow it to one plot with DoQualifying. In save mode they must
 * set NewReferenceToSave before OK is pressed. After the dialog closes they read
 * GetSelectedReference, FileNames or ListNeedsUpdate. The context menu's delete removes a
 * reference through ReferenceSaver and stores the shortened list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NorsaVex.Compass.WebServiceDef;
using LogViewService = NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.Plot
{
	public class LoadReference : Form
	{
		private ReferenceDisplayList referencetosave;
		private Button OK;
		private Button CANCEL;
		private ListView RefListView;
		private ColumnHeader RefName;
		private ColumnHeader RefNode;
		private ColumnHeader MachineState;
		private ColumnHeader DataBase;
		private ColumnHeader Meas;
		private ColumnHeader Date;
		private ContextMenuStrip contextMenu1;
		private ToolStripMenuItem delete;
		private TextBox NewName;
		private ColumnHeader Server;
		private Panel panel1;
		private Panel panel2;
		private IContainer components;

	    /// <summary>
	    /// Starts in load mode, but the setter's layout changes run only once IsLoading is
	    /// assigned.
	    /// </summary>
	    private bool isloading = true;
		public LoadReference()
		{
			InitializeComponent();
			// Must follow InitializeComponent, because it replaces the designer's literal texts
			// with localized ones.
			InitializeCustomize();
			referencetosave = new ReferenceDisplayList();
			NewName.Focus();
            ListNeedsUpdate = false;
		}

	    private void InitializeCustomize()
		{
			OK.Text = TextRepository.Instance.GetText("_Client.Common.Ok.Text");
			CANCEL.Text = TextRepository.Instance.GetText("_Client.Common.Cancel.Text");
			RefListView.Text = TextRepository.Instance.GetText("_Client.Empty.Text");
			RefName.Text = TextRepository.Instance.GetText("_Client.Common.Name.Text");
			DataBase.Text = TextRepository.Instance.GetText("_Client.Common.Database.Text");
			Server.Text = TextRepository.Instance.GetText("_Client.Common.Server.Text");
			RefNode.Text = TextRepository.Instance.GetText("_Client.Common.NodeName.Text");
			MachineState.Text = TextRepository.Instance.GetText("_Client.Common.MachineState.Text");
			Meas.Text = TextRepository.Instance.GetText("_Client.Common.Measurement.Text");
			Date.Text = TextRepository.Instance.GetText("LoadReference.Date.Text");
			delete.Text = TextRepository.Instance.GetText("_Client.Common.Delete.Text");
			// In save mode this prompt text stays in the box and becomes the snapshot name if the
			// user doesn't edit it.
			NewName.Text = TextRepository.Instance.GetText("Plot.EnterSnapShotName.Text");
			Text= TextRepository.Instance.GetText("LoadReference.Caption.Text");	
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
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
			this.components = new System.ComponentModel.Container();
		    System.ComponentModel.ComponentResourceManager resources =
		        new System.ComponentModel.ComponentResourceManager(typeof (LoadReference));
		    this.OK = new System.Windows.Forms.Button();
		    this.CANCEL = new System.Windows.Forms.Button();
		    this.RefListView = new System.Windows.Forms.ListView();
		    this.RefName = new System.Windows.Forms.ColumnHeader();
		    this.Server = new System.Windows.Forms.ColumnHeader();
		    this.DataBase = new System.Windows.Forms.ColumnHeader();
		    this.RefNode = new System.Windows.Forms.ColumnHeader();
		    this.MachineState = new System.Windows.Forms.ColumnHeader();
		    this.Meas = new System.Windows.Forms.ColumnHeader();
		    this.Date = new System.Windows.Forms.ColumnHeader();
		    this.contextMenu1 = new System.Windows.Forms.ContextMenuStrip(this.components);
		    this.delete = new System.Windows.Forms.ToolStripMenuItem();
		    this.NewName = new System.Windows.Forms.TextBox();
		    this.panel1 = new System.Windows.Forms.Panel();
		    this.panel2 = new System.Windows.Forms.Panel();
		    this.contextMenu1.SuspendLayout();
		    this.panel1.SuspendLayout();
		    this.panel2.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // OK
		    // 
		    resources.ApplyResources(this.OK, "OK");
		    this.OK.Name = "OK";
		    this.OK.Text = "OK";
		    this.OK.Click += new System.EventHandler(this.OK_Click);
		    // 
		    // CANCEL
		    // 
		    resources.ApplyResources(this.CANCEL, "CANCEL");
		    this.CANCEL.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		    this.CANCEL.Name = "CANCEL";
		    this.CANCEL.Click += new System.EventHandler(this.CANCEL_Click);
		    this.CANCEL.Text = "CANCEL";
		    // 
		    // RefListView
		    // 
		    this.RefListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
		    this.RefListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
		        this.RefName,
		        this.Server,
		        this.DataBase,
		        this.RefNode,
		        this.MachineState,
		        this.Meas,
		        this.Date});
		    this.RefListView.ContextMenuStrip = this.contextMenu1;
		    resources.ApplyResources(this.RefListView, "RefListView");
		    this.RefListView.FullRowSelect = true;
		    this.RefListView.GridLines = true;
		    this.RefListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
		        ((System.Windows.Forms.ListViewItem) (resources.GetObject("RefListView.Items")))});
		    this.RefListView.MultiSelect = false;
		    this.RefListView.Name = "RefListView";
		    this.RefListView.UseCompatibleStateImageBehavior = false;
		    this.RefListView.View = System.Windows.Forms.View.Details;
		    // 
		    // RefName
		    // 
		    this.RefName.Name = "RefName";
		    this.RefName.Text = "Name";
		    resources.ApplyResources(this.RefName, "RefName");
		    // 
		    // Server
		    // 
		    this.Server.Name = "Server";
		    this.Server.Text = "Server";
		    resources.ApplyResources(this.Server, "Server");
		    // 
		    // DataBase
		    // 
		    this.DataBase.Name = "DataBase";
		    this.DataBase.Text = "Database";
		    resources.ApplyResources(this.DataBase, "DataBase");
		    // 
		    // RefNode
		    // 
		    this.RefNode.Name = "RefNode";
		    this.RefNode.Text = "Node Name";
		    resources.ApplyResources(this.RefNode, "RefNode");
		    // 
		    // MachineState
		    // 
		    this.MachineState.Name = "MachineState";
		    this.MachineState.Text = "Machine State";
		    resources.ApplyResources(this.MachineState, "MachineState");
		    // 
		    // Meas
		    // 
		    this.Meas.Name = "Meas";
		    this.Meas.Text = "Measurement";
		    resources.ApplyResources(this.Meas, "Meas");
		    // 
		    // Date
		    // 
		    this.Date.Name = "Date";
		    this.Date.Text = "Date";
		    resources.ApplyResources(this.Date, "Date");
		    // 
		    // contextMenu1
		    // 
		    this.contextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
		        this.delete});
		    this.contextMenu1.Name = "contextMenu1";
		    resources.ApplyResources(this.contextMenu1, "contextMenu1");
		    // 
		    // delete
		    // 
		    this.delete.Name = "delete";
		    resources.ApplyResources(this.delete, "delete");
		    this.delete.Text = "Delete";
		    this.delete.Click += new System.EventHandler(this.delete_Click);
		    // 
		    // NewName
		    // 
		    resources.ApplyResources(this.NewName, "NewName");
		    this.NewName.Name = "NewName";
		    this.NewName.Text = "New Snapshot Name";
		    // 
		    // panel1
		    // 
		    this.panel1.Controls.Add(this.NewName);
		    this.panel1.Controls.Add(this.OK);
		    this.panel1.Controls.Add(this.CANCEL);
		    resources.ApplyResources(this.panel1, "panel1");
		    this.panel1.Name = "panel1";
		    // 
		    // panel2
		    // 
		    this.panel2.Controls.Add(this.RefListView);
		    resources.ApplyResources(this.panel2, "panel2");
		    this.panel2.Name = "panel2";
		    // 
		    // LoadReference
		    // 
		    this.AcceptButton = this.OK;
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
		    resources.ApplyResources(this, "$this");
		    this.CancelButton = this.CANCEL;
		    this.Controls.Add(this.panel2);
		    this.Controls.Add(this.panel1);
		    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
		    this.MaximizeBox = false;
		    this.MinimizeBox = false;
		    this.Name = "LoadReference";
		    this.Text = "Snapshot List";
		    this.contextMenu1.ResumeLayout(false);
		    this.panel1.ResumeLayout(false);
		    this.panel1.PerformLayout();
		    this.panel2.ResumeLayout(false);
		    this.ResumeLayout(false);
		}
		#endregion

		public ReferenceDisplayList ReferenceToSave
		{
			get
			{
				return referencetosave;
			}
			set
			{
				// Rebuilds the whole grid, and each row's Tag keeps its ReferenceDisplayInfo so
				// that selection and deletion can find it again. Cell order must stay name,
				// server, and so on, because delete_Click reads SubItems[0] as the name and
				// SubItems[1] as the server.
				referencetosave = value;
                RefListView.Items.Clear();
				foreach (ReferenceDisplayInfo info in referencetosave.DisplayList)
				{
					string[] items = new string[ ] {
												info.Referencename, info.Server, info.DatabaseString, info.NodenameString, info.MachinestateString,
												info.MeasnameString, info.Savedate.ToString()
												};

					ListViewItem listitem = new ListViewItem(items, -1, System.Drawing.SystemColors.WindowText, System.Drawing.SystemColors.Window, new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0))));
					listitem.Tag = info;
                    RefListView.Items.AddRange(new ListViewItem[] { listitem });
				}
				foreach (ColumnHeader hdr in RefListView.Columns)
				{
					// A width of -1 sizes each column to its widest item; an empty list gets a
					// fixed 70 so the headers can still be read.
					hdr.Width = referencetosave.DisplayList.Count > 0 ? -1 : 70 ;
				}
			}
		}

		public ReferenceDisplayInfo GetSelectedReference()
		{
			ReferenceDisplayInfo info = null;
            // Returns null unless exactly one row is selected.
            if (RefListView.SelectedItems.Count == 1)
			{
                info = RefListView.SelectedItems[0].Tag as ReferenceDisplayInfo;
			}
			return info;
		}
		public void DoQualifying(IScalarPlot plot)
		{
			foreach (ReferenceDisplayInfo refe in referencetosave.DisplayList)
			{
                // A reference is dropped if its category differs, or if its trimmed unit differs
                // and no DUT exception applies, or if it has a specific measurement name that is
                // neither the plot's nor DemodulatedPhase. GENERIC always passes this last test.
                if ( refe.Category != plot.Axis.Meas.Category
					||( refe.UnitString.Trim() != plot.Axis.Units.UnitExtended.Trim() && !IsQualifiedDut( plot, refe ) )
					|| (refe.MeasName != LogViewService.MeasName.GENERIC && refe.MeasName != plot.Axis.Meas.MeasNameEnum && refe.MeasName != LogViewService.MeasName.DemodulatedPhase) )
				{
                    for (int i = 0; i < RefListView.Items.Count; i++)
					{
                        if (RefListView.Items[i].Tag == refe)
						{
                            // Removes only the grid row, and referencetosave.DisplayList keeps the
                            // entry.
                            RefListView.Items.Remove(RefListView.Items[i]);
						}
					}
				}
			}
		}

		private bool IsQualifiedDut( IScalarPlot plot, ReferenceDisplayInfo refe )
		{
			// The DUT exception compares units without trimming, so a stray space makes it fail.
			return plot.Axis.Meas.IsDut && plot.Axis.Units.UnitExtended == refe.UnitString;
		}

        public bool ListNeedsUpdate { get; set; }

	    public bool IsLoading
		{
			get { return isloading; }
			set 
			{ 
				isloading = value; 
				// In load mode the name box is hidden and the list grows from 184 to 224 pixels to
				// fill the space.
				if (isloading)
				{
					NewName.Visible = false;
					RefListView.Size = new System.Drawing.Size(536, 224); 
				}
				else
				{
					NewName.Visible = true;
					RefListView.Size = new System.Drawing.Size(536, 184);
				}
			}
		}

        public string[] FileNames { get; set; }

        public ReferenceDisplayList NewReferenceToSave { get; set; }

	    private void OK_Click(object sender, EventArgs e)
		{
			if (IsLoading)
			{
                // One selected row closes with OK. Rows with no selection show a prompt and keep
                // the dialog open. An empty list closes with Cancel.
                if (RefListView.SelectedItems.Count == 1)
				{
					DialogResult = DialogResult.OK;
				}
                else if (RefListView.Items.Count > 0)
				{
					MessageBox.Show(TextRepository.Instance.GetText("Plot.SelectSnapShot.Text"));
				}
				else
				{
					DialogResult = DialogResult.Cancel;
				}
			}
			else
			{
				bool nameexist = false;
				// The name is compared exactly, including case, against every existing reference
				// name.
				foreach (object infoname in referencetosave.DisplayList)
				{
                    if (((ReferenceDisplayInfo)infoname).Referencename == NewName.Text)
					{
						nameexist = true;
					}
				}
				// An empty NewReferenceToSave closes with Cancel without checking the name.
				if (NewReferenceToSave.DisplayList.Count > 0)
				{
					if (!nameexist)
                    {
                        // Names starting with an underscore are refused and the dialog stays open.
                        if (NewName.Text.StartsWith("_"))
                        {
                            MessageBox.Show(TextRepository.Instance.GetText("Plot.SnapShotNameInvalid.Text"));
                            return;
                        }
						FileNames = new string[NewReferenceToSave.DisplayList.Count];
						for ( int i = 0; i < NewReferenceToSave.DisplayList.Count; i ++ )
						{
							ReferenceDisplayInfo info = (ReferenceDisplayInfo)NewReferenceToSave.DisplayList[i];
							// For example, with the name "Run" and two entries on nodes A and B,
							// the names are "Run_A_1" and "Run_B_2". A single entry is named plain
							// "Run".
							FileNames[i] = NewReferenceToSave.DisplayList.Count == 1 ? NewName.Text : NewName.Text + "_" + info.NodenameString + "_" + (i+1);
							info.Referencename = FileNames[i];
                            // The renamed entries are added to referencetosave, and the grid is
                            // not refreshed.
                            referencetosave.DisplayList.Add(info);
						}
						DialogResult = DialogResult.OK;
					}
					else
					{
						MessageBox.Show(TextRepository.Instance.GetText("Plot.SnapShotUniqeName.Text"));
					}
				}
				else
				{
                    DialogResult = DialogResult.Cancel;
				}
			}
		}

		private void CANCEL_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void delete_Click(object sender, EventArgs e)
		{
            if (RefListView.SelectedItems.Count == 1)
			{
				ReferenceDisplayInfo refinfo = null;
				foreach (ReferenceDisplayInfo info in referencetosave.DisplayList)
				{
                    // Matches by object reference against the selected row's Tag.
                    if (info == RefListView.SelectedItems[0].Tag)
					{
						refinfo = info;
					}
				}
				if (refinfo != null)
				{
                    // Name and server come from the grid cells. The stored reference is deleted
                    // first, then the list is changed and saved for that same server, and the
                    // caller is told to reload.
                    string server = RefListView.SelectedItems[0].SubItems[1].Text;
                    ReferenceSaver.DeleteReference(RefListView.SelectedItems[0].SubItems[0].Text, server);
					ReferenceToSave.DisplayList.Remove(refinfo);
					ReferenceSaver.SaveDisplayList(ReferenceToSave, server);
				    ListNeedsUpdate = true;
				}
                // The row is removed from the grid even when no entry matched.
                RefListView.SelectedItems[0].Remove();
				
			}
		}
	}
}
