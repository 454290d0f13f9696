using System;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass
{
    /// <summary>
    /// DataCache Wrapper.
    /// </summary>
    public class DataCacheWrapper : IPluginService, IDataCacheWrapper
    {
        #region IDataCacheWrapper Members

        /// <summary>
        /// Insert a data into the Data Cache in the plugin system
        /// </summary>
        /// <param name="cacheKey">Cachekey</param>
        /// <param name="item">object to save</param>
        public void Insert(CacheKey cacheKey, object item)
        {
            // Every member forwards to the single static DataCollector cache, so all plugins that
            // use this wrapper share the same entries and subscriptions.
            DataCollector.DataCollector.DataCache.Insert(cacheKey, item);
        }

        /// <summary>
        /// Remove a data from the Data Cache in the plugin system
        /// </summary>
        /// <param name="cacheKey">cachekey to remove</param>
        public void Remove(CacheKey cacheKey)
        {
            DataCollector.DataCollector.DataCache.Remove(cacheKey);
        }

        /// <summary>
        /// Remove a data from the Data Cache in the plugin system and raise a notification
        /// </summary>
        /// <param name="cacheKey">cachekey to remove</param>
        public void RemoveAndNotify(CacheKey cacheKey)
        {
            DataCollector.DataCollector.DataCache.RemoveAndNotify(cacheKey);
        }

        /// <summary>
        /// Flushes the given node from cache.
        /// </summary>
        /// <param name="key">NodeKey</param>
        public void Flush(NodeKey key)
        {
            DataCollector.DataCollector.DataCache.Flush(key);
        }

        /// <summary>
        /// Remove all cachekeys of type T from cache
        /// </summary>
        /// <param name="type">cachekey type</param>
        public void Cleanup(Type type)
        {
            DataCollector.DataCollector.DataCache.Cleanup(type);
        }

        /// <summary>
        /// Get a object from Data Cache
        /// </summary>
        /// <param name="cacheKey">Cachkey that belongs to the Object, type and id</param>
        /// <returns>Object, null if not exist</returns>
        public object Get(CacheKey cacheKey)
        {
            return DataCollector.DataCollector.DataCache.Get(cacheKey);
        }

        /// <summary>
        /// True if exist into the DataCache
        /// </summary>
        /// <param name="cacheKey">cachekey to search</param>
        /// <returns>Tru if the cachekey is on DataCache otherwise false</returns>
        public bool Contains(CacheKey cacheKey)
        {
            return DataCollector.DataCollector.DataCache.Contains(cacheKey);
        }

        /// <summary>
        /// Subscribe to changes of the item with the given cache key.
        /// </summary>
        /// <param name="cacheKey">Cachekey</param>
        /// <param name="handler">Event Handler</param>
        public void Subscribe(CacheKey cacheKey, DelegateForCacheKey handler)
        {
            DataCollector.DataCollector.DataCache.Subscribe(cacheKey, handler);
        }

        /// <summary>
        /// Subscribe to changes of all items with the given type.
        /// </summary>
        /// <param name="type">type of changed cacheItem</param>
        /// <param name="handler">Event delegate</param>
        public void Subscribe(Type type, DelegateForCacheKey handler)
        {
            DataCollector.DataCollector.DataCache.Subscribe(type, handler);
        }

        /// <summary>
        /// UnSubscribe to changes of the item with the given cache key.
        /// </summary>
        /// <param name="cacheKey">Cachekey</param>
        /// <param name="handler">Event Handler</param>
        public void Unsubscribe(CacheKey cacheKey, DelegateForCacheKey handler)
        {
            DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, handler);
        }

        /// <summary>
        /// UnSubscribe to changes of all items with the given type.
        /// </summary>
        /// <param name="type">type of changed cacheItem</param>
        /// <param name="handler">Event delegate</param>
        public void Unsubscribe(Type type, DelegateForCacheKey handler)
        {
            DataCollector.DataCollector.DataCache.Unsubscribe(type, handler);
        }

        #endregion

        #region IPluginService Members

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        public string Name
        {
            // The full name of the interface is the service identity, so Name, Description and
            // ServiceType all return the same string.
            get { return typeof(IDataCacheWrapper).FullName; }
        }

        /// <summary>
        /// Gets the description of the service.
        /// </summary>
        public string Description
        {
            get { return this.Name; }
        }

        #endregion

        /// <summary>
        /// Service type
        /// </summary>
        public string ServiceType
        {
            get { return this.Name; }
        }

        #region IDataCacheWrapper3 Members

        /// <summary>
        /// Gets the type of the tree element by a given node key.
        /// </summary>
        /// <param name="nodeKey">The node key.</param>
        /// <returns></returns>
        public NodeType GetTypeOfTreeElement(NodeKey nodeKey)
        {
            // Tree elements are looked up under the IResourceSetupTreeElement type, whatever
            // concrete type the node has.
            ITreeElement tmp = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(IResourceSetupTreeElement),
                                                                                      nodeKey.ToString())) as
                               ITreeElement;

            // An entry that is missing or not an ITreeElement is reported as an argument error,
            // not as a null result.
            if (null != tmp)
            {
                return tmp.Type;
            }
            // Callers must catch ArgumentException for nodes that are not loaded as tree elements.
            throw new ArgumentException(string.Format("The given node key {0} does not belong to a tree element.",
                                                      nodeKey));
        }

        /// <summary>
        /// Inserts to the plot server given arguments under given class name and its nodeKey
        /// </summary>
        /// <param name="className">name of the class(SpecialDataCacheClasses enum)</param>
        /// <param name="nodeKey">nodekey of the cachekey(typeName)</param>
        /// <param name="arguments">necessary arguments for specific classes</param>
        public void InsertSpecial(SpecialDataCacheClasses className, NodeKey nodeKey, params object[] arguments)
        {
            // MeasurementPhysicalsEx is the only class handled; every other value is silently
            // ignored.
            if (className == SpecialDataCacheClasses.MeasurementPhysicalsEx)
            {
                CacheKey ck = new CacheKey(typeof(MeasurementPhysicalsEx), nodeKey.ToString());
                // arguments[0] must be present, or this throws; if it is not a NodeDetailsEx3, the
                // 'as' cast passes null to the constructor.
                MeasurementPhysicalsEx mp = new MeasurementPhysicalsEx(arguments[0] as NodeDetailsEx3, nodeKey.ToString(),
                                                                       GlobalSettings.SetupApplicationId);
                // Insert replaces any existing entry under the same key.
                DataCollector.DataCollector.DataCache.Insert(ck, mp);
            }
        }

        #endregion
    }
}
