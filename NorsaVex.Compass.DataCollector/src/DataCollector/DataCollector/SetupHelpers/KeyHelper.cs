/*
 * Resolves related node keys and the online state of setup nodes by sending queries to the
 * connection service for the key's server. GetParentKey returns the key of the parent element that
 * the server reports, and GetSmmKey applies it twice to go two levels up from a measurement node.
 * IsOnline may need up to two queries: first the node type, then the online details.
 * GetSmmKeyFromPseudo builds a setup key from a key string alone by keeping its first three
 * slash-separated segments.
 */
using System;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
    public class KeyHelper
    {
        /// <summary>
        /// Returns the grandparent of a measurement node through two GetParentKey queries; a
        /// non-measurement key or a missing first parent gives null.
        /// </summary>
        public static NodeKey GetSmmKey(NodeKey key)
        {
            if (key.IsMeasurementNode)
            {
                var parent = GetParentKey(key);
                if (parent == null)
                    return null;
                return GetParentKey(parent);
            }
            return null;
        }

        public static NodeKey GetParentKey(NodeKey childKey)
        {
            if (childKey != null)
            {
                var nkcq = new NodeKeyContainerQuery(childKey, ConnectionQueryType.GetParent, ServerQueryAction.Get);
                var parent = ConnectorPlugin.Instance.ConnectionService.SendQuery<ICommonTreeElement>(childKey.Server, nkcq);

                if (parent != null)
                    return parent.Key;
            }
            return null;
        }

        public static bool IsOnline(NodeKey measkey)
        {
            // Keys that are not setup keys, or that belong to another application, count as online
            // without any query.
            if (!ConnectorPlugin.Instance.ConnectionService.IsSetup(measkey) || measkey.ApplicationId != GlobalSettings.SetupApplicationId)
                return true;

            var nkcq = new NodeKeyContainerQuery(measkey, ConnectionQueryType.GetNodeType, ServerQueryAction.Get);
            var nodeType = ConnectorPlugin.Instance.ConnectionService.SendQuery<EnumContainer<NodeType>>(measkey.Server, nkcq);
            // A failed type query counts as offline.
            if (nodeType == null)
                return false;
            switch (nodeType.Enum)
            {
                // Channel, tacho vector and bad-data channel nodes count as online; every other
                // type falls through to the GetOnline query, and a null answer there means
                // offline.
                case NodeType.Channel:
                case NodeType.TachoVector:
                case NodeType.BadDataChannel:
                    return true;
            }
            nkcq = new NodeKeyContainerQuery(measkey, ConnectionQueryType.GetOnline, ServerQueryAction.Get);
            var details = ConnectorPlugin.Instance.ConnectionService.SendQuery<SetupBaseDetails>(measkey.Server, nkcq);
            return details != null && details.IsOnline;
        }

        public static NodeKey GetSmmKeyFromPseudo(String key)
        {
            var pseudoKey = new NodeKey(key);
            if (pseudoKey.IsMeasurementNode)
            {
                // Needs at least three segments in the string. Example: "a/b/c/d/e" gives "a/b/c"
                // under the setup application id.
                var ids = key.Split('/');
                return new NodeKey(GlobalSettings.SetupApplicationId, $"{ids[0]}/{ids[1]}/{ids[2]}");
            }
            return null;
        }

    }
}
