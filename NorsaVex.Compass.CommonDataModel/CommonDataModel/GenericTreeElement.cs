using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NorsaVex.Compass.CommonDataModel
{
    /// <summary>A rack's analyzer measuring online spectra (made by the host's IAnalyzerLightService).</summary>
    public interface IAnalyzerLightServer
    {
        void GetSpectrumData(string channelName, int slotNumber, string ipLan, string numLines, int freqRange, string detector);

        void CancelAllSpectrMeas();

        void GetResults(out List<float[]> data, out bool status, out string errorString, out DateTime timeStamp, string channelName, int slotNumber);
    }

    /// <summary>Event data carrying one value.</summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    /// <summary>A node of the shell's plant tree view, found by its node key.</summary>
    public class GenericTreeElement : TreeNode
    {
        public GenericTreeElement(NodeKey key)
        {
            Key = key;
            Name = key == null ? string.Empty : key.ToString();
        }

        public NodeKey Key { get; private set; }
    }

    /// <summary>The nodes of the shell's tree view by node key.</summary>
    public class GenericTreeElementCollection
    {
        private readonly Dictionary<NodeKey, GenericTreeElement> nodes = new Dictionary<NodeKey, GenericTreeElement>();

        public void Add(GenericTreeElement node)
        {
            lock (nodes)
            {
                nodes[node.Key] = node;
            }
        }

        public void Remove(NodeKey key)
        {
            lock (nodes)
            {
                nodes.Remove(key);
            }
        }

        /// <summary>The node of key, or null when the tree has none.</summary>
        public GenericTreeElement Get(NodeKey key)
        {
            GenericTreeElement node;
            lock (nodes)
            {
                return key != null && nodes.TryGetValue(key, out node) ? node : null;
            }
        }
    }
}
