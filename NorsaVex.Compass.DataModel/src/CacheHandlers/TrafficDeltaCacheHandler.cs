/*
 * Applies a batch of changes from the server. A NodeKey item stands for a whole server, whose
 * physical and traffic-light data are pushed again. Any other item is a PlantTreeNode, which
 * refreshes the tree element already cached for it. Validate picks out the requested keys that
 * have no traffic-light entry cached yet.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
    public class TrafficDeltaCacheHandler : ICacheHandler
    {
        private readonly ElementCreator creator = new ElementCreator();

        public void Convert(System.Type type, object requests, object o)
        {
            foreach (var changedObject in ((ArrayList) o))
            {
                var serverNode = changedObject as NodeKey;
                if (serverNode != null)
                {
                    var nodeStateDelta = serverNode;
                    PhysicalsProvider.PushAll(nodeStateDelta.Server);
                    TrafficLightProvider.PushAll(nodeStateDelta.Server);
                } else
                {
                    // Elements that are not already in the cache are skipped, so only loaded nodes
                    // are refreshed.
                    var node = (PlantTreeNode) changedObject;
                    var cacheKey = TreeElement.CreateCacheKey(new NodeKey(node.nodeKey).ToString());
                    if (DataCollector.DataCollector.DataCache.Contains(cacheKey))
                    {
                        var cached = DataCollector.DataCollector.DataCache.Get(cacheKey) as ITreeElement;
                        
                        // The cached name is copied onto the incoming node before that node may be
                        // used to build a new element below.
                        node.nodeName = cached.Id.NodeName;
                        // If the cached element says the plant is inaccessible but the server no
                        // longer marks it disabled, the element is reloaded through the provider.
                        // In the reverse case, the tree is updated and a new element built from
                        // the server node is inserted directly.
                        if (cached.NodeStateEnumStringDataCache == "PlantInaccessible" && !node.plantNode.disabled)
                        {
                            TreeElementProvider.Update(cacheKey);
                        }
                        else if (cached.NodeStateEnumStringDataCache != "PlantInaccessible" && node.plantNode.disabled)
                        {
                            CompassData.GetCompassData().Tree.UpdateAfterSetup(new NodeKey(node.nodeKey));
                            var newNode = creator.createNewNode(node.kind, new NodeKey(node.nodeKey), null,new string[0] ,node);
                            
                            DataCollector.DataCollector.DataCache.Insert(cacheKey, newNode);
                        }
                    }
                }
            }
        }


        public object Validate(object requests)
        {
            string[] keys = (string[])requests;
            var containedKeys = new List<string>();
            int pos = 0;

            // Keeps request order; for keys a, b, c with only b cached, the result is a, c.
            foreach (string dummy in keys)
            {
                if (!DataCollector.DataCollector.DataCache.Contains(new CacheKey(typeof(TrafficLightInfo), keys[pos])))
                {
                    containedKeys.Add(dummy);
                }
                pos++;
            }

            return containedKeys.ToArray();
        }
    }
}
