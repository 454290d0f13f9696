/*
 * Reconciles cached tree elements with refreshed plant tree nodes, and reports which node keys
 * lack a cached traffic light. Convert walks a mixed list. NodeKey items push all physicals and
 * traffic lights for that server. PlantTreeNode items are compared with their cached tree element,
 * which is then refreshed or rebuilt. Validate filters the request keys down to those without a
 * traffic-light cache entry.
 */
using System;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using System.Collections;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.TreeInternals;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService; using log4net;
using NorsaVex.Compass.WebServiceDef;

namespace NorsaVex.Compass.CacheHandlers
{
    public class PointCacheHandler : ICacheHandler
    {

        private readonly ElementCreator creator = new ElementCreator();
        public void Convert(Type type, object requests, object o)
        {

            foreach (Object obj in (ArrayList)o) {
                if (obj is NodeKey nodeKey) {
                    PhysicalsProvider.PushAll(nodeKey.Server);
                    TrafficLightProvider.PushAll(nodeKey.Server);
                } else {
                    // Any item that is not a NodeKey must be a PlantTreeNode, or this cast throws
                    // InvalidCastException.
                    PlantTreeNode node = (PlantTreeNode)obj;
                    CacheKey ck = TreeElement.CreateCacheKey(new NodeKey(node.nodeKey).ToString());
                    // Nodes that have no cached element are skipped entirely.
                    if (DataCollector.DataCollector.DataCache.Contains(ck)) {
                        ITreeElement te = DataCollector.DataCollector.DataCache.Get(ck) as ITreeElement;
                        node.nodeName = te.Id.NodeName;
                        // An element cached as inaccessible whose node's plant is not disabled is
                        // refreshed in place. In the opposite mismatch, an accessible element
                        // whose node's plant is disabled, the tree is updated and the cached
                        // element is replaced by one built from the node.
                        if (te.NodeStateEnumStringDataCache == "PlantInaccessible" && !node.plantNode.disabled) {
                            DataModel.TreeElementProvider.Update(ck);
                        }
                        else if (te.NodeStateEnumStringDataCache != "PlantInaccessible" && node.plantNode.disabled) {
                            CompassData.GetCompassData().Tree.UpdateAfterSetup(new NodeKey(node.nodeKey));
                            ITreeElement parent = creator.createNewNode(node.kind, new NodeKey(node.nodeKey), null, new string[0], node);
                            DataCollector.DataCollector.DataCache.Insert(ck, parent);
                        }
                    }
                }

            }

        }

        public object Validate(object requests)
        {
            string[] nkarray = (string[])requests;
            List<string> delKeys = new List<string>();
            int i = 0;
            // For example, requests ["A","B"] with only A cached as TrafficLightInfo return ["B"],
            // and an empty array returns an empty array.
            foreach (string s in nkarray) {

                CacheKey key = new CacheKey(typeof(TrafficLightInfo), nkarray[i]);
                if (!DataCollector.DataCollector.DataCache.Contains(key)) delKeys.Add(s);
                i = i + 1;
            }
            return delKeys.ToArray();

        }
    }
}
