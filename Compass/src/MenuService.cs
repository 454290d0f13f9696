/*
 * Lets plugins add, remove and look up the top-level menu items of the main window by passing
 * lists on to the application window. Name, Description and ServiceType all return the full name
 * of IMenuService.
 */
namespace NorsaVex.Compass
{
    using System.Collections;

    using NorsaVex.Compass.Plugin;

    /// <summary>
    /// Summary description for MenuService.
    /// </summary>
    public class MenuService : IPluginService, IMenuService
    {
        private ApplicationWindow applicationWindow;

        public MenuService(ApplicationWindow applicationWindow)
        {
            this.applicationWindow = applicationWindow;
        }

        public string Description
        {
            get { return Name; }            
        }

        public string Name
        {
            get { return typeof(IMenuService).FullName; }            
        }

        public string ServiceType
        {
            get { return Name; }
        }

        public void Add(IList menuItems)
        {
            applicationWindow.AddMenuItems(menuItems);
        }

        public void Remove(IList menuItems)
        {
            applicationWindow.RemoveMenuItems(menuItems);
        }

        public ToolStripMenuItemEx Get(string menu)
        {
            ToolStripMenuItemEx _mnu = null;
            // Walks every top-level item of the main menu strip. If several items share the name,
            // the last match is returned; if none matches, null is returned.
            foreach (ToolStripMenuItemEx _item in applicationWindow.MainMenuStrip.Items)
            {
                if (_item.Name == menu)
                {
                    _mnu = _item;
                }
            }

            return _mnu;
        }
    }
}
