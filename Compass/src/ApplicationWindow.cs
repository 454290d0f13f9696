/*
 * Hosts the main Compass window and lets the plug-in host drive its user interface. The
 * constructor builds the menus, toolbars, status bar and DockPanel, then creates the
 * CompassPluginHost over this window. Through the internal methods, the host adds and removes
 * menus, toolbar items and commands, and opens, selects, retitles and closes sheets, each matched
 * by the child control it wraps. Sheets share one list of context menu commands and report menu
 * openings and closings back through internal events. The load and close overrides run the plug-in
 * lifecycle around the layout: restore happens after the plug-ins start, and save happens before
 * they unload.
 */
namespace NorsaVex.Compass
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using log4net;
    using WeifenLuo.WinFormsUI.Docking;

    /// <summary>
    /// The main window of Compass: main menu, toolbar, status bar and the DockPanel holding the
    /// sheets (documents) and tool windows. It creates the plug-in host, loads and starts the
    /// plug-ins when it is loaded, and stops and unloads them when it closes. The window layout is
    /// saved on close and restored after start.
    /// </summary>
    public class ApplicationWindow : Form
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(typeof(ApplicationWindow));

        private MenuStrip menuStrip;
        private ToolStripMenuItemEx fileMenu;
        private ToolStripMenuItemEx exitMenuItem;
        private ToolStripMenuItemEx viewMenu;
        private ToolStripMenuItemEx restoreDefaultViewMenuItem;
        private ToolStrip toolStrip;
        private ToolStrip pluginToolStrip;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private DockPanel dockPanel;

        /// <summary>
        /// Wraps the main toolStrip; plug-in application commands go through it, while plain
        /// toolbar items go to pluginToolStrip.
        /// </summary>
        private ToolBarHandler toolBarHandler;

        /// <summary>Context menu entries every sheet shows, in registration order.</summary>
        private List<Command> sheetCommands = new List<Command>();

        /// <summary>
        /// Created once in the constructor and never replaced; OnLoad and OnClosing drive the
        /// plug-in lifecycle through it.
        /// </summary>
        private CompassPluginHost host;

        #endregion

        #region Constructors

        public ApplicationWindow()
        {
            // Must run first, because the toolbar handler and the plug-in host both take strips
            // that are created here.
            InitializeComponent();
            Text = TextRepository.Instance.GetText("ApplicationWindow.Title.Text");
            Icon = ImageRepository.Instance.GetIcon("App");
            toolBarHandler = new ToolBarHandler(toolStrip);
            GlobalSettings.ThreadTransferChannel = this;
            // Default location, which a caller can change before OnLoad restores the layout or
            // OnClosing saves it.
            LayoutFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorsaVex", "Compass", "Layout.xml");
            // Created last, so it sees a fully built window and status strip.
            host = new CompassPluginHost(this, statusStrip);
        }

        #endregion

        #region Delegates and events

        /// <summary>Asked for the window saved under persistName while a layout is restored.</summary>
        public delegate DockContent LoadWindowEventHandler(object sender, string persistName);

        public event EventHandler RestoreDefaultViewEvent;

        public event LoadWindowEventHandler LoadWindowEvent;

        public event EventHandler ClosedForIWindowService;

        /// <summary>Raised with the sheet's child control when a sheet's context menu opens.</summary>
        internal event EventHandler InternalSheetContextmenuPopup;

        /// <summary>Raised with the sheet's child control when a sheet closes.</summary>
        internal event EventHandler InternalSheetClosing;

        #endregion

        #region Properties

        /// <summary>The plug-in host of this window.</summary>
        public CompassPluginHost Host
        {
            get { return host; }
        }

        /// <summary>Where the window layout is saved on close and restored from after start.</summary>
        public string LayoutFile { get; set; }

        #endregion

        #region Menu and toolbar

        internal void AddMenuItems(IList menuItems)
        {
            // Top-level menus are placed by their order (MergeIndex).
            foreach (ToolStripItem item in menuItems)
            {
                // Scans the existing top-level items and stops at the first one with a larger
                // MergeIndex. For example, with items at MergeIndex 0 and 10, a new item at 5
                // stops at index 1 and lands between them. An item with an equal MergeIndex goes
                // after the existing ones, so ties keep their arrival order.
                int index = 0;
                while (index < menuStrip.Items.Count && menuStrip.Items[index].MergeIndex <= item.MergeIndex)
                {
                    index++;
                }
                menuStrip.Items.Insert(index, item);
            }
        }

        internal void RemoveMenuItems(IList menuItems)
        {
            foreach (ToolStripItem item in menuItems)
            {
                // Only the items passed in are removed; the window's own menus stay unless they
                // are passed too.
                menuStrip.Items.Remove(item);
            }
        }

        /// <summary>Plain items go to a strip of their own: ToolBarHandler rebuilds the command strip.</summary>
        internal void AddToolbarItems(IList toolbarItems)
        {
            foreach (ToolStripItem item in toolbarItems)
            {
                pluginToolStrip.Items.Add(item);
            }
            // The strip starts hidden, so it shows only while it holds at least one item and hides
            // again once the last one is removed.
            pluginToolStrip.Visible = pluginToolStrip.Items.Count > 0;
        }

        internal void RemoveToolbarItems(IList toolbarItems)
        {
            foreach (ToolStripItem item in toolbarItems)
            {
                pluginToolStrip.Items.Remove(item);
            }
            pluginToolStrip.Visible = pluginToolStrip.Items.Count > 0;
        }

        internal void AddCommands(List<ApplicationCommand> commands)
        {
            // The handler keeps track of these commands, so RemoveCommands should be passed the
            // ones added here.
            toolBarHandler.AddApplicationCommands(commands);
        }

        internal void RemoveCommands(List<ApplicationCommand> commands)
        {
            toolBarHandler.RemoveApplicationCommand(commands);
        }

        #endregion

        #region Tool windows and sheets

        internal DockableWindow CreateDockableWindow(string title, Size prefferedSize, Control control, ImageList imageList)
        {
            // The window is only tied to the panel here; showing it is left to the caller.
            DockableWindow dockableWindow = new DockableWindow(title, prefferedSize, control, imageList);
            dockableWindow.DockPanel = dockPanel;
            return dockableWindow;
        }

        internal void AddTabbedPane(Control control, string caption)
        {
            DockableDocument document = new DockableDocument(caption, control);
            // Copies the commands registered so far; later ones reach this sheet through
            // RegisterTabbedPaneContextMenuItem.
            foreach (Command command in sheetCommands)
            {
                document.CommandMenu.Items.Add(new ToolStripMenuItem(command.Caption, null, command.Callback));
            }
            // Both handlers pass the sheet's child control as sender, so subscribers tell sheets
            // apart by the control they added.
            document.CommandMenu.Opening += delegate { OnInternalSheetEvent(InternalSheetContextmenuPopup, document); };
            document.FormClosing += delegate { OnInternalSheetEvent(InternalSheetClosing, document); };
            // Sheets always open in the document area, never as tool windows.
            document.Show(dockPanel, DockState.Document);
        }

        internal void RemoveTabbedPane(Control control)
        {
            DockableDocument document = FindTabbedPane(control);
            if (document != null)
            {
                document.Close();
            }
        }

        internal void RemoveTabbedPanes()
        {
            // Takes a copy first, because closing a document removes it from Contents while the
            // loop is still running.
            foreach (DockableDocument document in dockPanel.Contents.OfType<DockableDocument>().ToList())
            {
                document.Close();
            }
        }

        internal void SelectTabbedPane(Control control)
        {
            DockableDocument document = FindTabbedPane(control);
            if (document != null)
            {
                document.Activate();
            }
        }

        /// <summary>The child control of the active sheet, or null.</summary>
        internal Control SelectedTabbedPane()
        {
            // The active tab of the document pane; the panel's ActiveDocument follows the focus only.
            DockPane pane = dockPanel.ActiveDocumentPane ?? dockPanel.Panes.FirstOrDefault(p => p.DockState == DockState.Document);
            // Tool windows are not DockableDocument, so when a tool window is the active content
            // of the pane the result is null.
            DockableDocument document = pane == null ? null : pane.ActiveContent as DockableDocument;
            return document == null ? null : document.ChildControl;
        }

        internal void UpdateTabbedPaneTitle(Control control, string caption)
        {
            DockableDocument document = FindTabbedPane(control);
            if (document != null)
            {
                document.Text = caption;
            }
        }

        /// <summary>Adds the entry to the context menu of every sheet, open and future.</summary>
        internal void RegisterTabbedPaneContextMenuItem(Command command)
        {
            // Nothing checks for duplicates, so a command registered twice appears twice in every
            // sheet.
            sheetCommands.Add(command);
            foreach (DockableDocument document in dockPanel.Contents.OfType<DockableDocument>())
            {
                document.CommandMenu.Items.Add(new ToolStripMenuItem(command.Caption, null, command.Callback));
            }
        }

        /// <summary>Opens the service sheet registered under caption with the work sheet service.</summary>
        internal void OnAddServiceSheet(string caption)
        {
            // The "as" cast leaves command null when the entry is not a ServiceCommand; the method
            // then does nothing.
            ServiceCommand command = host.WorkSheetService.RegisteredServiceSheets[caption] as ServiceCommand;
            if (command != null && command.Callback != null)
            {
                command.Callback(this, EventArgs.Empty);
            }
        }

        private DockableDocument FindTabbedPane(Control control)
        {
            // Compares by reference and returns the first sheet whose child control is this
            // control, or null when none is; every per-control method relies on this.
            return dockPanel.Contents.OfType<DockableDocument>().FirstOrDefault(d => d.ChildControl == control);
        }

        private void OnInternalSheetEvent(EventHandler handler, DockableDocument document)
        {
            if (handler != null)
            {
                // A null handler means nobody subscribed, and the event is skipped.
                handler(document.ChildControl, EventArgs.Empty);
            }
        }

        #endregion

        #region Layout

        /// <summary>Saves the docking layout of the tool windows to LayoutFile.</summary>
        public void SaveLayout()
        {
            // Creates the folder chain on the first save, so SaveAsXml never fails for a missing
            // directory.
            Directory.CreateDirectory(Path.GetDirectoryName(LayoutFile));
            dockPanel.SaveAsXml(LayoutFile);
        }

        /// <summary>
        /// Restores the layout saved in LayoutFile. Each saved window is asked for through
        /// LoadWindowEvent; the windows already open are taken off the panel first (the panel
        /// loads a layout only when empty) and are put back as they were when the layout does not name them.
        /// </summary>
        public void RestoreLayout()
        {
            if (!File.Exists(LayoutFile))
            {
                return;
            }
            // Copies the open contents and their dock states before detaching them, because after
            // the detach each content's DockState no longer tells where it was.
            List<IDockContent> open = dockPanel.Contents.ToList();
            Dictionary<IDockContent, DockState> states = open.ToDictionary(c => c, c => c.DockHandler.DockState);
            foreach (IDockContent content in open)
            {
                // Setting DockPanel to null takes the content off the panel without closing it, so
                // the same instance can be shown again below.
                content.DockHandler.DockPanel = null;
            }
            try
            {
                // A broken or unreadable file is only logged; the loop below still puts every
                // detached window back.
                dockPanel.LoadFromXml(LayoutFile, DeserializeDockContent);
            }
            catch (Exception e)
            {
                log.Error("Unable to restore the layout from " + LayoutFile, e);
            }
            // A content that a LoadWindowEvent handler handed back is reattached by LoadFromXml
            // and skipped here. Only the ones the layout left out still have no panel.
            foreach (IDockContent content in open.Where(c => c.DockHandler.DockPanel == null))
            {
                // Sheets always return to the document area; other windows return to the state
                // recorded before the detach.
                if (content is DockableDocument)
                {
                    ((DockableDocument)content).Show(dockPanel, DockState.Document);
                }
                else
                {
                    content.DockHandler.Show(dockPanel, states[content]);
                }
            }
        }

        private IDockContent DeserializeDockContent(string persistString)
        {
            if (LoadWindowEvent == null)
            {
                return null;
            }
            // Asks the handlers in subscription order and takes the first non-null window, so an
            // earlier subscriber wins when two can supply the same persist string.
            foreach (LoadWindowEventHandler handler in LoadWindowEvent.GetInvocationList())
            {
                DockContent content = handler(this, persistString);
                if (content != null)
                {
                    return content;
                }
            }
            return null;
        }

        #endregion

        #region Start and close

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Load, then start, then restore: any LoadWindowEvent handlers subscribed while the
            // plug-ins start are in place when the layout asks for windows.
            host.LoadPlugins();
            host.StartPlugins();
            RestoreLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base call raises Closing first, so a handler can still cancel; the layout is
            // saved and the plug-ins unloaded only when nobody did.
            base.OnClosing(e);
            if (!e.Cancel)
            {
                try
                {
                    // A failed save is only logged, so unloading the plug-ins still goes ahead.
                    SaveLayout();
                }
                catch (Exception ex)
                {
                    log.Error("Unable to save the layout to " + LayoutFile, ex);
                }
                host.UnloadPlugins();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Raised after the base OnClosed, so it comes once the form has closed and the
            // plug-ins are already unloaded.
            if (ClosedForIWindowService != null)
            {
                ClosedForIWindowService(this, e);
            }
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void restoreDefaultViewMenuItem_Click(object sender, EventArgs e)
        {
            // The window itself resets nothing here; a default view exists only if a subscriber
            // builds one.
            if (RestoreDefaultViewEvent != null)
            {
                RestoreDefaultViewEvent(this, e);
            }
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// The Fill-docked dockPanel is added first on purpose. WinForms lays out docked controls
        /// from the last added to the first, so menuStrip takes the top, statusStrip the bottom,
        /// toolStrip and then pluginToolStrip stack below the menu, and dockPanel fills what is
        /// left.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileMenu = new NorsaVex.Compass.ToolStripMenuItemEx(TextRepository.Instance.GetText("Menu.File.Text"), "fileMainMenu", 0);
            this.exitMenuItem = new NorsaVex.Compass.ToolStripMenuItemEx(TextRepository.Instance.GetText("Menu.File.Exit.Text"), new System.EventHandler(this.exitMenuItem_Click), "exitMenuItem");
            this.viewMenu = new NorsaVex.Compass.ToolStripMenuItemEx(TextRepository.Instance.GetText("Menu.View.Text"), "viewMainMenu", 10);
            this.restoreDefaultViewMenuItem = new NorsaVex.Compass.ToolStripMenuItemEx(TextRepository.Instance.GetText("Menu.View.RestoreDefault.Text"), new System.EventHandler(this.restoreDefaultViewMenuItem_Click), "restoreDefaultViewMenuItem");
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.pluginToolStrip = new System.Windows.Forms.ToolStrip();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.dockPanel = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.fileMenu, this.viewMenu });
            this.menuStrip.Name = "menuStrip";
            this.fileMenu.DropDownItems.Add(this.exitMenuItem);
            this.viewMenu.DropDownItems.Add(this.restoreDefaultViewMenuItem);
            // 
            // toolStrip
            // 
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            // 
            // pluginToolStrip
            // 
            this.pluginToolStrip.Name = "pluginToolStrip";
            this.pluginToolStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.pluginToolStrip.Visible = false;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.Add(this.statusLabel);
            this.statusStrip.Name = "statusStrip";
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Text = TextRepository.Instance.GetText("ApplicationWindow.Ready.Text");
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dockPanel
            // 
            this.dockPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
            this.dockPanel.Name = "dockPanel";
            this.dockPanel.Theme = new PlainDockTheme();
            // 
            // ApplicationWindow
            // 
            this.ClientSize = new System.Drawing.Size(1024, 700);
            this.Controls.Add(this.dockPanel);
            this.Controls.Add(this.pluginToolStrip);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "ApplicationWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
