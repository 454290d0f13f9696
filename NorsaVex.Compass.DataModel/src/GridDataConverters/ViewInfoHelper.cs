/*
 * Static helpers that answer questions about nodes of a setup tree. Each one sends
 * NodeKeyContainerQuery requests (Children, Parent, NodeTypeId, SetupNode, Measurements) to the
 * connection service on the key's server, then maps the returned keys to tree elements held in
 * DataCollector.DataCache. Several methods walk up the tree one Parent query at a time, so their
 * cost grows with depth. The class keeps no state of its own: everything it reads or changes lives
 * in DataCache and DataModelSubsystem. RemoveElement unbinds and evicts a cached element, then
 * CleanupRegistrations drops the key's other cache entries and subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;
using SetupHelpers = NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;

namespace NorsaVex.Compass.GridDataConverters
{
    public class ViewInfoHelper
    {
        
        /// <summary>
        /// Keeps the module's children whose channel type is AlarmOutput and whose first child's
        /// Transducer string equals alarmtype.ToString(). For each match it adds whatever
        /// GetElementfromKey returns, so an uncached channel adds a null entry.
        /// </summary>
        public static ArrayList GetAlertDangerChannels(NodeKey moduleKey, Transducer alarmtype)
        {
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(moduleKey, ConnectionQueryType.Children);
           
            ArrayList datas =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ArrayList>(moduleKey.Server, nk);

            ArrayList elements = new ArrayList();
            
            // The typed foreach casts every item in the query result to SetupData, so an item of
            // any other type throws InvalidCastException.
            foreach (SetupHelpers.SetupData  data in datas)
            {
                
                SetupChannelDetails dets = data.Data as SetupChannelDetails;

                if (dets.Type == SetupChannelType.AlarmOutput)
                {
                    // Only the first child is checked, and a channel with no children is skipped.
                    SetupHelpers.SetupData  x = data.FirstChild;
                    if (x != null)
                    {
                        SetupMeasurementDetails dets2 = x.Data as SetupMeasurementDetails;
                        // The match is by text: the enum value's name is compared with the stored
                        // Transducer string.
                        if (dets2.Transducer == alarmtype.ToString())
                            elements.Add(GetElementfromKey(data.Element.Key));
                    }
                }
            }

            return elements;
        }
        

        /// <summary>
        /// A node counts as a view node purely because its ApplicationId equals
        /// DefaultApplicationId.
        /// </summary>
        public static bool IsViewNode(NodeKey key)
        {
            return key.ApplicationId == GlobalSettings.DefaultApplicationId;
        }

        /// <summary>
        /// View nodes return false without any query. Otherwise the answer depends on the node
        /// type: data points need an OPC or Plot parent, data point measurements need an OPC or
        /// Plot grandparent, and DPT, OPC and Plot nodes are true by themselves. Every other type
        /// gives false.
        /// </summary>
        public static bool IsNonSmm(NodeKey key)
        {
            if (IsViewNode(key))
                return false;
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(key, ConnectionQueryType.NodeTypeId);
              // .Enum is read straight off the query result, so the type query must return a
              // container.
              NorsaVex.Compass.CommonDataModel.NodeType nt =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupHelpers.EnumContainer<NodeType>>(key.Server, nk).Enum;

            switch (nt)
            {
                case NodeType.DataPoint:
                case NodeType.OPCDataPoint:
                  {
                      NodeKeyContainerQuery nk2 = new NodeKeyContainerQuery(key, ConnectionQueryType.Parent);
                           ICommonTreeElement element =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(key.Server, nk2);
                      if (element != null)
                      {
                          if (element.ElementType == NodeType.OPC || element.ElementType == NodeType.Plot)
                              return true;
                      }
                  }
                  // Falls through to the final return false when there is no parent or the parent
                  // has another type.
                  break;

              case NodeType.DataPointMeasurement:
              case NodeType.OPCDataPointMeasurement:
              {
                  NodeKeyContainerQuery nk2 = new NodeKeyContainerQuery(key, ConnectionQueryType.Parent);
                       ICommonTreeElement element =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(key.Server, nk2);
                  if (element != null)
                  {
                      // The grandparent query goes to the parent's own server, taken from
                      // element.Key.Server.
                      NodeKeyContainerQuery nk3 = new NodeKeyContainerQuery(element.Key, ConnectionQueryType.Parent);
                           ICommonTreeElement element2 =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(element.Key.Server, nk3);
                      if (element2 != null)
                      {
                          if (element2.ElementType == NodeType.OPC || element2.ElementType == NodeType.Plot)
                              return true;
                      }
                  }
              }
                  break;
              case NodeType.DPT:
              case NodeType.OPC:
              case NodeType.Plot:
                  return true;
            }

            return false;
        }


        /// <summary>
        /// Keys that are not setup keys, or that do not carry SetupApplicationId, count as online
        /// with no query. A missing type result gives false. The three measurement types are always
        /// online, and every other type reports the IsOnline flag of its setup node details.
        /// </summary>
        public static bool IsOnline(NodeKey measkey)
        {
            
            // Either condition alone is enough to return true.
            if (!DataModel.DataModelSubsystem.ConnectionService.IsSetup(measkey) || measkey.ApplicationId != GlobalSettings.SetupApplicationId)
                return true;

            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(measkey, ConnectionQueryType.NodeTypeId);
              SetupHelpers.EnumContainer<NorsaVex.Compass.CommonDataModel.NodeType> nt =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupHelpers.EnumContainer<NodeType>>(measkey.Server, nk);
            if (nt == null)
                return false;

            switch (nt.Enum)
            {
                case NorsaVex.Compass.CommonDataModel.NodeType.Measurement:
                case NorsaVex.Compass.CommonDataModel.NodeType.OPCMeasurement:
                case NorsaVex.Compass.CommonDataModel.NodeType.DPTMeasurement:
                    return true;
                default:
                    nk = new NodeKeyContainerQuery(measkey, ConnectionQueryType.SetupNode);
                    return DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(measkey.Server, nk).IsOnline;
            }
        }

        /// <summary>
        /// Finds the nearest DataCollector at or above the key and reports its HasMachineState
        /// flag. The three measurement types return false before any walk starts.
        /// </summary>
        public static bool HasMachineState(NodeKey key)
        {
            NorsaVex.Compass.CommonDataModel.SetupSMMDetails smm = null;
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(key, ConnectionQueryType.NodeTypeId);
              NorsaVex.Compass.CommonDataModel.NodeType nt =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupHelpers.EnumContainer<NodeType>>(key.Server, nk).Enum;
            switch (nt)
            {
                case NorsaVex.Compass.CommonDataModel.NodeType.Measurement:
                case NorsaVex.Compass.CommonDataModel.NodeType.OPCMeasurement:
                case NorsaVex.Compass.CommonDataModel.NodeType.DPTMeasurement:
                    return false;

            }
            ICommonTreeElement parent;
            // A DataCollector key is looked up in SetupChange.Modules instead of being queried, so
            // the walk starts at the node itself.
            if (nt == NorsaVex.Compass.CommonDataModel.NodeType.DataCollector)
                parent = (ICommonTreeElement)  DataModel.DataModelSubsystem.SetupChange.Modules[key];
            else
            {
                nk = new NodeKeyContainerQuery(key, ConnectionQueryType.Parent);
                parent =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(key.Server, nk);
            }

            // Climbs one Parent query at a time until it reaches a DataCollector or runs out of
            // parents. If it runs out, parent becomes null and the method returns false.
            while (parent != null && parent.ElementType != NodeType.DataCollector)
            {
                nk = new NodeKeyContainerQuery(parent.Key, ConnectionQueryType.Parent);
                parent =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(parent.Key.Server, nk);
            }
            if (parent != null)
            {
                nk = new NodeKeyContainerQuery(parent.Key, ConnectionQueryType.SetupNode);
                // The details query goes to the original key's server, not to the ancestor's.
                smm =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupSMMDetails>(key.Server, nk);
            }

            // False when no details came back, even if a DataCollector was found.
            return smm != null && smm.HasMachineState;
        }
        /// <summary>
        /// Uses the element two levels above the key. It returns 0 when that element is null or is
        /// not a ModuleTreeElement, because `is` is false for null.
        /// </summary>
        public static int MachineState(NodeKey smmkey)
        {
            ITreeElement t = GetSmmElementfromMeasKey(smmkey);
            if (!(t is ModuleTreeElement)) return 0;
            return (t as ModuleTreeElement).MachineStateIndex;
        }
    
       
        /// <summary>
        /// True only when the setup node details are SetupChannelDetails with type Control. A null
        /// result or any other details type gives false.
        /// </summary>
        public static bool IsDcoutputChannel(NodeKey channelkey)
        {
            
             NodeKeyContainerQuery nk = new NodeKeyContainerQuery(channelkey, ConnectionQueryType.SetupNode);
               SetupBaseDetails det =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupBaseDetails>(channelkey.Server, nk);
            return det is SetupChannelDetails && (det as SetupChannelDetails).Type == SetupChannelType.Control;
        }
        /// <summary>
        /// The first measurement is always taken, machine-state node or not. A later one replaces
        /// it only if it is not a machine-state node and has a lower SetupNo. Example: SetupNo 3,
        /// then 1 (machine state), then 2 picks 3, skips 1, then picks 2. An empty array gives
        /// null.
        /// </summary>
        private static ICommonTreeElement FindMeasurement(NodeKey channelkey)
        {
            
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(channelkey, ConnectionQueryType.Measurements);
               ICommonTreeElement[] meass =  
                DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(channelkey.Server, nk);
              ICommonTreeElement measurement = null;

            foreach (ICommonTreeElement meas in meass)
            {
                if (measurement == null || (!meas.Key.IsMachineStateNode &&  (meas.Key.SetupNo < measurement.Key.SetupNo) ))
                    measurement = meas;
            }
            return measurement;
        }

        /// <summary>
        /// Null when the channel has no measurement or when the chosen measurement is not cached.
        /// </summary>
        public static ITreeElement FindFirstMeasurement(NodeKey channelkey)
        {
            ICommonTreeElement meas = FindMeasurement(channelkey);
            if (meas != null)
                return GetElementfromKey(meas.Key);
            return null;
        }

        /// <summary>
        /// Keeps every child channel except the ScalarDPT, AlarmOutput, None and Control types.
        /// Uncached channels are added as null entries.
        /// </summary>
        public static ArrayList GetScalarChannels(NodeKey modulekey)
        {
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(modulekey, ConnectionQueryType.Children);
              ArrayList datas =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ArrayList>(modulekey.Server, nk);

            ArrayList elements = new ArrayList();

            foreach (SetupHelpers.SetupData  data in datas)
            {
                SetupChannelDetails dets = data.Data as SetupChannelDetails;

                if (dets.Type != SetupChannelType.ScalarDPT && dets.Type != SetupChannelType.AlarmOutput && dets.Type != SetupChannelType.None && dets.Type != SetupChannelType.Control)
                    elements.Add(GetElementfromKey(data.Element.Key));
            }

            return elements;
               
            
        }
      
        /// <summary>
        /// Collects the SlotNumber of each child's details in query order, boxed in an ArrayList.
        /// Duplicates are kept.
        /// </summary>
        public static ArrayList UsedSlotNumbers(NodeKey rackkey)
        {
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(rackkey, ConnectionQueryType.Children);
              ArrayList datas =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ArrayList>(rackkey.Server, nk);

            ArrayList slotnumbers = new ArrayList();

            foreach (SetupHelpers.SetupData  data in datas)
            {
                SetupSMMDetails mod = data.Data as SetupSMMDetails;
                slotnumbers.Add(mod.SlotNumber);
            }

            return slotnumbers;
        }

        /// <summary>
        /// Slot 0 means the key's own element. For any other slot, the matching child is looked up
        /// under a container.
        /// </summary>
        public static ITreeElement GetModuleElement(NodeKey key,int slotno)
        {
            if (slotno == 0)
                return GetElementfromKey(key);

            NodeKey measkey = key;
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(key, ConnectionQueryType.NodeTypeId);
            // A DataCollector key is swapped for its parent, so the search runs among the
            // DataCollector's siblings rather than its children.
            if (DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupHelpers.EnumContainer<NodeType>>(key.Server, nk).Enum == NodeType.DataCollector)
            {
                nk = new NodeKeyContainerQuery(key, ConnectionQueryType.Parent);
                measkey = DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(key.Server, nk).Key;
            }
                

            nk = new NodeKeyContainerQuery(measkey, ConnectionQueryType.Children);
              ArrayList datas =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ArrayList>(measkey.Server, nk);

           

            // Returns the first child whose SlotNumber matches, or null if none matches.
            foreach (SetupHelpers.SetupData  data in datas)
            {
                SetupSMMDetails mod = data.Data as SetupSMMDetails;
                if (mod.SlotNumber == slotno)
                {
                    
                    return GetElementfromKey(data.Element.Key);
                }
            }

            return null;
             
        }

       /// <summary>
       /// Lists every server in SetupChange.OpcServers that has a cached element. GetElementfromKey
       /// runs twice for each server that is kept.
       /// </summary>
       public static ArrayList GetOpcServers(NodeKey plantkey)
        {
            ArrayList array = new ArrayList();
            foreach (ICommonTreeElement elem in DataModel.DataModelSubsystem.SetupChange.OpcServers.Values)
            {
                if (GetElementfromKey(elem.Key) != null)
                    array.Add(GetElementfromKey(elem.Key));
            }

            return array;
        }

        /// <summary>
        /// Runs a Measurements query on the given key and keeps only the results that have a cached
        /// element.
        /// </summary>
        public static ArrayList GetRacks(NodeKey opckey)
        {
            ArrayList array = new ArrayList();
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(opckey, ConnectionQueryType.Measurements);
              ICommonTreeElement[] elems =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(opckey.Server, nk);
            foreach (ICommonTreeElement elem in elems)
            {
                if (GetElementfromKey(elem.Key) != null)
                    array.Add(GetElementfromKey(elem.Key));
            }
            return array;
        }

        /// <summary>
        /// Keeps measurements that are cached and whose type is DPTDataPointMeasurement,
        /// DataPointMeasurement or OPCDataPointMeasurement.
        /// </summary>
        public static ArrayList GetMeasurements(NodeKey channelkey)
        {
            ArrayList array = new ArrayList();
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(channelkey, ConnectionQueryType.Measurements);
              ICommonTreeElement[] elems =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(channelkey.Server, nk);
            foreach (ICommonTreeElement elem in elems)
            {
                if (GetElementfromKey(elem.Key) != null)
                {
                    if (elem.ElementType == NodeType.DPTDataPointMeasurement || 
                        elem.ElementType == NodeType.DataPointMeasurement  ||
                        elem.ElementType == NodeType.OPCDataPointMeasurement)
                        array.Add(GetElementfromKey(elem.Key));
                }
            }
            return array;
        }

        /// <summary>
        /// Looks up the key's cached element, then climbs two levels with GetParentElement. It
        /// returns null as soon as the element or its parent is missing.
        /// </summary>
        public static ITreeElement GetSmmElementfromMeasKey(NodeKey key)
        {
            Type type = typeof(ITreeElement);

            if (key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
                type = typeof(IMachineSetupTreeElement);
            else if (key.ApplicationId == GlobalSettings.SetupApplicationId)
                type = typeof(IResourceSetupTreeElement);


            // The cache type is chosen the same way as in GetElementfromKey, so both methods find
            // the same entry.
            ITreeElement elem = DataCollector.DataCollector.DataCache.Get(new CacheKey(type, key.ToString())) as ITreeElement;
            ITreeElement parent;
            parent = elem != null ? GetParentElement(elem) : null;
            if (parent == null)
                return null;
            return GetParentElement(parent);
        }

        /// <summary>
        /// The cache key pairs an interface type with key.ToString(). MachineSetupApplicationId
        /// selects IMachineSetupTreeElement, SetupApplicationId selects IResourceSetupTreeElement,
        /// and any other id selects ITreeElement. A lookup only hits if the entry was stored under
        /// the same pair.
        /// </summary>
        public static ITreeElement GetElementfromKey(NodeKey key)
        {
            Type type = typeof(ITreeElement);
        
            if (key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
                type = typeof(IMachineSetupTreeElement);
            else if (key.ApplicationId == GlobalSettings.SetupApplicationId)
                type = typeof(IResourceSetupTreeElement);


            return DataCollector.DataCollector.DataCache.Get(new CacheKey(type, key.ToString())) as ITreeElement;
        }

        /// <summary>
        /// Drops the four per-key cache entries (physicals, limits, traffic light, safety data) and
        /// unsubscribes the key from limits, alarm status and node label updates.
        /// </summary>
        public static void CleanupRegistrations(NodeKey key)
        {
             DataCollector.DataCollector.DataCache.Remove(new CacheKey(typeof(DataModel.Plot.MeasurementPhysicalsEx), key.ToString()));
             DataCollector.DataCollector.DataCache.Remove(new CacheKey(typeof(DataModel.ILimits), key.ToString()));
             DataCollector.DataCollector.DataCache.Remove(new CacheKey(typeof(DataModel.TrafficLightInfo), key.ToString()));
             DataCollector.DataCollector.DataCache.Remove(new CacheKey(typeof(DataModel.SafetyObjectDataV2), key.ToString()));
            
            
             DataModel.DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.Limits, key);
             DataModel.DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.AlarmStatus, key);
             DataModel.DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.NodeLabel, key);
            
        }

        public static void RefreshRegistrations()
        {
        }

        /// <summary>
        /// The element is unbound before it is evicted from the cache. CleanupRegistrations runs
        /// even when no element was cached under the key.
        /// </summary>
        public static void RemoveElement(NodeKey key)
        {
            CompassDebugger.Debug("Oprydning", "Removing: " + key.ToString());

            Type type = typeof(ITreeElement);

            if (key.ApplicationId == GlobalSettings.MachineSetupApplicationId)
                type = typeof(IMachineSetupTreeElement);
            else if (key.ApplicationId == GlobalSettings.SetupApplicationId)
                type = typeof(IResourceSetupTreeElement);

            // Built with the same type choice as GetElementfromKey, so it targets the entry that
            // method returns.
            CacheKey cachekey = new CacheKey(type, key.ToString());

            ITreeElement elem = DataCollector.DataCollector.DataCache.Get(cachekey) as ITreeElement;

            if (elem != null)
            {
                elem.Unbind();
                DataCollector.DataCollector.DataCache.Remove(cachekey);
            }

            

            CleanupRegistrations(key);
        }

        /// <summary>
        /// The parent is found through the element's PlotKey, and the result is mapped back to its
        /// cached element. A null element, a missing parent or an uncached parent each give null.
        /// </summary>
        public static ITreeElement GetParentElement(ITreeElement element)
        {
            if (element != null)
            {
                NodeKeyContainerQuery nk = new NodeKeyContainerQuery(element.PlotKey, ConnectionQueryType.Parent);
                ICommonTreeElement parent =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement>(element.PlotKey.Server, nk);
                if (parent != null)
                    return GetElementfromKey(parent.Key);
            }
            return null;
        }


        /// <summary>
        /// Returns the ApplicationID stored in the node's setup details, or null when no details
        /// come back.
        /// </summary>
        public static string GetApplicationId(NodeKey key)
        {
            NodeKeyContainerQuery nk = new NodeKeyContainerQuery(key, ConnectionQueryType.SetupNode);
              SetupSMMDetails dets =  DataModel.DataModelSubsystem.ConnectionService.SendQuery<SetupSMMDetails>(key.Server, nk);
            if (dets != null) return dets.ApplicationID;
            return null;
        }
    }
}
