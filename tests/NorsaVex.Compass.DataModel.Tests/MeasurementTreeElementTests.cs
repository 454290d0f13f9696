/*
 * Turns a server PlantTreeNode for a computed overall-values measurement into a
 * MeasurementTreeElement by reflection, then checks that it is loaded at once and that its tree
 * name is the text of its measurement id.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using Xunit;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// A plant measurement node built as the tree builds it from the server's node.
    /// </summary>
    public class MeasurementTreeElementTests
    {
        [Fact]
        public void Computed_measurement_of_another_application_is_named_in_the_tree()
        {
            var fromServer = new PlantTreeNode
            {
                nodeName = "Flow", nodeKey = "srv/Db1/6/3/1", fatherKey = "srv/Db1/6/3", kind = WebServiceDef.LogViewService.NodeType.Measurement, nodeLine = NodeLine.COMPUTED,
                measNode = new MeasurementNode { measName = MeasName.OverallValues, monExt = MonExt.Natural, nodeLine = NodeLine.COMPUTED }
            };
            // The key carries the setup application's id while the node and its measurement are
            // COMPUTED.
            var key = new NodeKey(GlobalSettings.SetupApplicationId, "srv/Db1/6/3/1");
            Type type = typeof(ITreeElement).Assembly.GetType("NorsaVex.Compass.DataModel.MeasurementTreeElement");
            // Constructor arguments in order: the key, two nulls, then the node as the server sent
            // it.
            var element = (ITreeElement)Activator.CreateInstance(type, key, null, null, fromServer);

            Assert.True(element.IsLoaded);
            Assert.Equal(element.Id.Measurement.ToString(), element.NameInTree);
        }
    }
}
