/*
 * Keeps the data cache's tree elements in step with setup-model elements. Convert takes a node key
 * and either an element or null. When no tree element is cached yet, it builds a server-style node
 * description, creates the element from it and caches it. For resource monitors it then refreshes
 * the safety scale. On null it tears down the cached element's views. GetServerNode picks node
 * kind, name and father from the element type and its parent chain, and GetUpNodeNames adds the
 * ancestor path. The static UnregisterElement also removes views keyed by plot key plus a
 * measurement extension.
 */
using System;
using System.Collections;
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
	/// <summary>
	/// Besides the creator field it keeps no state; all data comes from DataCache and the setup
	/// model service.
	/// </summary>
	public class OnlineElementCacheHandler : ICacheHandler
	{	
        /// <summary>
        /// One creator per handler instance, reused by every Convert call that has to build a new
        /// element.
        /// </summary>
        ElementCreator creator = new ElementCreator();

	    /// <summary>
	    /// request must be a NodeKey and o an ICommonTreeElement or null, since both casts throw on
	    /// other types. An element already in the cache is reused, so on repeat calls only the
	    /// monitor scale below is refreshed.
	    /// </summary>
	    public void Convert(Type type, object request, object o)
		{
		    var key = (NodeKey) request;
        
		    var ele = (ICommonTreeElement) o;
        
            // The cache slot type depends on the application: machine-setup keys go under
            // IMachineSetupTreeElement, setup keys under IResourceSetupTreeElement and all others
            // under ITreeElement, so one key string can map to three separate entries.
            var t = typeof(ITreeElement);
            if(key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
            {
                t = typeof (IMachineSetupTreeElement);
            }
            else
            if (key.ApplicationId == GlobalSettings.SetupApplicationId)
            {
                t = typeof(IResourceSetupTreeElement);
            }
        
            // The as-cast yields null both when nothing is cached and when the cached object is
            // not a TreeElement; either way a new element is created below.
            var element = DataCache.Get(new CacheKey(t, key.ToString())) as TreeElement;

            // A null element means the node is gone: its views are unregistered and nothing is
            // created.
            if(ele == null)
            {
                if(element != null)
                    UnregisterElement(element);
                return;
            }
		
            if(element == null)
            {
                // The upNodeNames that GetServerNode fills in is only a default and is replaced
                // here with the real ancestor path before the element is built.
                var serverNode = GetServerNode(ele);
                var upNodeNames = GetUpNodeNames(ele);

                serverNode.upNodeNames = upNodeNames;

                element = (TreeElement)creator.CreateElementforSetup(ele.ElementType, ele.Key, serverNode);
                // Stored under the element's own CacheKeyObj rather than the lookup key built
                // above, so a later Convert finds it only if the two keys are equal.
                DataCache.Insert(element.CacheKeyObj, element);
            }
		
            // Runs for new and existing monitors alike, so each Convert pushes the current
            // ScaleLow/ScaleHigh from the setup details into the element's safety object; other
            // detail types leave the scale unchanged.
            if (ele.ElementType == NodeType.ResourceMonitor)
            {
                var detail = DataModelSubsystem.SetupModelService.GetDetails(ele.Key) as SetupMeasurementDetails;
                if(detail != null)
                {
                    var so = new SafetyObjectProvider(element);

                    so.Update(new ScaleSizeF(detail.ScaleLow, detail.ScaleHigh));
                }               
            }
		}

		public object Validate(object requests)
		{
			throw new NotImplementedException();
		}


        /// <summary>
        /// Defaults are filled in first, then the first matching element type sets the kind and may
        /// override name, father and sub-node; types not listed fall through to ndHW. Parent and
        /// grandparent are fetched once up front because some branches name the node after them.
        /// </summary>
        public PlantTreeNode GetServerNode(ICommonTreeElement ele)
        {
            var d1 = new PlantTreeNode();

            d1.nodeKey = ele.Key.ToString();
            d1.nodeLine = NodeLine.nlMM;
            d1.nodeName = ele.ElementName;
            d1.visible = true;

            d1.upNodeNames = new string[] {string.Empty};

            ICommonTreeElement parent = DataModelSubsystem.SetupModelService.GetParent(ele.Key);
            ICommonTreeElement parentparent = null;

            // Elements without a parent get an empty father key.
            string fatherKey = string.Empty;
            if(parent != null)
            {
                fatherKey = parent.Key.ToString();
                parentparent = DataModelSubsystem.SetupModelService.GetParent(parent.Key);
            }
            d1.fatherKey = fatherKey;

            // OPC drivers hang directly under the setup server instead of their model parent and
            // are marked as passive, disabled devices.
            if (ele.ElementType == NodeType.OpcDriver)
            {
                d1.fatherKey = GlobalSettings.SetupServerName;
                d1.kind = Kind.ndDevice;
                d1.plantNode = new PlantNode();
                d1.plantNode.passive = true;
                d1.plantNode.disabled = true;
                return d1;

            }
            // A monitor is named after its parent, or "?" without one; the measurement name comes
            // from the node details only when they exist.
            if (ele.ElementType == NodeType.ResourceMonitor)
            {
                var p = new SetupNodeDetailsSource(ele.Key);

                d1.kind = Kind.ndMeasurement;
                d1.measNode = new MeasurementNode();
                d1.measNode.continuous = true;
                d1.nodeName = parent != null ? parent.DisplayName : "?";
                if (p.Details != null)
                {
                    d1.measNode.measName = ((NodeDetailsEx2)p.Details).measName;
                }
                d1.measNode.monExt = MonExt.meFormX1100;
                d1.measNode.nodeLine = NodeLine.nlMM;
                return d1;
            }
            // In the primary machine state a safety value takes its parent's name and is
            // continuous; in any other state it skips one level, using the grandparent's name, and
            // is not continuous. Example: a non-primary value under S under B is shown as B.
            if (ele.ElementType == NodeType.ResourceSafety)
            {
                var p = new SetupNodeDetailsSource(ele.Key);             

                d1.kind = Kind.ndMeasurement;
                d1.measNode = new MeasurementNode();

                if(ele.Key.MachineState == DataModel.MachineState.PrimaryMachineState)
                {
                    d1.nodeName = parent != null ? parent.DisplayName : "?";
                    d1.measNode.continuous = true;
                }
                else
                {
                    d1.nodeName = parentparent != null ? parentparent.DisplayName : "?";
                    d1.measNode.continuous = false;
                }

                if (p.Details != null)
                {
                    d1.measNode.measName = ((NodeDetailsEx2)p.Details).measName;
                }

                d1.measNode.monExt = MonExt.meFormX1100;
                d1.measNode.nodeLine = NodeLine.nlMM;
                return d1;
            }
            // Safety groups show the parent's name, while folders keep the element's own name.
            if (ele.ElementType == NodeType.Safety)
            {
                d1.kind = Kind.ndGroup;
                d1.nodeName = parent != null ? parent.DisplayName : "?";
                return d1;
            }
            if (ele.ElementType == NodeType.Folder)
            {
                d1.kind = Kind.ndGroup;
                return d1;
            }
            // Bearings, racks, SMMs and subgroups all map to ndHW, the same kind as the
            // fallthrough at the end.
            if (ele.ElementType == NodeType.SMMLeftBearing)
            {
                d1.kind = Kind.ndHW;
                return d1;
            }
            if (ele.ElementType == NodeType.SMMRightBearing)
            {
                d1.kind = Kind.ndHW;
                 return d1;
            }
            if (ele.ElementType == NodeType.SMMMiddleBearing)
            {
                d1.kind = Kind.ndHW;
                return d1;
            }
            if (ele.ElementType == NodeType.Rack)
            {
                d1.kind = Kind.ndHW;
                return d1;
            }
            if (ele.ElementType == NodeType.SMM)
            {
                d1.kind = Kind.ndHW;
                return d1;
            }
            if (ele.ElementType == NodeType.Subgroup)
            {
                d1.kind = Kind.ndHW;
                return d1;
            }
            if (ele.ElementType == NodeType.RackServer)
            {
                d1.kind = Kind.ndRack;
                 return d1;
            }
            if (ele.ElementType == NodeType.DataServer)
            {
                d1.kind = Kind.ndServer;
                return d1;
            }
            d1.kind = Kind.ndHW;

            return d1;
        }

        /// <summary>
        /// Returns ancestor display names starting with the nearest plant node. Monitors and safety
        /// values start one level higher, since their parent's name is already the node name.
        /// Example: E under B under plant A gives [A, B]; monitor M under S under B under A also
        /// gives [A, B]; a plant node itself gives an empty array.
        /// </summary>
        private string[] GetUpNodeNames(ICommonTreeElement element)
        {
            ArrayList list = new ArrayList();
            ICommonTreeElement parent = null;

            if(element.ElementType == NodeType.ResourceMonitor || element.ElementType == NodeType.ResourceSafety)
            {
                parent = DataModelSubsystem.SetupModelService.GetParent(element.Key);
            }
            else
            {
                parent = element;
            }

            // Each step dereferences what GetParent returned, so a plant node must be reachable
            // upward from the starting element.
            while(!parent.Key.IsPlantNode)
            {
                parent = DataModelSubsystem.SetupModelService.GetParent(parent.Key);
                list.Add(parent.DisplayName);
            }

            // Taking items from the end reverses the collected names, turning nearest-first into
            // plant-first order.
            ArrayList res = new ArrayList();
            while (list.Count > 0)
            {
                res.Add(list[list.Count - 1]);
                list.RemoveAt(list.Count - 1);
            }

            return (string[])res.ToArray(typeof(string));
        }

        /// <summary>
        /// Null is ignored. Type-specific cleanup runs first, then the view under the node's own
        /// plot key is removed.
        /// </summary>
        public static void UnregisterElement(ITreeElement node)
		{
			if (node != null)
			{
				switch (node.Type)
				{
                    // Removing an OPC driver stops the tree's OPC clients, refreshes the tree and
                    // flushes cached data under its plot key.
                    case NodeType.OpcDriver:
                        CompassData.GetCompassData().Tree.StopOpcClients();
                        CompassData.GetCompassData().Tree.Refresh();
				        DataCache.Flush(node.PlotKey);
				        break;
					// An SMM owns one view per resource measurement, each keyed in the setup
					// application by plot key plus that measurement's extension; all ten are
					// removed.
					case NodeType.SMM:
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.ApplID)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.SerNum)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.Chart)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.Spectrum)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.Status)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.Trend)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.TimeDomain)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.TimeView)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.Setup)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.MachineState)));
						break;
					// A rack has only the application ID and serial number views.
					case NodeType.Rack:
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.ApplID)));
                        ViewInfoHelper.RemoveElement(new NodeKey(GlobalSettings.SetupApplicationId, node.PlotKey + ResourceItem.GetExtension(ResourceMeasurement.SerNum)));
						break;
				}
				// Runs for every type, including types without a case above.
				ViewInfoHelper.RemoveElement(node.PlotKey);
			}
		}

    }
}
