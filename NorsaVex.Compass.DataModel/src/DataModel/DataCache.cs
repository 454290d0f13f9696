/*
 * Static store over MemoryCache.Default. Entries are indexed by CacheKey.KeyAsString, and a
 * handler table maps either a full key string or a bare type name to a list of callbacks. Insert
 * stores an item and then notifies both the handlers for that exact key and those for its item
 * type. While handlers run, runawayHazard is above zero. Subscribe and Unsubscribe calls made in
 * that time are queued in the pending tables. They are applied once the outermost notification has
 * finished. Flush and Cleanup remove every cache key that contains a given substring, along with
 * the exact-key handler lists for those keys.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.Caching;
using log4net;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.DataModel
{
	public class DataCache
	{
        private static readonly ILog log = LogManager.GetLogger(typeof(DataCache));

        /// <summary>
        /// MemoryCache.Default is shared across the process, so any other user of the default cache
        /// sees the same entries.
        /// </summary>
        private static MemoryCache Cache = MemoryCache.Default;
        /// <summary>
        /// Maps a key string or a type name to an ArrayList of DelegateForCacheKey handlers.
        /// </summary>
        private static Hashtable eventHandlers = new Hashtable();
        /// <summary>
        /// Keyed by handler with its key string as value, so one handler can have only one queued
        /// subscription at a time.
        /// </summary>
        private static Hashtable pendingsubscriberHandlers = new Hashtable();
        /// <summary>
        /// Keyed by handler with an ArrayList of key strings, so one handler can queue several
        /// unsubscriptions.
        /// </summary>
        private static Hashtable pendingUnsubscription = new Hashtable();
        /// <summary>
        /// Depth of nested notifications; queuing happens whenever it is 1 or more.
        /// </summary>
        private static int runawayHazard = 0;
        
        public static void Insert(CacheKey cacheKey, object item)
        {
            bool isInCache = DataCache.Contains(cacheKey);

            // With Timeout fixed at 0 this is always true; a nonzero timeout would notify only
            // when the key was not already cached.
            Boolean notify = (cacheKey.Timeout == 0) || (!isInCache);

            if (cacheKey.Timeout == 0)
            {
                // No expiration is set; the removal callback only writes a debug log line.
                Cache.Set(cacheKey.KeyAsString, item, new CacheItemPolicy { RemovedCallback = new CacheEntryRemovedCallback(ItemRemoved) });
            }

            else
            {
                Cache.Set(cacheKey.KeyAsString, item, new CacheItemPolicy { RemovedCallback = new CacheEntryRemovedCallback(ItemRemoved), AbsoluteExpiration = DateTime.Now.AddSeconds(cacheKey.Timeout) });
            }
            
            if (notify)
            {
                notifyHandlers(cacheKey);
            }
        }

        public static void Remove(CacheKey cacheKey)
        {
            // No handler is told about this removal; use RemoveAndNotify when subscribers must
            // react.
            Cache.Remove(cacheKey.KeyAsString);
        }

        public static void RemoveAndNotify(CacheKey cacheKey)
        {
            Cache.Remove(cacheKey.KeyAsString);
            
            // Handlers run after the entry is gone, so a Get inside them returns null.
            notifyHandlers(cacheKey);
        }

        public static void Flush(NodeKey key)
        {
            string toremove = String.Empty;
            // A root key removes everything containing "/" plus the server name; any other key
            // removes everything containing "/" plus the database plus "/".
            if (key.IsRoot)
            {
                toremove = "/" + key.Server;
            }

            else
            {
                toremove = "/" + key.Database + "/";
            }

            flush(toremove);
        }

        public static void Cleanup(Type type)
        {
            // Appending '*' matches the "type*" part of KeyAsString, so all entries of that type
            // go. Handlers subscribed by bare type name are kept because those table keys lack the
            // '*'.
            flush(type.ToString() + "*");
        }

        private static void flush(string toremove)
        {
            // The key list is copied first so removing entries does not change the collection
            // being enumerated.
            foreach (string key in Cache.Select(key => key.Key).ToList())
            {
                if (key.IndexOf(toremove) != -1)
                {
                    // Only handlers registered on the removed exact key are dropped.
                    if (eventHandlers[key] != null)
                    {
                        eventHandlers.Remove(key);
                    }

                    Cache.Remove(key);
                }
            }
        }
    
        public static object Get(CacheKey cacheKey)
		{
            string key = cacheKey.KeyAsString;
                         
            return Cache.Get(key);
		}

        public static bool Contains(CacheKey cacheKey)
        {
            // MemoryCache cannot hold a null value, so a null from Get means the key is absent or
            // expired.
            return Get(cacheKey) != null;
        }

        public static void Subscribe(CacheKey cacheKey, DelegateForCacheKey handler)
        {
            string key = cacheKey.KeyAsString;

            if (runawayHazard < 1)
            {
                subscribe(key, handler, eventHandlers);
            }

            // Breaks infinite loops
            else
            {
                // A handler already queued is ignored even if it is queued with a different key,
                // so only its first pending key is applied.
                if (pendingsubscriberHandlers.Contains(handler) == false)
                {
                    pendingsubscriberHandlers.Add(handler, key);
                }
            }
        }

        /// <summary>
        /// Type subscriptions are queued like key subscriptions while a notification is
        /// running.
        /// </summary>
        public static void Subscribe(Type type, DelegateForCacheKey handler)
        {
            string key = type.ToString();

            if (runawayHazard < 1)
            {
                subscribe(key, handler, eventHandlers);
            }

            // Breaks infinite loops
            else
            {
                if (pendingsubscriberHandlers.Contains(handler) == false)
                {
                    pendingsubscriberHandlers.Add(handler, key);
                }
            }
        }

        public static void Unsubscribe(CacheKey cacheKey, DelegateForCacheKey removeThisHandler)
        {
            string key = cacheKey.KeyAsString;

            if (runawayHazard < 1)
            {
                unsubscribe(key, removeThisHandler, eventHandlers);
            }

            // Breaks infinite loops
            else
            {
                // Each queued unsubscription adds the key to that handler's list, so every key
                // asked for is removed later.
                ArrayList keys = pendingUnsubscription[removeThisHandler] as ArrayList;
                if (keys == null)
                {
                    keys = new ArrayList();
                    pendingUnsubscription.Add(removeThisHandler, keys);
                }
                keys.Add(key);
                
            }
        }

        public static void Unsubscribe(Type type, DelegateForCacheKey removeThisHandler)
        {
            string key = type.ToString();

            if (runawayHazard < 1)
            {
                unsubscribe(key, removeThisHandler, eventHandlers);
            }

            // Breaks infinite loops
            else
            {
                ArrayList keys = pendingUnsubscription[removeThisHandler] as ArrayList;
                if (keys == null)
                {
                    keys = new ArrayList();
                    pendingUnsubscription.Add(removeThisHandler, keys);
                }
                keys.Add(key);
                
            }
        }

        /// <summary>
        /// Duplicates are not checked, so subscribing the same handler twice makes it run twice per
        /// notification.
        /// </summary>
        private static void subscribe(string key, DelegateForCacheKey handler, Hashtable handlerTable)
        {
            ArrayList handlerlist = handlerTable[key] as ArrayList;
            if (handlerlist == null)
            {
                ArrayList newlist = new ArrayList();
                newlist.Add(handler);
                handlerTable[key] = newlist;
            }

            else handlerlist.Add(handler);
        }

        /// <summary>
        /// When the handler asked for is the last one left, the whole list is dropped.
        /// </summary>
        private static void unsubscribe(string key, DelegateForCacheKey removeThisHandler, Hashtable handlerTable)
        {
            ArrayList handlerlist = handlerTable[key] as ArrayList;
            if (handlerlist != null)
            {
                // Remove the last one
                if (handlerlist.Count == 1 && handlerlist.Contains(removeThisHandler))
                {
                    handlerlist.Clear();
                    handlerTable.Remove(key);
                }

                else
                {
                    // ArrayList.Remove drops only the first match, and does nothing when the
                    // handler is absent.
                    handlerlist.Remove(removeThisHandler);
                }
            }
        }

        private static void ItemRemoved(CacheEntryRemovedArguments why)
        {
            log.Debug(String.Format("Event for '{0}' Reason {1}", why.CacheItem.Key, why.RemovedReason));
        }

        private static void notifyHandlers(CacheKey cacheKey)
        {
            // Exact-key handlers run before type-name handlers; a handler subscribed both ways is
            // called twice.
            notifyHandlers(cacheKey, cacheKey.KeyAsString, eventHandlers);
            notifyHandlers(cacheKey, cacheKey.ItemTypeString, eventHandlers);
        }

        private static void notifyHandlers(CacheKey cacheKey, string key, Hashtable handlerTable)
        {
            ArrayList handlerlist = handlerTable[key] as ArrayList;
            if (handlerlist != null)
            {
                // Raised before the loop because a handler that subscribed directly would change
                // this list while foreach enumerates it, and the enumeration would throw.
                runawayHazard++;
                // A handler that fails is logged, and the handlers after it are still told.
                foreach (DelegateForCacheKey handler in handlerlist)
                {
                    try
                    {
                        handler(cacheKey);
                    }
                    catch(Exception e)
                    {
                        // Only the message is logged; the exception does not reach the caller of
                        // Insert.
                        log.Warn("************" + e.Message);
                    }
                }
                
                runawayHazard--;
            }

            // A handler subscribed in a message handler (breaking hazard)
            if ((pendingsubscriberHandlers.Count > 0) && (runawayHazard < 1))
            {
                foreach (DelegateForCacheKey handler in pendingsubscriberHandlers.Keys)
                {
                    DataCache.subscribe(pendingsubscriberHandlers[handler] as string, handler, eventHandlers);
                }

                pendingsubscriberHandlers.Clear();
            }

            // A handler unsubscribed in a message handler (breaking hazard)
            if ((pendingUnsubscription.Count > 0) && (runawayHazard < 1))
            {
                foreach (DelegateForCacheKey handler in pendingUnsubscription.Keys)
                {
                    foreach (string pendingKey in (ArrayList)pendingUnsubscription[handler])
                    {
                        DataCache.unsubscribe(pendingKey, handler, eventHandlers);
                    }
                }

                pendingUnsubscription.Clear();
            }
        }
	}
}
