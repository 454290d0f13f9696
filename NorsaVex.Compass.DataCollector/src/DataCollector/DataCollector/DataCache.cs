using System;
using System.Collections;
using System.Linq;
using System.Runtime.Caching;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;

namespace NorsaVex.Compass.DataCollector.DataCollector
{
    public class DataCache
    {
        private enum LogLevel
        {
            Debug,
            Info,
            Warn,
            Error,
            Fatal
        }

        private static readonly MemoryCache Cache = MemoryCache.Default;
        private static readonly Hashtable EventHandlers = new Hashtable();
        private static readonly Hashtable PendingSubscriptions = new Hashtable();
		private static readonly Hashtable PendingUnsubscriptions = new Hashtable();
        private static readonly ILog log = LogManager.GetLogger(typeof(DataCache));
        [ThreadStatic]
        private static int runawayHazard;

        #region Drop/remove
        public static void Insert(CacheKey cacheKey, object item)
        {
            // Contains is checked before Set so the log line and the notify decision describe the
            // state the cache was in before this insert.
            bool replace = Contains(cacheKey);
            // Subscribers are told about every write of an item without timeout, but an item with
            // a timeout only when it is new, so refreshing it before expiry raises no event.
            bool doNotify = cacheKey.Timeout == 0 || !replace;
            if (replace)
            {
                LogMessage(LogLevel.Info, "Item replaced:  '" + cacheKey.KeyAsString + "'");
            }
            else
            {
                LogMessage(LogLevel.Info, "Item inserted:  '" + cacheKey.KeyAsString + "'");
            }
            // A Timeout of 0 means the entry stays until it is removed or flushed; any other value
            // is the lifetime in seconds from now.
            if (cacheKey.Timeout == 0)
            {
                Cache.Set(cacheKey.KeyAsString, item, new CacheItemPolicy() { RemovedCallback = ItemRemoved });
            }
            else
            {
                Cache.Set(cacheKey.KeyAsString, item, new CacheItemPolicy()
                {
                    RemovedCallback = ItemRemoved,
                    AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(cacheKey.Timeout)
                });
            }
            if (doNotify)
            {
                NotifyHandlers(cacheKey);
            }
        }

        public static void Remove(CacheKey cacheKey)
        {
            LogMessage(LogLevel.Info, "Item removed: '" + cacheKey.KeyAsString + "'");
            // No subscriber is told about this removal; use RemoveAndNotify when they must react.
            Cache.Remove(cacheKey.KeyAsString);
        }
        /// <summary>
        /// Remove, but inform others
        /// </summary>
        /// <param name="cacheKey"></param>
        public static void RemoveAndNotify(CacheKey cacheKey)
        {
            LogMessage(LogLevel.Info, "Item removed: '" + cacheKey.KeyAsString + "'");
            Cache.Remove(cacheKey.KeyAsString);
            NotifyHandlers(cacheKey); // Inform subscribers
        }

        /// <summary>
        /// Builds a substring from the optional type name, the divider and the node path, and flush
        /// drops every key that contains it. A server key matches all its databases, a database key
        /// only that database.
        /// </summary>
        public static void Flush(NodeKey key, Type type = null)
        {
            string toremove = string.Empty;

            if (type != null)
            {
                toremove = type.ToString();
            }

            if (key.IsServer)
            {
                // Without a type the pattern starts with the divider, so items of every type under
                // this server match.
                toremove = toremove + CacheKey.Divider + key.Server + NodeKey.Separator;
            }
            else
            {
                toremove = toremove + CacheKey.Divider + key.Server + NodeKey.Separator + key.Database + NodeKey.Separator;
            }

            LogMessage(LogLevel.Info, "Flushing key: " + toremove);
            flush(toremove);
        }

        public static void Cleanup(Type type)
        {
            // The trailing divider keeps a type name from matching a longer type name that begins
            // with the same text.
            string toremove = type.ToString() + CacheKey.Divider;
            LogMessage(LogLevel.Info, "Flushing type: '" + toremove + "'");
            flush(toremove);
        }

        /// <summary>
        /// Matching is by substring anywhere in the key, not by prefix, so a pattern also matches
        /// keys that merely contain it.
        /// </summary>
        private static void flush(string toremove)
        {
            // Se http://stackoverflow.com//27871109/how-to-remove-all-items-from-the-cache
            var cachekeys = Cache.Select(key => key.Key).ToList(); // trick to enable remove() inside loop
            foreach (var item in cachekeys)
            {
                if (item.IndexOf(toremove) != -1)
                {
                    // Handlers registered on the exact item key are dropped with the item;
                    // handlers registered on a type key stay.
                    if (EventHandlers[item] != null)
                    {
                        EventHandlers.Remove(item);
                    }
                    LogMessage(LogLevel.Debug, "Item flushed: '" + item + "'");
                    Cache.Remove(item);
                }
            }
        }

        #endregion

        #region Querry presence and retrieve
        /// <summary>
        /// Retreive object from cache
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        public static object Get(CacheKey cacheKey)
        {
            string key = cacheKey.KeyAsString;

            return Cache.Get(key);
        }

        /// <summary>
        /// Check if item is in cache
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        public static bool Contains(CacheKey cacheKey)
        {
            // A stored null cannot be told apart from a missing entry, so both count as absent.
            return Get(cacheKey) != null;
        }
        #endregion

        #region Events

        #region Subscriptions
        /// <summary>
        /// Used to subscribe on an item or timeout.
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <param name="handler"></param>
        public static void Subscribe(CacheKey cacheKey, DelegateForCacheKey handler)
        {
            string key = cacheKey.KeyAsString;
            // While handlers are being invoked on this thread, runawayHazard is above zero; a
            // subscription made then is parked and added once the outermost notification has
            // finished or another thread notifies, so a handler cannot grow the list it is part of.
            if (runawayHazard < 1)
            {
                Subscribe(key, handler, EventHandlers);
            }
            else
            {
				// delay subscription to handle potential runaway (if the handler triggers an Event-update itself).
                lock (PendingSubscriptions.SyncRoot)
                {
                    if (!PendingSubscriptions.Contains(handler))
                    {
                        PendingSubscriptions.Add(handler, key);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribe for changes in cache as a result of notification to Cache
        /// </summary>
        /// <param name="type"></param>
        /// <param name="handler"></param>
        public static void Subscribe(Type type, DelegateForCacheKey handler)
        {
            // Type subscriptions are always added at once, even during a notification, because
            // handlers are invoked from a copied array.
            string key = type.ToString();
            Subscribe(key, handler, EventHandlers);
        }
        #endregion
        #region Unsubscriptions

        /// <summary>
        /// Used to unsubscribe on an item or timeout.
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <param name="handler"></param>
        public static void Unsubscribe(CacheKey cacheKey, DelegateForCacheKey handler)
        {
            string key = cacheKey.KeyAsString;
            if (runawayHazard < 1)
            {
                Unsubscribe(key, handler, EventHandlers);
            }
            else
            {
                ParkUnsubscription(key, handler);
            }
        }
        /// <summary>
        /// Unsubscribe for changes in cache as a result of notification to Cache
        /// </summary>
        /// <param name="type"></param>
        /// <param name="handler"></param>
        public static void Unsubscribe(Type type, DelegateForCacheKey handler)
        {
            string key = type.ToString();
            if (runawayHazard < 1)
            {
                Unsubscribe(key, handler, EventHandlers);
            }
            else
            {
                ParkUnsubscription(key, handler);
            }
        }

        /// <summary>
        /// Parks an unsubscription like a subscription; it is applied after the outermost
        /// notification ends. Every key a handler leaves is kept.
        /// </summary>
        private static void ParkUnsubscription(string key, DelegateForCacheKey handler)
        {
            var keys = PendingUnsubscriptions[handler] as ArrayList;
            if (keys == null)
            {
                keys = new ArrayList();
                PendingUnsubscriptions.Add(handler, keys);
            }
            keys.Add(key);
        }
        #endregion
        public static void Notify(CacheKey cacheKey)
        {
            NotifyHandlers(cacheKey);
        }

        private static void Subscribe(string key, DelegateForCacheKey handler, Hashtable handlerTable)
        {
            // An empty or null key is ignored, so such a subscription never receives events.
            if (string.IsNullOrEmpty(key))
            {
                LogMessage(LogLevel.Debug, "Cancel handler subscription. Key is NULL.");
                return;
            }
            // The same handler may be added more than once and is then invoked once per entry.
            var handlers = handlerTable[key] as ArrayList;
            if (handlers == null)
            {
                var al = new ArrayList { handler };
                handlerTable[key] = al;
            }
            else
            {
                handlers.Add(handler);
            }
        }

        private static void Unsubscribe(string key, DelegateForCacheKey removeThisHandler, Hashtable handlerTable)
        {
            var handlers = handlerTable[key] as ArrayList;
            if (handlers != null)
            {
                // When the handler passed is the only one left, the whole list is dropped.
                if (handlers.Count == 1 && handlers.Contains(removeThisHandler))
                {
                    handlers.Clear(); // the ArrayList
                    handlerTable.Remove(key); 
                }
                else
                {
                    handlers.Remove(removeThisHandler);
                }
            }
        }

        private static void ItemRemoved(CacheEntryRemovedArguments why)
        {
            LogMessage(LogLevel.Debug, string.Format("Event for '{0}' Reason {1}", why.CacheItem.Key, why.RemovedReason));
        }

        /// <summary>
        /// Notify Reevaluate with Node key and ClassType identifiers
        /// </summary>
        /// <param name="cacheKey"></param>
        private static void NotifyHandlers(CacheKey cacheKey)
        {
            // Both the item key and its type key are notified, so per-item and per-type
            // subscribers each get the same CacheKey.
            // Changes parked by another thread's notification are applied first, so a subscriber
            // waiting for this item hears of it.
            ApplyPendingChanges();
            NotifyHandlers(cacheKey, cacheKey.KeyAsString, EventHandlers);
            NotifyHandlers(cacheKey, cacheKey.ItemType.ToString(), EventHandlers);
        }

        private static void NotifyHandlers(CacheKey cacheKey, string key, Hashtable handlerTable)
        {
            var handlers = handlerTable[key] as ArrayList;
            if (handlers != null)
            {
                // Counts nesting depth; a handler that inserts or notifies re-enters here with a
                // higher count.
                runawayHazard++;
                // Invoking from an array copy keeps the loop valid if a handler changes this
                // list. A handler that fails is logged, and the handlers after it are still told.
                foreach (var hand in handlers.ToArray())
                {
                    try
                    {
                        (hand as DelegateForCacheKey)?.Invoke(cacheKey);
                    }
                    catch (Exception exc)
                    {
                        LogMessage(LogLevel.Warn, "************" + exc.Message);
                    }
                }
                // The count is lowered after the loop, so it returns to its old value whether a
                // handler fails or not.
                runawayHazard--;
            }
            ApplyPendingChanges();
        }

        private static void ApplyPendingChanges()
        {
            // Parked changes are applied only when no notification is still running on this thread, and
            // subscriptions before unsubscriptions, so a handler that subscribes then unsubscribes
            // in one pass ends up removed.
            if (PendingSubscriptions.Count > 0 && runawayHazard < 1)
            {
                lock (PendingSubscriptions.SyncRoot)
                {
                    foreach (var pendingHandler in PendingSubscriptions.Keys.Cast<DelegateForCacheKey>().ToList())
                    {
                        Subscribe(PendingSubscriptions[pendingHandler] as string, pendingHandler, EventHandlers);
                    }
                    PendingSubscriptions.Clear();
                }
            }
            if (PendingUnsubscriptions.Count > 0 && runawayHazard < 1)
            {
                lock (PendingUnsubscriptions.SyncRoot)
                {
                    foreach (var pendingHandler in PendingUnsubscriptions.Keys.Cast<DelegateForCacheKey>().ToList())
                    {
                        foreach (string pendingKey in (ArrayList)PendingUnsubscriptions[pendingHandler])
                        {
                            Unsubscribe(pendingKey, pendingHandler, EventHandlers);
                        }
                    }
                    PendingUnsubscriptions.Clear();
                }
            }
        }

        #endregion

        #region Logging


        private static void LogMessage(LogLevel level, string mess)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    log.Debug(mess);
                    break;
                case LogLevel.Info:
                    log.Info(mess);
                    break;
                case LogLevel.Warn:
                    log.Warn(mess);
                    break;
                case LogLevel.Error:
                    log.Error(mess);
                    break;
                case LogLevel.Fatal:
                    log.Fatal(mess);
                    break;
            }
        }

        #endregion
    }
}
