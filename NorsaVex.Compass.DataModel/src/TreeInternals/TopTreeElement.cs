/*
 * Defines the fixed root element of the tree, keyed and named "Compass". It has no parent, always
 * reports an Ok state with the "CompassTopImage" image, and returns null for any extension.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.TreeInternals
{
    [System.Serializable]
    class TopTreeElement : TreeElement
    {
        const string CompassName = "Compass";
        internal TopTreeElement()
            : base(new NodeKey(CompassName), null, null, null)
        {
            // The base receives no view, children or server node, so a synthetic server node with
            // the root's key and name is set here.
            nodeFromServer = new PlantTreeNode { nodeKey = CompassName, nodeName = CompassName };
        }

        public override NodeType Type { get { return NodeType.Compass; } }
        public override string NameInTree { get { return CompassName; } }

        public override object GetExtension(string extension)
        {
            return null;
        }

        public override NodeStateEnum NodeState { get { return NodeStateEnum.Ok; } }
        public override string NodeStateEnumStringDataCache { get { return "CompassTopImage"; } }

        public override TrafficLightInfo TrafficLight { get { return new TrafficLightInfo(new NodeStateEx()); } }

        public override ITreeElement Parent { get { return null; } }
        /// <summary>
        /// Differs from NameInTree, so the saved name does not match the displayed one.
        /// </summary>
        public override string SaveName { get { return "__Compass"; } }
        /// <summary>
        /// Builds a new key on every read; it equals the key given to the base.
        /// </summary>
        public override NodeKey PlotKey { get { return new NodeKey(CompassName); } }
    }
}
