/*
 * Holds a tree node's traffic-light alarm states and keeps them current through a data cache.
 * TrafficLightInfo wraps a server node state plus high and low states and exposes each as
 * LightState values; equality looks only at the server state. TrafficLightProvider binds to one
 * tree element. Attaching a handler to Changed subscribes both the connection service and the data
 * cache for that node, so cache updates reach Updated, while LightInfo and IsLoaded read whatever
 * the cache currently holds. PushAll and SyncPlantNode send TrafficLight requests to a server so
 * that data arrives.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NodeState = NorsaVex.Compass.WebServiceDef.LogViewService.NodeState;

namespace NorsaVex.Compass.DataModel
{
    public class TrafficLightInfo
    {
        /// <summary>
        /// The node's own state, which drives Alert, Danger, System, Enable, equality, hashing and
        /// the tree cache key.
        /// </summary>
        internal NodeStateEx serverState;
        internal NodeStateEx lowState;
        internal NodeStateEx highState;

        public enum LightState
        {
            Off   = 0,
            On    = 1,
            Blink = 2,
            Slow  = 3,
            /// <summary>
            /// Ok shares the value 0 with Off, so an Off light also reads as Ok and the two cannot
            /// be told apart.
            /// </summary>
            Ok    = Off,
            Undefined = 4
        }


        public TrafficLightInfo(NodeStateEx serverState, NodeStateEx high, NodeStateEx low)
        {
            this.serverState = serverState;
            highState = high;
            lowState = low;
        }

        /// <summary>
        /// The single-state constructors give fresh default high and low states, so the Low and
        /// High properties report whatever a default NodeStateEx yields.
        /// </summary>
        public TrafficLightInfo(NodeStateEx serverState)
        {
            this.serverState = serverState;
            highState = new NodeStateEx();
            lowState = new NodeStateEx();
        }

        public TrafficLightInfo(NodeState serverState)
        {
            this.serverState = new NodeStateEx(serverState);
            highState = new NodeStateEx();
            lowState = new NodeStateEx();
        }

        public LightState AlertLow { get { return lowState.AlertAlarmEx; } }
        public LightState DangerLow { get { return lowState.DangerAlarmEx; }}
        public LightState AlertHigh { get { return highState.AlertAlarmEx; }}
        public LightState DangerHigh { get { return highState.DangerAlarmEx; }}

        public LightState Alert { get { return serverState.AlertAlarmEx; }}
        public LightState Danger { get { return serverState.DangerAlarmEx; }}
        public LightState System { get { return serverState.SystemAlarmEx; }}

        public bool Enable { get { return serverState.enable; }}


        public static bool operator ==(TrafficLightInfo t1, TrafficLightInfo t2)
        {
            // Casting to object avoids recursing into this operator; two nulls are equal, and null
            // against non-null is not.
            if ((object)t1 == null)
            {
                return ((object)t2) == null;
            }
            return t1.Equals(t2);
        }

        public static bool operator !=(TrafficLightInfo t1, TrafficLightInfo t2)
        {
            if ((object)t1 == null)
            {
                return ((object)t2) != null;
            }
            return !t1.Equals(t2);
        }

        public override bool Equals(object obj2)
        {
            if (obj2 == null)
            {
                return false;
            }
            TrafficLightInfo t2 = obj2 as TrafficLightInfo;
            // This goes through operator ==, which handles a null t2 by reference without calling
            // Equals again.
            if (t2 == (TrafficLightInfo)null)
            {
                return false;
            }
            // Only the server state counts, so two infos that differ solely in their high or low
            // alarms compare equal.
            return (Alert == t2.Alert && Danger == t2.Danger && System == t2.System && Enable == t2.Enable);
        }

        public override int GetHashCode()
        {
            return serverState.GetHashCode();
        }

        public CacheKey GetTreeElementCacheKey()
        {
            // Builds the tree element's cache key from the server state's node key.
            return TreeElement.CreateCacheKey(serverState.nodeKey);
        }

    }

    public class TrafficLightProvider : DataCollector.DataCollector.ProviderBase
    {
        string database;

        public TrafficLightProvider(ITreeElement treeElement)
        {
            // The cast requires a TreeElement; the key's string form identifies the node in both
            // the cache key and the connection subscriptions.
            nodeKey = ((TreeElement)treeElement).key.ToString();
            database = ((TreeElement)treeElement).key.Database;
            // Cache entries are keyed by type plus node, so this provider finds the
            // TrafficLightInfo stored for its own node.
            cacheKey = new CacheKey(typeof(TrafficLightInfo), nodeKey);
        }

        public override void Register(EventHandler handler)
        {
            base.Register(handler);
        }


        public static void PushAll(string server)
        {
            // Asks the server to push traffic-light data, with no argument list.
            ServerCommand command = new ServerCommand();
            command.Command = ServerCommandType.These;
            command.Request = ConnectionRequestType.TrafficLight;
            command.ArgList = null;
            DataModelSubsystem.ConnectionService.SendCommand(server, command);
        }

        public static void SyncPlantNode(NodeKey key)
        {
            String server = key.Server;
            List<object> list = new List<object>();
            list.Add(key);
            // A Sync request whose only argument is the node key, sent to the server named in that
            // key.
            ServerCommand command = new ServerCommand()
            {
                Command = ServerCommandType.Sync,
                Request = ConnectionRequestType.TrafficLight,
                ArgList = list,
            };
            DataModelSubsystem.ConnectionService.SendCommand(server, command);
        }

        public TrafficLightInfo LightInfo
        {
            get
            {
                // Null until the cache holds an entry for this key, and also when that entry is
                // not a TrafficLightInfo.
                return DataCollector.DataCollector.DataCache.Get(cacheKey) as TrafficLightInfo;
            }
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Each added handler also subscribes this node at the connection service and
                // Updated at the cache, so cache changes for this key reach the handlers.
                DataModelSubsystem.ConnectionService.Subscribe(
                    ConnectionRequestType.TrafficLight, new NodeKey(nodeKey));
                DataCollector.DataCollector.DataCache.Subscribe(
                    cacheKey, new DelegateForCacheKey(Updated));
            }
            remove
            {
                changed -= value;
                // Removal undoes one subscription of each kind; a fresh delegate to Updated still
                // matches because delegates compare by target and method.
                DataModelSubsystem.ConnectionService.UnSubscribe(
                    ConnectionRequestType.TrafficLight, new NodeKey(nodeKey));
                DataCollector.DataCollector.DataCache.Unsubscribe(
                    cacheKey, new DelegateForCacheKey(Updated));
            }
        }

        public override Boolean IsLoaded
        {
            get
            {
                // Loaded means the cache already holds this node's traffic-light info.
                return (LightInfo != null);
            }
        }
    }
}
