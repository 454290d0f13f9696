/*
 * Caches a TimeStamps answer under the key of the first request entry, using the TimeStamps type.
 */
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
    public class TimestampCacheHandler : ICacheHandler
    {
        public void Convert(System.Type type, object request, object o)
        {
            KeyAndKind[] keyAndKind = (KeyAndKind[])request;
            TimeStamps timestamps = (TimeStamps)o;

            // Nothing is cached when the request is null or the answer has no ticks. Only the
            // first key is used, so later keys in the request get no entry.
            if (keyAndKind != null && timestamps.Ticks != null)
            {
                DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(TimeStamps), keyAndKind[0].key), timestamps);
            }
        }

        public object Validate(object requests)
        {
            throw new System.NotSupportedException();
        }
    }
}
