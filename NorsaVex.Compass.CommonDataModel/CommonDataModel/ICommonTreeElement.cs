namespace NorsaVex.Compass.CommonDataModel
{
    public delegate void DelegateForNodeKey(NodeKey key);

    /// <summary>A node of the plant tree as the connections hand it on: its key, kind, names, state and child keys.</summary>
    public interface ICommonTreeElement
    {
        NodeKey Key { get; }

        NodeType ElementType { get; }

        string DisplayName { get; }

        string ElementName { get; }

        NodeState ElementState { get; }

        NodeKey[] Children { get; }
    }
}
