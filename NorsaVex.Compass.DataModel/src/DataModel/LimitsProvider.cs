/*
 * Gives a tree element access to its limits, which a shared limits pusher fetches into DataCache
 * under an ILimits-typed key. Attaching a Changed handler registers the node with the pusher as
 * scalar or spectrum and subscribes to the cache entry; detaching undoes both. ForceUpdate asks
 * the pusher to fetch at once when nothing is cached yet.
 */
using System;
using System.Windows.Forms;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.PlotServer;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataModel
{
    public class LimitsProvider : ProviderBase
    {
		protected ITreeElement treeElement;
		protected NodeKey key;
        protected string database;
        protected bool spectrumlimit = false;

        /// <summary>
        /// Casts to TreeElement, so any other ITreeElement implementation throws
        /// InvalidCastException here.
        /// </summary>
        public LimitsProvider(ITreeElement treeElement, bool spectrum)
        {
            this.treeElement = treeElement;
            key = ((TreeElement)treeElement).key;
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof(ILimits), nodeKey);
            database = ((TreeElement)treeElement).key.Database;
            spectrumlimit = spectrum;
        }
        public static void PushAll()
        {
            CompassData.GetCompassData().Tree.limitsPusher.Push();
        }
 
       /// <summary>
       /// When nothing is cached, measurement nodes request scalar or spectrum limits depending on
       /// IsScalar, and other nodes request dummy limits. When limits are already cached,
       /// subscribers are notified instead of refetching.
       /// </summary>
       public void ForceUpdate()
        {
            if (!IsLoaded)
            {
                if (key.IsMeasurementNode)
                {
                    if (IsScalar)
                        CompassData.GetCompassData().Tree.limitsPusher.ForceScalarLimitsUpdate(nodeKey);
                    else
                        CompassData.GetCompassData().Tree.limitsPusher.ForceSpectrumLimitsUpdate(nodeKey);
                }
                else
                    CompassData.GetCompassData().Tree.limitsPusher.ForceDummyLimitsUpdate(nodeKey);
            }
            else
                Notify();
        }

        /// <summary>
        /// Never returns null: with nothing cached, it returns a handler over an empty ScalarLimits
        /// array.
        /// </summary>
        public virtual ILimits Limit
        {
            get
            {
                 ILimits handler = DataCache.Get(cacheKey) as ILimits;
                 return handler == null ?
                     new LimitsHandler(new ScalarLimits[0] { }) //no limits
                     : handler;
            }
        }
       

        protected override event System.EventHandler Changed
        {
            add
            {
                changed += value;
                // The kind is decided when the handler is attached. Only the registration call
                // passes the database name; unregistering uses the key alone.
                if (IsScalar)
                    CompassData.GetCompassData().Tree.limitsPusher.RegisterScalarUpdate(nodeKey, database);
                else
                    CompassData.GetCompassData().Tree.limitsPusher.RegisterSpectrumUpdate(nodeKey, database);
                DataCache.Subscribe(cacheKey, new DelegateForCacheKey(this.Updated));
            }
            remove
            {
                changed -= value;
                CompassData.GetCompassData().Tree.limitsPusher.UnregisterUpdate(nodeKey);
                DataCache.Unsubscribe(cacheKey, new DelegateForCacheKey(this.Updated));
            }
        }

        public bool IsScalar
        {
            get {
                // Correlation measurements count as non-scalar whatever the constructor flag says.
                // Until the element loads, only the flag decides.
                if (treeElement.IsLoaded && treeElement.Id.Measurement.Type.IsCorrelation)
                    return false;
                else
                    return ! spectrumlimit;
             }
        }
        public override bool IsLoaded
        {
            get
            {
                return DataCache.Get(cacheKey) is ILimits;
            }
        }
    }
}
