/*
 * Caches node details as MeasurementPhysicalsEx objects keyed by node-key string and tells callers
 * which nodes still need fetching. Convert builds one entry per NodeDetailsEx3, paired by index
 * with the query strings. Validate and GetQueryKeys both return only the keys with no cached
 * entry, one taking strings and the other NodeKey objects.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;

namespace NorsaVex.Compass.CacheHandlers
{
  public class NodeDetailsCacheHandler : ICacheHandler, INodeDetailsCacheHandler
  {

    public void Convert(System.Type type, object requests, object o)
    {
      string[] queries = (string[])requests;
      NodeDetailsEx3[] nodeDetailss = (NodeDetailsEx3[])o;
      int i = 0;
      foreach (NodeDetailsEx3 nodeDetails in nodeDetailss)
      {
        CacheKey key = new CacheKey(typeof(MeasurementPhysicalsEx), queries[i]);
        string applicationId = GlobalSettings.DefaultApplicationId;
        NodeKey nodeKey = new NodeKey(queries[i]);
        // A node whose server matches this exact name gets the setup application id; every other
        // server gets the default.
        if (nodeKey.Server == "7126 plus System Connection")
        {
          applicationId = GlobalSettings.SetupApplicationId;
        }
        DataCollector.DataCollector.DataCache.Insert(key, new MeasurementPhysicalsEx(nodeDetails, queries[i], applicationId));
        i++;
      }
    }

    public object Validate(object requests)
    {
      string[] nodeKeys = (string[])requests;
      List<string> result = new List<string>();
      int i = 0;
      foreach (string nodeKey in nodeKeys)
      {
        CacheKey key = new CacheKey(typeof(MeasurementPhysicalsEx), nodeKeys[i]);
        if (!DataCollector.DataCollector.DataCache.Contains(key))
        {
          result.Add(nodeKey);
        }
        i++;
      }
      return result.ToArray();
    }

    public List<string> GetQueryKeys(List<NodeKey> keyList)
    {
      List<string> queryKeys = new List<string>();
      foreach (NodeKey nodeKey in keyList)
      {
        // The cache key is nodeKey.ToString(), so it finds entries stored by Convert only when
        // that string equals the original query string.
        if (!DataCollector.DataCollector.DataCache.Contains(new CacheKey(typeof(MeasurementPhysicalsEx), nodeKey.ToString())))
        {
          queryKeys.Add(nodeKey.ToString());
        }
      }
      return queryKeys;
    }
  }
}
