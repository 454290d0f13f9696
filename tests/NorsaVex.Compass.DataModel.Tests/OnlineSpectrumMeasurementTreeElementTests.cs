/*
 * Checks that saving an online spectrum measurement element into a SerializationInfo still writes
 * the node's key when no channel key comes from a server. The element is made by name from a
 * server node and saved under a File streaming context. During the save, DataModelSubsystem's
 * static NodeService is SavingWorksheet, whose selection is null, and its ConnectionService is
 * set. Both statics are shared with other tests, so they are saved first and restored in the
 * finally block even when the save throws.
 */
using System;
using System.Runtime.Serialization;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// An online spectrum node saved with a worksheet.
    /// </summary>
    public class OnlineSpectrumMeasurementTreeElementTests
    {
        /// <summary>A worksheet being saved, with no node selected.</summary>
        private class SavingWorksheet : ISelectedNodeService
        {
            public object SelectedElement => null;
            public object PreviousSelectedElement => null;
            public SerializationContext SerializationContext => SerializationContext.PluginSerialization;
            public string Name => "SavingWorksheet";
            public string Description => string.Empty;
            public string ServiceType => typeof(ISelectedNodeService).FullName;
        }

        [Fact]
        public void Saved_without_a_channel_key_from_the_server_the_node_keeps_its_key()
        {
            var fromServer = new PlantTreeNode
            {
                nodeName = "Spectrum", nodeKey = "srv/Db1/6/3/2", fatherKey = "srv/Db1/6/3", kind = WebServiceDef.LogViewService.NodeType.Measurement, nodeLine = NodeLine.COMPUTED,
                measNode = new MeasurementNode { measName = MeasName.OverallValues, monExt = MonExt.Natural, nodeLine = NodeLine.COMPUTED }
            };
            Type type = typeof(ITreeElement).Assembly.GetType("NorsaVex.Compass.DataModel.OnlineSpectrumMeasurementTreeElement");
            var element = (ISerializable)Activator.CreateInstance(type, new NodeKey(GlobalSettings.SetupApplicationId, "srv/Db1/6/3/2"), null, null, fromServer);
            // The info starts out typed as the element's own class, which lets the first assertion
            // tell whether the save replaced that type.
            var info = new SerializationInfo(type, new FormatterConverter());
            ISelectedNodeService nodeService = DataModelSubsystem.NodeService;
            var connectionService = DataModelSubsystem.ConnectionService;
            try
            {
                DataModelSubsystem.NodeService = new SavingWorksheet();
                // No setup online server is connected here, so the server gives no channel key.
                DataModelSubsystem.ConnectionService = connectionService ?? new ConnectionService();

                element.GetObjectData(info, new StreamingContext(StreamingContextStates.File));
            }
            finally
            {
                DataModelSubsystem.NodeService = nodeService;
                DataModelSubsystem.ConnectionService = connectionService;
            }

            Assert.Equal("TreeElementSerializationHelper", info.ObjectType.Name);
            // Only part of the node path is matched, so the saved key string may hold more text
            // around it.
            Assert.Contains("6/3/2", info.GetString("key"));
        }
    }
}
