/*
 * Builds setup-tree data for online DUT and spectrum measurements and answers questions about a
 * node's online state. It does this by sending queries through the connection service to the key's
 * server and resolving the returned keys through the shared data cache. RegisterOnlineMeasurement
 * turns a key into a PlantTreeNode, creates or refreshes the cached tree element, and stores it.
 * GetOnlineMeasurementDetails verifies a key and builds DUT or spectrum details; spectrum details
 * take their detector from OnlineDetectors. Lookups for linked first- and second-order amplitude
 * and phase elements and the connected tacho feed HasOnlineOrbitAndBode, while
 * HasEnabledOnlineSpectrum decides from the channel type.
 */
using System;

using log4net;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.GridDataConverters
{
    public class OnlineMeasurementSetup : IOnlineMeasurementSetup, IPluginService
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(OnlineMeasurementSetup));

        #region IOnlineMeasurementSetup

        /// <summary>
        /// Description and ServiceType both return this value, so all three plugin identifiers
        /// equal the interface's full type name.
        /// </summary>
        public string Name 
        { 
            get { return (typeof(IOnlineMeasurementSetup)).FullName; }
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

        /// <summary>
        /// creates a plant tree node for online measurement data
        /// </summary>
        private static PlantTreeNode CreateOnlineMeasurementNode(string key, NodeKey parentKey, NodeType type)
        {
            // The parent's details supply the display name. When the query returns no part, the
            // node is named after the type, for example "DUT" or "Spectrum".
            var parentContainerQuery = 
                new NodeKeyContainerQuery(parentKey, ConnectionQueryType.Details, ServerQueryAction.NodeKeyContainerQuery);
            var parentContainer = 
                DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<SetupBaseDetails>>(parentKey.Server, parentContainerQuery).ReturnPart;

            PlantTreeNode node = new PlantTreeNode {nodeKey = key};
            string nodeName = type.ToString();
            nodeName = parentContainer != null ? parentContainer.NodeName : nodeName;

            // Both handled types get the same continuous, order-based, special-line measurement
            // node and differ only in measName. Both are hidden. Any other type gets no measNode.
            switch (type)
            {
                case NodeType.DUT:
                    node.measNode = new MeasurementNode();
                    node.measNode.continuous = true;
                    node.measNode.measName = MeasName.DUT;
                    node.measNode.monExt = MonExt.Order;
                    node.measNode.nodeLine = NodeLine.Special;
                    node.visible = false;
                    break;
                case NodeType.Spectrum:
                    node.measNode = new MeasurementNode();
                    node.measNode.continuous = true;
                    node.measNode.measName = MeasName.Spectrum;
                    node.measNode.monExt = MonExt.Order;
                    node.measNode.nodeLine = NodeLine.Special;
                    node.visible = false;
                    break;
            }

            node.nodeName = nodeName;
            // upNodeNames always holds exactly one entry: the parent's name, or an empty string
            // when the parent details were not found.
            node.upNodeNames = (parentContainer != null) ? new[] { parentContainer.NodeName } : new[] { string.Empty };
            node.fatherKey = parentKey.ToString();
            node.kind = WebServiceDef.LogViewService.NodeType.Application;

            return node;
        }

        /// <summary>
        /// A key that fails verification throws a NullReferenceException carrying the key. A
        /// verified key of any type other than DUT or Spectrum yields an empty details object.
        /// </summary>
        public SetupMeasurementDetails GetOnlineMeasurementDetails(NodeKey key, NodeType type)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.VerifyContainer);
            VerifyContainer container =
                DataModelSubsystem.ConnectionService.SendQuery<VerifyContainer>(key.Server, query);
            if (!container.Success)
            {
                CompassDebugger.Debug("SetupService", "----------------- PROBLEM   {0}  {1}", key.ApplicationId,
                    key.ToString());
                throw new NullReferenceException(string.Format("No Element for this pseudo key '{0}'!", key));
            }
            SetupMeasurementDetails details = new SetupMeasurementDetails();

            if (type == NodeType.DUT)
            {
                details = CreateOnlineDut(key);
            }
            else if (type == NodeType.Spectrum)
            {
                details = CreateOnlineSpectrum(key);
            }
            
            return details;
        }

        /// <summary>
        /// The name comes from the cached tree element for the key. Unit and physical parameter
        /// come from the linked node: a linked-key query is followed by a details query sent to the
        /// linked key's own server.
        /// </summary>
        static SetupMeasurementDetails CreateOnlineSpectrum(NodeKey key)
        {
            SetupMeasurementDetails details = new SetupMeasurementDetails();
            ITreeElement element = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), key.ToString())) 
                as ITreeElement;

            details.NodeName = element.NameInTree;
            details.IsOnline = true;

            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.LinkedNodeKeyQuery);
            NodeKey linkedKey =
                DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(key.Server, query);

            string physParam = string.Empty, unit = string.Empty;
            NodeKeyContainerQuery physicalQuery =
                new NodeKeyContainerQuery(linkedKey, ConnectionQueryType.Details, ServerQueryAction.NodeKeyContainerQuery);
            TryGetContainer<SetupBaseDetails> linkedDetails =
                DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<SetupBaseDetails>>(linkedKey.Server, physicalQuery);

            SetupChannelDetails channeldetails = linkedDetails.ReturnPart as SetupChannelDetails;
            // Both values stay empty when the query fails or the linked details are not channel
            // details.
            if (linkedDetails.Success && channeldetails != null)
            {
                unit = channeldetails.Unit;
                physParam = channeldetails.PhysicalParameter;
            }

            details.Unit = unit;
            details.PhysParam = physParam;
            details.MeasName = MeasName.Spectrum.ToString();
            // Keys with no registered detector get "NODETECTORDEFINED", the same marker
            // CreateOnlineDut sets.
            details.Detector = OnlineDetectors.Instance.GetDetector(key);
            details.Enable = false;

            return details;
        }

        /// <summary>
        /// The unit is taken from the measurement link of the linked node's first-order amplitude
        /// element. Any exception while resolving it is logged and the method returns null, so
        /// GetOnlineMeasurementDetails can return null for a DUT.
        /// </summary>
        static SetupMeasurementDetails CreateOnlineDut(NodeKey key)
        {
            SetupMeasurementDetails details = new SetupMeasurementDetails();
            ITreeElement element =
                DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), key.ToString()))
                as ITreeElement;

            details.NodeName = element.NameInTree;
            details.IsOnline = true;
            details.PhysParam = "";
            details.MeasName = MeasName.DUT.ToString();
            details.Detector = "NODETECTORDEFINED";
            details.Enable = false;
            string unit = "";
            try
            {
                NodeKeyContainerQuery query =
                    new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.LinkedNodeKeyQuery);
                NodeKey linkedKey =
                    DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(key.Server, query);
                ITreeElement element2 = GetFirstOrderAmplitude(linkedKey);
                query = new NodeKeyContainerQuery(element2.PlotKey, ConnectionQueryType.Details, ServerQueryAction.MeasurementLink);
                SetupMeasurementDetails details2 =
                DataModelSubsystem.ConnectionService.SendQuery<SetupMeasurementDetails>(element2.PlotKey.Server, query);
                if (details2 != null)
                {
                    details.Unit = details2.Unit;
                }
                else
                {
                    // The unit is still "" here, so a missing link result leaves the DUT without a
                    // unit.
                    details.Unit = unit;
                }
                return details;

            }
            catch (Exception ex)
            {
                ErrorHandler.GetInstance().Debug("GetDetails()", ex);
                return null;
            }
        }

        /// <summary>
        /// Only a cached ResourceMeasurementTreeElement counts as existing. Anything else under the
        /// key fails the cast and is created anew with the setup application id and the node key
        /// string.
        /// </summary>
        public static ITreeElement RegisterOnlineMeasurement(NodeKey key, NodeKey parentKey, NodeType type)
        {
            PlantTreeNode node = CreateOnlineMeasurementNode(key.ToString(), parentKey, type);
            ITreeElement element =
                DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), node.nodeKey)) 
                as ResourceMeasurementTreeElement;
            if (element == null)
            {
                element = new ElementCreator()
                    .CreateElementforSetup(type, new NodeKey(GlobalSettings.SetupApplicationId, node.nodeKey), node);
            }
            else
            {
                (element as ResourceMeasurementTreeElement).NodeFromServer = node;
            }
            // This runs in both branches, so a refreshed element is stored again under its own
            // CacheKeyObj.
            DataCollector.DataCollector.DataCache.Insert(element.CacheKeyObj, element);

            return element;
        }

        /// <summary>
        /// Getting AMPLITUDE 1 order node.
        /// </summary>
        public static ITreeElement GetFirstOrderAmplitude(NodeKey key)
        {
            // Asks the server for the measurement-link parent list. Each entry is resolved through
            // the cache, and the first element whose measurement type matches is returned, or null
            // when none does. The next three lookups repeat this with a different MeasName.
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.NodeKeyParentList, ServerQueryAction.MeasurementLink);
            ICommonTreeElement[] parts =
                DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(key.Server, query);
            foreach (ICommonTreeElement part in parts)
            {
                ITreeElement element = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), part.Key.ToString())) 
                    as ITreeElement;
                if (element.Id.Measurement.Type.MeasNameEnum == MeasName.FirstOrderAmplitude)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// getting PHASE 1 order node.
        /// </summary>
        public static ITreeElement GetFirstOrderPhase(NodeKey key)
        {
            // Same scan as GetFirstOrderAmplitude, matching FirstOrderPhase.
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.NodeKeyParentList, ServerQueryAction.MeasurementLink);
            ICommonTreeElement[] parts =
                DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(key.Server, query);
            foreach (ICommonTreeElement part in parts)
            {
                ITreeElement element = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), part.Key.ToString())) 
                    as ITreeElement;
                if (element.Id.Measurement.Type.MeasNameEnum == MeasName.FirstOrderPhase)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as GetFirstOrderAmplitude, matching SecondOrderAmplitude.
        /// </summary>
        public static ITreeElement GetSecondOrderAmplitude(NodeKey key)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.NodeKeyParentList, ServerQueryAction.MeasurementLink);
            ICommonTreeElement[] parts =
                DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(key.Server, query);
            foreach (ICommonTreeElement part in parts)
            {
                ITreeElement element = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), part.Key.ToString())) 
                    as ITreeElement;
                if (element.Id.Measurement.Type.MeasNameEnum == MeasName.SecondOrderAmplitude)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as GetFirstOrderAmplitude, matching SecondOrderPhase.
        /// </summary>
        public static ITreeElement GetSecondOrderPhase(NodeKey key)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.NodeKeyParentList, ServerQueryAction.MeasurementLink);
            ICommonTreeElement[] parts =
                DataModelSubsystem.ConnectionService.SendQuery<ICommonTreeElement[]>(key.Server, query);
            foreach (ICommonTreeElement part in parts)
            {
                ITreeElement element = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), part.Key.ToString())) 
                    as ITreeElement;
                if (element.Id.Measurement.Type.MeasNameEnum == MeasName.SecondOrderPhase)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// The server returns the tacho as a key string. The result is null when the cache holds no
        /// ITreeElement under that string.
        /// </summary>
        public static ITreeElement GetConnectedTacho(NodeKey key)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.TachoUsedByMeasurement, ServerQueryAction.MeasurementLink);
            string tacho =
                DataModelSubsystem.ConnectionService.SendQuery<string>(key.Server, query);
            return DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement), tacho)) 
                as ITreeElement;
        }

        /// <summary>
        /// A key that verifies as a container yields its linked node key. Otherwise the first
        /// element of its parent list is used. The result is null when both queries fail.
        /// </summary>
        public static NodeKey GetParent(NodeKey key)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.VerifyContainer);

            VerifyContainer parentContainerExists =
                DataModelSubsystem.ConnectionService.SendQuery<VerifyContainer>(key.Server, query);
            if (parentContainerExists.Success)
            {
                query = new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.LinkedNodeKeyQuery);

                return DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(key.Server, query);
            }
            else
            {
                NodeKeyContainerQuery firstelementQuery =
                    new NodeKeyContainerQuery(key, ConnectionQueryType.ParentList, ServerQueryAction.NodeKeyContainerQuery);

                TryGetContainer<ICommonTreeElement> firstelementExists =
                    DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<ICommonTreeElement>>(key.Server, firstelementQuery);
                if (firstelementExists.Success)
                {
                    return firstelementExists.ReturnPart.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// True only for channel details that are not non-SMM, have both first-order amplitude and
        /// phase, have a connected tacho, and are enabled.
        /// </summary>
        public static bool HasOnlineOrbitAndBode(NodeKey key)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.Details, ServerQueryAction.NodeKeyContainerQuery);

            var container = DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<SetupBaseDetails>>(key.Server, query);
            if (!container.Success)
            {
                return false;
            }
            SetupChannelDetails channelDetails = container.ReturnPart as SetupChannelDetails;
            if (channelDetails == null)
            {
                return false;
            }
            if (ViewInfoHelper.IsNonSmm(key))
            {
                return false;
            }
            // && stops at the first false, so a missing amplitude skips the phase and tacho
            // queries. Enable is checked only after all three lookups have run.
            return GetFirstOrderAmplitude(key) != null &&
            GetFirstOrderPhase(key) != null &&
            GetConnectedTacho(key) != null
            && channelDetails.Enable;
        }

        public static bool HasEnabledOnlineSpectrum(NodeKey key)
        {
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.Details, ServerQueryAction.NodeKeyContainerQuery);

            var container = DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<SetupBaseDetails>>(key.Server, query);
            if (!container.Success)
            {
                return false;
            }
            SetupChannelDetails channelDetails = container.ReturnPart as SetupChannelDetails;
            if (channelDetails == null)
            {
                return false;
            }
            if (ViewInfoHelper.IsNonSmm(key))
            {
                return false;
            }
            // Example: an enabled BKRaw channel returns true, while an enabled BKContinuous
            // channel returns false. Unlisted types always return false.
            switch (channelDetails.Type)
            {
                case SetupChannelType.BKContinuous:
                case SetupChannelType.DogManWBProcess:
                case SetupChannelType.PeterHansenVibrationControl:
                case SetupChannelType.PeterHansenProcess:
                case SetupChannelType.PeterHansenMulti:
                    return false;
                case SetupChannelType.BKRaw:
                case SetupChannelType.BKPeak:
                case SetupChannelType.BKOrder:
                case SetupChannelType.PeterHansenDirect:
                    return channelDetails.Enable;
                default:
                    return false;
            }
        }

        public static bool IsOnline(NodeKey key)
        {
            // This checks the global setup online server, not key.Server, so the method returns
            // false whenever that server is offline, whatever the key.
            if (!DataModelSubsystem.ConnectionService.IsServerOnline(GlobalSettings.SetupOnlineServer))
            {
                return false;
            }
            NodeKeyContainerQuery query =
                new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.VerifyContainer);
            VerifyContainer firstLevelContainerExists =
                DataModelSubsystem.ConnectionService.SendQuery<VerifyContainer>(key.Server, query);
            // For a verified container key, the details below belong to its linked node rather
            // than the key itself.
            if (firstLevelContainerExists.Success)
            {
                query = new NodeKeyContainerQuery(key, ConnectionQueryType.Verify, ServerQueryAction.LinkedNodeKeyQuery);
                key = DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(key.Server, query);
            }

            query = new NodeKeyContainerQuery(key, ConnectionQueryType.Details, ServerQueryAction.NodeKeyContainerQuery);

            TryGetContainer<SetupBaseDetails> details =
                DataModelSubsystem.ConnectionService.SendQuery<TryGetContainer<SetupBaseDetails>>(key.Server, query);

            // Both the query success and the IsOnline flag of the returned details must be true.
            return details.Success && details.ReturnPart.IsOnline;
        }
    }
}
