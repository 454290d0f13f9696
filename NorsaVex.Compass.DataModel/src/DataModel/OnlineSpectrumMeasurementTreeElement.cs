using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;

using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.DataCollector.DataCollector;
using System.Runtime.Serialization;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Online spectrum node. On save it stores only the node kind, the application id and a channel
    /// key asked from the server, and is rebuilt from them on load. When the server gives no channel
    /// key it is saved as any tree element is.
    /// </summary>
    [Serializable]
    class OnlineSpectrumMeasurementTreeElement : ResourceMeasurementTreeElement
    {
        public OnlineSpectrumMeasurementTreeElement(NodeKey key, TreeView tree, CacheKey[] children, WebServiceDef.LogViewService.PlantTreeNode nodeFromServer)
            : base(key, tree, children, nodeFromServer)
        {
        }

        public override CommonDataModel.NodeType Type => CommonDataModel.NodeType.ONLINESPECTRUM_TYPE;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            NodeKeyContainerQuery query = new NodeKeyContainerQuery(this.key, ConnectionQueryType.ONLINE, ServerQueryAction.BASICS_FROM_KEY);
            // If the server returns no key the element is saved as any tree element is.
            NodeKey key = DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(this.key.Server, query);

            if (key != null)
            {
                // Setting the helper type makes deserialization produce an
                // OnlineSpectrumSerializationHelper, which then supplies the real node.
                info.SetType(typeof(OnlineSpectrumSerializationHelper));
                info.AddValue("nodeKind", this.nodeKind);
                info.AddValue("appId", this.PlotKey.ApplicationId);
                info.AddValue("channelKey", key.ToString());
            }
            else
            {
                base.GetObjectData(info, context);
            }
        }
    }

    [Serializable]
    class OnlineSpectrumSerializationHelper : IObjectReference
    {
        private string appId = GlobalSettings.DefaultApplicationId;
        private string channelKey = String.Empty;
        private CommonDataModel.NodeType nodeKind;

        public OnlineSpectrumSerializationHelper() { }

        /// <summary>
        /// Asks the server for the full measurement key, adds it to the online detectors with no
        /// detector defined, and returns the registered online measurement in place of the helper.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            NodeKey key = new NodeKey(this.appId, this.channelKey);

            NodeKeyContainerQuery query = new NodeKeyContainerQuery(key, ConnectionQueryType.MEASUREMENTS, ServerQueryAction.ONLINE_BASICS_FROM_KEY);
            NodeKey fullKey = DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(key.Server, query);

            GridDataConverters.OnlineDetectors.Instance.AddElementToOnlineDetectors(fullKey.ToString(), "NODETECTORDEFINED");

            return GridDataConverters.OnlineMeasurementSetup.RegisterOnlineMeasurement(fullKey, key, CommonDataModel.NodeType.ONLINESPECTRUM_TYPE);
        }
    }
}
