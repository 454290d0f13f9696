/*
 * Gives access to the measurement physics object of one tree node, which is held in the shared
 * data cache under a key built from the MeasurementPhysicalsEx type and the node key string.
 * Callers request the data by sending MeasPhysics commands through the connection service to the
 * node's server, and Physicals and IsLoaded read whatever the cache then holds. Attaching a
 * Changed handler subscribes to both the connection service and the cache so that Updated runs on
 * cache updates, and detaching a handler undoes both.
 */
using System;
using System.Collections.Generic;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public class PhysicalsProvider : DataCollector.DataCollector.ProviderBase
    {
        /// <summary>
        /// The element must be a TreeElement, or the cast throws InvalidCastException; only its key
        /// is used.
        /// </summary>
        public PhysicalsProvider(ITreeElement treeElement)
        {
            database = ((TreeElement)treeElement).key.Database;
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof(Plot.MeasurementPhysicalsEx), nodeKey);
        }

        public PhysicalsProvider(CommonDataModel.NodeKey key)
        {
            database = key.Database;
            nodeKey = key.ToString();
            cacheKey = new CacheKey(typeof(Plot.MeasurementPhysicalsEx), nodeKey);
        }

        /// <summary>
        /// Asks the given server to push the physics of every node, so the argument list stays null
        /// because no node is named.
        /// </summary>
        public static void PushAll(string server)
        {
            ServerCommand cmd = new ServerCommand
                                    {Command = ServerCommandType.PushAll,
                                     Request = ConnectionRequestType.MeasPhysics,
                                        ArgList = null};
            DataModelSubsystem.ConnectionService.SendCommand(server, cmd);
        }

        /// <summary>
        /// Sends a PushCurrent request for this node to the server named in the node key, whether
        /// or not the cache already holds the data.
        /// </summary>
        public void PushCurrent()
        {
            ServerCommand c = new ServerCommand
                        {
                            Command = ServerCommandType.PushCurrent,
                            Request = ConnectionRequestType.MeasPhysics,
                            ArgList = new List<object>() { new CommonDataModel.NodeKey(cacheKey.NodeKey) }
                        };

            string e = new CommonDataModel.NodeKey(nodeKey).Server;
            DataModelSubsystem.ConnectionService.SendCommand(e, c);
        }

        public void ForceUpdate()
        {
            ServerCommand c = new ServerCommand
                                      {
                                          Command = ServerCommandType.PushCurrent,
                                          Request = ConnectionRequestType.MeasPhysics,
                                              ArgList = new List<object>() {new CommonDataModel.NodeKey(cacheKey.NodeKey)}
                                      };

            string e = new CommonDataModel.NodeKey(nodeKey).Server;
            // Only a cache miss triggers a server request; when the data is already cached,
            // listeners are notified at once instead, with no command sent.
            if (!DataCollector.DataCollector.DataCache.Contains(cacheKey))
            {
                DataModelSubsystem.ConnectionService.SendCommand(e, c);
                return;
            }

                Notify();
        }

        public void UpdateSync()
        {
            ServerCommand c = new ServerCommand
                                      {
                                          Command = ServerCommandType.UpdateSync,
                                          Request = ConnectionRequestType.MeasPhysics,
                                              ArgList = new List<object>() {new CommonDataModel.NodeKey(cacheKey.NodeKey)}
                                      };

            string e = new CommonDataModel.NodeKey(nodeKey).Server;
            // Unlike ForceUpdate, a cache hit does nothing here: there is no command and no
            // notification.
            if (!DataCollector.DataCollector.DataCache.Contains(cacheKey))
            {
                DataModelSubsystem.ConnectionService.SendCommand(e, c);
            }
        }

        protected override event EventHandler Changed
        {
            add
            {
                changed += value;
                // Every add repeats both subscriptions and every remove repeats both
                // unsubscriptions, so they stay paired one for one with the handlers.
                DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.MeasPhysics,
                                                               new CommonDataModel.NodeKey(nodeKey));
                DataCollector.DataCollector.DataCache.Subscribe(cacheKey, new DelegateForCacheKey(this.Updated));
            }
            remove
            {
                changed -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.MeasPhysics,
                                                                 new CommonDataModel.NodeKey(nodeKey));
                DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, new DelegateForCacheKey(this.Updated));
            }
        }

        public Plot.MeasurementPhysicalsEx Physicals
        {
            get
            {
                // The as cast gives null when nothing is cached under the key or when the cached
                // object is of another type.
                return
                    DataCollector.DataCollector.DataCache.Get(cacheKey) as Plot.MeasurementPhysicalsEx;
            }
        }

        public override bool IsLoaded
        {
            get
            {
                return DataCollector.DataCollector.DataCache.Get(cacheKey) is Plot.MeasurementPhysicalsEx;

            }
        }

        private string database;
    }
}
