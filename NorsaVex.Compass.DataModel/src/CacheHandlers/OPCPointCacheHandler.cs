/*
 * Mirrors OPC point results into the shared data cache. Convert stores the point under a key built
 * from the Point type and the request's node key text, and Validate always throws
 * NotSupportedException.
 */
using System;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.CommonDataModel;
namespace NorsaVex.Compass.CacheHandlers
{
    public class OPCPointCacheHandler : ICacheHandler
    {
        public void Convert(Type type, object request, object o)
        {
            OpcPoint point = (OpcPoint)o;
            NodeKey key = (NodeKey)request;
            CacheKey ck = new CacheKey(typeof(WebServiceDef.PlotServer.Point), key.ToString());
            // A null point removes any entry already cached for that key.
            if (point != null) {
                DataCollector.DataCollector.DataCache.Insert(ck, point);
            } else {
                DataCollector.DataCollector.DataCache.Remove(ck);
            }
        }

        public object Validate(object requests)
        {
            throw new NotSupportedException();
        }
    }
}
