/*
 * Caches each returned Point under the query string at the same array index, so querys and
 * responses must share order and length.
 */
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
    public class LastMeasurementCacheHandler : ICacheHandler
  {

    public void Convert(System.Type type, object request, object o)
    {
      int i = 0;
      Point[] responses = (Point[])o;
      string[] querys = (string[])request;
      foreach (var point in responses)
      {
        // The key type comes from GetType at run time, so a Point subclass is keyed under its own
        // type.
        DataCollector.DataCollector.DataCache.Insert(new CacheKey(point.GetType(), querys[i]), point);
        i++;
      }
    }

    public object Validate(object requests)
    {
      throw new System.NotImplementedException();
    }
  }
}
