/*
 * Stores spectrum limits returned by the server in the data cache, each wrapped in its own
 * LimitsHandler.
 */
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
    public class SpectrumLimitCacheHandler : ICacheHandler
    {
        public void Convert(System.Type type, object request, object o)
        {
            int keyPos = 0;
            string[] keys = (string[])request;

            // Results are paired with request keys by position, so the n-th limits go under the
            // n-th key. The same handler object is inserted under both the ILimits type and the
            // SpectrumLimits type.
            foreach(SpectrumLimits limits in (SpectrumLimits[])o)
            {
                CacheKey limitsKey = new CacheKey(typeof (ILimits), keys[keyPos]);
                CacheKey spectrumLimitsKey = new CacheKey(typeof(SpectrumLimits), keys[keyPos]);

                var limitsFromHandler = new LimitsHandler(new[] { limits });

                DataCollector.DataCollector.DataCache.Insert(limitsKey, limitsFromHandler);
                DataCollector.DataCollector.DataCache.Insert(spectrumLimitsKey, limitsFromHandler);
                keyPos++;
            }
        }

        public object Validate(object requests)
        {
            throw new System.NotSupportedException();
        }
    }
}
