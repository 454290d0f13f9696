/*
 * Keeps the shell's plant tree in step with the data cache. RefreshPlantNode rebuilds a cached
 * plant element from its stored server node and pushes updates to the providers. ShowServer
 * inserts a server and the plants of its selected databases into the tree service, recursing
 * through their children. Construction and Refresh create a SafetyObjectPusher once. The
 * SafetyObjectCacheHelper property reads and swaps that pusher's scale cache, re-registering
 * UpdateSafetyCache for SafetyObjectDataV2 around the swap.
 */
using System;
using log4net;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.AppModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass
{
    public class TreeView
    {
        /// <summary>
        /// Created by StartUpdates from the constructor; the SafetyObjectCacheHelper property
        /// dereferences it.
        /// </summary>
        internal SafetyObjectPusher SafetyObjectPusher = null;
        private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(TreeView));
        public TreeView()
        {
            StartUpdates();
        }

        public void Closing()
        {
            CvmLicence.LicenceManager.Instance.Stop();
        }
        public void Refresh()
        {
            StartUpdates();
        }

        public void StopOpcClients()
        {
        }

        public void HandleActiveState(NodeKey key)
        {
            // While a plant is closing, neither the refresh nor the frame update runs.
            if (DataModelSubsystem.SetupChange.PlantIsClosing) return;
            DataModelSubsystem.SetupChange.Refresh(key);
            DataModelSubsystem.SetupChange.UpdateFrame(key);
        }

        public void UpdateElements()
        {
        }

        public void UpdateAfterSetup(NodeKey setupNode)
        {

            // Selects the tag browser top node if it exists, then collapses the tree node of the
            // setup key if it exists.
            GenericTreeElement tb = DataModelSubsystem.TreeService.NodeCollection.Get(TagBrowserTopNode.NodeKey);
            if (tb != null) DataModelSubsystem.TreeService.SelectedNode = tb;
            GenericTreeElement del = DataModelSubsystem.TreeService.NodeCollection.Get(setupNode);
            if (del != null) del.Collapse();
        }
        public void RefreshPlantNode(NodeKey plantKey, bool flushDataCache = true)
        {
            var key = TreeElement.CreateCacheKey(plantKey.ToString());
            // Only a cached PlantTreeElement qualifies; otherwise the method returns before
            // changing anything.
            var tmp = DataCollector.DataCollector.DataCache.Get(key) as PlantTreeElement;

            WebServiceDef.LogViewService.PlantTreeNode node = null;
            if (tmp != null) node = tmp.NodeFromServer;
            else return;

            if (flushDataCache)
            {
                 // When flushDataCache is true, selection and collapse happen before the cache
                 // entry is replaced.
                 UpdateAfterSetup(plantKey);
            }
            // The replacement keeps only the old element's server node; its children are passed as
            // null.
            ITreeElement pte = new PlantTreeElement(plantKey, CompassData.GetCompassData().Tree, null, node);
            DataCollector.DataCollector.DataCache.Insert(key, pte);

            TreeElementProvider.Update(key);
            PhysicalsProvider.PushAll(plantKey.Server);
            TrafficLightProvider.PushAll(plantKey.Server);
        }

        /// <summary>
        /// Shows a connected server in the shell's plant tree: the server node and, below it, the
        /// nodes of its selected databases as the model holds them.
        /// </summary>
        public void ShowServer(IServerConnection connection)
        {
            ITreeElement server = TreeElementProvider.SyncUpdate(TreeElementProvider.GetCacheKey(new NodeKey(connection.Server)));
            if (server == null) return;
            // The connection keeps the server's node from its database list; the plant nodes'
            // answers carry it.
            connection.GetDatabaseList();
            ShowNode(null, server);
            // A plant is shown only when DatabaseList holds its database; a null list shows the
            // server alone.
            foreach (CompassCore.DataCollectorFacade.DataModel.CacheKey plant in server.Children)
            {
                if (connection.DatabaseList != null && connection.DatabaseList.Contains(new NodeKey(plant.NodeKey).Database))
                    ShowNode(new NodeKey(connection.Server), TreeElementProvider.SyncPlantNode(plant), true);
            }
        }

        /// <summary>
        /// Inserts the node at position 0 under parent only when the tree service lacks it, then
        /// always updates its name. A null element ends that branch.
        /// </summary>
        private static void ShowNode(NodeKey parent, ITreeElement element, bool withChildren = false)
        {
            if (element == null) return;
            NodeKey key = ((TreeElement)element).key;
            if (DataModelSubsystem.TreeService.NodeCollection.Get(key) == null)
                DataModelSubsystem.TreeService.InsertNode(parent, key, 0);
            DataModelSubsystem.TreeService.UpdateNode(key, 0, element.NameInTree);
            // The server itself is shown without children; only plants are shown with their
            // descendants.
            if (!withChildren) return;
            foreach (CompassCore.DataCollectorFacade.DataModel.CacheKey child in element.Children)
            {
                // Each node is asked for anew: an answer holds the children of the nodes asked for.
                ShowNode(key, TreeElementProvider.SyncUpdate(child), true);
            }
        }

        private void StartUpdates()
        {
            // Repeated calls from Refresh keep the same pusher.
            if (SafetyObjectPusher == null) SafetyObjectPusher = new SafetyObjectPusher();
        }

        /// <summary>
        /// Copies the current data cache value for key into the safety cache, replacing an existing
        /// entry or adding a new one.
        /// </summary>
        private void UpdateSafetyCache(CompassCore.DataCollectorFacade.DataModel.CacheKey key)
        {
            if (SafetyObjectCacheHelper.Cache.Contains(key))
                SafetyObjectCacheHelper.Cache[key] = DataCollector.DataCollector.DataCache.Get(key);
            else
                SafetyObjectCacheHelper.Cache.Add(key, DataCollector.DataCollector.DataCache.Get(key));
        }

        public SafetyObjectCacheHelper SafetyObjectCacheHelper
        {
            get { return SafetyObjectPusher.ScaleCache; }
            set
            {
                // The handler is removed before the pusher's cache is replaced and added again
                // after, so later updates land in the new helper through the getter.
                DataCollector.DataCollector.DataCache.Unsubscribe(typeof(SafetyObjectDataV2), (CompassCore.DataCollectorFacade.DataModel.DelegateForCacheKey)UpdateSafetyCache);
                SafetyObjectPusher.ScaleCache = value;
                DataCollector.DataCollector.DataCache.Subscribe(typeof(SafetyObjectDataV2), (CompassCore.DataCollectorFacade.DataModel.DelegateForCacheKey)UpdateSafetyCache);
            }
        }
    }
}
