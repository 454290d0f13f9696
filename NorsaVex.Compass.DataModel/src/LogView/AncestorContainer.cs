/*
 * Pairs a node key with its list of ancestor node keys. AddAncestors replaces the whole list each
 * time it is called. AncestorsWithServer returns the same chain with a key for the node's server
 * placed in front.
 */
namespace NorsaVex.Compass.LogView
{
    using System.Collections.Generic;
    using NorsaVex.Compass.CommonDataModel;
    using NorsaVex.Compass.WebServiceDef;

    public class AncestorContainer
    {
        private NodeKey key;
        private List<NodeKey> ancestors;

        public NodeKey Key => this.key;

        public List<NodeKey> Ancestors => this.ancestors;

        /// <summary>
        /// Builds a new list on every call, so changes to it never reach the stored ancestors.
        /// Element 0 is a key made from this.key.Server, followed by the ancestors in stored order.
        /// </summary>
        public List<NodeKey> AncestorsWithServer
        {
            get
            {
                var k = new List<NodeKey> { new NodeKey(this.key.Server) };

                k.AddRange(this.ancestors);

                return k;
            }
        }

        public AncestorContainer(NodeKey key)
        {
            this.key = key;
            this.ancestors = new List<NodeKey>();
        }

        /// <summary>
        /// Clears first, so a second call replaces the chain rather than adding to it. A null
        /// argument leaves an empty list. Keys are added in the order Ancestor.Keys yields them.
        /// </summary>
        public void AddAncestors(Ancestor ancs)
        {
            this.ancestors.Clear();

            if (ancs != null)
            {
                foreach (var v in ancs.Keys)
                {
                    var k = new NodeKey(v);
                    this.ancestors.Add(k);
                }
            }
        }
    }
}
