/*
 * Caches the Ancestor that arrives at index 0 of the payload list in the shared data cache. The
 * cache key is the Ancestor type together with the parent server name that was passed as the
 * request.
 */
using System;
using System.Collections.Generic;

using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
  class AncestorHandler : ICacheHandler
  {
    public void Convert(Type type, object request, object o)
    {
      var parentServer = (string)request;
      var objectives = (List<object>)o;

      var ancestor = (Ancestor)objectives[0];

      DataCollector.DataCollector.DataCache.Insert(new CacheKey(typeof(Ancestor), parentServer), ancestor);
    }

    public object Validate(object requests)
    {
      return null;
    }
  }
}
