/*
 * Exposes a tree element's last-day history, which is kept in DataCache, together with the server
 * subscription that fills it. The constructor derives the cache key from the element key. The
 * Changed accessors start and stop the server subscription and the cache notification together.
 * History and IsLoaded only read the cached list.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;

namespace NorsaVex.Compass.DataModel
{
	/// <summary>
	/// An empty subclass that serves as the type part of the cache key, so that day history is kept
	/// apart from other entries for the same node.
	/// </summary>
	public class HistoryOneDay : System.Collections.ArrayList
	{
	}
	
    public class LastDayProvider : ProviderBase
    {
        #region inner
        public LastDayProvider(ITreeElement treeElement)
        {
            // The cast throws InvalidCastException for any ITreeElement that is not a TreeElement.
            this.nodeKey = ((TreeElement)treeElement).key.ToString();
            this.cacheKey = new CacheKey(typeof(HistoryOneDay), this.nodeKey);
        }
        /// <summary>
        /// Asks the server to send last-day history, with no arguments. It needs no instance and
        /// does not touch the cache.
        /// </summary>
        public static void PushAll(string server)
        {
            ServerCommand cmd = new ServerCommand();
            cmd.Command = ServerCommandType.SendToConnection;
            cmd.Request = ConnectionRequestType.LastDayHistory;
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
                // A new empty list that is not stored, so only IsLoaded tells a missing history
                // apart from an empty one.
                return new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Each add and each remove calls both the connection service and DataCache, so handlers
        /// must be removed as often as they were added to release the subscriptions.
        /// </summary>
        protected override event EventHandler Changed
        {
            add
            {
                this.changed += value;
                DataModelSubsystem.ConnectionService.Subscribe(ConnectionRequestType.LastDayHistory, new NodeKey(nodeKey));
                DataCache.Subscribe(cacheKey, Updated);
            }
            remove
            {
                this.changed -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(ConnectionRequestType.LastDayHistory, new NodeKey(nodeKey));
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
