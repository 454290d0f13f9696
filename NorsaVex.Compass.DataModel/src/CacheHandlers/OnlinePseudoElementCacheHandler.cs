/*
 * Caches pseudo tree elements, each standing for one resource measurement of an SMM or rack node,
 * such as its application ID, serial number or setup version. Convert derives the owning node's
 * key from the request and builds a measurement node description from that owner's setup details
 * through CreatePseudoNode. It then creates or updates the cached element, or removes the entry
 * when the answer is null.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using DataCache = NorsaVex.Compass.DataCollector.DataCollector.DataCache;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;
using Kind = NorsaVex.Compass.WebServiceDef.LogViewService.NodeType;

namespace NorsaVex.Compass.CacheHandlers
{
    public class OnlinePseudoElementCacheHandler : ICacheHandler
    {
        ElementCreator creator = new ElementCreator();

        /// <summary>
        /// request must be a NodeKey and o a boxed ResourceMeasurement or null.
        /// </summary>
        public void Convert(Type type, object request, object o)
        {
            ResourceMeasurement kind;

            NodeKey nodeKey = (NodeKey)request;
            object answer = o;
  
            CacheKey key = new CacheKey(typeof(IResourceSetupTreeElement), nodeKey.ToString());
            // A null answer deletes the cache entry directly, without the view cleanup the element
            // handler does.
            if (answer == null)
            {
               DataCache.Remove(key);
                return;
            }

            // The owner key is the first three '/' segments of the request key, e.g. a/b/c/x gives
            // a/b/c; a key with fewer than three segments makes the indexing throw.
            string[] splitted = nodeKey.ToString().Split('/');
            string newKey = String.Format("{0}/{1}/{2}", splitted[0], splitted[1], splitted[2]);

            kind = (ResourceMeasurement)answer;
            var node = CreatePseudoNode(newKey, kind); 
            
            ITreeElement element = DataCache.Get(key) as TreeElement;

            // New elements are created as resource monitors in the setup application, while
            // existing ones only get the new node description. Both cases are reinserted under the
            // element's own cache key.
            if(element == null)
            {
                element = creator.CreateElementforSetup(NodeType.ResourceMonitor, new NodeKey(GlobalSettings.SetupApplicationId, node.nodeKey), node);
            }
            else
            {
                (element as TreeElement).NodeFromServer = node;
            }
            
            DataCache.Insert(element.CacheKeyObj, element);
        }

        public object Validate(object requests)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The node key is the owner key plus the measurement's extension. The name is the enum
        /// name unless the owner's details supply a value: SMMs give application ID, serial number
        /// and setup version, racks the first two.
        /// </summary>
        private PlantTreeNode CreatePseudoNode(string key, ResourceMeasurement kind)
        {
            SetupBaseDetails sbd = DataModelSubsystem.SetupModelService.GetDetails(new NodeKey(key));

            var node = new PlantTreeNode();
            node.nodeKey = key + ResourceItem.GetExtension(kind);
            node.nodeLine = NodeLine.nlMM;

            string result = kind.ToString();
            if(sbd is SetupSMMDetails)
            {
                result = kind == ResourceMeasurement.ApplID ? (sbd as SetupSMMDetails).ApplicationID : 
                        (kind == ResourceMeasurement.SerNum ? (sbd as SetupSMMDetails).SerialNumber :
                        (kind == ResourceMeasurement.Setup ? (sbd as SetupSMMDetails).SetupVersion.ToString() :
                        (kind == ResourceMeasurement.MachineState ? "MachineState" :
                        result)));
            }
            else
            {
                if(sbd is SetupRackDetails)
                {
                    result = kind == ResourceMeasurement.ApplID ? (sbd as SetupRackDetails).ApplicationID : 
                             (kind == ResourceMeasurement.SerNum ? (sbd as SetupRackDetails).SerialNumber :
                             result);
                }
            }

            node.nodeName = result;

            // Without setup details the ancestor path holds a single empty name.
            if(sbd != null)
            {
                node.upNodeNames = new string[] { sbd.NodeName };
            }
            else
            {
                node.upNodeNames = new string[] { string.Empty };
            }
            node.fatherKey = key;
            node.kind = Kind.ndMeasurement;
            node.measNode = new MeasurementNode();
            node.measNode.continuous = true;
            node.measNode.measName = MeasName.mnResource;
            node.measNode.monExt = MonExt.meFormX1100;
            node.measNode.nodeLine = NodeLine.nlMM;
            node.visible = true;

            return node;
        }
    }
}
