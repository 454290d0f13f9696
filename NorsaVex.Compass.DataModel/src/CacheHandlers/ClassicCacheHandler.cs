/*
 * Stores the classic view data for a node key in the shared data cache. The payload holds a vector
 * drawing at index 0 and a traffic position array at index 1. Both are bundled with the tree
 * element that a provider builds for the same key.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.ClassicViewServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

using static NorsaVex.Compass.MveProvider;


namespace NorsaVex.Compass.CacheHandlers
{
  public class ClassicCacheHandler : ICacheHandler
  {
    public void Convert(Type type, object request, object o)
    {
      var key = (NodeKey)request;
      var objectives = (List<object>)o;

      var drawing = (VectorDrawing)objectives[0];
      var trafficPositions = (TrafficPosition[])objectives[1];
      // The key's string form serves as both the cache key and the provider's argument, so a later
      // lookup must use the same string.
      var cacheKey = new CacheKey(typeof(MveCacheData), key.ToString());
      var elementProvider = new ViewObjectTreeElementProvider(key.ToString());
      DataCollector.DataCollector.DataCache.Insert(cacheKey, new MveCacheData(elementProvider.element, drawing, trafficPositions));
    }

    public object Validate(object requests)
    {
      throw new NotImplementedException();
    }
  }
}
