/*
 * Serves the limits of one tree node from two data cache entries. One is the static entry under
 * the inherited cacheKey, the other a dynamic entry keyed by the IDynamicLimits type and the same
 * node key. Limit prefers the dynamic entry, then the static one, and otherwise returns an empty
 * handler. Attaching a Changed handler subscribes to the connection service for scalar or spectrum
 * limits and to both cache keys, so Updated runs when either entry changes; detaching undoes the
 * same three subscriptions.
 */
using System;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Commands;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.Compass.DataCollector.DataCollector.SpecialQuerry;
using NorsaVex.Compass.PlotProviders;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.PlotServer;

namespace NorsaVex.Compass.DataModel
{
    public class LimitProviderMixed : LimitsProvider
    {
        /// <summary>
        /// Second cache key, for dynamic limits, built once in the constructor from the inherited
        /// nodeKey.
        /// </summary>
        CacheKey dynamicCacheKey;

        /// <summary>
        /// True selects LimitsType.Spectrum for the base, false selects LimitsType.Statistic.
        /// </summary>
        public LimitProviderMixed(ITreeElement treeElement, bool spectrum)
            : base(treeElement, spectrum ? LimitsType.Spectrum : LimitsType.Statistic)
        {
            dynamicCacheKey = new CacheKey(typeof(IDynamicLimits), nodeKey);
        }

        public override ILimits Limit
        {
            get
            {
                var limit = DataCollector.DataCache.Get(cacheKey) as ILimits;
                var dynamicLimit = DataCollector.DataCache.Get(dynamicCacheKey) as ILimits;

                // Dynamic limits win over static ones; with neither cached, a handler over an
                // empty ScalarLimits array is returned, so callers never get null.
                return dynamicLimit ?? limit ?? new LimitsHandler(new ScalarLimits[0]);
            }
        }

        protected override event EventHandler Changed
        {
            add
            {
                base.changed += value;
                // The request type follows IsScalar, and remove picks it the same way so the
                // unsubscribe matches this subscribe.
                DataModelSubsystem.ConnectionService.Subscribe(IsScalar
                    ? ConnectionRequestType.ScalarLimits
                    : ConnectionRequestType.SpectrumLimits,
                    new NodeKey(nodeKey));
                DataCollector.DataCache.Subscribe(cacheKey, Updated);
                DataCollector.DataCache.Subscribe(dynamicCacheKey, Updated);
            }
            remove
            {
                base.changed -= value;
                DataModelSubsystem.ConnectionService.UnSubscribe(IsScalar
                    ? ConnectionRequestType.ScalarLimits
                    : ConnectionRequestType.SpectrumLimits,
                    new NodeKey(nodeKey));
                DataCollector.DataCache.Unsubscribe(cacheKey, Updated);
                DataCollector.DataCache.Unsubscribe(dynamicCacheKey, Updated);
            }
        }

        public override bool IsLoaded
        {
            get
            {
                // Either entry makes the node count as loaded; the dynamic one is tested as
                // IDynamicLimits here, while Limit reads it as ILimits.
                return DataCollector.DataCache.Get(cacheKey) is ILimits ||
                       DataCollector.DataCache.Get(dynamicCacheKey) is IDynamicLimits;
            }
        }
    }
}
