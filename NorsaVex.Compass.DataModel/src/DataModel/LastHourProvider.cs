/*
 * Exposes a tree element's last-hour history from DataCache and manages the server subscription
 * that feeds it. The constructor keys the cache by HistoryOneHour and the element key. The Changed
 * accessors subscribe or unsubscribe the connection and the cache in one step. History and
 * IsLoaded read whatever list is cached.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using System;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// An empty type whose only role here is to tag the cache key, separating hour history from
	/// other cached data of the same node.
	/// </summary>
	public class HistoryOneHour : System.Collections.ArrayList
	{
	}
	
    public class LastHourProvider : ProviderBase
    {
        #region inner
        public LastHourProvider(ITreeElement treeElement)
        {
            // The cast throws InvalidCastException if the element is not a TreeElement.
            this.nodeKey = ((TreeElement)treeElement).key.ToString();
            this.cacheKey = new CacheKey(typeof(HistoryOneHour), this.nodeKey);
        }

        /// <summary>
        /// A static request that makes the server push last-hour history. It sends no arguments and
        /// reads no cache entry.
        /// </summary>
        public static void PushAll(string server)
        {
            ServerCommand cmd = new ServerCommand();
            cmd.Command = ServerCommandType.SendToConnection;
            cmd.Request = ConnectionRequestType.LastHourHistory;
            cmd.ArgList = null;
            DataModelSubsystem.ConnectionService.SendCommand(server, cmd);
        }
        
        public System.Collections.ArrayList History
        {
            get
            {
                System.Collections.ArrayList a = DataCache.Get(cacheKey) as System.Collections.ArrayList;
                if (a != null)
                {
                    return a;
                }
                // The empty list returned when nothing is cached is not stored. Use IsLoaded to
                // learn whether data has arrived.
                return new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Adding a handler also subscribes this node to LastHourHistory and to cache updates.
        /// Removing one undoes both, so adds and removes must be paired.
        /// </summary>
        protected override event EventHandler Changed
        {
            add
            {
                this.changed += value;
                DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.LastHourHistory, new NodeKey(nodeKey));
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                this.changed -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.LastHourHistory, new NodeKey(nodeKey));
                DataCache.Unsubscribe(cacheKey, Updated);
            }
        }

        public override bool IsLoaded
        {
            get
            {
                return DataCache.Get(cacheKey) as System.Collections.ArrayList != null;
            }
        }
        #endregion
    }
}
