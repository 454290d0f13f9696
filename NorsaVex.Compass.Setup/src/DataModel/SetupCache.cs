using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using log4net;


using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.CommonDataModel;


namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Static cache for setup objects.
	/// Items are stored by the string representation of their CacheKey, and
	/// subscribers are notified when a new item is inserted, either by the
	/// item type of the key or by the key itself.
	/// </summary>
	public class SetupCache
	{
		/// <summary>
		/// The local dictionary is checked first; MemoryCache.Default is only a read fallback, and
		/// nothing in this class writes to it.
		/// </summary>
		static IDictionary<string, Object> cache = new Dictionary<string, Object>();
		static MemoryCache applicationCache = MemoryCache.Default;

		static Hashtable eventHandlers = new Hashtable();
		static Hashtable pendingsubscriberHandlers = new Hashtable();
		static Hashtable pendingUnsubscription = new Hashtable();
		static Hashtable pendingObjects = new Hashtable();

		/// <summary>
		/// This counts how deep handler notification is nested. While it is above zero, keyed
		/// subscribe and unsubscribe calls are queued, so no handler list is changed while it is
		/// being looped over.
		/// </summary>
		static int runawayHazard = 0;

		static bool busy = false;
		static object lockobject = new object();
		static ErrorHandler errorHandler = ErrorHandler.GetInstance();
		private static readonly ILog log = LogManager.GetLogger(typeof(SetupCache));

		/// <summary>
		/// Flushes the cache.
		/// </summary>
		public static void Flush()
		{
			lock (lockobject)
			{
				foreach (KeyValuePair<string, object> kv in cache.ToList())
				{
					cache.Remove(kv.Key);
				}
			}
		}

		/// <summary>
		/// Inserts the specified cache key.
		/// </summary>
		/// <param name="cacheKey">The cache key.</param>
		/// <param name="item">The item.</param>
		public static void Insert(CacheKey cacheKey, Object item)
		{
			lock (lockobject)
			{
				// A key with Timeout zero notifies subscribers on every insert; any other key
				// notifies only on its first insert. Contains also finds keys held in the
				// MemoryCache.
				bool isnew = !Contains(cacheKey) || cacheKey.Timeout == 0;

				cache[cacheKey.KeyAsString] = item;

				if (isnew)
					notifyHandlers(cacheKey);
			}
		}

		/// <summary>
		/// Removes the specified cache key.
		/// </summary>
		/// <param name="cacheKey">The cache key.</param>
		public static void Remove(CacheKey cacheKey)
		{
			lock (lockobject)
			{
				cache.Remove(cacheKey.KeyAsString);
			}
		}

		/// <summary>
		/// Gets the specified cache key.
		/// </summary>
		/// <param name="cacheKey">The cache key.</param>
		/// <returns></returns>
		public static Object Get(CacheKey cacheKey)
		{
			lock (lockobject)
			{
				string sKey = cacheKey.KeyAsString;
				Object ret = null;
				if (cache.ContainsKey(sKey))
				{
					ret = cache[sKey];
				}
				else
				{
					ret = applicationCache.Get(sKey);
				}

				return ret;
			}
		}

		public static bool Contains(CacheKey cacheKey)
		{
			lock (lockobject)
			{
				// Null values count as absent, so inserting null is always treated as new.
				return Get(cacheKey) != null;
			}
		}

		/// <summary>
		/// Subscribes the specified cache key.
		/// </summary>
		/// <param name="cacheKey">The cache key.</param>
		/// <param name="handler">The handler.</param>
		public static void Subscribe(CacheKey cacheKey, DelegateForCacheKey handler)
		{
			lock (lockobject)
			{
				string sKey = cacheKey.KeyAsString;
				// Queued subscriptions are keyed by handler, so the same handler queued twice
				// during one notification throws.
				if (runawayHazard < 1)
					subscribe(sKey, handler, eventHandlers);
				else
					pendingsubscriberHandlers.Add(handler, sKey);
			}
		}

		/// <summary>
		/// Subscribes for events on stuff that are NOT CacheKeys
		/// </summary>
		/// <param name="type">The type whose name is used as key</param>
		/// <param name="handler">An eventhandler to catch the message</param>
		public static void Subscribe(Type type, DelegateForCacheKey handler)
		{
			lock (lockobject)
			{
				// Type subscriptions are never queued, so calling this from inside a handler
				// changes the list being looped over.
				string sKey = type.ToString();
				subscribe(sKey, handler, eventHandlers);
			}
		}

		/// <summary>
		/// Unsubscribes the specified cache key.
		/// </summary>
		/// <param name="cacheKey">The cache key.</param>
		/// <param name="removeThisHandler">The remove this handler.</param>
		public static void Unsubscribe(CacheKey cacheKey, DelegateForCacheKey removeThisHandler)
		{
			lock (lockobject)
			{
				string sKey = cacheKey.KeyAsString;

				if (runawayHazard < 1)
					unsubscribe(sKey, removeThisHandler, eventHandlers);
				else
					pendingUnsubscription.Add(removeThisHandler, sKey);
			}
		}

		public static void Unsubscribe(Type type, DelegateForCacheKey removeThisHandler)
		{
			lock (lockobject)
			{
				string sKey = type.ToString();
				unsubscribe(sKey, removeThisHandler, eventHandlers);
			}
		}

		/// <summary>
		/// Subscribes the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="handler">The handler.</param>
		/// <param name="handlerTable">The handler table.</param>
		static void subscribe(string key, DelegateForCacheKey handler, Hashtable handlerTable)
		{
			var _val = handlerTable[key] as ArrayList;
			if (_val == null)
			{
				ArrayList handlers = new ArrayList();
				handlers.Add(handler);

				handlerTable[key] = handlers;
			}
			else
				_val.Add(handler);
		}

		/// <summary>
		/// Unsubscribes the specified key (and attendant handler).
		/// </summary>
		/// <param name="key">The key. Stored internally as a plain ol' string</param>
		/// <param name="removeThisHandler">The delegate that eats the message send by the EventHandler</param>
		/// <param name="handlerTable">An unsorted list of delegates and their names.</param>
		static void unsubscribe(string key, DelegateForCacheKey removeThisHandler, Hashtable handlerTable)
		{
			ArrayList _handlers = handlerTable[key] as ArrayList;
			if (_handlers == null)
				log.Error("Unable to unsubscribe. CacheKey " + key + " not found.");
			else if (_handlers.Count == 1)
			{
				_handlers.Clear();
				handlerTable.Remove(key);
			}
			else
				_handlers.Remove(removeThisHandler);
		}

		/// <summary>
		/// "RemovalCallback" function for the cache.
		/// This is triggered when an item is removed.
		/// </summary>
		/// <param name="why">The removal arguments.</param>
		static void itemRemoved(CacheEntryRemovedArguments why)
		{
			// Notifies subscribers when an item leaves the application cache.
			notifyHandlers(new CacheKey(why.CacheItem.Key));
		}


		static void notifyHandlers(CacheKey cacheKey)
		{
			// First notify all handlers interested in the Type of the CacheKey ItemType
			notifyHandlers(cacheKey, cacheKey.ItemTypeString, eventHandlers);

			// Next notify all handlers interested in the string representation of the CacheKey.
			notifyHandlers(cacheKey, cacheKey.KeyAsString, eventHandlers);
		}

		/// <summary>
		/// Notifies the handlers.
		/// </summary>
		/// <param name="cacheKey">The cache key.</param>
		/// <param name="key">The key.</param>
		/// <param name="handlerTable">The handler table.</param>
		static void notifyHandlers(CacheKey cacheKey, string key, Hashtable handlerTable)
		{
			ArrayList handlers = handlerTable[key] as ArrayList;
			if (handlers != null)
			{
				runawayHazard++;
				try
				{
					foreach (DelegateForCacheKey handler in handlers)
					{
						handler(cacheKey);
					}
				}
				catch (Exception x)
				{
					// One failing handler stops the rest of that list from being called; the
					// exception is logged, not passed on.
					errorHandler.Debug("Generel Setup Provider Exception", x);
				}
				runawayHazard--;
			}
			// Queued subscribe and unsubscribe calls are applied only once the outermost
			// notification has finished.
			if (pendingsubscriberHandlers.Count > 0 && runawayHazard < 1)
			{
				foreach (DelegateForCacheKey handler in pendingsubscriberHandlers.Keys)
					subscribe(pendingsubscriberHandlers[handler] as string, handler, eventHandlers);

				pendingsubscriberHandlers.Clear();
			}
			if (pendingUnsubscription.Count > 0 && runawayHazard < 1)
			{
				foreach (DelegateForCacheKey handler in pendingUnsubscription.Keys)
					unsubscribe(pendingUnsubscription[handler] as string, handler, eventHandlers);

				pendingUnsubscription.Clear();
			}
		}


		/// <summary>
		/// Removes every key containing the server, or the server and database, between dividers,
		/// together with subscriptions registered under those exact keys.
		/// </summary>
		public static void Flush(NodeKey key)
		{
			if (key.IsServer)
			{
				flush(CacheKey.Divider + key.Server + NodeKey.Separator);
			}
			else
			{
				flush(CacheKey.Divider + key.Server + NodeKey.Separator + key.Database + NodeKey.Separator);
			}
		}

		/// <summary>
		/// Flushes the specified toremove.
		/// </summary>
		/// <param name="toremove">The toremove.</param>
		static void flush(string toremove)
		{
			// The dictionary is copied to a list first, because entries cannot be removed while it
			// is being looped over; the shared lock is held throughout.
			lock (lockobject)
			{
				foreach (KeyValuePair<string, object> kv in cache.ToList())
				{
					string key = kv.Key;
					if (key.IndexOf(toremove) != -1)
					{
						if (eventHandlers[key] != null)
							eventHandlers.Remove(key);

						cache.Remove(key);
					}
				}
			}
		}
	}
}
