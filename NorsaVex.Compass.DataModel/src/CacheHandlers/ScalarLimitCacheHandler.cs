/*
 * Caches scalar limit results. Convert pairs each returned ScalarLimits with the request string at
 * the same index, wraps it alone in a LimitsHandler, and stores that handler under both an ILimits
 * key and a ScalarLimits key.
 */
using System;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.CacheHandlers
{
    public class ScalarLimitCacheHandler : ICacheHandler
    {
        #region Implementation of ICacheHandler

        public void Convert(Type type, object request, object o)
        {
            string[] sa = (string[])request;
            ScalarLimits[] sls = (ScalarLimits[])o;


            int i = 0;
            // The request array needs at least as many entries as there are limits, or sa[i]
            // throws. Both keys point at the same handler object.
            foreach (ScalarLimits limit in sls)
            {
                CacheKey limitKey = new CacheKey(typeof(ILimits), sa[i]);
                CacheKey scalarLimitKey = new CacheKey(typeof(ScalarLimits), sa[i]);
                LimitsHandler lh = new LimitsHandler(new ScalarLimits[] { limit });
                DataCollector.DataCollector.DataCache.Insert(limitKey, lh);
                DataCollector.DataCollector.DataCache.Insert(scalarLimitKey, lh);
                i++;
            }
        }

        public object Validate(object requests)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
