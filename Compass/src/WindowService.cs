/*
 * Manages floating and docked tool windows for plugins, keyed by the control each window hosts,
 * and relays the application window's events to its own subscribers. CreateWindow asks the
 * application window for a DockableWindow, starts it hidden as a float and stores it under its
 * control. The other window methods look up that control and forward to its window, doing nothing
 * for an unknown control. A window leaves the table when it raises Closing. When a saved layout is
 * loaded, windows are found by persist name, and RestoreWindow subscribers get the chance to
 * create a missing one.
 */
namespace NorsaVex.Compass
{
    using System;
    using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;

    using NorsaVex.Compass.Plugin;

    /// <summary>
    /// The window service.
    /// </summary>
    public class WindowService : IPluginService, IWindowService
    {
        ApplicationWindow applicationWindow;
        /// <summary>
        /// Maps each hosted control to its DockableWindow. A control has at most one entry, and a
        /// later CreateWindow replaces the earlier one.
        /// </summary>
        Hashtable toolwindows = new Hashtable();

        public WindowService(ApplicationWindow applicationWindow)
        {
            this.applicationWindow = applicationWindow;
            // Each handler subscribed here only re-raises the event to this service's own
            // subscribers.
            this.applicationWindow.HelpRequested += new HelpEventHandler(applicationWindow_HelpRequested);
            this.applicationWindow.RestoreDefaultViewEvent += new EventHandler(applicationWindow_RestoreDefaultViewEvent);
            this.applicationWindow.LoadWindowEvent += new ApplicationWindow.LoadWindowEventHandler(applicationWindow_LoadWindowEventHandler);
            this.applicationWindow.Closing += new CancelEventHandler(applicationWindow_Closing);
            this.applicationWindow.ClosedForIWindowService += new EventHandler(applicationWindow_Closed);
        }

        #region Events
        public event CancelEventHandler Closing;
        public event EventHandler Closed;
        public event HelpEventHandler HelpRequested;
        public event EventHandler RestoreDefault;
        public event GlobalDelegates.RestoreWindowEventHandler RestoreWindow;
        #endregion

        #region Implements IWindowService
        public void UpdateSize(Control control, Size newSize)
        {
            // Unknown controls are ignored, here and in every lookup below.
            if (toolwindows.Contains(control))
            {
                ((DockableWindow)toolwindows[control]).UpdateSize(newSize);    
            }            
        }       

        /// <summary>
        /// Dock the window with the control as client.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="dockStyle">The dock style.</param>
        public void Dock(Control control, DockStyle dockStyle)
        {            
            if(toolwindows.Contains(control))
            {
                ((DockableWindow)toolwindows[control]).DockWindow(dockStyle);                
            }
        }

        /// <summary>
        /// Checks if a windows is still alive.
        /// </summary>
        /// <param name="control">The control.</param>
        public bool ToolWindowStillAlive(Control control)
        {            
            // True only while the control is still in the table with a DockableWindow; once its
            // window has raised Closing, the entry is gone.
            if (toolwindows.Contains(control) && toolwindows[control] as DockableWindow != null)
            {                
                return true;                
            }
            return false;
        }

        /// <summary>
        /// Focus.
        /// </summary>
        /// <param name="control">The control.</param>
        public void Focus(Control control)
        {
            if (toolwindows.Contains(control))
            {
                ((DockableWindow)toolwindows[control]).UpdateWindow();
            }
        }

        /// <summary>
        /// Updates the title.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="Title">The title.</param>
        public void UpdateTitle(Control control, string Title)
        {
            if (toolwindows.Contains(control))
            {
                ((DockableWindow)toolwindows[control]).UpdateTitle(Title);
            }
        }

        public bool IsFocused(Control control)
        {
            if (!toolwindows.Contains(control))
                return false;
            // The window's IsFocused always returns false, so the result is false for any control.
            return ((DockableWindow)toolwindows[control]).IsFocused();
        }

        /// <summary>
        /// Updates the window icon.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="imageIndex"> Index of the ImageList image.</param>
        public void UpdateIcon(Control control, int imageIndex)
        {
            if (toolwindows.Contains(control))
            {
                ((DockableWindow)toolwindows[control]).UpdateIcon(imageIndex);
            }
        }

        /// <summary>
        /// Creates the window.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="prefferedSize">The preffered size.</param>
        /// <param name="control">The control.</param>
        /// <param name="imageList">The ImageList to be used for this tool window</param>
        public void CreateWindow(string title, Size prefferedSize, Control control, ImageList imageList)
        {
            // Create ToolWindow and add it to the collection 
            DockableWindow dockableWindow = applicationWindow.CreateDockableWindow(title, prefferedSize, control, imageList);

            // The window starts as a hidden float at the preferred size, so it appears only once
            // Dock is called for its control.
            dockableWindow.VisibleState = DockState.Float;
            dockableWindow.IsHidden = true;
            dockableWindow.HideOnClose = true;
            dockableWindow.Pane.FloatWindow.Size = prefferedSize;
            // When the window raises Closing, it is removed from the table, and later calls for
            // this control do nothing until CreateWindow runs again.
            dockableWindow.Closing += new CancelEventHandler(dockableWindow_Closing);
            // The old entry is removed first, so a control can be given a new window;
            // Hashtable.Add throws on a repeated key.
            if (toolwindows.ContainsKey(control))
            {
                toolwindows.Remove(control);
            }
            toolwindows.Add(control, dockableWindow);

        }

        private void dockableWindow_Closing(object sender, CancelEventArgs e)
        {
            DockableWindow dockableWindow = (DockableWindow)sender;
            // The handler detaches itself, and removal uses ChildControl, the same key
            // CreateWindow stored.
            dockableWindow.Closing -= new CancelEventHandler(dockableWindow_Closing);
            toolwindows.Remove(dockableWindow.ChildControl);
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        /// <param name="control">The control.</param>
        public void Hide(Control control)
        {
            if (toolwindows.Contains(control))
            {
                ((DockableWindow)toolwindows[control]).Hide();
            }
        }
        #endregion

        #region Implements IPluginService
        public string Name
        {
            get { return typeof(IWindowService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets the application window handle of the CompassApplication instance..
        /// </summary>
        public Control ApplicationWindow
        {
            get { return applicationWindow; }
        }
        #endregion

        #region Delegated events
        private void applicationWindow_Closing(object sender, CancelEventArgs cancel)
        {
            // The event is re-raised only while no earlier handler has cancelled the close.
            if (Closing != null && cancel.Cancel == false)
            {
                Closing(sender, cancel);
            }
        }

        private void applicationWindow_Closed(object sender, EventArgs e)
        {
            if (Closed != null)
            {
                Closed(sender, e);
            }
        }

        private void applicationWindow_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            if (HelpRequested != null)
            {
                HelpRequested(sender, hlpevent);
            }
        }  

        private void applicationWindow_RestoreDefaultViewEvent(object sender, EventArgs e)
        {
            if (RestoreDefault != null)
            {
                RestoreDefault(sender, e);
            }
        }

        private WeifenLuo.WinFormsUI.Docking.DockContent applicationWindow_LoadWindowEventHandler(object sender, string persistName)
        {
            if (this.toolwindows == null)
                return null;

            // A null or empty persist name yields null without a search.
            if (string.IsNullOrEmpty(persistName))
                return null;

            // Windows are matched on GetName, which is the child control's Name; for example, a
            // child named Trends matches the persist name Trends.
            foreach(DockableWindow dockableWindow in this.toolwindows.Values)
            {
                if (dockableWindow != null && dockableWindow.GetName() == persistName)
                {
                    return dockableWindow;
                }
            }
            
            // not found, recreate window
            if (this.RestoreWindow != null)
            {
                // A subscriber that calls CreateWindow for this name puts a window in the table,
                // and the second search below then finds it. Otherwise null is returned.
                this.RestoreWindow(this, persistName);
            }
            
            //search window again
            foreach (DockableWindow dockableWindow in this.toolwindows.Values)
            {
                if (dockableWindow != null && dockableWindow.GetName() == persistName)
                {
                    return dockableWindow;
                }
            }
            return null;
        }

        #endregion
    }
}
