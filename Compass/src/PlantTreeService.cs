namespace NorsaVex.Compass
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.Plugin;

    /// <summary>
    /// The plant tree of the shell (ITreeViewService): a tree view of GenericTreeElement nodes,
    /// found by their node key, shown as a tool window docked left. The plug-ins insert and
    /// update the nodes; its context menu is the TreeNodeContextMenuService. As ISelectedNodeService
    /// it gives the data model's elements of the selected and the previously selected node.
    /// </summary>
    public class PlantTreeService : ITreeViewService, ISelectedNodeService
    {
        /// <summary>Name of the tree control: the tool window is saved in the layout under it.</summary>
        public const string TreeName = "plantTree";

        private readonly TreeView treeView;

        private readonly GenericTreeElementCollection nodeCollection = new GenericTreeElementCollection();

        private readonly IPluginHost host;

        private GenericTreeElement previousNode;

        public PlantTreeService(IWindowService windowService, IPluginHost host)
        {
            this.host = host;
            treeView = new TreeView();
            treeView.Name = TreeName;
            treeView.HideSelection = false;
            treeView.ImageList = new ImageList();
            // A right click selects the node, so the context menu works on the node clicked.
            treeView.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
            {
                if (e.Button == MouseButtons.Right)
                {
                    treeView.SelectedNode = e.Node;
                }
            };
            treeView.BeforeSelect += delegate { previousNode = treeView.SelectedNode as GenericTreeElement; };
            // A node dragged from the tree carries the data model's element under its ITreeElement interface,
            // the format the plot windows take on a drop.
            treeView.ItemDrag += delegate(object sender, ItemDragEventArgs e)
            {
                object element = ElementOf(e.Item as GenericTreeElement);
                Type format = element == null ? null : element.GetType().GetInterface("ITreeElement");
                if (format != null)
                {
                    treeView.DoDragDrop(new DataObject(format.FullName, element), DragDropEffects.Copy);
                }
            };
            windowService.CreateWindow(TextRepository.Instance.GetText("PlantTree.Title.Text"), new Size(250, 500), treeView, treeView.ImageList);
            windowService.Dock(treeView, DockStyle.Left);
        }

        /// <summary>The tree control of the tool window.</summary>
        public TreeView TreeView
        {
            get { return treeView; }
        }

        #region IPluginService

        public string Name
        {
            get { return typeof(ITreeViewService).FullName; }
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

        #region ITreeViewService

        public GenericTreeElement SelectedNode
        {
            get { return treeView.SelectedNode as GenericTreeElement; }
            set { OnTreeThread(() => treeView.SelectedNode = value); }
        }

        public GenericTreeElementCollection NodeCollection
        {
            get { return nodeCollection; }
        }

        public void InsertNode(NodeKey parent, NodeKey key, int imageIndex)
        {
            OnTreeThread(delegate
            {
                GenericTreeElement node = new GenericTreeElement(key);
                node.Text = key.ToString();
                node.ImageIndex = node.SelectedImageIndex = imageIndex;
                GenericTreeElement parentNode = nodeCollection.Get(parent);
                (parentNode == null ? treeView.Nodes : parentNode.Nodes).Add(node);
                nodeCollection.Add(node);
            });
        }

        public void UpdateNode(NodeKey key, int imageIndex, string text)
        {
            OnTreeThread(delegate
            {
                GenericTreeElement node = nodeCollection.Get(key);
                if (node != null)
                {
                    node.ImageIndex = node.SelectedImageIndex = imageIndex;
                    node.Text = text;
                }
            });
        }

        public void RemoveNode(NodeKey key)
        {
            OnTreeThread(delegate
            {
                GenericTreeElement node = nodeCollection.Get(key);
                if (node != null)
                {
                    node.Remove();
                    Forget(node);
                }
            });
        }

        /// <summary>Drops a node and the nodes under it from the collection, so that they are inserted anew when shown again.</summary>
        private void Forget(GenericTreeElement node)
        {
            nodeCollection.Remove(node.Key);
            foreach (GenericTreeElement child in node.Nodes)
            {
                Forget(child);
            }
        }

        #endregion

        #region ISelectedNodeService

        public object SelectedElement
        {
            get { return ElementOf(SelectedNode); }
        }

        public object PreviousSelectedElement
        {
            get { return ElementOf(previousNode); }
        }

        /// <summary>
        /// The shell serializes no tree elements itself (its layout is the docking XML, the preferences
        /// hold the plug-ins' objects), so elements are serialized by the plug-ins, for the node selected.
        /// </summary>
        public SerializationContext SerializationContext
        {
            get { return SerializationContext.PluginSerialization; }
        }

        #endregion

        /// <summary>The element that the data model's node service (INodeService) caches for a node of the tree.</summary>
        private object ElementOf(GenericTreeElement node)
        {
            INodeService nodeService = host.GetPluginService(typeof(INodeService).FullName) as INodeService;
            return node == null || nodeService == null ? null : nodeService.GetCashedTreeElement(node.Key);
        }

        /// <summary>The plug-ins call from their worker threads too: the tree is changed on its own thread.</summary>
        private void OnTreeThread(MethodInvoker action)
        {
            if (treeView.InvokeRequired)
            {
                treeView.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }

    /// <summary>
    /// The context menu of the plant tree (ITreeNodeContextMenuService). Its sub-menus (such as
    /// "printMenu") are filled when the menu opens, by the handlers the plug-ins registered for
    /// them; a sub-menu left empty is hidden, and the menu does not open when all are.
    /// </summary>
    public class TreeNodeContextMenuService : ITreeNodeContextMenuService
    {
        private readonly ContextMenuStrip contextMenu = new ContextMenuStrip();

        private readonly Dictionary<string, EventHandler<EventArgs<ToolStripMenuItemEx>>> handlers = new Dictionary<string, EventHandler<EventArgs<ToolStripMenuItemEx>>>();

        private object contextObject;

        public TreeNodeContextMenuService(PlantTreeService treeService)
        {
            treeService.TreeView.ContextMenuStrip = contextMenu;
            contextMenu.Opening += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                contextObject = treeService.SelectedNode;
                e.Cancel = contextObject == null || !FillSubMenus();
            };
        }

        /// <summary>The menu shown on the tree's nodes.</summary>
        public ContextMenuStrip ContextMenu
        {
            get { return contextMenu; }
        }

        #region IPluginService

        public string Name
        {
            get { return typeof(ITreeNodeContextMenuService).FullName; }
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

        #region ITreeNodeContextMenuService

        public void RegisterSubMenuItemHandler(string subMenuName, EventHandler<EventArgs<ToolStripMenuItemEx>> handler)
        {
            if (!handlers.ContainsKey(subMenuName))
            {
                handlers[subMenuName] = null;
                contextMenu.Items.Add(new ToolStripMenuItemEx(TextRepository.Instance.GetText("TreeContextMenu." + subMenuName + ".Text"), null, null, subMenuName));
            }
            handlers[subMenuName] += handler;
        }

        public void UnRegisterSubMenuItemHandler(string subMenuName, EventHandler<EventArgs<ToolStripMenuItemEx>> handler)
        {
            if (handlers.ContainsKey(subMenuName))
            {
                handlers[subMenuName] -= handler;
            }
        }

        public object GetContextObject()
        {
            return contextObject;
        }

        #endregion

        /// <summary>Lets the handlers fill each sub-menu anew; true when one has items.</summary>
        private bool FillSubMenus()
        {
            bool any = false;
            foreach (ToolStripMenuItemEx subMenu in contextMenu.Items)
            {
                subMenu.DropDownItems.Clear();
                EventHandler<EventArgs<ToolStripMenuItemEx>> handler = handlers[subMenu.Name];
                if (handler != null)
                {
                    handler(this, new EventArgs<ToolStripMenuItemEx>(subMenu));
                }
                subMenu.Available = subMenu.DropDownItems.Count > 0;
                any |= subMenu.Available;
            }
            return any;
        }
    }
}
