/*
 * Turns a cached answer into tree elements. Convert expects a list whose first item is an array of
 * PlantTreeNode, builds one element per node with a new ElementCreator, and adds them to a list
 * that GetResult returns. Validate always returns null.
 */
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass
{
    internal class FindNodeHandler : ICacheHandler
    {
        /// <summary>
        /// Accumulates across Convert calls and is never cleared, so GetResult returns every
        /// element converted so far.
        /// </summary>
        private readonly List<ITreeElement> nodes = new List<ITreeElement>();
        public void Convert(System.Type type, object request, object o)
        {
            var objArray = (List<object>)o;
            var resultNodes = objArray != null ? (PlantTreeNode[])objArray[0] : null;
            if (resultNodes != null)
            {
                foreach (var node in resultNodes)
                {
                    var ec = new TreeInternals.ElementCreator();

                    NodeKey key = new NodeKey(node.nodeKey);
                    // NodeKeyContainer nodes get a key that also carries the setup application id;
                    // other kinds use the node key as it stands.
                    if (node.kind == WebServiceDef.LogViewService.NodeType.NodeKeyContainer)
                        key = new NodeKey(GlobalSettings.SetupApplicationId,node.nodeKey);

                    ITreeElement child = ec.createNewNode(node.kind, key, null, new string[0], node);
                    nodes.Add(child);
                }
            }
        }

        public List<ITreeElement> GetResult()
        {
            return nodes;
        }

        public object Validate(object requests)
        {
            return null;
        }
    }
}
