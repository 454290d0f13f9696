using System;

namespace NorsaVex.Compass.CommonDataModel
{
    /// <summary>
    /// Key of a node of the plant tree, written as a path "server/database/nodeId/machineState/setupNo"
    /// (as long as the node is deep: a server key has one part, a plant key two, a channel or machine
    /// three, a machine state four, a measurement five). The application id tells which view the key
    /// belongs to (online, setup, machine setup); it is not part of the path.
    /// </summary>
    [Serializable]
    public class NodeKey : IComparable, IComparable<NodeKey>, IEquatable<NodeKey>
    {
        public const string Separator = "/";
        private static readonly char[] SeparatorChars = { '/' };

        private readonly string applicationId;
        private readonly string key;
        private readonly string[] parts;

        public NodeKey(string key) : this(GlobalSettings.DefaultApplicationId, key)
        {
        }

        public NodeKey(string applicationId, string key)
        {
            this.applicationId = applicationId ?? GlobalSettings.DefaultApplicationId;
            this.key = key ?? string.Empty;
            parts = this.key.Length == 0 ? new string[0] : this.key.Split(SeparatorChars);
        }

        public NodeKey(string server, string database, int nodeId, int machineState, int setupNo)
            : this(string.Join(Separator, server, database, nodeId.ToString(), machineState.ToString(), setupNo.ToString()))
        {
        }

        public string ApplicationId { get { return applicationId; } }

        public string Server { get { return Part(0); } }

        public string Database { get { return Part(1); } }

        public int NodeId { get { return Number(2); } }

        public int MachineState { get { return Number(3); } }

        public int SetupNo { get { return Number(4); } }

        /// <summary>The empty key above all servers.</summary>
        public bool IsRoot { get { return parts.Length == 0; } }

        public bool IsServer { get { return parts.Length == 1; } }

        public bool IsPlantNode { get { return parts.Length == 2; } }

        public bool IsMachineStateNode { get { return parts.Length == 4; } }

        public bool IsMeasurementNode { get { return parts.Length >= 5; } }

        /// <summary>A measurement of the primary machine state (8), where a channel's primary measurements are.</summary>
        public bool IsPrimaryMeasurement { get { return IsMeasurementNode && MachineState == PrimaryMachineState; } }

        /// <summary>
        /// Online measurements that exist only in the client get keys "channel/8/id" (see
        /// OnlineNodeKeyAdministrator); the real node of such a key is its channel.
        /// </summary>
        public static NodeKey ReplacePseudo(NodeKey key)
        {
            if (key != null && key.IsMeasurementNode && key.MachineState == PrimaryMachineState && key.SetupNo >= FirstPseudoId)
            {
                return new NodeKey(key.ApplicationId, string.Join(Separator, key.parts, 0, 3));
            }
            return key;
        }

        private const int PrimaryMachineState = 8;
        private const int FirstPseudoId = 100;

        private string Part(int index)
        {
            return parts.Length > index ? parts[index] : string.Empty;
        }

        private int Number(int index)
        {
            int value;
            return parts.Length > index && int.TryParse(parts[index], out value) ? value : -1;
        }

        public override string ToString()
        {
            return key;
        }

        public bool Equals(NodeKey other)
        {
            return !ReferenceEquals(other, null) && other.applicationId == applicationId && other.key == key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeKey);
        }

        public override int GetHashCode()
        {
            return key.GetHashCode() ^ applicationId.GetHashCode();
        }

        public static bool operator ==(NodeKey a, NodeKey b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(NodeKey a, NodeKey b)
        {
            return !(a == b);
        }

        public int CompareTo(NodeKey other)
        {
            if (ReferenceEquals(other, null)) return 1;
            int c = string.CompareOrdinal(key, other.key);
            return c != 0 ? c : string.CompareOrdinal(applicationId, other.applicationId);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as NodeKey);
        }
    }
}
