/*
 * Shows the plot model's operating-condition measurements as rows of a details list view and lets
 * the user edit them through a context menu. After Init, each update or show command from the
 * PlotModel rebuilds a filtered copy of the measurements and refreshes the rows. Existing
 * ListViewItems are reused unless the row count changed or a show command asks for a full rebuild.
 * A tree element provider is cached per ShowMeasurement; rows whose provider is not yet loaded
 * show a placeholder and refresh when it reports a change. Mouse-down selects a row, which
 * italicises it and enables the menu, whose actions change constraint, range, interpolation or
 * membership on the model.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using NorsaVex.Compass;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;


namespace NorsaVex.Compass.Plot
{
	public class OperatingConditionReadout : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Row currently under the mouse, so the tooltip is only rebuilt when the pointer moves
		/// onto a different row.
		/// </summary>
		private ListViewItem mouseOverItem;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label1;
		
		private System.Windows.Forms.Splitter splitter1;
		public System.Windows.Forms.ListView listViewOperatingConditions;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader6;
		private ColumnHeader columnHeader7;
		private ColumnHeader columnHeader8;
		
		/// <summary>
		/// Operating-condition subset of plotModel.ShowMeasurements, in model order; row i of the
		/// list view shows element i of this list.
		/// </summary>
		private ArrayList showOperatingConditionsCopy = new ArrayList();
		/// <summary>
		/// Maps each ShowMeasurement to its ViewObjectTreeElementProvider so a provider is created
		/// once and can be unregistered on delete or dispose.
		/// </summary>
		private Hashtable providerTable = new Hashtable();
		private ShowMeasurement selectedMeasurement;
		private PlotModel plotModel;
		/// <summary>
		/// Keyed by Measurement; values are cast to IScalarPlot to read axis unit text and to pass
		/// an axis to the constraint dialog.
		/// </summary>
		private Hashtable plotArray;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		
		private System.ComponentModel.IContainer components;
		public System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private DateTime lastScroll = DateTime.Now;
		/// <summary>
		/// Static, so every instance shares the last text loaded by any constructor.
		/// </summary>
		private static string notLoadedText;
		internal ToolStripMenuItemEx constraintMenu;
		internal ToolStripMenuItemEx deleteMenu;
		internal ToolStripMenuItemEx setConstraintMenu;
		internal ToolStripMenuItemEx useForInterpolationMenu;

		public OperatingConditionReadout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			InitializeContextMenu();
			label1.Text = TextRepository.Instance.GetText("Plot.OperatingConditions.Text");
			notLoadedText = TextRepository.Instance.GetText("General.NotLoaded.Text");
		}

		private void InitializeContextMenu()
		{
			constraintMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.UseAsConstraint.Text"), null, new EventHandler(menuItemConstraint_Click));
			setConstraintMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.SetConstraint.Text"), null, new EventHandler(menuItemSetConstraint_Click));
			useForInterpolationMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Plot.UseForInterpolation.Text"), null, new EventHandler(menuItemUseForInterpolation_Click));
			deleteMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("_Client.Common.Delete.Text"), null, new EventHandler(menuItemDelete_Click));
			// Delete acts as the shortcut key for the delete entry.
			deleteMenu.ShortcutKeys = Keys.Delete;

			// Connect the subitems
			contextMenuStrip.Items.AddRange(new ToolStripItem[] {constraintMenu, setConstraintMenu, useForInterpolationMenu, deleteMenu});
		}

		/// <summary>
		/// Initialize variables used by this module.
		/// </summary>
		/// <param name="plotModel">PlotModel to get data from</param>
		/// <param name="plotArray">Array of IplotScaling to get axis information from</param>
		public void Init(PlotModel plotModel, Hashtable plotArray)
		{
			this.plotModel = plotModel;
			this.plotArray = plotArray;

			// From here on, update and show commands from the model drive plotModelHasChanged;
			// Init must run before the model raises them, or no rows appear.
			this.plotModel.PlotModelChanged += new PlotModel.delegateForPlotSettingsChanged(plotModelHasChanged);
		}

		/// <summary>
		/// Get selected Show Constraint
		/// </summary>
		public ShowMeasurement SelectedMeasurement
		{
			get { return selectedMeasurement; }
		}

		/// <summary>
		/// Called from the plotformater to set text to the cursor value
		/// </summary>
		/// <param name="yvalues">A sorted list of index - cursor texts</param>
		public void ShowCursorValues(SortedList yvalues)
		{
			// Each key is a row index and each value a CursorString whose text holds tab-separated
			// cursor values.
			foreach (DictionaryEntry kvp in yvalues)
			{
				UpdateCursorValues((int)kvp.Key, ((CursorString)kvp.Value).text);
			}
			// Rows are reused rather than rebuilt, so the cursor text just written is kept.
			updateView(false);
			autoSizeColumns();
		}

		private bool userHasSaveGlobalSettingsPermission
		{
			get { return DataModelSubsystem.UserManagerService != null && DataModelSubsystem.UserManagerService.HasPermission(GlobalEnum.CompassPermissions.PlotsEditGlobalSettings); }
		}


		private void plotModelHasChanged(PlotModel.plotCommands cmd)
		{
			// Other commands are ignored and leave the list as it is.
			if (cmd == PlotModel.plotCommands.update || cmd == PlotModel.plotCommands.show)
			{
				// Make list with only operating conditions
				this.showOperatingConditionsCopy.Clear();
				try
				{
					foreach (ShowMeasurement sho in this.plotModel.ShowMeasurements)
					{
						// Only operating-condition entries become rows.
						if (sho.IsOperatingCondition) this.showOperatingConditionsCopy.Add(sho);
					}
				}
				// Catch exception if plot model is changed during foreach loop
				// Is changed, e.g. when setting constraint
				catch (Exception) { }
				
				// A show command forces every ListViewItem to be recreated; an update reuses them
				// when the count is unchanged.
				updateView(cmd == PlotModel.plotCommands.show);
			}
		}


		/// <summary>
		/// Update the list view of the constraints
		/// Is most be called from inside the form thread
		/// </summary>
		private void updateView(bool full)
		{
			// Runs first so the menu's checked states match the current selection before rows are
			// redrawn.
			this.updateContextMenu();

			// Are we reusing the list view items or do we need to add new ones ?
			bool reallocateListViewItems = this.showOperatingConditionsCopy.Count != this.listViewOperatingConditions.Items.Count || full;

			// Clear list view items if needed
			if (reallocateListViewItems)
			{
				this.listViewOperatingConditions.Items.Clear();
			}
			for (int i = 0; i < this.showOperatingConditionsCopy.Count; i++)
			{
				ShowMeasurement showMeasurement = (ShowMeasurement)this.showOperatingConditionsCopy[i];
				ListViewItem curItem;
				if (reallocateListViewItems)
				{
					// Each new item gets eight subitems after the main text, giving indices 1 to
					// 8; index 1 is the node name, 2 the machine state, 3 the type or tree name, 4
					// a separator, 5 and 6 the cursor values and 7 the constraint range.
					curItem = this.listViewOperatingConditions.Items.Add("");
					curItem.SubItems.AddRange(new string[] {"", "", "", "", "", "", "", "££"});
				}
				else
				{
					curItem = this.listViewOperatingConditions.Items[i];
				}

				// The tag links the row back to its ShowMeasurement for selection, tooltips and
				// menu actions.
				curItem.Tag = showMeasurement;

                setFontStyle(curItem);
				// Setup a provider
				if (!this.providerTable.ContainsKey(showMeasurement))
				{
					this.providerTable.Add(showMeasurement, new ViewObjectTreeElementProvider(showMeasurement.Measurement));
				}
				ViewObjectTreeElementProvider p = (ViewObjectTreeElementProvider)this.providerTable[showMeasurement];
				if (p.IsLoaded)
				{
					curItem.SubItems[1].Text = p.element.Id.NodeName;
					curItem.SubItems[2].Text = p.element.Id.MachineStateName.ToString();

					// Scalar elements show their measurement type; other elements show their name
					// in the tree.
					if (p.element.Type == NorsaVex.Compass.CommonDataModel.NodeType.Scalar)
						curItem.SubItems[3].Text = p.element.Id.Measurement.Type.ToString();
					else
						curItem.SubItems[3].Text = p.element.NameInTree.ToString();

                    curItem.SubItems[4].Text = ":";
					string s = "";
					// The range text appears only for constraints that have a scalar plot, e.g.
					// min 2, max 8 and unit bar give "[ 2 .. 8 bar ]"; otherwise the column is
					// cleared.
					if (showMeasurement.IsConstraint && this.plotArray.ContainsKey(showMeasurement.Measurement))
						s = "[ " + showMeasurement.RangeMin + " .. " + showMeasurement.RangeMax + " " + ((IScalarPlot)this.plotArray[showMeasurement.Measurement]).Axis.UnitText + " ]";
					
					curItem.SubItems[7].Text = s;	

				}
				else
				{
					curItem.SubItems[1].Text = notLoadedText;
					// element_Changed reruns this view once the element is loaded, replacing the
					// placeholder with real names.
					p.Register(new EventHandler(element_Changed));
				}
			}
			if (reallocateListViewItems)
                autoSizeColumns();
		}

		/// <summary>
		/// Update cursor values
		/// </summary>
		/// <param name="index">index of the item to set cursor values in</param>
		/// <param name="cursortext">text to set</param>
		private void UpdateCursorValues(int index, string cursortext)
		{
			// Indices past the last row are ignored, so cursor data arriving before the rows exist
			// is dropped.
			if (index > this.listViewOperatingConditions.Items.Count - 1)
				return;

            // For example "12.3\t45" writes 12.3 to column 5 and 45 to column 6; text with no tab
            // fills column 5 only and leaves column 6 as it was.
            string[] cursorvalues = cursortext.Split('\t');
            if (cursorvalues.Length > 0)
			{
                this.listViewOperatingConditions.Items[index].SubItems[5].Text = cursorvalues[0];
			}
            if (cursorvalues.Length > 1)
			{
                this.listViewOperatingConditions.Items[index].SubItems[6].Text = cursorvalues[1];
			}
        }

		/// <summary>
		/// Sets properties of view children when the measurement tree object changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void element_Changed(object sender, System.EventArgs e)
		{
			ITreeElement ownerElement = null;
			// The change can come from the tree element itself or from its provider; any other
			// sender is ignored.
			if (sender is ITreeElement)
				ownerElement = (ITreeElement)sender;
			else if (sender is ViewObjectTreeElementProvider)
				ownerElement = ((ViewObjectTreeElementProvider)sender).element;

			if (ownerElement != null && ownerElement.IsLoaded)
			{
				this.updateView(false);
				// Auto size columns
				autoSizeColumns();
			}
		}

		/// <summary>
		/// Update the context menu states
		/// </summary>
		private void updateContextMenu()
		{
			// With no selection the control's own ContextMenuStrip is cleared, so
			// ContextMenuStrip_Opening cancels the menu.
			if (this.selectedMeasurement == null)
			{
				this.ContextMenuStrip = null;
				return;
			}
			this.ContextMenuStrip = this.contextMenuStrip;

			this.constraintMenu.Checked = this.selectedMeasurement.IsConstraint;
			this.useForInterpolationMenu.Checked = this.selectedMeasurement.IsUsedForInterpolation;
		}

		private void autoSizeColumns()
		{
			foreach (ColumnHeader curHeader in this.listViewOperatingConditions.Columns)
			{
				// Column 0 holds only the empty main text and is hidden with width 0; width -1
				// sizes every other column to its longest item text.
				curHeader.Width = curHeader.Index == 0 ? 0 : -1;
			}
		}

		/// <summary>
		/// Get called on mouse down
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listViewOperatingConditions_MouseDown(object sender, MouseEventArgs e)
		{
			// Find the item which is clicked
			this.selectedMeasurement = null;
			// Hit-tests the rows by their bounds; a click on empty space leaves the selection
			// null.
			foreach (ListViewItem curItem in this.listViewOperatingConditions.Items)
			{
				if (curItem.Bounds.Contains(e.X, e.Y))
				{
					this.selectedMeasurement = (ShowMeasurement)curItem.Tag;
					break;
				}
			}
			// Refreshes rows so the italic marking follows the new selection.
			this.updateView(false);
			// Forwards the click to handlers attached to this control's own MouseDown event.
			this.OnMouseDown(e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaches every cached provider before the control goes away.
				foreach (object o in this.providerTable.Values)
				{
					((ViewObjectTreeElementProvider)o).Unregister();
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.listViewOperatingConditions = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.SuspendLayout();
			// 
			// listViewOperatingConditions
			// 
			this.listViewOperatingConditions.AllowDrop = true;
			this.listViewOperatingConditions.BackColor = System.Drawing.Color.White;
			this.listViewOperatingConditions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader7,
            this.columnHeader8});
			// 
			// listViewOperatingConditions.ContextMenuStrip
			// 
			this.listViewOperatingConditions.ContextMenuStrip = this.contextMenuStrip;
			this.listViewOperatingConditions.ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip_Opening);
			this.listViewOperatingConditions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewOperatingConditions.Font = new System.Drawing.Font("Tahoma", 8F);
			this.listViewOperatingConditions.ForeColor = System.Drawing.Color.Black;
			this.listViewOperatingConditions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listViewOperatingConditions.Location = new System.Drawing.Point(5, 23);
			this.listViewOperatingConditions.MultiSelect = false;
			this.listViewOperatingConditions.Name = "listViewOperatingConditions";
			this.listViewOperatingConditions.Size = new System.Drawing.Size(214, 236);
			this.listViewOperatingConditions.TabIndex = 12;
			this.listViewOperatingConditions.UseCompatibleStateImageBehavior = false;
			this.listViewOperatingConditions.View = System.Windows.Forms.View.Details;
			this.listViewOperatingConditions.Resize += new System.EventHandler(this.listViewOperatingConditions_Resize);
			this.listViewOperatingConditions.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewOperatingConditions_MouseUp);
			this.listViewOperatingConditions.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewOperatingConditions_MouseMove);
			this.listViewOperatingConditions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewOperatingConditions_MouseDown);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "1";
			this.columnHeader1.Width = 20;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "2";
			this.columnHeader2.Width = 20;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "3";
			this.columnHeader3.Width = 20;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "4";
			this.columnHeader4.Width = 20;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "5";
			this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeader5.Width = 20;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "6";
			this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader6.Width = 20;
			// 
			// columnHeader7
			// 
			this.columnHeader7.Text = "7";
			this.columnHeader7.Width = 20;
			// 
			// columnHeader8
			// 
			this.columnHeader8.Text = "8";
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(61, 4);
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 20000;
			this.toolTip1.InitialDelay = 100;
			this.toolTip1.ReshowDelay = 100;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(5, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(214, 18);
			this.label1.TabIndex = 0;
			this.label1.Text = "Operating Conditions";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitter1
			// 
			this.splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(5, 23);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(214, 3);
			this.splitter1.TabIndex = 13;
			this.splitter1.TabStop = false;
			this.splitter1.Visible = false;
			// 
			// OperatingConditionReadout
			// 
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.listViewOperatingConditions);
			this.Controls.Add(this.label1);
			this.Name = "OperatingConditionReadout";
			this.Padding = new System.Windows.Forms.Padding(5);
			this.Size = new System.Drawing.Size(224, 264);
			this.ResumeLayout(false);

		}
		#endregion

		private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.selectedMeasurement != null)
			{
				this.updateContextMenu();
			}
			// Cancels opening when there is no selection (updateContextMenu then set
			// ContextMenuStrip to null) or when the menu has no items.
			e.Cancel = this.ContextMenuStrip == null || this.ContextMenuStrip.Items.Count < 1;
		}

		/// <summary>Called when the use-as-constraint menu item is clicked. Toggles the constraint.</summary>
		private void menuItemConstraint_Click(object sender, EventArgs e)
		{
			// Check if max limit or min limit is default if we're about to set this constraint, then open plot settings
			if (!this.selectedMeasurement.IsConstraint)
			{
				// The range limits still at their double extremes count as unset, so turning the
				// constraint on first opens the range dialog and the constraint is set only if
				// that dialog returns OK.
				if (this.selectedMeasurement.RangeMax.Equals(Double.MaxValue) || this.selectedMeasurement.RangeMin.Equals(Double.MinValue))
				{
					this.selectedMeasurement.IsConstraint = setConstraint();
					return;
				}
			}
			// In every other case the flag is flipped, including switching a constraint off.
			this.selectedMeasurement.IsConstraint = !this.selectedMeasurement.IsConstraint;
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			if (this.selectedMeasurement == null) return;

			// Removes the cached provider and the copied entry before asking the model to remove
			// the measurement, so this control keeps no reference to it.
			if (this.providerTable.Contains(this.selectedMeasurement))
			{
				((ViewObjectTreeElementProvider)this.providerTable[this.selectedMeasurement]).Unregister();
				this.providerTable.Remove(this.selectedMeasurement);
			}
			if (this.showOperatingConditionsCopy.Contains(this.selectedMeasurement))
			{
				this.showOperatingConditionsCopy.Remove(this.selectedMeasurement);
			}
			this.plotModel.RemoveShowMeasurement(this.selectedMeasurement);
		}

		private void listViewOperatingConditions_Resize(object sender, System.EventArgs e)
		{
			// Column widths are recomputed whenever the list view changes size.
			this.autoSizeColumns();
		}


		private void listViewOperatingConditions_MouseUp(object sender, MouseEventArgs e)
		{
			// Passes mouse-up through to listeners on this control, as mouse-down is passed
			// through.
			this.OnMouseUp(e);
		}

		private void menuItemSetConstraint_Click(object sender, EventArgs e)
		{
			setConstraint();
		}

		/// <summary>
		/// Opens a ConstraintSetup dialog for each ShowMeasurement sharing the selected Measurement
		/// and returns true if at least one was confirmed with OK.
		/// </summary>
		private bool setConstraint()
		{
			bool res = false;

			ShowMeasurement[] showMeasurements = this.plotModel.ShowMeasurements;
			for (int i = 0; i < showMeasurements.Length; i++)
			{
				if (showMeasurements[i].Measurement == this.selectedMeasurement.Measurement)
				{
					// The plot for this measurement supplies the axis the dialog edits against.
					IScalarPlot sp = (IScalarPlot) this.plotArray[this.plotModel.ShowMeasurements[i].Measurement];
					ConstraintSetup cs = new ConstraintSetup(this.plotModel.ShowMeasurements[i].RangeMin, 
						this.plotModel.ShowMeasurements[i].RangeMax, sp.Axis);
					if (cs.ShowDialog(this) == DialogResult.OK)
					{
						this.plotModel.ShowMeasurements[i].RangeMax = cs.RangeMax;
						this.plotModel.ShowMeasurements[i].RangeMin = cs.RangeMin;
						// Each confirmed range raises an update, which refreshes this view through
						// plotModelHasChanged.
						this.plotModel.raisePlotModelChanged(PlotModel.plotCommands.update);
						res = true;
					}
					// The dialog is disposed whether or not it was confirmed.
					cs.Dispose();
				}
			}

			return res;
		}

		/// <summary>
		/// Sets font style to idicate that this is selected
		/// </summary>
		/// <param name="curItem"></param>
		private void setFontStyle(ListViewItem curItem)
		{
			// The selected row is marked in italics; any other row still in italics goes back to
			// the list view's font.
			if (curItem.Tag == this.selectedMeasurement)
			{
				if ((curItem.Font.Style & FontStyle.Italic) == 0)
				{
					curItem.Font = new Font(this.listViewOperatingConditions.Font, this.listViewOperatingConditions.Font.Style | FontStyle.Italic);
				}
			}
			else if ((curItem.Font.Style & FontStyle.Italic) != 0)
			{
				curItem.Font = this.listViewOperatingConditions.Font;
			}
		}

		private void listViewOperatingConditions_MouseMove(object sender, MouseEventArgs e)
		{
			// Reads the current pointer position and converts it to list view coordinates for the
			// hit test.
			Point p = this.listViewOperatingConditions.PointToClient(Control.MousePosition);

			// Find out what is beneath the mouse
			bool didNotFind = true;
			foreach (ListViewItem curItem in this.listViewOperatingConditions.Items)
			{
				if (curItem.Bounds.Contains(p.X, p.Y))
				{
					didNotFind = false;

					// Are we changing items ?
					if (this.mouseOverItem != curItem)
					{
						this.mouseOverItem = curItem;

						// Show tool tip showing NodeId
						this.toolTip1.RemoveAll();
						// The tooltip shows the row's NodeIdString and is replaced only when the
						// hovered row changes.
						this.toolTip1.SetToolTip(this.listViewOperatingConditions, ((ShowMeasurement)curItem.Tag).Measurement.NodeIdString);
					}
				}
			}
			// if nothing is found, clear tool tip
			if (didNotFind)
			{
				// Resetting the tracked row means re-entering the same row rebuilds its tooltip.
				this.mouseOverItem = null;
				this.toolTip1.RemoveAll();
			}
		}

		/// <summary>Add using as interpolation axis</summary>
		private void menuItemUseForInterpolation_Click(object sender, EventArgs e)
		{
			// Holds the new value, the inverse of the selection's current flag.
			bool wasChecked = !this.selectedMeasurement.IsUsedForInterpolation;
			for (int i = 0; i < this.plotModel.ShowMeasurements.Length; i++)
			{
				// At most one measurement is used for interpolation: every entry is cleared, then
				// the selected one gets the new value, so choosing an already-used entry leaves
				// none in use.
				this.plotModel.ShowMeasurements[i].IsUsedForInterpolation = false;
			}
			this.selectedMeasurement.IsUsedForInterpolation = wasChecked;
			// Raising update refreshes every listener, this view included.
			this.plotModel.raisePlotModelChanged(PlotModel.plotCommands.update);
		}
	}
}
