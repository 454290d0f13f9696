namespace NorsaVex.Compass
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;

    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.CommonDataModel;
    
    /// <summary>
    /// Summary description for WorkSheetService.
    /// </summary>
    public class WorkSheetService : IPluginService, IWorkSheetService
    {
        ApplicationWindow applicationWindow;
		/// <summary>
		/// Keyed by caption, so ServiceCommands sharing a Caption share one entry.
		/// </summary>
		private Hashtable ServiceSheetRegister = new Hashtable();
        
        public WorkSheetService(ApplicationWindow applicationWindow)
        {
            this.applicationWindow = applicationWindow;
            // WindowService forwards the same HelpRequested event, so a plug-in listening on both
            // services receives each help request twice.
            this.applicationWindow.HelpRequested += new HelpEventHandler(applicationWindow_HelpRequested);
            this.applicationWindow.InternalSheetContextmenuPopup += new EventHandler(applicationWindow_InternalSheetContextmenuPopup);
            this.applicationWindow.InternalSheetClosing += new EventHandler(applicationWindow_InternalSheetClosing);
        }

        #region Implements IPluginService
        public string Name
        {
            get { return typeof(IWorkSheetService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }
        #endregion
        #region Events
        public event EventHandler SheetContextMenuPopup;
        public event EventHandler SheetClosing;
        #endregion

        #region Implements IworkSheetService
        /// <summary>
        /// Updates the title of the sheet.
        /// </summary>
        /// <param name="child">The child of the sheet.</param>
        /// <param name="caption">The caption to be updated with.</param>
        public void UpdateSheetTitle(Control child, string caption)
        {
            applicationWindow.UpdateTabbedPaneTitle(child, caption);
        }

        /// <summary>
        /// Registers a contextmenu to the contextmenu of the sheet control.
        /// </summary>
        /// <param name="caption">The text of the menuItem will displayed in the contextmenu.</param>
        /// <param name="callback">The callback will be performed when menuItem is clicked.</param>
        public void RegisterSheetContextMenu(string Caption, EventHandler callback)
        {
            // A new Command is built for every call; nothing here checks for a caption already
            // registered.
            applicationWindow.RegisterTabbedPaneContextMenuItem(new Command(Caption, callback));
        }

		#region ServiceSheet backup functions
		/// <summary>
		/// Remembers a specific Sheet for later opening
		/// </summary>
		/// <param name="command"></param>
		public void RegisterServiceSheetCallback(ServiceCommand command)
		{
			
            // A caption already present keeps its first command; the later one is ignored rather
            // than replacing it.
            if (!ServiceSheetRegister.Contains(command.Caption))
            {
                this.ServiceSheetRegister.Add(command.Caption, command);
            }
		}

        /// <summary>
        /// Forgets an earlier Service Sheet registration
        /// </summary>
        /// <param name="command"></param>
        public void UnRegisterServiceSheetCallback(ServiceCommand command)
        {
            // Remove element
            if (ServiceSheetRegister.Contains(command.Caption))
            {
                // Removal goes by caption only, so a different command instance with the same
                // Caption removes the stored one.
                ServiceSheetRegister.Remove(command.Caption);
            }
        }

		/// <summary>
		/// Enumerates all known Service Sheets
		/// </summary>
		public Hashtable RegisteredServiceSheets
		{
			// This is the live table, not a copy; changes made by callers alter the register
			// itself.
			get { return ServiceSheetRegister; }
		}

		/// <summary>
		/// Adds the service sheet named by the clicked menu item.
		/// </summary>
        private void AddServiceSheet(Object obj, System.EventArgs args)
		{
			// The sender's Text names the sheet to add, so this handler must be attached to a
			// MenuItem.
			applicationWindow.OnAddServiceSheet((obj as MenuItem).Text );
		}
		#endregion

		
        /// <summary>
        /// Removes all sheets from the WorkSheetService.
        /// </summary>
        public void RemoveAllSheets()
        {
            applicationWindow.RemoveTabbedPanes();
        }

        /// <summary>
        /// Gets the selected sheet child control from the application.
        /// </summary>
        /// <returns>The child control of the selected sheet</returns>
        public Control GetSelectedSheetChild()
        {
            return applicationWindow.SelectedTabbedPane();
        }

        /// <summary>
        /// Adds a control to the worksheetservice as a sheet.
        /// 
        /// Adds the control to a Tabbed Pane.
        /// </summary>
        /// <param name="control">The control to be added as a sheet.</param>
        /// <param name="caption">The caption of the sheet.</param>
        public void AddSheet(Control control, string caption)
        {
            // Sheets are identified by their child control throughout this service, so the same
            // control is the key for select, rename and remove.
            applicationWindow.AddTabbedPane(control, caption);
        }

        /// <summary>
        /// Removes the sheet that is hosting the specified control from view.
        /// </summary>
        /// <param name="control">The child of the sheet to be removed.</param>
        public void RemoveSheet(Control control)
        {
            applicationWindow.RemoveTabbedPane(control);
        }

        /// <summary>
        /// Selects (gains focus) of a sheet with given child control
        /// </summary>
        /// <param name="control">The control of the sheet to be selected.</param>
        public void SelectSheet(Control control)
        {
            applicationWindow.SelectTabbedPane(control);
        }
        #endregion
        #region Delegates
        public event HelpEventHandler HelpRequested;
        #endregion
        #region Delegated Events
        private void applicationWindow_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            if (HelpRequested != null)
            {
                HelpRequested(sender, hlpevent);
            }
        }

        private void applicationWindow_InternalSheetContextmenuPopup(object sender, EventArgs e)
        {
            if (SheetContextMenuPopup != null)
            {
                // The incoming EventArgs are replaced with EventArgs.Empty; only the sender is
                // passed on.
                SheetContextMenuPopup(sender, EventArgs.Empty);
            }
        }

        private void applicationWindow_InternalSheetClosing(object sender, EventArgs e)
        {
            if (SheetClosing != null)
            {
                // As with the popup, only the sender is passed on.
                SheetClosing(sender,EventArgs.Empty);
            }
        }
        #endregion
    }
}
