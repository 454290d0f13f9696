using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Xplorer;
using NorsaVex.Compass.Plugin;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Joins the plots to the shell: the plant tree's context menu offers, for a measurement
    /// node, the plot windows PlotFactory names for it, and the one picked is shown as a sheet; a
    /// plot's Go to selects its measurement in the plant tree.
    /// </summary>
    public class PlotPlugin : IPluginAdaptor
    {
        private const string PlotMenu = "plotMenu";

        private ITreeNodeContextMenuService contextMenuService;
        private IWorkSheetService workSheetService;
        private ITreeViewService treeViewService;

        public IPluginHost PluginHost { get; set; }

        public string PluginType
        {
            get { return typeof(PlotPlugin).FullName; }
        }

        public string PluginName
        {
            get { return PluginType; }
        }

        public void OnLoad()
        {
            contextMenuService = PluginHost.GetPluginService(typeof(ITreeNodeContextMenuService).FullName) as ITreeNodeContextMenuService;
            workSheetService = PluginHost.GetPluginService(typeof(IWorkSheetService).FullName) as IWorkSheetService;
            if (contextMenuService != null && workSheetService != null)
            {
                contextMenuService.RegisterSubMenuItemHandler(PlotMenu, AddPlotMenuItems);
            }
            treeViewService = PluginHost.GetPluginService(typeof(ITreeViewService).FullName) as ITreeViewService;
            EventRouter.Activated += GoTo;
        }

        public void OnUnLoad()
        {
            if (contextMenuService != null)
            {
                contextMenuService.UnRegisterSubMenuItemHandler(PlotMenu, AddPlotMenuItems);
            }
            EventRouter.Activated -= GoTo;
        }

        /// <summary>A tree element handed on (a measurement list's Go to) is selected in the plant tree.</summary>
        private void GoTo(Type kind, object item)
        {
            ITreeElement element = item as ITreeElement;
            GenericTreeElement node = element == null || treeViewService == null ? null : treeViewService.NodeCollection.Get(element.PlotKey);
            if (node != null)
            {
                treeViewService.SelectedNode = node;
            }
        }

        /// <summary>The menu offers the plots of the node it was opened on; other nodes get none.</summary>
        private void AddPlotMenuItems(object sender, EventArgs<ToolStripMenuItemEx> eventArgs)
        {
            GenericTreeElement node = contextMenuService.GetContextObject() as GenericTreeElement;
            ITreeElement element = node == null ? null : TreeElementProvider.GetElementFromCache(node.Key);
            if (element == null || element.Id == null || element.Id.Measurement == null)
            {
                return;
            }
            foreach (string menuText in PlotFactory.GetMenuStrings(element))
            {
                eventArgs.Value.DropDownItems.Add(new ToolStripMenuItemEx(menuText, delegate
                {
                    PlotXplorer xplorer = PlotFactory.GetPlotObjectByMenu(menuText, element);
                    if (xplorer != null)
                    {
                        workSheetService.AddSheet(xplorer, xplorer.Title);
                    }
                }));
            }
        }
    }
}
