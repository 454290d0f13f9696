/*
 * Shows a plot's measurements in a four-column list and lets the user reorder, hide, inspect and
 * delete them. Its working copy holds the model's show measurements minus operating conditions,
 * and it is rebuilt whenever the model reports that the list changed or that an entry was deleted.
 * UpdateView renders that copy, choosing between a normal row-per-measurement view and a DUT
 * detail view with X/Y channel rows. Rows whose tree element is not yet loaded get a
 * per-measurement provider whose change callback re-renders the list. Dragging a row reorders only
 * the copy, and the new order is written back into the model's array once the left button is
 * released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.GlobalEnum;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using System.ComponentModel;
using System.Linq;

namespace NorsaVex.Compass.Plot
{
	/// <summary>
	/// Summary description for ShowMeasurementList.
	/// </summary>
	public class DisplayedMeasurements : UserControl
	{
        /// <summary>
        /// Shared by all instances and set again by each constructor; it is the text shown in the
        /// name column while a measurement's tree element is not loaded.
        /// </summary>
        private static string notLoadedText;

        /// <summary>
        /// Measurement under the last mouse-down, or null when that press hit no row; it drives the
        /// italic font, the context menu, Delete and Go To.
        /// </summary>
        private ShowMeasurement selectedMeasurement;

        // indique que le measurement a été déplace
        // mais pas encore propagé dans l'equipment
        // et engendré le changement de couleur
        private bool measurementMoving = false;

        /// <summary>
        /// Set by Init; every rendering and write-back step reads it, so Init must run before the
        /// list is shown.
        /// </summary>
        private PlotModel plotModel;
        /// <summary>
        /// Row whose tooltip is currently shown; the tooltip is rebuilt only when the pointer moves
        /// onto a different row.
        /// </summary>
        private ListViewItem mouseOverItem;

        /// <summary>
        /// Working copy of the model's show measurements without operating conditions; its order is
        /// the row order and the colour order, and drag-and-drop rearranges it before the model is
        /// told.
        /// </summary>
        private ArrayList showMeasurementsCopy = new ArrayList();
        /// <summary>
        /// Maps each ShowMeasurement to its single ViewObjectTreeElementProvider, created on first
        /// display and unregistered on delete or dispose.
        /// </summary>
        private Hashtable providerTable = new Hashtable();
        /// <summary>
        /// Time of the last EnsureVisible during a drag, used to scroll at most once per 400 ms
        /// while the pointer rests on the dragged row.
        /// </summary>
        private DateTime lastScroll = System.DateTime.Now;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private System.ComponentModel.IContainer components;
        private ListView listViewDisplayedMeasurements;
        private ToolStripMenuItemEx alarmLimitMenu;
        private ToolStripMenuItemEx deleteMenu;
        private ToolStripMenuItemEx snapshotMenu;
        private ToolStripMenuItemEx saveSnapshotMenu;
        private ToolStripMenuItemEx loadSnapshotMenu;
        private ToolStripMenuItemEx disableSnapshotMenu;
        private ToolStripMenuItemEx createReferenceMenu;
        private ToolStripMenuItemEx editLimitMenu;
        private ToolStripMenuItemEx showLimitMenu;
        private ToolStripMenuItemEx showProfileLimitMenu;
        private ToolStripMenuItemEx goToMenu;
        /// <summary>
        /// True once a drag has reordered the working copy and the new order has not yet been
        /// written into the model.
        /// </summary>
        private bool copyHasChanged;
        private ToolTip toolTip1;
        private Label label1;
        private Splitter splitter1;
        internal ContextMenuStrip contextMenuStrip;
        /// <summary>
        /// Fires every 50 ms while a drag is in progress so the drag logic keeps running even when
        /// the mouse does not move.
        /// </summary>
        private Timer mouseMoveSimulator;

        public ListView ListViewDisplayedMeasurements
        {
            get { return listViewDisplayedMeasurements; }
            set { listViewDisplayedMeasurements = value; }
        }
        internal ToolStripMenuItemEx AlarmLimitMenu
        {
            get { return alarmLimitMenu; }
            set { alarmLimitMenu = value; }
        }

        internal ToolStripMenuItemEx DeleteMenu
        {
            get { return deleteMenu; }
            set { deleteMenu = value; }
        }

        internal ToolStripMenuItemEx SnapshotMenu
        {
            get { return snapshotMenu; }
            set { snapshotMenu = value; }
        }

        internal ToolStripMenuItemEx SaveSnapshotMenu
        {
            get { return saveSnapshotMenu; }
            set { saveSnapshotMenu = value; }
        }

        internal ToolStripMenuItemEx LoadSnapshotMenu
        {
            get { return loadSnapshotMenu; }
            set { loadSnapshotMenu = value; }
        }

        internal ToolStripMenuItemEx DisableSnapshotMenu
        {
            get { return disableSnapshotMenu; }
            set { disableSnapshotMenu = value; }
        }

        internal ToolStripMenuItemEx CreateReferenceMenu
        {
            get { return createReferenceMenu; }
            set { createReferenceMenu = value; }
        }

        internal ToolStripMenuItemEx EditLimitMenu
        {
            get { return editLimitMenu; }
            set { editLimitMenu = value; }
        }

        internal ToolStripMenuItemEx ShowLimitMenu
        {
            get { return showLimitMenu; }
            set { showLimitMenu = value; }
        }

        internal ToolStripMenuItemEx ShowProfileLimitMenu
        {
            get { return showProfileLimitMenu; }
            set { showProfileLimitMenu = value; }
        }

        internal ToolStripMenuItemEx GoToMenu
        {
            get { return goToMenu; }
            set { goToMenu = value; }
        }



        #region Constructor
        public DisplayedMeasurements()
        {
            InitializeComponent();
            // When the control is created inside the Visual Studio designer process, only the
            // designer-built components are set up; texts, menus and the server connection
            // subscription are skipped.
            if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) > -1)
                return;
            InitializeContextMenu();
            label1.Text = TextRepository.Instance.GetText("Plot.DisplayedMeasurements.Text");
            notLoadedText = TextRepository.Instance.GetText("General.NotLoaded.Text");
            // Unsubscribed again in Dispose.
            DataModelSubsystem.ConnectionService.ServerConnectionStateChanged += OnServerConnectionStateChanged;
            listViewDisplayedMeasurements.DoubleBuffered(true);
        }

        private void InitializeContextMenu()
        {
            // Alarm limit and snapshot items get submenus, but only Delete and Go To get click
            // handlers here.
            alarmLimitMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("General.AlarmLimit.Text"));
            showLimitMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Limits.Show.Text"));
            showProfileLimitMenu =
                new ToolStripMenuItemEx(TextRepository.Instance.GetText("ProfileLimits.Show.Text"));
            createReferenceMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Limits.CreateNew.Text"));
            editLimitMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Limits.Edit.Text"));

            alarmLimitMenu.DropDownItems.AddRange(new ToolStripMenuItem[]
                                                      {
                                                          showLimitMenu,
                                                          showProfileLimitMenu,
                                                          createReferenceMenu,
                                                          editLimitMenu
                                                      });

            deleteMenu = new ToolStripMenuItemEx(
                TextRepository.Instance.GetText("_Client.Common.Delete.Text"), DeleteMenu_Click);
            // Delete key triggers DeleteMenu_Click while the context menu is attached.
            deleteMenu.ShortcutKeys = Keys.Delete;
            snapshotMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("General.Snapshot.Text"));
            saveSnapshotMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Snapshot.Save.Text"))
                                   {
                                       Enabled = userHasSaveGlobalSettingsPermission
                                   };
            loadSnapshotMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("Snapshot.Load.Text"));
            disableSnapshotMenu =
                new ToolStripMenuItemEx(TextRepository.Instance.GetText("Snapshot.Disable.Text"));
            snapshotMenu.DropDownItems.AddRange(new ToolStripMenuItemEx[]
                                                    {
                                                        saveSnapshotMenu,
                                                        loadSnapshotMenu,
                                                        disableSnapshotMenu
                                                    });
            goToMenu = new ToolStripMenuItemEx(TextRepository.Instance.GetText("TagBrowser.GoTo.Text"),
                MenuItemGoToClick);
            contextMenuStrip.Items.AddRange(new ToolStripItem[]
                                                {
                                                    alarmLimitMenu,
                                                    deleteMenu,
                                                    snapshotMenu,
                                                    new ToolStripSeparator(),
                                                    goToMenu
                                                });
        }


        #endregion
        #region Methods

        #region Public Methods
        /// <summary>
        /// initialize the work copies
        /// </summary>
        /// <param name="plotModel"></param>
        public void Init(PlotModel plotModel)
        {
            this.plotModel = plotModel;
            this.plotModel.PlotModelChanged += plotModelHasChanged;
            // The measurements the model already holds are listed at once.
            plotModelHasChanged(PlotModel.plotCommands.ShowMeasurementsChanged);
        }


        public ShowMeasurement SelectedMeasurement
        {
            get { return selectedMeasurement; }
        }


        /// <summary>
        /// Returns the node id string of the measurement at the given index
        /// </summary>
        public string GettooltipText(int index)
        {
            // Index must refer to an existing row; the result is the full node id string of the
            // measurement tagged on that row.
            return (((ShowMeasurement)listViewDisplayedMeasurements.Items[index].Tag).Measurement.NodeIdString);
        }

        /// <summary>
        /// Returns a display name built from the path of the first measurement
        /// </summary>
        public string GetDisplayName()
        {
            string strDisplayName = "";
            if (listViewDisplayedMeasurements.Items.Count > 0)
            {
                // Takes the last four newline-separated parts of the first row's node id string,
                // so that string needs at least four parts; an empty list gives an empty string.
                string[] strNodeIdString = ((ShowMeasurement)listViewDisplayedMeasurements.Items[0].Tag).Measurement.NodeIdString.Split(Convert.ToChar("\n"));
                string sMeasType = strNodeIdString[strNodeIdString.Length - 1];
                string sObjectLocation = strNodeIdString[strNodeIdString.Length - 2];
                string sObject = strNodeIdString[strNodeIdString.Length - 3];
                string sMachine = strNodeIdString[strNodeIdString.Length - 4];

                // Parts are joined in reverse path order, each followed by the culture's list
                // separator, e.g. "M1; O2; L3; T4;" where the separator is ";".
                strDisplayName = string.Format("{0}{4} {1}{4} {2}{4} {3}{4}", sMachine.Trim(), sObject.Trim(), 
                    sObjectLocation.Trim(), sMeasType.Trim(), System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            }

            return strDisplayName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the static connection service and every provider so none of them
                // keeps calling into a disposed control.
                DataModelSubsystem.ConnectionService.ServerConnectionStateChanged -= OnServerConnectionStateChanged;
                foreach (ViewObjectTreeElementProvider item in providerTable.Values)
                    item.Unregister();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Private Methods

        bool userHasSaveGlobalSettingsPermission
        {
            get
            {
                return DataModelSubsystem.UserManagerService != null &&
                       DataModelSubsystem.UserManagerService
                           .HasPermission(
                               CompassPermissions.SaveGlobalSettings);
            }
        }
        private void plotModelHasChanged(PlotModel.plotCommands cmd)
        {
            // Other model commands are ignored; for a deletion the view is not forced to rebuild,
            // but the row count then differs from the copy and IsShowListChanged reports a change.
            if (cmd == PlotModel.plotCommands.ShowMeasurementsDeleted ||
                    cmd == PlotModel.plotCommands.ShowMeasurementsChanged)
            {
                showMeasurementsCopy.Clear();
                // An exception while reading the model leaves the copy with whatever was added
                // before it, and the view is still updated.
                try
                {
                    foreach (ShowMeasurement sm in plotModel.ShowMeasurements)
                    {
                        if (sm.IsOperatingCondition)
                        {
                            continue;
                        }
                        showMeasurementsCopy.Add(sm);
                    }
                }
                catch (Exception)
                {
                }

                UpdateView(cmd == PlotModel.plotCommands.ShowMeasurementsChanged);
            }
        }

        private void OnServerConnectionStateChanged(object sender, ConnectionStateChangedArgs e)
        {
            if (e.State == ConnectionState.Connected)
            {
                // On reconnect, cached elements of this server's measurements are refreshed
                // synchronously before the list is redrawn.
                foreach (var measurement in showMeasurementsCopy.OfType<ShowMeasurement>().Where(item => item.Measurement.PlotKey.Server == e.ServerName))
                {
                    TreeElementProvider.SyncUpdate(measurement.Measurement.CacheKeyObj);
                }
            }
            // Runs for every state change, so a disconnect turns that server's rows into "Not
            // available".
            UpdateView(true);
        }

        #region Update List

        internal void UpdateView(bool full)
		{            
            // Connection events can arrive on another thread, so the call is re-posted to the UI
            // thread and run there synchronously.
            if (this.InvokeRequired)
			{
                Invoke((MethodInvoker)(() => UpdateView(full)));
                return;
			}
			
			// Detaches the control's context menu when nothing is selected.
			UpdateContextMenu();

            // A full rebuild clears and recreates all rows; otherwise existing rows are updated in
            // place, which is what keeps drag-and-drop reordering cheap.
            bool showListChanged = IsShowListChanged() || full;

            bool isMultipleDutView = false;
            bool isDutDetailsView = false;

            if (showMeasurementsCopy.Count > 0)
            {
                if (((ShowMeasurement)showMeasurementsCopy[0]).Measurement?.Id != null)
                {
                    var measurement = ((ShowMeasurement) showMeasurementsCopy[0]).Measurement.Id.Measurement;
                    if (measurement != null)
                    {
                        // Check boxes appear when the first measurement is a DUT and there are
                        // several, or is segment data, unless its tree type is a machine state
                        // value.
                        isMultipleDutView = ((measurement.Type.IsDut && showMeasurementsCopy.Count > 1) ||
                                             measurement.Type.IsSegData) &&
                                            (((ShowMeasurement) showMeasurementsCopy[0]).Measurement.Type !=
                                             NodeType.NodeTypeMachiniStateValue);

                        // A single DUT with a valid id, on a rebuild, switches to the detail view
                        // with one row per orbit channel instead of one row per measurement.
                        isDutDetailsView = showListChanged && measurement.Type.IsDut &&
                                              ((ShowMeasurement) showMeasurementsCopy[0]).Measurement
                                              .IdValid && !isMultipleDutView;

                    }
                }
            }

            listViewDisplayedMeasurements.CheckBoxes = isMultipleDutView;

            // Batches all row changes into one redraw; EndUpdate runs on both branches.
            listViewDisplayedMeasurements.BeginUpdate();

            if (isDutDetailsView)
            {
                ShowDutDetails();
            }
            else
            {
                // listView muss neu aufgebaut werden
                if (showListChanged)
                {
                    // Elemente entfernen
                    listViewDisplayedMeasurements.Items.Clear();
                }

                for (int index = 0; index < showMeasurementsCopy.Count; index++)
                {
                    ShowMeasurement showMeasurement = (ShowMeasurement)showMeasurementsCopy[index];

                    // Hidden machine-state measurements get no row; other hidden ones still
                    // appear, unchecked.
                    if (showMeasurement.Visible == false)
                    {
                        if (showMeasurement.Measurement?.Id?.Measurement?.Type != null &&
                            showMeasurement.Measurement.Id.Measurement.Type.IsMachineState)
                            continue;
                    }

                    ListViewItem listItem;
                    if (showListChanged)
                    {
                        // listItem neu anlegen
                        listItem = listViewDisplayedMeasurements.Items.Add("");
                        listItem.SubItems.AddRange(new string[] { "", "", "", "" });
                        // This assignment raises ItemChecked, which only changes visibility when
                        // ckeckByClick is set.
                        listItem.Checked = showMeasurement.Visible;
                    }
                    else
                    {
                        // vorhandenes Item nehmen
                        listItem = listViewDisplayedMeasurements.Items[index];
                    }
                    listItem.Tag = showMeasurement;
                    // Colour follows position, so after a reorder each row takes the colour of its
                    // new index, e.g. the measurement dragged to index 0 gets GetColor(0).
                    listItem.BackColor = plotModel.GetColor(index);
                    setFontStyle(listItem);
                    if (!providerTable.ContainsKey(showMeasurement))
                        providerTable.Add(showMeasurement, new ViewObjectTreeElementProvider(showMeasurement.Measurement));

                    // The provider is created once per measurement and reused on later updates, so
                    // at most one registration exists per measurement.
                    ViewObjectTreeElementProvider measurementProvider = (ViewObjectTreeElementProvider)providerTable[showMeasurement];
                    
                    // Measurements on an offline server show "Not available" with empty state and
                    // type cells; a server with exactly the fixed name in this condition is not
                    // checked for being online.
                    if (showMeasurement.Measurement.PlotKey.Server != "7126 plus System Connection" &&
                        !DataModelSubsystem.ConnectionService.IsServerOnline(
                            showMeasurement.Measurement.PlotKey.Server))
                    {
                        listItem.SubItems[1].Text = "Not available";
                        listItem.SubItems[2].Text = "";
                        listItem.SubItems[3].Text = "";
                    }
                    else if (measurementProvider.IsLoaded)
                    {
                        // vollstaendig laden
                        if (listItem.SubItems[1].Text != measurementProvider.element.Id.NodeName)
                            listItem.SubItems[1].Text = measurementProvider.element.Id.NodeName;

                        // The element's machine state name wins; otherwise the ShowMeasurement's
                        // current state is shown in brackets, e.g. "[Run]", or nothing when there
                        // is none.
                        string machineStateText = measurementProvider.element.Id.MachineStateName;
                        if (string.IsNullOrEmpty(machineStateText))
                        {
                            machineStateText = string.IsNullOrEmpty(showMeasurement.CurrentMachineState)
                                                   ? string.Empty
                                                   : ("[" + showMeasurement.CurrentMachineState.Trim() + "]");
                        }

                        if (listItem.SubItems[2].Text != machineStateText)
                            listItem.SubItems[2].Text = machineStateText;

                        // Measurements show their measurement type name; other elements show their
                        // tree name, except alarm limits and machine states, whose type cell is
                        // left as it is.
                        if (measurementProvider.element.Type == NodeType.Measurement)
                        {
                            string measurementTypeText =
                                measurementProvider.element.Id.Measurement.Type.ToString ();
                            if (listItem.SubItems[3].Text != measurementTypeText)
                                listItem.SubItems[3].Text = measurementTypeText;
                        }
                        else if (measurementProvider.element.Type != NodeType.NodeTypeAlarmLimit && measurementProvider.element.Type != NodeType.NodeTypeMachiniStateValue 
                            && measurementProvider.element.Type != NodeType.NodeTypeMachiniState && measurementProvider.element.NameInTree != listItem.SubItems[3].Text)
                        {
                            listItem.SubItems[3].Text = measurementProvider.element.NameInTree;
                        }
                    }
                    else
                    {
                        // element_Changed re-renders the list once the element reports that it is
                        // loaded.
                        listItem.SubItems[1].Text = notLoadedText;
                        // register wenn datenbankelement noch nicht geladen
                        measurementProvider.Register(element_Changed);
                    }

                
                }
                                
                // Column widths are recomputed only after a rebuild, since in-place updates keep
                // the same rows.
                if (showListChanged)
                {
                    // Spaltenweite neu berechnen
                    AutoSizeColumns();
                }
            }
            listViewDisplayedMeasurements.EndUpdate();
        }

        private bool IsShowListChanged()
        {
            // A different count means rows were added or removed; otherwise every row's plot key
            // must still occur in the copy, so a pure reordering does not count as a change.
            if (showMeasurementsCopy.Count != listViewDisplayedMeasurements.Items.Count)
                return true;

            ArrayList plotKeys = new ArrayList();

            foreach (ShowMeasurement sm in showMeasurementsCopy)
            {
                plotKeys.Add(sm.Measurement.PlotKey);
            }

            foreach (ListViewItem lvi in listViewDisplayedMeasurements.Items)
            {
                if (!plotKeys.Contains(((ShowMeasurement)lvi.Tag).Measurement.PlotKey))
                    return true;
            }

            return false;
        }

        private void ShowDutDetails()
        {
            // Only the first measurement of the copy is shown in this view.
            listViewDisplayedMeasurements.Items.Clear();
            
            if (showMeasurementsCopy.Count == 0)
            {
                return;
            }
            
            ShowMeasurement sm = (ShowMeasurement)showMeasurementsCopy[0];
            
            ListViewItem item = listViewDisplayedMeasurements.Items.Add("");
            item.Tag = sm;
            item.Checked = sm.Visible;
            item.SubItems.AddRange(new string[] { "", "", "", "" });
            item.SubItems[1].Text = sm.Measurement.Id.NodeName;
            item.SubItems[2].Text = sm.Measurement.Id.MachineStateName;
            item.SubItems[3].Text = sm.Measurement.NameInTree;

            // Physicals are loaded synchronously on the UI thread when not already loaded, so this
            // can block until they arrive.
            PhysicalsProvider physicalsProvider = new PhysicalsProvider(sm.Measurement);
            
            if (!physicalsProvider.IsLoaded)
                physicalsProvider.UpdateSync();

            // The Y channel row is added only when the physicals name one; it uses colour 1, and
            // the X channel row, which is always added, uses colour 2.
            var yChannel = physicalsProvider.Physicals?.YChannel;
            if (yChannel != null)
            {
                item = listViewDisplayedMeasurements.Items.Add("");
                item.Tag = sm;
                item.SubItems.AddRange(new string[] { "", "", "", "" });
                item.BackColor = plotModel.GetColor(1);
                item.SubItems[1].Text = TextRepository.Instance.GetText("Plot.OrbitYChannel.Text") + ": " + yChannel.Id.NodeName;
            }
            
            item = listViewDisplayedMeasurements.Items.Add("");
            item.Tag = sm;
            item.SubItems.AddRange(new string[] { "", "", "", "" });
            item.BackColor = plotModel.GetColor(2);
            item.SubItems[1].Text = TextRepository.Instance.GetText("Plot.OrbitXChannel.Text") + ": " + sm.Measurement.Id.NodeName;
            AutoSizeColumns();
        }

        private void element_Changed(object sender, EventArgs e)
        {
            // The sender is either the tree element itself or its provider; in both cases the
            // element's loaded state decides whether to redraw.
            ITreeElement tEelement = null;

            if (sender is ITreeElement)
                tEelement = (ITreeElement)sender;
            else if (sender is ViewObjectTreeElementProvider)
                tEelement = (sender as ViewObjectTreeElementProvider).element;
            
            if (tEelement.IsLoaded)
            {
                // Updates rows in place and then refits the columns, since the newly loaded names
                // can be wider than the placeholder text.
                UpdateView(false);
                AutoSizeColumns();
            }
        }
        #endregion

        #region Context Menu
        private void UpdateContextMenu()
        {
            ContextMenuStrip = (selectedMeasurement == null) ? null : contextMenuStrip;
        }

        
        #endregion

        #region Geometrie
        private void AutoSizeColumns()
        {
            // The first column only holds the check box, so it is 20 pixels wide with check boxes
            // and hidden otherwise.
            int boxSize = listViewDisplayedMeasurements.CheckBoxes ? 20 : 0;

            foreach (ColumnHeader column in listViewDisplayedMeasurements.Columns)
            {
                // In WinForms a width of -1 sizes a column to its longest item and -2 to its
                // header or the remaining space; the last column is then set explicitly.
                column.Width = (column.Index == 0) ? boxSize : ((column.Index == listViewDisplayedMeasurements.Columns.Count - 1) ? -2 : -1);

                if (column.Index == listViewDisplayedMeasurements.Columns.Count - 1)
                {
                    // The last column spans the list width minus the check box column plus the
                    // scroll bar width, e.g. 214 - 20 + 17 = 211 when check boxes are on and the
                    // scroll bar is 17 pixels wide.
                    column.Width = listViewDisplayedMeasurements.Width - boxSize + SystemInformation.VerticalScrollBarWidth;
                }
            }
        }
        #endregion

        #region ListView Event Handler
        private void listViewDisplayedMeasurements_MouseDown(object sender, MouseEventArgs e)
        {
            // A press on empty space clears the selection and stops any drag; a press on a row
            // selects it and arms a drag.
            selectedMeasurement = null;
            measurementMoving = false;
            foreach (ListViewItem curItem in listViewDisplayedMeasurements.Items)
            {
                if (curItem.Bounds.Contains(e.X, e.Y))
                {
                    selectedMeasurement = (ShowMeasurement)curItem.Tag;
                    measurementMoving = true;
                    break;
                }
            }
            // Redraws so the italic marking follows the new selection and the context menu is
            // attached or detached.
            UpdateView(false);
            // A click on a check box checks it on the mouse-down, before any MouseClick.
            ckeckByClick = true;
            // Raises the control's own MouseDown so its container sees presses made on the inner
            // list.
            OnMouseDown(e);
        }

        private void mouseMoveSimulator_Tick(object sender, EventArgs e)
        {
            // Control.MousePosition is in screen coordinates, unlike the client coordinates passed
            // by the list's MouseMove.
            MouseMoved(MousePosition);
        }

        private void listViewDisplayedMeasurements_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMoved(e.Location);
        }

        private void MouseMoved(Point mousePoint)
        {
            // While the left button is held after pressing on a row, each move or timer tick looks
            // for the row under the pointer and moves the dragged measurement there.
            if (MouseButtons == MouseButtons.Left && measurementMoving)
            {
                Cursor.Current = Cursors.SizeNS;
                //suche das Item welches ich überschreiben will
                foreach (ListViewItem curItem in listViewDisplayedMeasurements.Items)
                {
                    // The pointer position is read fresh and converted to list coordinates, so the
                    // timer and real moves find the same row.
                    Point p = listViewDisplayedMeasurements.PointToClient(Control.MousePosition);
                    Rectangle bounds = curItem.Bounds;
                    if (bounds.Contains(p.X, p.Y))
                    {
                        if (curItem.Tag == selectedMeasurement)
                        {
                            // Resting on the dragged row scrolls it into view at most every 400 ms
                            // and otherwise does nothing.
                            TimeSpan ts = DateTime.Now - lastScroll;
                            if (ts.TotalMilliseconds > 400)
                            {
                                lastScroll = DateTime.Now;
                                curItem.EnsureVisible();
                                return; //wir sind schon auf unserem Objekt
                            }
                            break;
                        }

                        // The dragged measurement takes the target's index; with copy [A, B, C],
                        // dragging A onto C gives pos 2, removal leaves [B, C] and insertion gives
                        // [B, C, A].
                        int pos = showMeasurementsCopy.IndexOf(curItem.Tag);
                        showMeasurementsCopy.Remove(selectedMeasurement);
                        showMeasurementsCopy.Insert(pos, selectedMeasurement);

                        UpdateView(false);
                        
                        copyHasChanged = true;

                        // Starts the simulator so that the release is noticed by the next tick
                        // even if the mouse does not move again.
                        mouseMoveSimulator.Enabled = true;
                    }
                }
            }
            else
            {
                Cursor.Current = Cursors.Default;

                // Ende des Dragnd and drop
                if (copyHasChanged)
                {
                    // Ende des Dragnd and drop
                    mouseMoveSimulator.Enabled = false;

                    // On release, the copy's order is written into the model's array;
                    // operating-condition slots keep their places and the other slots are filled
                    // in copy order.
                    copyHasChanged = false;
                    // die Measurements müssen den Equipment.equipment.r neu sortiert werden
                    // This is done by changing the copy lists back to the actual lists
                    ShowMeasurement[] sml = plotModel.ShowMeasurements;
                    int slot = 0;
                    for (int i = 0; i < showMeasurementsCopy.Count; i++)
                    {
                        // For array [A, OC, B, C] and copy [C, A, B], slot 0 gets C, slot 1 is
                        // skipped as an operating condition, slot 2 gets A and slot 3 gets B,
                        // giving [C, OC, A, B].
                        while (sml[slot].IsOperatingCondition)
                            slot++;
                        sml[slot++] = ((ShowMeasurement)showMeasurementsCopy[i]);
                    }
                    // Assigning the array back lets the model apply the new order, which is
                    // expected to bring its change event back here.
                    plotModel.ShowMeasurements = sml;
                }
                else
                {
                    // Stays true when the pointer is over no row, in which case the tooltip is
                    // cleared afterwards.
                    bool overItem = true;
                    
                    //der Mouse move ausserhalb des Items oder eines Item löscht unsere anzeige für den ToolTip
                    foreach (ListViewItem curItem in listViewDisplayedMeasurements.Items)
                    {
                        Rectangle bounds = curItem.Bounds;
                        if (bounds.Contains(mousePoint.X, mousePoint.Y))
                        {
                            overItem = false;
                            // is the pointing device over the same item ? 
                            if (mouseOverItem != curItem)
                            {
                                mouseOverItem = curItem;
                                toolTip1.RemoveAll();
                                // The tooltip is placed one cursor height below the pointer.
                                Point tooltipStartPoint = mousePoint + new Size(0, Cursor.Size.Height);
                                ITreeElement measurement = ((ShowMeasurement)curItem.Tag).Measurement;
                                string tooltip = measurement.NodeIdString;
                                // For DUT measurements with a valid id, the tooltip also lists the
                                // Y channel, if physicals are already loaded, and the X channel
                                // found in the element cache under "server/database/nodeId".
                                if (measurement.Type == NodeType.NodeTypeMeasurement && measurement.IdValid &&
                                    measurement.Id.Measurement.Type.IsDut)
                                {
                                    PhysicalsProvider phys = new PhysicalsProvider(measurement);
                                    if (phys != null && phys.IsLoaded  && phys.Physicals.YChannel != null)
                                    {
                                        ITreeElement yChannel = phys.Physicals.YChannel;
                                        tooltip += "\r\n" + TextRepository.Instance.GetText("Plot.OrbitYChannelFull.Text") + ":\r\n";
                                        tooltip += yChannel.NodeIdString;
                                                                          
                                    }

                                    NodeKey key = measurement.PlotKey;
                                    var xChannel = TreeElementProvider.GetElementFromCache(new NodeKey($"{key.Server}/{key.Database}/{key.NodeId}"));
                                    if (xChannel != null)
                                    {
                                        tooltip += "\r\n" + TextRepository.Instance.GetText("Plot.OrbitXChannelFull.Text") + ":\r\n";
                                        tooltip += xChannel.NodeIdString;
                                    }
                                }
                                // Shown for 5000 ms, matching the tooltip's AutoPopDelay.
                                toolTip1.Show(tooltip, listViewDisplayedMeasurements, tooltipStartPoint, 5000);
                            }
                        }
                    }
                    
                    if (overItem)
                    {
                        mouseOverItem = null;
                        toolTip1.RemoveAll();
                    }
                }
            }
        }

        private void listViewDisplayedMeasurements_MouseLeave(object sender, EventArgs e)
        {
            mouseOverItem = null;
            toolTip1.RemoveAll();
        }
        #endregion

        #region Menu Event Handlers

        public void DeleteMenu_Click(object sender, EventArgs e)
        {
            // Works on the row selected by the last mouse-down.
            if (selectedMeasurement == null)
                return;

            // The provider is unregistered and forgotten first, so a later load event cannot
            // redraw a removed measurement.
            if (providerTable.Contains(selectedMeasurement))
            {
                ((ViewObjectTreeElementProvider)providerTable[selectedMeasurement]).Unregister();
                providerTable.Remove(selectedMeasurement);
            }
            
            if(showMeasurementsCopy.Contains(selectedMeasurement))
            {
                showMeasurementsCopy.Remove(selectedMeasurement);
            }

            // Removing from the model is expected to raise its change event, which rebuilds the
            // copy and the list.
            plotModel.RemoveShowMeasurement(selectedMeasurement);
            // In these plot modes a selector measurement with the same plot key is removed as
            // well.
            if (plotModel.PlotMode.Equals(PlotModel.PlotModes.Waterfall) ||
                plotModel.PlotMode.Equals(PlotModel.PlotModes.Spectrum) ||
                plotModel.PlotMode.Equals(PlotModel.PlotModes.History) ||
                plotModel.PlotMode.Equals(PlotModel.PlotModes.Trend) ||
                plotModel.PlotMode.Equals(PlotModel.PlotModes.Trend_SEG))

            {
                SelectorMeasurement selectorMeasurement = GetSelectorMeasurement(selectedMeasurement);
                if (selectorMeasurement != null)
                    plotModel.RemoveSelectorMeasurement(selectorMeasurement);
            }
        }

        private SelectorMeasurement GetSelectorMeasurement(ShowMeasurement showMeasurement)
        {
            // First selector measurement whose plot key matches, or null when none does.
            SelectorMeasurement selectorMeasurement = plotModel.SelectorMeasurements.Cast<SelectorMeasurement>()
                .FirstOrDefault(
                    selectorMeasModel => selectorMeasModel.Measurement.PlotKey == showMeasurement.Measurement.PlotKey);
            return selectorMeasurement;
        }

        
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Builds the label header, a hidden splitter and the list filling the rest, with no column
        /// headers and four columns whose widths AutoSizeColumns later replaces; all mouse and
        /// check events of the list are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewDisplayedMeasurements = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mouseMoveSimulator = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.SuspendLayout();
            // 
            // listViewDisplayedMeasurements
            // 
            this.listViewDisplayedMeasurements.AllowDrop = true;
            this.listViewDisplayedMeasurements.BackColor = System.Drawing.Color.White;
            this.listViewDisplayedMeasurements.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listViewDisplayedMeasurements.ContextMenuStrip = this.contextMenuStrip;
            this.listViewDisplayedMeasurements.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewDisplayedMeasurements.Font = new System.Drawing.Font("Tahoma", 8F);
            this.listViewDisplayedMeasurements.ForeColor = System.Drawing.Color.Black;
            this.listViewDisplayedMeasurements.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listViewDisplayedMeasurements.Location = new System.Drawing.Point(5, 23);
            this.listViewDisplayedMeasurements.MultiSelect = false;
            this.listViewDisplayedMeasurements.Name = "listViewDisplayedMeasurements";
            this.listViewDisplayedMeasurements.Size = new System.Drawing.Size(214, 236);
            this.listViewDisplayedMeasurements.TabIndex = 12;
            this.listViewDisplayedMeasurements.UseCompatibleStateImageBehavior = false;
            this.listViewDisplayedMeasurements.View = System.Windows.Forms.View.Details;
            this.listViewDisplayedMeasurements.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewDisplayedMeasurements_ItemChecked);
            this.listViewDisplayedMeasurements.MouseClick += new System.Windows.Forms.MouseEventHandler(this.listViewDisplayedMeasurements_MouseClick);
            this.listViewDisplayedMeasurements.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listViewDisplayedMeasurements_MouseDown);
            this.listViewDisplayedMeasurements.MouseLeave += new System.EventHandler(this.listViewDisplayedMeasurements_MouseLeave);
            this.listViewDisplayedMeasurements.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewDisplayedMeasurements_MouseMove);
            this.listViewDisplayedMeasurements.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewDisplayedMeasurements_MouseUp);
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
            // contextMenuStrip
            // 
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            // 
            // mouseMoveSimulator
            // 
            this.mouseMoveSimulator.Interval = 50;
            this.mouseMoveSimulator.Tick += new System.EventHandler(this.mouseMoveSimulator_Tick);
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 500;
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
            this.label1.Text = "Displayed Measurements";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.label1_MouseDown);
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
            // DisplayedMeasurements
            // 
            this.ContextMenuStrip = this.contextMenuStrip;
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.listViewDisplayedMeasurements);
            this.Controls.Add(this.label1);
            this.Name = "DisplayedMeasurements";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(224, 264);
            this.Resize += new System.EventHandler(this.DisplayedMeasurements_Resize);
            this.ResumeLayout(false);

        }

        private void listViewDisplayedMeasurements_MouseUp(object sender, MouseEventArgs e)
        {
            // Raises the control's own MouseUp so its container sees releases made on the inner
            // list.
            OnMouseUp(e);
        }

        private void setFontStyle(ListViewItem curItem)
        {
            // The selected measurement's row is drawn in italics and every other row in the list's
            // normal font; a new Font is created only when the style actually has to change.
            if (curItem.Tag == selectedMeasurement)
            {
                if ((curItem.Font.Style & FontStyle.Italic) == 0)
                    curItem.Font = new Font(listViewDisplayedMeasurements.Font, listViewDisplayedMeasurements.Font.Style | FontStyle.Italic);
            }
            else
            {
                if ((curItem.Font.Style & FontStyle.Italic) != 0)
                    curItem.Font = listViewDisplayedMeasurements.Font;
            }
        }

        private void DisplayedMeasurements_Resize(object sender, EventArgs e)
        {
            // Scrolling is switched off while the columns are recomputed and switched back on
            // afterwards; when it is already off, the columns are just recomputed.
            if (listViewDisplayedMeasurements.Scrollable)
            {
                listViewDisplayedMeasurements.Scrollable = false;
                AutoSizeColumns();
                listViewDisplayedMeasurements.Scrollable = true;
            }
            else
            {
                AutoSizeColumns();
            }
        }

        private void label1_MouseDown(object sender, MouseEventArgs e)
        {
            // A press on the header label removes the context menu, so right-clicking the label
            // shows none.
            ContextMenuStrip = null;
        }

        private void MenuItemGoToClick(object sender, EventArgs e)
        {
            if (selectedMeasurement == null)
                return;
            // Hands the selected measurement's tree element to the event router as the activated
            // ITreeElement.
            EventRouter.Activate(typeof(ITreeElement), selectedMeasurement.Measurement);
        }

        /// <summary>
        /// Set by the user's mouse (down or click) so that only user clicks change visibility; ItemChecked also fires
        /// when items are filled in code.
        /// </summary>
        private bool ckeckByClick;
        /// <summary>
        /// Visibility is changed only while ckeckByClick is set, and the flag is cleared after one
        /// change has been applied.
        /// </summary>
        private void listViewDisplayedMeasurements_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!ckeckByClick)
                return;
            var item = e.Item;
            if (item == null) return;
            // A row that has only its main cell is ignored, since check changes are acted on only
            // for fully built rows.
            if (item.SubItems.Count < 2)
            {
                return;

            }

            if (item.Tag != null)
            {
                ((ShowMeasurement)item.Tag).Visible = item.Checked;
            }

            ckeckByClick = false;
        }

        /// <summary>
        /// Clicks set the flag as well, so a check made after the mouse-down has already cleared it
        /// still updates visibility.
        /// </summary>
        private void listViewDisplayedMeasurements_MouseClick(object sender, MouseEventArgs e)
        {
            ckeckByClick = true;
        }
    }
}
