using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.Plugin
{
    /// <summary>The main menu: plug-ins add their top-level menus (ToolStripMenuItemEx) to it.</summary>
    public interface IMenuService : IPluginService
    {
        void Add(IList menuItems);

        void Remove(IList menuItems);

        ToolStripMenuItemEx Get(string menu);
    }

    /// <summary>The toolbar: plain items, and the application commands bound to its fixed buttons.</summary>
    public interface IToolbarService : IPluginService
    {
        void Add(IList toolbarItems);

        void Remove(IList toolbarItems);

        void Add(List<ApplicationCommand> applicationCommands);

        void Remove(List<ApplicationCommand> applicationCommands);
    }

    /// <summary>The status bar's text.</summary>
    public interface IStatusBarService : IPluginService
    {
        void ShowText(string text);

        void ClearText();

        /// <summary>Shows text for interval seconds.</summary>
        void ShowTextTimed(string text, int interval);
    }

    /// <summary>Tool windows of the shell, each holding a plug-in's control.</summary>
    public interface IWindowService : IPluginService
    {
        event CancelEventHandler Closing;

        event EventHandler Closed;

        event HelpEventHandler HelpRequested;

        event EventHandler RestoreDefault;

        event GlobalDelegates.RestoreWindowEventHandler RestoreWindow;

        Control ApplicationWindow { get; }

        void CreateWindow(string title, Size prefferedSize, Control control, ImageList imageList);

        void Dock(Control control, DockStyle dockStyle);

        void Hide(Control control);

        void Focus(Control control);

        bool IsFocused(Control control);

        bool ToolWindowStillAlive(Control control);

        void UpdateTitle(Control control, string Title);

        void UpdateIcon(Control control, int imageIndex);

        void UpdateSize(Control control, Size newSize);
    }

    /// <summary>The document tabs ("sheets") of the shell.</summary>
    public interface IWorkSheetService : IPluginService
    {
        event EventHandler SheetContextMenuPopup;

        event EventHandler SheetClosing;

        event HelpEventHandler HelpRequested;

        Hashtable RegisteredServiceSheets { get; }

        void AddSheet(Control control, string caption);

        void RemoveSheet(Control control);

        void SelectSheet(Control control);

        void RemoveAllSheets();

        Control GetSelectedSheetChild();

        void UpdateSheetTitle(Control child, string caption);

        void RegisterSheetContextMenu(string Caption, EventHandler callback);

        void RegisterServiceSheetCallback(ServiceCommand command);

        void UnRegisterServiceSheetCallback(ServiceCommand command);
    }

    /// <summary>Counts the server requests under way; raises ActiveRequestsEvent when a request starts or ends.</summary>
    public interface IWebRequestService : IPluginService
    {
        event Request.DelegateForRequest ActiveRequestsEvent;

        int ActiveRequests { get; }

        void RequestStarted(Request request);

        void RequestFinished(Request request);
    }
}
